/*
 * Main menu that wires its buttons on ready: play switches to the exported game scene, one button
 * toggles fullscreen, and exit quits.
 */
using Godot;

public partial class MainMenu : Control
{
    [Export] private Button _playButton;
    [Export] private Button _fullscreenButton;
    [Export] private Button _exitButton;
    [Export] private PackedScene _gameScene;

    public override void _Ready()
    {
        _playButton.Pressed += () => GetTree().ChangeSceneToPacked(_gameScene);
        _fullscreenButton.Pressed += ToggleFullscreen;
        _exitButton.Pressed += () => GetTree().Quit();
    }

    public static void ToggleFullscreen()
    {
        // Any mode other than fullscreen, including maximized, switches to fullscreen; fullscreen
        // goes back to windowed.
        if (DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen)
        {
            DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
        }
        else
        {
            DisplayServer.WindowSetMode(DisplayServer.WindowMode.Fullscreen);
        }
    }
}
