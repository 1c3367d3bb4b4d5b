/*
 * Checks single rules on a fresh level: stamina rest, where stones may land, a guard's reaction to
 * stones, and how often the NavAgent updates its target.
 */
using Godot;
using Xunit;

/// <summary>
/// The rules the jobs rest on, where the job tests don't already take that path.
/// </summary>
public class RuleTests
{
    [Fact]
    public void StandingStillWithRunHeldRestsStamina()
    {
        var session = JobTests.Level();
        session.Run("press run");
        session.Run("press ui_left");
        session.Run("wait 1");
        session.Run("release ui_left");
        double drained = JobTests.Player(session).Stamina;
        session.Run("wait 1");
        // Standing still for a second with run still held adds about 0.5 stamina.
        Assert.Equal(drained + 0.5, JobTests.Player(session).Stamina, 0.02);
    }

    [Fact]
    public void StonesAreThrownOnlyOntoTheFloor()
    {
        var session = JobTests.Level();
        var player = JobTests.Player(session);
        player.RefillStones();
        player.Position = JobTests.At(-19, 0);
        Assert.Contains("preview off", JobTests.Throw(session, -21, 0));
        player.Position = JobTests.At(0, 0);
        session.Get<StaticBody3D>("Floor").Name = "Ground";
        // Both targets are rejected: one 2 units past the player at x -19, and one beside the
        // player once the floor is renamed Ground, so a stone lands only on the node named Floor.
        Assert.Contains("preview off", JobTests.Throw(session, 2, 0));
        Assert.Equal(2, player.StoneCount);
    }

    [Fact]
    public void AGuardThatIsNotCalmIgnoresAStone()
    {
        var session = JobTests.Level();
        var guard = JobTests.Guard(session);
        JobTests.Player(session).Position = JobTests.At(8.5f, 2.5f);
        session.Run("wait 0.5");
        guard.Distract(JobTests.At(12, 0));
        // A chasing guard stays Chasing when given a stone.
        Assert.Equal(EnemyState.Chasing, guard.State);
    }

    [Fact]
    public void NavAgentRefreshesItsTargetOnceASecond()
    {
        var session = JobTests.Level();
        var nav = session.Get<NavAgent>("NavAgent");
        session.Run("wait 0.5");
        session.Get<Node3D>("B").Position = JobTests.At(12, 10);
        session.Run("wait 0.4");
        // 0.9 s in, the target still holds the old x of 10; by 1.1 s it has the new 12.
        Assert.Equal(10, nav.TargetPosition.X);
        session.Run("wait 0.2");
        Assert.Equal(12, nav.TargetPosition.X);
    }
}
