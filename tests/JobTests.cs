/*
 * Drives whole game sessions through typed commands such as button, press, release, key, wait,
 * mouse and click, and reads back the screen text each Run returns: buttons, window mode, pause,
 * timer and messages. Level opens a session and presses Play. The helpers find nodes by name,
 * place things at floor points and measure how far the player moved. The timings and distances in
 * the asserts are what the game must give, so a change to speeds, stamina or enemy timing shows up
 * here.
 */
using System.Collections.Generic;
using Godot;
using Xunit;

/// <summary>
/// One test a job, driven as the example drives the game: typed commands on the scenes it builds.
/// </summary>
public class JobTests
{
    [Fact]
    public void MainMenuPlaysTogglesFullscreenAndExits()
    {
        var session = new Session();
        // The screen lists the buttons, then the window mode, so this first toggle already reads
        // Fullscreen and the next goes back to Windowed.
        Assert.StartsWith("[Play] [Fullscreen] [Exit] | window Fullscreen", session.Run("button Fullscreen"));
        Assert.Contains("window Windowed", session.Run("button Fullscreen"));
        session.Run("button Play");
        Assert.IsType<App>(session.Tree.CurrentScene);

        var exiting = new Session();
        exiting.Run("button Exit");
        Assert.True(exiting.Tree.HasQuit);
    }

    [Fact]
    public void EscapePausesUntilResumeAndMainMenuUnpauses()
    {
        var session = Level();
        session.Run("press ui_left");
        Assert.StartsWith("[Resume] [Fullscreen] [MainMenu] | window Windowed | paused", session.Run("key escape"));
        float x = Player(session).Position.X;
        // The key is still held, but nothing moves while paused, so x is the same a second later.
        session.Run("wait 1");
        Assert.Equal(x, Player(session).Position.X);
        Assert.Contains("window Fullscreen", session.Run("button Fullscreen"));

        session.Run("button Resume");
        session.Run("wait 1");
        // After Resume the held key walks on at 3 units a second, giving x - 3.
        Assert.Equal(x - 3, Player(session).Position.X, 0.1);
        session.Run("key escape");
        session.Run("button MainMenu");
        Assert.IsType<MainMenu>(session.Tree.CurrentScene);
        // Leaving for the main menu from the pause menu also lifts the pause.
        Assert.False(session.Tree.Paused);
    }

    [Fact]
    public void OverlayShowsPlayTime()
    {
        var session = Level();
        // The timer reads minutes:seconds, so 65 s shows as 01:05.
        Assert.StartsWith("01:05 |", session.Run("wait 65"));
    }

    [Fact]
    public void PlayerWalksRunsWhileStaminaLastsThenWalksUntilItIsFull()
    {
        var session = Level();
        var player = Player(session);
        session.Run("press ui_left");
        // Walking left covers 3 units a second and turns the player to a Y rotation of pi/2.
        Assert.Equal(-3, Moved(session, "wait 1"), 0.1);
        Assert.Equal(System.Math.PI / 2, player.Rotation.Y, 0.01);

        session.Run("press run");
        // Running covers 5 units a second; one more second of it leaves the player exhausted and
        // back to walking speed.
        Assert.Equal(-5, Moved(session, "wait 1"), 0.1);
        session.Run("wait 1");
        Assert.True(player.IsExhausted);
        Assert.Equal(-3, Moved(session, "wait 1"), 0.1);
        session.Run("wait 3.1");
        Assert.False(player.IsExhausted);
        // Doubling the half-second move gives the rate: -5 means the player runs again after 3.1 s
        // of walking.
        Assert.Equal(-5, Moved(session, "wait 0.5") * 2, 0.1);
    }

    [Fact]
    public void FountainFillsStonesAndAClickInRangeThrowsOne()
    {
        var session = Level();
        var player = Player(session);
        var landed = new List<Vector3>();
        App.Context.OnStoneLanded += landed.Add;
        // With no stones yet, a click throws nothing.
        Throw(session, -3, 3);
        Assert.Equal(0, player.StoneCount);

        session.Run("press ui_left");
        session.Run("wait 1");
        session.Run("release ui_left");
        // Three units of walking left reach the fountain, which fills the player up to 2 stones.
        Assert.Equal(2, player.StoneCount);
        Assert.Contains("preview (-3.0, 3.0)", Mouse(session, -3, 3));
        // At (-3, 8) the target is out of range: the preview goes off and the click throws
        // nothing.
        Assert.Contains("preview off", Throw(session, -3, 8));
        Assert.Equal(2, player.StoneCount);

        Throw(session, -3, 3);
        // A click in range uses one stone; 2 s later it has landed at the aimed point and no Stone
        // node is left.
        Assert.Equal(1, player.StoneCount);
        session.Run("wait 2");
        Assert.Equal(new Vector3(-3, 0, 3), Round(landed[0]));
        Assert.DoesNotContain(session.Nodes(), node => node is Stone);
    }

