/*
 * Publishes itself and a fresh GameContext through static members, pauses on Escape, and routes
 * win, loss, reload and quit to the pause menu or the scene tree.
 */
using Godot;

public partial class App : Node
{
    [Export] private PauseMenu _pauseMenu;

    public static App Instance;
    public static GameContext Context { get; private set; }
    public ulong StartTime;

    public override void _EnterTree()
    {
        Instance = this;
        // Recreated on every tree entry, so a reloaded scene starts with empty seen and hidden
        // sets.
        Context = new GameContext();
    }

    public override void _Ready()
    {
        // Milliseconds since engine start, taken once the node is ready.
        StartTime = Time.GetTicksMsec();
    }

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventKey { Pressed: true, Keycode: Key.Escape })
        {
            _pauseMenu.Pause(true);
        }
    }

    public void Win()
    {
        _pauseMenu.EndGame(true);
    }

    public void Lose()
    {
        _pauseMenu.EndGame(false);
    }

    public void Reload()
    {
        GetTree().ReloadCurrentScene();
    }
    
    public void Quit()
    {
        GetTree().Quit();
    }
}
