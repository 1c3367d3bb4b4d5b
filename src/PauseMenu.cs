/*
 * Switches this layer between three overlays (the in-game HUD with an elapsed-time clock, the
 * pause menu and the game-end menu) and sets the scene tree's pause flag to match. _Ready wires
 * the buttons: resume and retry go through Pause(false), retry then reloads the scene, and both
 * main-menu buttons unpause before loading the main menu scene. Elapsed time is measured in
 * milliseconds from App.Instance.StartTime.
 */
using Godot;

public partial class PauseMenu : CanvasLayer
{
	[ExportGroup("Layout", "")]
	[Export] private Control _inGameMenu;
	[Export] private Control _pauseMenu;
	[Export] private Control _gameEndMenu;

	[Export] private Label _timeLabel;

	[ExportGroup("Pause Controls", "")]
	[Export] private Button _resumeButton;
	[Export] private Button _fullscreenButton;
	[Export] private Button _mainMenuButton;
	
	[ExportGroup("End Game Controls", "")]
	[Export(PropertyHint.MultilineText)] private string _winMessage;
	[Export(PropertyHint.MultilineText)] private string _loseMessage;
	[Export] private Label _endGameLabel;
	[Export] private Button _retryButton;
	[Export] private Button _endMainMenuButton;
	[Export] private Label _endGameTimeLabel;

	public override void _Ready()
	{
		_mainMenuButton.Pressed += ToMainMenu;
		_endMainMenuButton.Pressed += ToMainMenu;
		
		_retryButton.Pressed += () =>
		{
			// SceneTree.Paused is not reset when the scene reloads, so without this the reloaded
			// level would start frozen.
			Pause(false);
			GetTree().ReloadCurrentScene();
		};
		
		_resumeButton.Pressed += () => Pause(false);
		_fullscreenButton.Pressed += MainMenu.ToggleFullscreen;
	}

	public override void _Process(double delta)
	{
		if (_inGameMenu.Visible)
		{
			// Integer division truncates to whole seconds, e.g. 125400 ms gives 125 s, shown as
			// "02:05".
			ulong timeSeconds = (Time.GetTicksMsec() - App.Instance.StartTime) / 1000;
			_timeLabel.Text = $"{timeSeconds / 60:00}:{timeSeconds % 60:00}";
		}		
	}

	private void ToMainMenu()
	{
		// The pause flag is not reset by the scene change, so clearing it keeps the main menu from
		// loading paused.
		GetTree().Paused = false;
		GetTree().ChangeSceneToFile("res://MainMenu.tscn");
	}

	public void Pause(bool state)
	{
		GetTree().Paused = state;
		// Hiding the HUD while paused also stops _Process from updating the clock.
		_inGameMenu.Visible = !state;
		_pauseMenu.Visible = state;
	}

	public void EndGame(bool win)
	{
		GetTree().Paused = true;

		_inGameMenu.Visible = false;
		_pauseMenu.Visible = false;

		_gameEndMenu.Visible = true;
		_endGameLabel.Text = win ? _winMessage : _loseMessage;
		
		// The final time is computed here because the clock stops updating once the HUD is hidden.
		ulong timeSeconds = (Time.GetTicksMsec() - App.Instance.StartTime) / 1000;
		_endGameTimeLabel.Text = $"{timeSeconds / 60:00}:{timeSeconds % 60:00}";
	}
}
