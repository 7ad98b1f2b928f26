/*
 * Drives the debug tools through their handlers and checks what each one changes. The UILog
 * console test writes, searches, saves, dumps and cleans log text. The UILog_Debug panel test
 * watches Server.Hits for its calls to the server and also checks the flags, the fake boxes,
 * stores, items, tasks and feedback it adds, and the media screens it starts. The last two tests
 * cover the video and audio test players, the panel scale animation, and the loading bar and
 * load-target texts driven by UIEventMgr events.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugToolTests : GameTest
{
    [Fact]
    public void TheConsoleShowsFiltersSavesAndCleansTheLog()
    {
        EnterLBS();
        var log = UILog.Instance;
        // The console is cleaned first so the blocks start empty. With two lines per block, the
        // third line starts a new block.
        log.OnCleanLogBTClicked();
        log.max_log_per_txt_show = 2;
        UILog.Log("first", 1);
        UILog.Log("second", null);
        // An entry joins its arguments with ", " and writes null as %null%. Within a block the
        // newest line is on top, and each line ends with a newline.
        Assert.Equal("second, %null%\nfirst, 1\n", log.log_txt_list[0].text);
        // A full block moves down; the newest line starts a new one on top.
        UILog.Log("third");
        Assert.Equal(new[] { "third", "second, %null%\nfirst, 1\n" }, log.log_txt_list.Take(2).Select(t => t.text));
        UILog.Info("gps", 31.23);
        UILog.Info("gps", 31.24);
        // Info lines go to info_txt, also newest first.
        Assert.Contains("gps, 31.24\ngps, 31.23", log.info_txt.text);

        // Setting the text alone applies the filter. The search ignores case, so "FIRST" matches
        // "first, 1" and the other blocks go blank.
        log.search_input.text = "FIRST";
        Assert.Equal("first, 1", log.log_txt_list[0].text);
        Assert.All(log.log_txt_list.Skip(1), t => Assert.Equal("", t.text));
        log.OnClearSearchBTClicked();
        // Blocks rebuilt after the search carry no trailing newline, unlike the block written live
        // before.
        Assert.Equal(new[] { "third", "second, %null%\nfirst, 1" }, log.log_txt_list.Take(2).Select(t => t.text));

        log.OnSaveLogBTClicked();
        var lines = File.ReadAllLines(Path.Combine(DataDir, "log.txt"));
        // The file lists lines oldest first, the reverse of the screen.
        Assert.Equal(new[] { "first, 1", "second, %null%", "third" }, lines.Take(3));
        // The last line in the file reports the save itself, with the path joined by "/".
        Assert.EndsWith("save log to " + DataDir + "/log.txt", lines.Last());

        log.OnAppInfoBTClicked();
        // Each dump is written into the top block.
        Assert.StartsWith($"App Info, {Application.identifier}, {Constants.api_server}, {App.Instance.version}", log.log_txt_list[0].text);
        log.OnSysInfoBTClicked();
        Assert.StartsWith("internetReachability：", log.log_txt_list[0].text);
        Assert.Contains("processorType：" + SystemInfo.processorType, string.Join("\n", log.log_txt_list.Select(t => t.text)));

        log.OnCleanLogBTClicked();
        Assert.All(log.log_txt_list, t => Assert.Equal("", t.text));
    }

    [Fact]
    public void TheDebugPanelReachesWhatItsButtonsName()
    {
        StartPlay();
        while (UIAnnouncement.Instance.gameObject.activeSelf) UIAnnouncement.Instance.OnCloseBTClicked();
        // Announcements are closed in a loop because more than one can be open. Moving POIs nearby
        // and checking their distance both need a location fix.
        WaitFor(() => Tasks.Instance.GetTasksSuccessOnce && AMapLocationHelperMono.Instance.LatestLocation != null);
        var panel = UILog_Debug.Instance;
        // Counts are taken before the calls so the wait sees them rise. getbagitems is indexed
        // directly, so it must already have been requested, while getmemberdetails may not have
        // been.
        int player_calls = Server.Hits.GetValueOrDefault("api/getmemberdetails"), bag_calls = Server.Hits["api/getbagitems"];
        panel.UpdatePlayerData();
        panel.RefreshBag();
        WaitFor(() => Server.Hits.GetValueOrDefault("api/getmemberdetails") > player_calls && Server.Hits["api/getbagitems"] > bag_calls);

        TeachData.Instance.FirstTimeRunLBS = false;
        panel.ClearTeachFlag();
        Assert.True(TeachData.Instance.FirstTimeRunLBS);
        Announcement.Instance.DontPopAnnouncementToday = true;
        panel.ClearAnnouncementFlag();
        Assert.False(Announcement.Instance.DontPopAnnouncementToday);

        int boxes = Boxes.Instance.boxes.List.Count, tenants = Tenants.Instance.tenants.List.Count;
        panel.CreRandomBox(3);
        panel.CreRandomTenant(2);
        Assert.Equal(boxes + 3, Boxes.Instance.boxes.List.Count);
        Assert.Equal(tenants + 2, Tenants.Instance.tenants.List.Count);
        panel.DebugMoveAllPoiToNearby(50);
        var here = AMapLocationHelperMono.Instance.LatestLocation;
        // POIs are moved to within 50 m of the fix, and the check allows 51 m.
        Assert.All(LBSPois.Instance.datas.List, p => Assert.True(AMapLocationHelper.CalcLatLngDistance(here.latitude, here.longitude, p.Latitude, p.Longitude) <= 51));

        int items = Bag.Instance.items.Count, tasks = Tasks.Instance.task_list.Count, feedback = FeedBack.Instance.datas.Count;
        panel.DebugTestBagItem();
        panel.DebugCreTestTasks();
        panel.DebugTestFeedBack();
        // Each debug call adds a fixed number: 5 items, 4 tasks and 5 feedback entries.
        Assert.Equal(items + 5, Bag.Instance.items.Count);
        Assert.Equal(tasks + 4, Tasks.Instance.task_list.Count);
        Assert.Equal(feedback + 5, FeedBack.Instance.datas.Count);

        // The running fake task's chapter counts as reached.
        var running = Tasks.Instance.task_list.First(t => t.debug && t.state == TaskState.OnTheWay);
        CurTask.Instance.ActiveTask(running.id, "test");
        panel.FinishCurSubTask();
        Assert.Equal(int.MaxValue, running.GetCurSubTask().ats_distance);
        // The task is released with the same tag it was activated with.
        CurTask.Instance.UnActiveTask(running.id, "test");

        panel.TriggerEventChoice();
        // The event choice screen starts running some frames later, hence the wait.
        WaitFor(() => UIEventTrigger.Instance.IsRun());

        panel.BgMusicTest(2);
        // Choice 2 loads an mp3 address, and -1 stops the music.
        Assert.EndsWith(".mp3", Sound.Instance.web_bg_music.player.url);
        panel.BgMusicTest(-1);
        Assert.False(Sound.Instance.web_bg_music.player.isPlaying);
        panel.TestBT();
        Assert.True(UIVideoTest.Instance.content.activeSelf);

        // A new test code logs in as a new player.
        int user = Player.Instance.user_id;
        panel.SetRandomLoginTestCode();
        panel.ReturnToLogin();
        // The wait needs a nonzero id that differs from the old one, so it ends only once the new
        // login has set the player.
        WaitFor(() => Player.Instance.user_id != 0 && Player.Instance.user_id != user);
    }

    [Fact]
    public void TheVideoAndAudioTestScreenDrivesThePlayers()
    {
        EnterLBS();
        var v = UIVideoTest.Instance;
        v.ShowHide();
        Assert.True(v.content.activeSelf);
        v.Play();
        // The media player moves from play to pause, stop and then unload, which leaves it not
        // ready.
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, v.mpc.GetCurrentState());
        v.OnResize();
        // After resizing, the picture's y scale is 720 / 1280 = 0.5625, checked to 3 decimals.
        Assert.Equal(720f / 1280f, v.rawimg.rectTransform.localScale.y, 3);
        v.Pause();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, v.mpc.GetCurrentState());
        v.Stop();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED, v.mpc.GetCurrentState());
        v.Unload();
        Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY, v.mpc.GetCurrentState());

        v.AS_OnToggleURL2(true);
        v.AS_OnToggleURL1(false);
        // After URL 2 is switched on and URL 1 off, both the stream player and the download player
        // take URL 2's text.
        Assert.Equal(v.toggle_url2.text, v.audio_stream.url);
        Assert.Equal(v.toggle_url2.text, v.audio_stream_download.url);
        v.AS_Play();
        Assert.True(v.audio_stream.isPlaying);
        v.AS_Pause();
        Assert.True(v.audio_stream.isPaused);
        v.AS_Resume();
        Assert.False(v.audio_stream.isPaused);
        v.AS_Stop();
        Assert.False(v.audio_stream.isPlaying);
        v.AS_UseAudioStreamDownload();
        v.AS_Play();
        // After switching to the download player, AS_Play starts that player.
        Assert.True(v.audio_stream_download.isPlaying);
        v.Close();
        Assert.False(v.content.activeSelf);
    }

    [Fact]
    public void PanelsScaleInAndOutAndLoadingBarsFollowTheirEvents()
    {
        EnterLBS();
        var panel = (RectTransform)UIPop.Instance.transform;
        // Turning animation on makes Show drop the scale to zero at once and grow it to one over
        // frames. Hide shrinks the panel back to zero and then calls the callback.
        UIAnimationMgr.Instance.anim = true;
        UIAnimationMgr.Instance.Show(panel);
        Assert.Equal(Vector3.zero, panel.localScale);
        WaitFor(() => panel.localScale == Vector3.one);
        bool hidden = false;
        UIAnimationMgr.Instance.Hide(panel, () => hidden = true);
        WaitFor(() => hidden);
        Assert.Equal(Vector3.zero, panel.localScale);

        var slider = UnityEngine.Object.FindObjectOfType<UIDownloadSlider>();
        UIEventMgr.Pool.Fire(UIEventType.ShowUILoading);
        UIEventMgr.Pool.Fire(UIEventType.UpdateUIDownloadSliderArgs, null, new UpdateUIDownloadSliderArgs("", 0.5f));
        WaitFor(() => slider.image.fillAmount == 0.5f);
        // The plain update moves the bar over frames, while the _2 update sets the new value at
        // once: 80% with no wait.
        Assert.Equal("50%", slider.text_value.text);
        UIEventMgr.Pool.Fire(UIEventType.UpdateUIDownloadSliderArgs_2, null, new UpdateUIDownloadSliderArgs("", 0.8f));
        Assert.Equal("80%", slider.text_value.text);

        // A second loading starts from 0 %, not from the last target.
        UIEventMgr.Pool.Fire(UIEventType.ShowUILoading);
        // A new loading resets the text to 0% in the same call.
        Assert.Equal("0%", slider.text_value.text);
        UIEventMgr.Pool.Fire(UIEventType.UpdateUIDownloadSliderArgs, null, new UpdateUIDownloadSliderArgs("", 0.3f));
        var shown = new List<int>();
        // Every frame's percentage is sampled, and all of them lie between 0 and 30, so the bar
        // climbed from 0 and did not run down from 80.
        WaitFor(() => { shown.Add(int.Parse(slider.text_value.text.TrimEnd('%'))); return slider.image.fillAmount == 0.3f; });
        Assert.All(shown, p => Assert.InRange(p, 0, 30));
        Assert.Equal("30%", slider.text_value.text);
        // A direct update below the last target is where the next queued step starts.
        UIEventMgr.Pool.Fire(UIEventType.UpdateUIDownloadSliderArgs_2, null, new UpdateUIDownloadSliderArgs("", 0.1f));
        UIEventMgr.Pool.Fire(UIEventType.UpdateUIDownloadSliderArgs, null, new UpdateUIDownloadSliderArgs("", 0.2f));
        WaitFor(() => slider.image.fillAmount == 0.2f);

        var target = UnityEngine.Object.FindObjectOfType<UIUpdateLoadTarget>(true);
        // Three of 12 targets left gives (12 − 3) / 12 = 75%, and none left gives 100%, after
        // which the target hides itself.
        UIEventMgr.Pool.Fire(UIEventType.UpdateUILoadTarget, null, new UIUpdateLoadTargetArgs(3, 12));
        Assert.True(target.gameObject.activeSelf);
        Assert.Equal("正在加载识别图75%", target.text.text);
        UIEventMgr.Pool.Fire(UIEventType.UpdateUILoadTarget, null, new UIUpdateLoadTargetArgs(0, 12));
        Assert.Equal("正在加载识别图100%", target.text.text);
        WaitFor(() => !target.gameObject.activeSelf);
    }
}
