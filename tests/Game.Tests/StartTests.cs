using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheFirstSceneWakesItsSingletonsThenStartsThem()
    {
        Frames(3);
        Assert.NotNull(UIDiceAnimator.Instance);
        Assert.NotNull(UIAnimationMgr.Instance);
        Assert.NotNull(UIDebug.Instance);
        // Awake made the dice lists; Start ran after it and before the first frame's Update.
        Assert.NotNull(UIDiceAnimator.Instance.anim_img);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
