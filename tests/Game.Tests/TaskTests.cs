/*
 * Drives the game's task flow end to end against the seeded test server and checks the list rows,
 * the current task, music, HUD, server hits and stored task state. The helpers build on one
 * another and must run in order: PlayTasks loads the list, StartTask opens the chapters screen,
 * ReachChapter walks to the place, and ShowNextChapterEvent and ClosePrize step through the
 * trigger card, story and prize popups. Each helper waits until the next UI is active, so a test
 * can act on it at once. The singleton screens and Server.Seed and Server.Hits are shared by all
 * of them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TaskTests : GameTest
{
    /// <summary>
    /// Hidden rows are skipped, so only rows the list actually shows can match; First throws if no
    /// shown row has the id.
    /// </summary>
    static UIMissionItem Row(int task_id) { return UIMission.Instance.items.First(r => r.gameObject.activeSelf && r.task_id == task_id); }

    /// <summary>Plays with the task list loaded and no random events on the server.</summary>
    static void PlayTasks()
    {
        // The seed is cleared before Play, so the server already has an empty event list when the
        // game starts.
        Server.Seed["events"].AsArray().Clear();
        Play();
        // Every later GetTask call and list row depends on this first successful fetch.
        WaitFor(() => Tasks.Instance.GetTasksSuccessOnce);
    }

    static void StartTask(int id)
    {
        // The list must be showing for its rows to be active and found by Row.
        UIMission.Instance.Show();
        Row(id).OnStartButtonClicked();
        // Callers rely on the chapters screen being up, since ReachChapter starts from its nav
        // button.
        WaitFor(() => UIMissionChapter.Instance.gameObject.activeSelf);
    }

    /// <summary>Sets off from the chapters screen, walks to the place and taps the trigger card away.</summary>
    static void ReachChapter(double north, double east)
    {
        UIMissionChapter.Instance.OnNavButtonClicked();
        MoveTo(north, east);
        ShowNextChapterEvent();
    }

    static void ShowNextChapterEvent()
    {
        // The trigger card comes first; the story only opens after it is confirmed.
        WaitFor(() => UIEventTrigger.Instance.IsRun());
        UIEventTrigger.Instance.onOKButtonClick();
        // Waiting for the story content as well ensures its option and mini-game buttons can be
        // clicked.
        WaitFor(() => UIEventStory.Instance.IsRun() && UIEventStory.Instance.content.activeSelf);
    }

    static void ClosePrize()
    {
        // The popup is shown after a round trip, so it is awaited before it is dismissed.
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        UIPopPrize.Instance.OnOKButtonClicked();
    }

    [Fact]
    public void TheListShowsEachTask()
    {
        PlayTasks();
        UIMission.Instance.Show();
        // The seed holds two tasks, 801 and 802.
        Assert.Equal(2, UIMission.Instance.items.Count(r => r.gameObject.activeSelf));
        var row = Row(801);
        Assert.Equal("街区寻宝记", row.name_txt.text);
        Assert.EndsWith("task801_200x200.png", row.logo_pic.pic_url);
        Assert.Equal("完成：0次", row.finish_num.text);
        Assert.Equal("失败：0次", row.fail_num.text);
        Assert.Equal("最短用时: 00:45:00", row.min_time.text);
        // Task 801 has no time limit, so dashes replace a time; 802 below shows its 00:30:00
        // limit.
        Assert.Equal("剧本完成时限: --:--:--", row.max_time_txt.text);
        // Tags fill from index 0 with the row's sprite for each feature, and unused slots are
        // hidden.
        Assert.Same(row.tag_voice, row.tags[0].sprite);
        Assert.Same(row.tag_music, row.tags[1].sprite);
        Assert.False(row.tags[2].gameObject.activeSelf);
        Assert.True(row.start_button.gameObject.activeSelf);
        Assert.False(row.count_down_txt.gameObject.activeSelf);
        // The long intro gets the expand button, which opens it to its full height and back; the
        // short one gets none. One of the two rows is a clone of the template.
        Frames(1);
        // A frame must pass first so the intro text is laid out before the expand button is
        // chosen.
        Assert.False(Row(802).exp_button.gameObject.activeSelf);
        Assert.True(row.exp_button.gameObject.activeSelf);
        row.OnExpButtonClicked();
        Assert.Equal(row.intro_txt_auto_height.rectTransform.rect.height, row.intro_txt_layout.preferredHeight);
        row.OnUnExpButtonClicked();
        // The collapsed intro is 40 units high.
        Assert.Equal(40, row.intro_txt_layout.preferredHeight);
        var limited = Row(802);
        Assert.Equal("剧本完成时限: 00:30:00", limited.max_time_txt.text);
        Assert.Same(limited.tag_movie, limited.tags[0].sprite);
        Assert.False(limited.tags[1].gameObject.activeSelf);
    }

    [Fact]
    public void StartingATaskMakesItCurrentAndShowsItsChapters()
    {
        PlayTasks();
        StartTask(801);
        // Starting a task hides the list.
        Assert.False(UIMission.Instance.gameObject.activeSelf);
        Assert.Equal(801, CurTask.Instance.cur_task_id);
        Assert.Equal(TaskState.OnTheWay, Tasks.Instance.GetTask(801).state);
        Assert.True(Sound.Instance.is_play_web_bg_music);
        // The task's background music is streamed from its own URL.
        Assert.EndsWith("audio/task801.mp3", Sound.Instance.web_bg_music.player.url);
        Assert.Equal("街区寻宝记", UIHudMission.Instance.cur_task_name.text);
        var chapters = UIMissionChapter.Instance;
        Assert.Equal("咖啡店", chapters.cur_place.text);
        // The list offers to continue the running task, back to its chapters.
        chapters.OnCloseButtonClicked();
        UIMission.Instance.Show();
        Assert.True(Row(801).continue_button.gameObject.activeSelf);
        Row(801).OnContinueButtonClicked();
        Assert.True(chapters.gameObject.activeSelf);
        Assert.True(chapters.nav_button.gameObject.activeSelf);
        chapters.OnNavButtonClicked();
        // Navigation sets the task state to Nav and makes the chapter's place the current point of
        // interest.
        Assert.Equal(CurTaskState.Nav, CurTask.Instance.cur_task_state);
        Assert.Equal("咖啡店", LBSPoiManager.Instance.current_poi.Name);
    }

    [Fact]
    public void AChapterPlaysItsEventsThenTheNextChapterShows()
    {
        PlayTasks();
        StartTask(801);
        // Not there yet: no chapter event is asked for.
        UIMissionChapter.Instance.OnNavButtonClicked();
        // Ten frames give any request time to be sent, so its absence below is meaningful.
        Frames(10);
        Assert.False(Server.Hits.ContainsKey("api/artaskevent_v2"));
        ReachChapter(-40, 0);
        var story = UIEventStory.Instance;
        Assert.Equal("咖啡店的招牌饮品是？", story.story.text);
        // Option 1 is the answer the seeded event rewards with the prize checked below.
        story.OnOptButtonClick(1);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("藏宝图碎片A x 1", UIPopPrize.Instance.items[0].text.text);
        UIPopPrize.Instance.OnOKButtonClicked();
        // The server's next event is the dice duel, in the same chapter.
        ShowNextChapterEvent();
        // The task stays in the chapter-event state between events of one chapter.
        Assert.Equal(CurTaskState.ChapteEvent, CurTask.Instance.cur_task_state);
        story.OnMiniGameBTClick();
        WaitFor(() => UIEventDiceThrow.Instance.IsRun());
        UIEventDiceThrow.Instance.OnPlayerDiceClick();
        ClosePrize();
        // Once the dice duel ends, the chapter is done, and the chapters screen returns showing
        // the next one.
        WaitFor(() => UIMissionChapter.Instance.gameObject.activeSelf);
        Assert.Equal("书店", UIMissionChapter.Instance.cur_place.text);
        Assert.Equal(812, Tasks.Instance.GetTask(801).GetCurSubTask().id);
        // Chapter 812 is now current, and the task is idle again until the player navigates.
        Assert.Equal(CurTaskState.Idle, CurTask.Instance.cur_task_state);
    }

    [Fact]
    public void TheLastChapterFinishesTheStoryWithItsPrize()
    {
        PlayTasks();
        StartTask(802);
        ReachChapter(0, -80);
        UIEventStory.Instance.OnOptButtonClick(1);
        // This closes the event's own prize; the story-completion prize opens next in the same
        // popup, so its title tells the two apart.
        ClosePrize();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf && UIPopPrize.Instance.title.text == "你完成了剧本，获得以下奖励：");
        Assert.Equal("一级钥匙 x 1", UIPopPrize.Instance.items[0].text.text);
        Assert.True(UIMissionChapter.Instance.gameObject.activeSelf);
        // With no chapter left, there is nowhere to navigate.
        Assert.False(UIMissionChapter.Instance.nav_button.gameObject.activeSelf);
        var t = Tasks.Instance.GetTask(802);
        Assert.Equal(TaskState.Finished, t.state);
        UIMission.Instance.Show();
        Assert.Equal("完成：1次", Row(802).finish_num.text);
        // A finished task counts one completion and offers replay instead of start.
        Assert.True(Row(802).replay_button.gameObject.activeSelf);
    }

    [Fact]
    public void ClosingAChapterEventGivesTheTaskUp()
    {
        PlayTasks();
        StartTask(801);
        ReachChapter(-40, 0);
        UIEventStory.Instance.OnCloseBTClick();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("你中断了剧本事件，要继续请重新激活剧本！", UIPop.Instance.msg_text.text);
        UIPop.Instance.OnOKButtonClicked();
        // Confirming the message drops the current task, which is shown by an id of -1.
        WaitFor(() => CurTask.Instance.cur_task_id == -1);
        Assert.False(Sound.Instance.is_play_web_bg_music);
        Assert.False(UIHudMission.Instance.cur_task.activeSelf);
        // Giving up reports no completion to the server.
        Assert.False(Server.Hits.ContainsKey("api/artaskeventcompleted_v2"));
    }

    [Fact]
    public void ATaskPastItsLimitRunsOutAndCanStartAgain()
    {
        PlayTasks();
        StartTask(802);
        // The start time is moved back one hour on the server, past task 802's 30 minute limit.
        Server.Account(Player.Instance.user_id)["_tasks"]["802"]["start_date"] = DateTime.Now.AddHours(-1).ToString("yyyy/MM/dd HH:mm");
        // The list is fetched again so the client sees the changed start time.
        Tasks.Instance.UpdateTaskList(false);
        WaitFor(() => Tasks.Instance.GetTask(802).state == TaskState.OutTime);
        UIMission.Instance.Show();
        var row = Row(802);
        Assert.True(row.restart_button.gameObject.activeSelf);
        Assert.True(row.count_down_txt.gameObject.activeSelf);
        Assert.StartsWith("截止时间: ", row.count_down_txt.text);
        row.OnReStartButtonClicked();
        WaitFor(() => Tasks.Instance.GetTask(802).state == TaskState.OnTheWay && UIMissionChapter.Instance.gameObject.activeSelf);
        // Restarting an overdue task counts it as one failure.
        Assert.Equal(1, Tasks.Instance.GetTask(802).at_failcounts);
    }
}