    [Fact]
    public void ALandedStoneDistractsTheGuardAndTheSentryInItsRange()
    {
        var session = Level();
        var (player, guard, sentry) = (Player(session), Guard(session), session.Get<Sentry>("Sentry"));
        var landed = new List<Vector3>();
        App.Context.OnStoneLanded += landed.Add;
        player.RefillStones();
        player.Position = At(4, 5);
        guard.Position = At(10, 7);
        // The stone at (8, 3) is within reach of the guard at (10, 7): 2.5 s later it is
        // Distracted, then walks to about 1 unit from the stone, then patrols again.
        Throw(session, 8, 3);
        session.Run("wait 2.5");
        Assert.Equal(EnemyState.Distracted, guard.State);
        session.Run("wait 1");
        Assert.InRange(guard.Position.DistanceTo(At(8, 3)), 0.9, 1.1);
        session.Run("wait 2");
        Assert.Equal(EnemyState.Patrolling, guard.State);

        player.Position = At(-2, -2);
        // This stone lands near the sentry, which turns away from rotation 0 and is back at 0
        // within 4 s.
        Throw(session, -4, -5);
        session.Run("wait 2.5");
        Assert.Equal(new Vector3(-4, 0, -5), Round(landed[1]));
        Assert.NotEqual(0, sentry.Rotation.Y);
        session.Run("wait 4");
        Assert.Equal(0, sentry.Rotation.Y);
    }

    [Fact]
    public void TheBushHidesAnUnseenPlayerOnly()
    {
        var session = Level();
        var (player, guard) = (Player(session), Guard(session));
        // From (7, 7), 0.7 s of walking down puts the player in the bush, hidden, and the guard
        // keeps patrolling for 5 s.
        player.Position = At(7, 7);
        session.Run("press ui_down");
        session.Run("wait 0.7");
        session.Run("release ui_down");
        Assert.Contains("hidden True", session.Screen());
        session.Run("wait 5");
        Assert.Equal(EnemyState.Patrolling, guard.State);

        session.Run("press ui_up");
        Assert.Contains("hidden False", session.Run("wait 1"));
        session.Run("release ui_up");
        // With the guard put at (9.5, 7), the player is seen first, so stepping back into the bush
        // no longer hides.
        guard.Position = At(9.5f, 7);
        session.Run("wait 0.2");
        session.Run("press ui_down");
        session.Run("wait 1");
        Assert.Contains("hidden False", session.Screen());
    }

    [Fact]
    public void GuardWalksItsWaypointsInTurnAndIdlesWithNone()
    {
        var session = Level();
        var guard = Guard(session);
        session.Run("wait 4.5");
        // The guard is at z about 9 at 4.5 s, 1 at 8.5 s and 3 at 9.5 s, so it turns at each
        // waypoint in turn.
        Assert.Equal(9, guard.Position.Z, 0.2);
        session.Run("wait 4");
        Assert.Equal(1, guard.Position.Z, 0.2);
        session.Run("wait 1");
        Assert.Equal(3, guard.Position.Z, 0.2);
        // Moving the Waypoints parent shifts the points the guard heads for, so its x follows, to
        // about 8.
        session.Get<Node3D>("Waypoints").Position = new Vector3(-4, 0, 0);
        session.Run("wait 2");
        Assert.Equal(8, guard.Position.X, 0.2);

        session.Get<Node3D>("A").QueueFree();
        session.Get<Node3D>("B").QueueFree();
        // With both waypoints freed, the guard idles.
        session.Run("wait 4");
        Assert.Equal(EnemyState.Idling, guard.State);
    }

