using System.Collections.Generic;
using Godot;
using Xunit;

/// <summary>
/// One test a job, driven as the example drives the game: typed commands on the scenes it builds.
/// </summary>
public class JobTests
{
    [Fact]
    public void J1MainMenuPlaysTogglesFullscreenAndExits()
    {
        var session = new Session();
        Assert.StartsWith("[Play] [Fullscreen] [Exit] | window Fullscreen", session.Run("button Fullscreen"));
        Assert.Contains("window Windowed", session.Run("button Fullscreen"));
        session.Run("button Play");
        Assert.IsType<App>(session.Tree.CurrentScene);

        var exiting = new Session();
        exiting.Run("button Exit");
        Assert.True(exiting.Tree.HasQuit);
    }

    [Fact]
    public void J2EscapePausesUntilResumeAndMainMenuUnpauses()
    {
        var session = Level();
        session.Run("press ui_left");
        Assert.StartsWith("[Resume] [Fullscreen] [MainMenu] | window Windowed | paused", session.Run("key escape"));
        float x = Player(session).Position.X;
        session.Run("wait 1");
        Assert.Equal(x, Player(session).Position.X);
        Assert.Contains("window Fullscreen", session.Run("button Fullscreen"));

        session.Run("button Resume");
        session.Run("wait 1");
        Assert.Equal(x - 3, Player(session).Position.X, 0.1);
        session.Run("key escape");
        session.Run("button MainMenu");
        Assert.IsType<MainMenu>(session.Tree.CurrentScene);
        Assert.False(session.Tree.Paused);
    }

    [Fact]
    public void J3OverlayShowsPlayTime()
    {
        var session = Level();
        Assert.StartsWith("01:05 |", session.Run("wait 65"));
    }

    [Fact]
    public void J13EndScreenShowsTheResultAndRetryStartsAfresh()
    {
        var session = Level();
        session.Run("wait 3");
        App.Instance.Lose();
        Assert.StartsWith("You were caught! 00:03 [Retry] [MainMenu] | window Windowed | paused", session.Screen());
        session.Run("button Retry");
        Assert.StartsWith("00:00 | window Windowed\n", session.Run("wait 0.5"));
        App.Instance.Win();
        Assert.StartsWith("You escaped!", session.Screen());
        session.Run("button MainMenu");
        Assert.IsType<MainMenu>(session.Tree.CurrentScene);
    }

    public static Session Level()
    {
        var session = new Session();
        session.Run("button Play");
        return session;
    }

    public static Player Player(Session session) => session.Get<Player>("Player");

    public static Enemy Guard(Session session) => session.Get<Enemy>("Guard");

    public static Vector3 At(float x, float z) => new Vector3(x, 1, z);

    /// <summary>
    /// Points the mouse at the floor point (x, z) and gives the screen after.
    /// </summary>
    public static string Mouse(Session session, float x, float z)
    {
        return session.Run(System.FormattableString.Invariant($"mouse {576 + x * 21.6f} {324 + z * 21.6f}"));
    }

    public static string Throw(Session session, float x, float z)
    {
        Mouse(session, x, z);
        return session.Run("click");
    }

    private static float Moved(Session session, string command, char axis = 'x')
    {
        Vector3 before = Player(session).Position;
        session.Run(command);
        Vector3 moved = Player(session).Position - before;
        return axis == 'x' ? moved.X : moved.Z;
    }

    private static Vector3 Round(Vector3 point)
    {
        return new Vector3(System.MathF.Round(point.X, 1), System.MathF.Round(point.Y, 1), System.MathF.Round(point.Z, 1));
    }
}
