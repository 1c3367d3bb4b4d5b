/*
 * Checks that GameContext raises a seen or hidden change only when the player's state flips,
 * across overlapping bushes and enemies, and that a seen player can't hide.
 */
using Xunit;

// App.Instance, App.Context and the scene tree are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameContextTests
{
    [Fact]
    public void SeenAndHiddenChangeOnTheFirstAndTheLastAndASeenPlayerCannotHide()
    {
        var context = new GameContext();
        int seenChanges = 0, hiddenChanges = 0;
        context.OnPlayerSeenChanged += () => seenChanges++;
        context.OnPlayerHiddenChanged += () => hiddenChanges++;
        Enemy first = new Enemy(), second = new Enemy();
        Bush near = new Bush(), far = new Bush();

        context.AddHiddenBy(near);
        context.AddHiddenBy(far);
        context.RemoveHiddenBy(near);
        Assert.Equal((true, 1), (context.IsPlayerHidden(), hiddenChanges));
        context.RemoveHiddenBy(far);
        Assert.Equal((false, 2), (context.IsPlayerHidden(), hiddenChanges));

        context.AddSeenBy(first);
        context.AddSeenBy(second);
        // Adding the same enemy again counts once, so the single RemoveSeenBy(second) below leaves
        // the player unseen.
        context.AddSeenBy(second);
        context.RemoveSeenBy(first);
        Assert.Equal((true, 1), (context.IsPlayerSeen(), seenChanges));
        // The player is already seen, so the bush leaves hidden false and fires no change, and
        // hiddenChanges stays at 2.
        context.AddHiddenBy(near);
        Assert.Equal((false, 2), (context.IsPlayerHidden(), hiddenChanges));
        context.RemoveSeenBy(second);
        Assert.Equal((false, 2), (context.IsPlayerSeen(), seenChanges));
    }
}