    [Fact]
    public void GuardSearchesChasesBehindNoWallAndCatchesThePlayer()
    {
        var session = Level();
        var (player, guard) = (Player(session), Guard(session));
        player.Position = guard.Position + new Vector3(0.3f, 0, 0);
        session.Run("wait 0.1");
        Assert.Equal(EnemyState.Patrolling, guard.State);
        player.Position = At(8.5f, 2.5f);
        session.Run("wait 0.2");
        Assert.Equal(EnemyState.Searching, guard.State);
        player.Position = At(6.2f, 0.5f);
        session.Run("wait 0.5");
        Assert.Equal(EnemyState.Patrolling, guard.State);

        player.Position = At(8.5f, 2.5f);
        session.Run("wait 0.5");
        Assert.Equal(EnemyState.Chasing, guard.State);
        // Chasing widens the detector sphere to radius 7.
        Assert.Equal(7, ((SphereShape3D)session.Get<PlayerDetector>("PlayerDetector").Shape).Radius);
        player.Position = At(0, 0);
        session.Run("wait 0.1");
        // Out of range, the chase turns to Alarmed, and 2 s later back to Patrolling.
        Assert.Equal(EnemyState.Alarmed, guard.State);
        session.Run("wait 2");
        Assert.Equal(EnemyState.Patrolling, guard.State);

        player.Position = At(8.5f, guard.Position.Z);
        Assert.Contains("You were caught!", session.Run("wait 2.5"));
    }

    [Fact]
    public void DetectorFillAndRingShowTheGuardsState()
    {
        var session = Level();
        var (player, fill, ring) = (Player(session), session.Get<Sprite3D>("Fill"), session.Get<Sprite3D>("Ring"));
        player.Position = At(8.5f, 2.5f);
        session.Run("wait 0.1");
        float searching = fill.Scale.X;
        session.Run("wait 0.1");
        Assert.True(fill.Visible);
        // The fill grows while searching: at least 0.1 at 0.1 s, and at least 0.1 more at 0.2 s.
        Assert.InRange(searching, 0.1, fill.Scale.X - 0.1);
        session.Run("wait 0.3");
        Assert.Equal((7f, new Color(1, 0, 0, 0.05f)), (ring.Scale.X, ring.Modulate));

        player.Position = At(0, 0);
        session.Run("wait 0.01");
        // Right after the player leaves, the fill is full at 7, then shrinks to about 3.5 within a
        // second.
        Assert.Equal(7, fill.Scale.X, 0.1);
        session.Run("wait 1");
        Assert.Equal(3.5, fill.Scale.X, 0.2);
    }

    [Fact]
    public void SentryCatchesAPlayerThatStaysInView()
    {
        var session = Level();
        var sprite = session.Get<Sprite3D>("Detection");
        Player(session).Position = At(-3, -6);
        session.Run("press ui_left");
        session.Run("wait 0.3");
        // In the sentry's view the detection sprite grows to between 0.5 and 4 within 0.3 s;
        // walking back out hides it.
        Assert.InRange(sprite.Scale.X, 0.5, 4);
        session.Run("release ui_left");
        session.Run("press ui_right");
        session.Run("wait 0.3");
        Assert.False(sprite.Visible);

        session.Run("release ui_right");
        session.Run("press ui_left");
        session.Run("wait 0.2");
        session.Get<Sentry>("Sentry").Distract(At(-6, 0));
        session.Run("release ui_left");
        // Distracting the sentry while the player stays in view delays the catch: none within 3.9
        // s, then it comes in the next second.
        Assert.DoesNotContain("caught", session.Run("wait 3.9"));
        Assert.Contains("You were caught!", session.Run("wait 1"));
    }

    [Fact]
    public void ReachingTheRocketFliesOffAndWins()
    {
        var session = Level();
        var player = Player(session);
        session.Run("press ui_up");
        session.Run("wait 3");
        Assert.False(player.Visible);
        Assert.Equal(0, Moved(session, "wait 1", 'z'));
        Assert.DoesNotContain("You escaped!", session.Screen());
        // The player is hidden and no longer moves on z, and the win shows only after 3 more
        // seconds.
        Assert.StartsWith("You escaped!", session.Run("wait 3"));
    }

    [Fact]
    public void EndScreenShowsTheResultAndRetryStartsAfresh()
    {
        var session = Level();
        session.Run("wait 3");
        App.Instance.Lose();
        // Losing pauses the game and shows the result with the play time of 3 s.
        Assert.StartsWith("You were caught! 00:03 [Retry] [MainMenu] | window Windowed | paused", session.Screen());
        session.Run("button Retry");
        // Retry starts the level afresh, so the timer reads 00:00 half a second in.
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
        // Screen point (576, 324) is taken as floor (0, 0) and each floor unit as 21.6 pixels, so
        // (-3, 3) gives mouse 511.2 388.8; Invariant keeps the decimal point whatever the culture.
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
        // Rounding to one decimal lets an exact Vector3 compare equal to a landing point that is
        // only near it.
        return new Vector3(System.MathF.Round(point.X, 1), System.MathF.Round(point.Y, 1), System.MathF.Round(point.Z, 1));
    }
}
