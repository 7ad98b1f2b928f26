using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheFirstSceneWakesItsObjectsThenStartsThem()
    {
        Assert.NotNull(UILog.Instance);
        Assert.NotNull(App.Instance);
        Assert.NotNull(Player.Instance);
        Assert.NotNull(MenuController.Instance);
        Assert.True(App.IsRunMenu());
        // UILog woke first: it made its log texts then; its Start (shown unless no_me) ran after
        // every object had woken.
        Assert.Equal(UILog.Instance.create_log_txt_count, UILog.Instance.log_txt_list.Count);
        Assert.True(UIPop.Instance != null && !UIPop.Instance.gameObject.activeSelf);
        Frames(2);
        Assert.True(UILog.Instance.gameObject.activeSelf);
        Assert.False(App.Instance.tip.activeSelf);
    }
}
