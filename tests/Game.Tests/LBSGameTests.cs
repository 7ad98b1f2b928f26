/*
 * Follows the LBS game through its first-run tutorial, the start of play and the way back to the
 * menu. StartGame is the tap that starts play. On a first run it shows the tutorial and holds the
 * HUD back until the tutorial's last page is passed; on a later run it shows the HUD at once.
 * Leaving the game stops location, the camera, step counting and the event check.
 */
using UnityEngine;
using Xunit;

public class LBSGameTests : GameTest
{
    [Fact]
    public void AFirstRunGoesThroughTheTutorialIntoPlay()
    {
        LoadPlayerData();
        Assert.True(TeachData.Instance.FirstTimeRunLBS);
        Assert.False(UIHUD.Instance.content.activeSelf);
        LBSGame.Instance.StartGame();
        var hud = UIHudEvent.Instance;
        WaitFor(() => hud.tutorial.activeSelf);
        // The tutorial's picture is 160 px high.
        Assert.Equal(160, hud.tutorial_pic.sprite.rect.height);
        hud.OnTutorialNextBTClicked();
        hud.OnTutorialNextBTClicked();
        // After two Next taps the tutorial is still showing and the HUD is still hidden. The third
        // tap ends it.
        Assert.True(hud.tutorial.activeSelf);
        Assert.False(UIHUD.Instance.content.activeSelf);
        hud.OnTutorialNextBTClicked();
        Assert.False(hud.tutorial.activeSelf);
        Assert.True(UIHUD.Instance.content.activeSelf);
        // Finishing the tutorial stores 0 under this key. The default of 1 would come back if
        // nothing had been written.
        Assert.Equal(0, PlayerPrefs.GetInt("FirsTimeRunLBS", 1));
    }

    [Fact]
    public void PlayStartsTheLoopsTheHUDAndTheAnnouncementsOnce()
    {
        StartPlay();
        Assert.True(UIHUD.Instance.content.activeSelf);
        Assert.True(UIAnnouncement.Instance.gameObject.activeSelf);
        Assert.False(Announcement.Instance.PopAnnouncementOnce);
        var user = UIHudUserInfo.Instance;
        Assert.Equal(Player.Instance.nick_name, user.nick_name.text);
        Assert.Equal("500", user.gold.text);
        Assert.Equal("20", user.diamond.text);
        // A points change on the server shows on the HUD only after UpdatePlayerData reloads it.
        Server.Account(Player.Instance.user_id)["RewardPoints"] = 640;
        Player.Instance.UpdatePlayerData();
        WaitFor(() => user.gold.text == "640");

        // Location, the camera and the step counter: 70 m walked are about 100 steps.
        WaitFor(() => AMapLocationHelperMono.Instance.is_locate && EasyARManager.Instance.camDevice.Capturing && AMapLocationHelperMono.Instance.LatestLocation != null);
        MoveTo(70, 0);
        // 70 m north should count 95 to 110 steps.
        Assert.InRange(StepCounter.Instance.steps, 95, 110);

        // The security check warns of a fix faster than a walker.
        AMapLocationHelperMono.Instance.StopLocation();
        // With location updates stopped, a fix at the centre is sent by hand, which puts the
        // player 70 m back at once. The next security check treats that jump as too fast for
        // walking.
        AMapLocationHelperMono.Instance.gameObject.SendMessage("onUpdateLocation", "31.2304,121.4737,10,0,20,示例商业街");
        PassTime(Security.Instance.check_interval + 1);
        Assert.Equal("你的移动速度过快，请步行探索！", App.Instance.tip_text.text);
    }

    [Fact]
    public void BackToTheMenuStopsEverythingAndANewGameWaitsForItsStart()
    {
        StartPlay();
        var cam = EasyARManager.Instance.camDevice;
        WaitFor(() => cam.Capturing);
        var steps = StepCounter.Instance;
        LBSGame.Instance.OnBackToAR();
        // Going back stops the step counter, the camera and location at once, before the menu is
        // reached.
        Assert.False(steps.is_running);
        Assert.False(cam.Capturing);
        Assert.False(AMapLocationHelperMono.Instance.is_locate);
        WaitFor(() => App.IsRunMenu());
        Assert.Null(LBSGame.Instance);
        Assert.Null(UIHUD.Instance);
        int checks = Hits("checktriggerevent_v2");
        PassTime(Events.Instance.checkTriggerEventInterval + 1);
        // No trigger check runs after the game has left, even once its interval has passed.
        Assert.Equal(checks, Hits("checktriggerevent_v2"));

        AppController.Instance.PushEvent(AppEvent.EnterLBS);
        WaitFor(() => App.IsRunLBS() && LBSGame.Instance != null);
        // A re-entered game again waits for its start with the HUD hidden. StartPlay already
        // cleared the first-run flag, so no tutorial follows.
        Assert.False(UIHUD.Instance.content.activeSelf);
        // A later run goes straight to play.
        LBSGame.Instance.StartGame();
        Assert.True(UIHUD.Instance.content.activeSelf);
        Assert.False(UIHudEvent.Instance.tutorial.activeSelf);
    }
}
