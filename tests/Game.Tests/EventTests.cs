/*
 * Drives the event flow end to end against the in-process server. A test trims the seeded events
 * to one and starts play, then lets the periodic trigger check call the server. It taps through
 * the trigger card to the story or activity screen, and then answers, plays a mini-game, waits for
 * a timeout or closes the screen. Seed edits must be made before the check that should see them.
 * The helpers build on each other: OnlyEvent feeds ShowStory, and PlayStoneAgainstScissors extends
 * ShowStory as far as the prize.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class EventTests : GameTest
{
    /// <summary>Keeps only that event on the server, placed at the street's centre.</summary>
    static JsonObject OnlyEvent(int id)
    {
        // First throws if the seed has no event with that id, so a wrong id fails the test at
        // once.
        var events = Server.Seed["events"].AsArray();
        var e = events.First(n => (int)n["id"] == id).AsObject();
        // ToList copies the other events first, because removing from the array while enumerating
        // it would break the enumeration. A removed node has no parent, so it can be added back
        // later, as ALogOutLeavesNoScreenOpenAndTheNextEventPlays does.
        foreach (var other in events.Where(n => n != e).ToList()) events.Remove(other);
        // These are the centre coordinates MoveTo measures from, so the event sits where the
        // simulated player stands. Only these two fields are written, so a '_sys' set by an
        // earlier call on the same id survives a later call.
        e["_lat"] = 31.2304;
        e["_lng"] = 121.4737;
        return e;
    }

    /// <summary>Starts play and lets the check interval pass so the server is asked.</summary>
    static void CheckOnce()
    {
        // Counting from the current total lets the helper work after earlier checks, such as after
        // the loops are restarted.
        int before = Hits("checktriggerevent_v2");
        // One second past the interval makes at least one check due, and PassTime steps through it
        // in 5 s slices with frames between.
        PassTime(Events.Instance.checkTriggerEventInterval + 1);
        WaitFor(() => Hits("checktriggerevent_v2") > before);
    }

    /// <summary>Play until the event's story card shows its content (the trigger card tapped away).</summary>
    static void ShowStory(int id)
    {
        OnlyEvent(id);
        Play();
        CheckOnce();
        // The trigger card appears first, and OK on it opens the story screen.
        WaitFor(() => UIEventTrigger.Instance.IsRun());
        UIEventTrigger.Instance.onOKButtonClick();
        // The story screen is running before its content object is active, so the wait checks
        // both.
        WaitFor(() => UIEventStory.Instance.IsRun() && UIEventStory.Instance.content.activeSelf);
    }

    /// <summary>Rock-paper-scissors (703) from its story card to the prize: stone against the system's scissors.</summary>
    static void PlayStoneAgainstScissors()
    {
        // '_sys' set to [1] fixes the system's gesture. ShowStory calls OnlyEvent again, which
        // keeps this field because it only rewrites the position.
        OnlyEvent(703)["_sys"] = new JsonArray(1);
        ShowStory(703);
        UIEventStory.Instance.OnMiniGameBTClick();
        WaitFor(() => UIEventFingerGuess.Instance.IsRun());
        UIEventFingerGuess.Instance.OnStoneButtonClick();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void TheCheckAsksTheServerOnlyWhenNothingBlocksIt()
    {
        OnlyEvent(701);
        Play();
        // Play waits for the fetched interval, which is 60 s here, so each 61 s wait below covers
        // one due check.
        Assert.Equal(60, Events.Instance.checkTriggerEventInterval);
        // An open bag screen blocks the check, so 61 s pass without a call.
        UIBag.Instance.Show();
        PassTime(61);
        Assert.Equal(0, Hits("checktriggerevent_v2"));
        UIBag.Instance.Hide();
        // With the bag closed, turning random events off in the settings also blocks the check.
        GameSetting.Instance.SetRandomEvent(false);
        PassTime(61);
        Assert.Equal(0, Hits("checktriggerevent_v2"));
        GameSetting.Instance.SetRandomEvent(true);
        // The call reaches the server only once both blocks are cleared.
        CheckOnce();
        WaitFor(() => UIEventTrigger.Instance.IsRun());
        Assert.EndsWith("event701_card_200x300.png", UIEventTrigger.Instance.pic.pic_url);
        // No check while an event is on screen.
        PassTime(61);
        // The count stays at the single call that raised the trigger card.
        Assert.Equal(1, Hits("checktriggerevent_v2"));
    }

    [Fact]
    public void AGuestGetsNoEvents()
    {
        OnlyEvent(701);
        LoadPlayerData();
        // The test logs in by hand instead of calling StartPlay, so that the player type is Guest
        // before the game starts.
        Player.Instance.PlayerType = PlayerType.Guest;
        TeachData.Instance.FirstTimeRunLBS = false;
        LBSGame.Instance.StartGame();
        // A single jump past the 60 s interval, with frames after it, would let any due check run,
        // but none reaches the server.
        EngineLoop.AdvanceClock(61);
        Frames(10);
        Assert.Equal(0, Hits("checktriggerevent_v2"));
    }

    [Fact]
    public void ARightAnswerWinsThePrizes()
    {
        ShowStory(701);
        var story = UIEventStory.Instance;
        Assert.StartsWith("街角的谜题", story.title.text);
        Assert.Equal("这条街上最古老的建筑是？", story.story.text);
        Assert.EndsWith("event701_300x400.png", story.pic.pic_url);
        Assert.Equal("奖励：<color=#029BFAFF>藏宝图碎片B</color> x 1", story.prize.text.text);
        // Each label joins its letter and text with a non-breaking space so a wrap cannot separate
        // them. There are only three options, so the fourth button is hidden.
        Assert.Equal(new[] { "A.\u00A0古塔", "B.\u00A0咖啡店", "C.\u00A0书店" }, story.opt_txts.Take(3).Select(t => t.text));
        Assert.False(story.opt_bts[3].gameObject.activeSelf);
        // Option 0 is A, the answer AWrongAnswerShowsTheRightOne names as correct.
        story.OnOptButtonClick(0);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("恭喜你答对了，获得以下奖励：", UIPopPrize.Instance.title.text);
        Assert.Equal("藏宝图碎片B x 1", UIPopPrize.Instance.items[0].text.text);
        // The prize of one shows up in the bag as a count of 2 for that fragment.
        WaitFor(() => Bag.Instance.items.First(i => i.pmk_name == "藏宝图碎片B").pmk_counts == 2);
        UIPopPrize.Instance.OnOKButtonClicked();
        // Dismissing the prize closes the story, and the event is kept with joining set to 1.
        WaitFor(() => !story.IsRun() && Events.Instance.GetEvent(701)?.joining == 1);
    }

    [Fact]
    public void ALogOutLeavesNoScreenOpenAndTheNextEventPlays()
    {
        // The 703 node is taken before OnlyEvent(702) removes it from the seed, so it can be put
        // back later.
        var next = Server.Seed["events"].AsArray().First(n => (int)n["id"] == 703);
        OnlyEvent(702)["_sys"] = new JsonArray(1);
        ShowStory(702);
        // Logging out while the story is shown must close both the settings page used to log out
        // and the story screen.
        LogOutThenLogInAs(MenuController.DefaultLoginTestCode);
        Assert.False(UIPlayerSetting.Instance.gameObject.activeSelf);
        Assert.False(UIEventStory.Instance.IsRun());

        // The next event that comes is shown and its mini-game played.
        Server.Seed["events"].AsArray().Add(next);
        PlayStoneAgainstScissors();
    }

    [Fact]
    public void AWrongAnswerShowsTheRightOne()
    {
        ShowStory(701);
        // Option 2 is C, a wrong answer, so the popup title gives the right answer and no prize.
        UIEventStory.Instance.OnOptButtonClick(2);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("很遗憾，正确答案是A，谢谢参与", UIPopPrize.Instance.title.text);
    }

    [Fact]
    public void AnUnansweredQuestionTimesOut()
    {
        ShowStory(701);
        // The clock jumps one second past the story's timeout with no answer given.
        EngineLoop.AdvanceClock(UIEventStory.Instance.timeout + 1);
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("很遗憾，你超时了！", UIPop.Instance.msg_text.text);
        // A timeout makes no finish call.
        Assert.Equal(0, Hits("finishevent_v2"));
    }

    [Fact]
    public void TheDiceAreThrownAgainstTheSystem()
    {
        // '_sys' [1] makes the system throw 1, so the player can only win or tie. A roll of 4
        // gives the tip "1 vs 4" with the win text, and a roll of 1 ties.
        OnlyEvent(702)["_sys"] = new JsonArray(1);
        ShowStory(702);
        // Event 702 carries a mini-game, so its story shows the start button.
        Assert.True(UIEventStory.Instance.start_minigame.gameObject.activeSelf);
        UIEventStory.Instance.OnMiniGameBTClick();
        WaitFor(() => UIEventDiceThrow.Instance.IsRun());
        var dice = UIEventDiceThrow.Instance;
        Assert.Equal("点击玩家骰子停止！", dice.tip.text);
        // Tapping the player's die stops it, and the tip then changes to the result line that
        // starts with the system marker.
        dice.OnPlayerDiceClick();
        WaitFor(() => dice.tip.text.StartsWith("(系统)"));
        bool win = dice.player_point > 1;
        Assert.Contains($"(系统)<color=white>1</color> vs <color=white>{dice.player_point}</color>(你)，<color=red>{(win ? "你赢了" : "平局")}</color>", dice.tip.text);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        // A tie counts as not winning.
        Assert.Equal(win ? "恭喜你赢了，获得以下奖励：" : "很遗憾你没赢，谢谢参与", UIPopPrize.Instance.title.text);
    }

    [Fact]
    public void AClosedMiniGameIsInterruptedWithoutAnAnswer()
    {
        ShowStory(702);
        UIEventStory.Instance.OnMiniGameBTClick();
        WaitFor(() => UIEventDiceThrow.Instance.IsRun());
        var e = Events.Instance.new_events.Count == 0 ? null : Events.Instance.new_events[0];
        UIEventDiceThrow.Instance.OnCloseBTClick();
        // Closing the dice screen ends the event as Interrupt without a finish call. The wait
        // covers the event being stored after the close.
        WaitFor(() => !UIEventDiceThrow.Instance.IsRun() && Events.Instance.GetEvent(702) != null);
        Assert.Equal(EventResultType.Interrupt, Events.Instance.GetEvent(702).event_result);
        Assert.Equal(0, Hits("finishevent_v2"));
    }

    [Fact]
    public void RockPaperScissorsIsJudgedByGesture()
    {
        PlayStoneAgainstScissors();
        // Stone beats the system's scissors, so the tip names the system's gesture and the player
        // wins.
        Assert.Contains("(系统)", UIEventFingerGuess.Instance.tip.text);
        Assert.Contains("剪刀", UIEventFingerGuess.Instance.tip.text);
        Assert.Equal("恭喜你赢了，获得以下奖励：", UIPopPrize.Instance.title.text);
    }

    [Fact]
    public void BigOrSmallSumsThreeDice()
    {
        // The system's dice are 2, 3 and 4, which sum to 9, so a guess of big loses.
        OnlyEvent(704)["_sys"] = new JsonArray(2, 3, 4);
        ShowStory(704);
        UIEventStory.Instance.OnMiniGameBTClick();
        WaitFor(() => UIEventGuessSize.Instance.IsRun());
        UIEventGuessSize.Instance.OnGuessBigClick();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("很遗憾你猜错了，谢谢参与", UIPopPrize.Instance.title.text);
        // The screen keeps the three system dice in the order the seed gives them.
        Assert.Equal(new[] { 2, 3, 4 }, new[] { UIEventGuessSize.Instance.sys_point1, UIEventGuessSize.Instance.sys_point2, UIEventGuessSize.Instance.sys_point3 });
    }

    [Fact]
    public void AnActivityIsFinishedByWalkingToItsPlace()
    {
        OnlyEvent(705);
        Play();
        CheckOnce();
        WaitFor(() => UIEventTrigger.Instance.IsRun());
        UIEventTrigger.Instance.onOKButtonClick();
        // Event 705 is an activity, so the trigger card leads to the activity screen instead of a
        // story.
        WaitFor(() => UIEventActivity.Instance.IsRun() && UIEventActivity.Instance.content.activeSelf);
        // Accepting makes 705 the current activity, selects its place as the current point of
        // interest and names it on the HUD.
        UIEventActivity.Instance.onOKButtonClick();
        Assert.Equal(705, CurActivityEvent.Instance.cur_activity_id);
        Assert.Equal("古塔", LBSPoiManager.Instance.current_poi.Name);
        Assert.Equal("去古塔打卡", UIHudEvent.Instance.cur_event_name.text);
        // Walking 80 m west of the centre reaches the activity's place, which pays out the prize.
        MoveTo(0, -80);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("恭喜你到达活动地点，获得以下奖励：", UIPopPrize.Instance.title.text);
        UIPopPrize.Instance.OnOKButtonClicked();
        // A value of -1 marks that no activity is current once the prize is dismissed.
        WaitFor(() => CurActivityEvent.Instance.cur_activity_id == -1);
    }

    [Fact]
    public void ClosingANewActivityOnlyHidesIt()
    {
        OnlyEvent(705);
        Play();
        CheckOnce();
        WaitFor(() => UIEventTrigger.Instance.IsRun());
        UIEventTrigger.Instance.onOKButtonClick();
        WaitFor(() => UIEventActivity.Instance.IsRun());
        // Closing before accepting hides the screen and leaves no current activity, but Events
        // still keeps the event.
        UIEventActivity.Instance.OnCloseButtonClicked();
        Assert.False(UIEventActivity.Instance.IsRun());
        Assert.Equal(-1, CurActivityEvent.Instance.cur_activity_id);
        WaitFor(() => Events.Instance.GetEvent(705) != null);
    }

    [Fact]
    public void StoppingTheLoopsDuringAShownEventLetsThemRunAgain()
    {
        ShowStory(701);
        // The check loop is stopped and restarted while a story is on screen, and CheckOnce then
        // proves that server calls resume.
        Events.Instance.StopCheckTriggerEventLoop();
        Events.Instance.StartCheckTriggerEventLoop();
        CheckOnce();
    }

    [Fact]
    public void AnEventVideoPlaysWithItsControls()
    {
        OnlyEvent(706);
        ShowStory(706);
        var v = UIEventStory.Instance.video_helper;
        Assert.True(v.IsPlaying());
        // While the video plays, the background music is lowered to 0.3 (compared to three decimal
        // places). It is set back to 1 later.
        Assert.Equal(0.3f, Sound.Instance.bg_music_volume, 3);
        Assert.False(v.play_control_bar.gameObject.activeSelf);
        // The first tap on the panel shows the control bar. The second pauses playback, which
        // brings the play button back.
        v.OnPlayControlPanelClicked();
        Assert.True(v.play_control_bar.gameObject.activeSelf);
        v.OnPlayControlPanelClicked();
        Assert.False(v.IsPlaying());
        Assert.True(v.play_video_bt.gameObject.activeSelf);
        v.OnPlayVideoBTClicked();
        Assert.True(v.IsPlaying());
        // Full screen moves the video container under the full-screen parent, and exiting moves it
        // back to the normal one.
        v.OnFullScreenBTClicked();
        Assert.Same(v.full_screen_container, v.easy_movie.video_container.parent);
        Assert.True(v.exit_full_screen_bt.gameObject.activeSelf);
        v.OnExitFullScreenBTClicked();
        Assert.Same(v.normal_container, v.easy_movie.video_container.parent);
        // A seek to the middle shows on the slider within two frames, checked to one decimal
        // place.
        v.easy_movie.media_player.SetSeekBarValue(0.5f);
        Frames(2);
        Assert.Equal(0.5f, v.slider.slider.value, 1);
        // After 4 s without a tap, the control bar hides itself.
        EngineLoop.AdvanceClock(4);
        Frames(2);
        Assert.False(v.play_control_bar.gameObject.activeSelf);
        // After ten more seconds the play button returns and the music is back at full volume.
        EngineLoop.AdvanceClock(10);
        WaitFor(() => v.play_video_bt.gameObject.activeSelf);
        Assert.Equal(1f, Sound.Instance.bg_music_volume);
    }

    [Fact]
    public void EventAudioPlaysPausesAndEndsAfterTheLastTrack()
    {
        OnlyEvent(707);
        ShowStory(707);
        var a = UIEventStory.Instance.audio_helper;
        var player = XMLYPlayer.Instance;
        // The story starts the audio player on its list of two track ids straight away.
        Assert.Equal(XMLYPlayState.Playing, player.state);
        Assert.Equal("47687914,47687915", player.id_list);
        a.OnPauseAudioBTClicked();
        Assert.Equal(XMLYPlayState.Paused, player.state);
        a.OnPlayAudioBTClicked();
        Assert.Equal(XMLYPlayState.Playing, player.state);
        // The native message reports that a track finished. The first counts one track played, and
        // the second, after the last of the two tracks, stops the player and shows the play button
        // again.
        NativeApp.Instance.SendMessage("OnXimalayaResult", "SoundPlayComplete$0$");
        Assert.Equal(1, player.played_count);
        NativeApp.Instance.SendMessage("OnXimalayaResult", "SoundPlayComplete$0$");
        Assert.Equal(XMLYPlayState.Stoped, player.state);
        Assert.True(a.play_audio_bt.gameObject.activeSelf);

        // The player's subscription goes with it.
        UIEventStory.Instance.OnOptButtonClick(0);
        WaitFor(() => !UIEventStory.Instance.IsRun());
        Object.Destroy(player.gameObject);
        Frames(1);
        Assert.Null(NativeApp.Instance.onXMLAEvent);
    }
}
