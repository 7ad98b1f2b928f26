/*
 * Fills one mission card from a Task and switches its buttons by the task's state. Show works out
 * whether the call re-shows the same task, Refresh writes every label, tag icon and button, and
 * UpdateCountDown adds a deadline line for running or timed-out tasks. The intro text is set
 * twice: once in a fixed-height copy for display and once in an auto-height copy that Update
 * measures later to decide whether the expand button appears. Start and restart join the task
 * through Tasks before opening the chapter view, while continue opens it directly.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  剧本列表界面某个剧本展示item
/// </summary>
public class UIMissionItem : MonoBehaviour
{
    //----------------------------------------------------------
    // 剧本完成时限背景图
    public Sprite max_time_bg_orange; // 进行中或超时的
    public Sprite max_time_bg_blue; // 还没有开始的
    public Sprite max_time_bg_gray; // 完成的
    //----------------------------------------------------------
    public WebPic logo_pic;
    public Text name_txt;
    public Image max_time_bg;
    public Text max_time_txt;
    public Text count_down_txt;
    public Text finish_num;
    public Text fail_num;
    public Text min_time; // 最短时长
    public Image[] tags;
    public Sprite tag_movie;
    public Sprite tag_music;
    public Sprite tag_voice;
    public Text intro_txt;
    public LayoutElement intro_txt_layout;
    public Text intro_txt_auto_height;
    public Button exp_button;
    public Button unexp_button;
    public Button start_button;
    public Button continue_button;
    public Button restart_button;
    public Button replay_button;
    //----------------------------------------------------------
    private float intro_txt_def_height;
    /// <summary>
    /// Refresh sets this for a newly shown task and Update clears it after one measurement, so the
    /// expand buttons are chosen once per new task.
    /// </summary>
    private bool check_intro_txt_len_once;
    //----------------------------------------------------------

    public int task_id { get; private set; }

    //----------------------------------------------------------
    private void Awake()
    {
        intro_txt_def_height = intro_txt_layout.minHeight;

        // -1 marks a card that has not shown any task yet, so its first Show is never treated as
        // an update.
        this.task_id = -1;
    }

    //----------------------------------------------------------
    private void Update()
    {
        //----------------------------------------------------------
        // 修正展开按钮刷新问题
        if (this.gameObject.activeInHierarchy && this.check_intro_txt_len_once)
        {
            // The auto-height copy must be more than 10 units taller than the collapsed height for
            // the expand button to show. For example, with a collapsed height of 60, a height of
            // 75 shows the button and 68 does not. Otherwise both buttons stay hidden.
            if (this.intro_txt_auto_height.rectTransform.rect.height > this.intro_txt_def_height + 10)
            {
                this.exp_button.gameObject.SetActive(true);
                this.unexp_button.gameObject.SetActive(false);
            }
            else
            {
                this.exp_button.gameObject.SetActive(false);
                this.unexp_button.gameObject.SetActive(false);
            }
            this.check_intro_txt_len_once = false;
        }
    }

    //----------------------------------------------------------
    public void Show(Task t)
    {
        // This is true only when the card is already active and showing the same task id. In that
        // case Refresh keeps the current expanded or collapsed intro instead of collapsing it.
        bool is_update = this.gameObject.activeSelf && this.task_id == t.id;

        this.gameObject.SetActive(true);

        this.task_id = t.id;

        Refresh(t, is_update);
    }

    //----------------------------------------------------------
    private void Refresh(Task t, bool is_update)
    {
        this.logo_pic.SetPicUrl(t.at_pic);
        //----------------------------------------------------------
        this.name_txt.text = t.at_name;
        //----------------------------------------------------------
        this.finish_num.text = $"完成：{t.at_completedcounts:0}次";
        this.fail_num.text = $"失败：{t.at_failcounts:0}次";
        // Zero means no recorded time and shows dashes. Otherwise the value is multiplied by 60
        // because time_str takes seconds; for example, 90 becomes 5400 seconds and shows as
        // 01:30:00.
        this.min_time.text = t.at_minimum == 0 ? $"最短用时: --:--:--" : $"最短用时: {time_str(t.at_minimum * 60)}";
        //----------------------------------------------------------
        var i = 0;
        // at_media is a comma-separated list. "0", "1" and "2" map to the voice, music and movie
        // icons, filling tag slots from the first one. i advances only on those three values.
        t.at_media.Split(',').ForEach(c => 
        {
            this.tags[i].gameObject.SetActive(true);
            if (c == "0")
            {
                this.tags[i++].sprite = this.tag_voice;
            }
            else if (c == "1")
            {
                this.tags[i++].sprite = this.tag_music;
            }
            else if (c == "2")
            {
                this.tags[i++].sprite = this.tag_movie;
            }
        });
        // Slots left over after the media entries are hidden, so a task with fewer media than the
        // previously shown one leaves no stale icons.
        while (i < this.tags.Length)
        {
            this.tags[i].gameObject.SetActive(false);
            i++;
        }
        //----------------------------------------------------------
        this.intro_txt.text = t.at_info;
        this.intro_txt_auto_height.text = t.at_info;
        // For a new task, the intro collapses and the measurement is deferred to Update, which
        // reads the auto-height copy's rect after the new string has been set.
        if (!is_update)
        {
            this.intro_txt_layout.preferredHeight = this.intro_txt_def_height;
            this.check_intro_txt_len_once = true;
        }
        //----------------------------------------------------------
        this.max_time_txt.text = t.at_hours == 0 ? $"剧本完成时限: --:--:--" : $"剧本完成时限: {time_str(t.at_hours * 60)}";
        //----------------------------------------------------------
        this.start_button.gameObject.SetActive(false);
        // All four action buttons start hidden and at most one is turned back on below. A state
        // other than the four listed leaves all of them hidden and the time-limit background
        // unchanged.
        this.continue_button.gameObject.SetActive(false);
        this.restart_button.gameObject.SetActive(false);
        this.replay_button.gameObject.SetActive(false);
        //----------------------------------------------------------
        if (t.state == TaskState.NotStart)
        {
            // Not started shows blue with start. In progress and timed out both use orange, with
            // continue and restart respectively. Finished uses gray with replay.
            this.max_time_bg.sprite = this.max_time_bg_blue;
            this.start_button.gameObject.SetActive(true);
        }
        else if(t.state == TaskState.OnTheWay)
        {
            this.max_time_bg.sprite = this.max_time_bg_orange;
            this.continue_button.gameObject.SetActive(true);
        }
        else if (t.state == TaskState.Finished)
        {
            this.max_time_bg.sprite = this.max_time_bg_gray;
            this.replay_button.gameObject.SetActive(true);
        }
        else if (t.state == TaskState.OutTime)
        {
            this.max_time_bg.sprite = this.max_time_bg_orange;
            this.restart_button.gameObject.SetActive(true);
        }
        //----------------------------------------------------------
        UpdateCountDown(t);
    }

    //----------------------------------------------------------
    // 转换秒为时分秒
    private string time_str(long seconds)
    {
        // This splits seconds into h:m:s. For example, 3725 gives remainder 5, hour 1 and minute
        // (3725-5-3600)/60 = 2, formatted as 01:02:05. Hours do not wrap at 24, so 90000 seconds
        // shows 25:00:00.
        long remainder = seconds % 60;
        long hour = seconds / 3600;
        long minute = (seconds - remainder - (hour * 3600)) / 60;
        return $"{hour:00}:{minute:00}:{remainder:00}";
    }

    //----------------------------------------------------------
    private void UpdateCountDown(Task t)
    {
        // The deadline line appears only for in-progress or timed-out tasks with a positive
        // at_hours. Every other case hides it.
        if (t.state == TaskState.OnTheWay || t.state == TaskState.OutTime)
        {
            if (0 < t.at_hours)
            {
                this.count_down_txt.gameObject.SetActive(true);
                this.count_down_txt.text = $"截止时间: {t.out_time_date.ToString("yyyy年MM月dd日 HH:mm:ss")}";
                return;
            }
        }
        this.count_down_txt.gameObject.SetActive(false);
    }

    //----------------------------------------------------------
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    //----------------------------------------------------------
    public void OnTypeButtonClicked()
    {

    }

    //----------------------------------------------------------
    public void OnStateButtonClicked()
    {

    }

    //----------------------------------------------------------
    public void OnExpButtonClicked()
    {
        // Expands the intro to the measured height of the auto-height copy and swaps the expand
        // button for the collapse button.
        this.intro_txt_layout.preferredHeight = this.intro_txt_auto_height.rectTransform.rect.height;
        this.exp_button.gameObject.SetActive(false);
        this.unexp_button.gameObject.SetActive(true);
    }

    //----------------------------------------------------------
    public void OnUnExpButtonClicked()
    {
        // Collapses back to the height recorded in Awake.
        this.intro_txt_layout.preferredHeight = this.intro_txt_def_height;
        this.exp_button.gameObject.SetActive(true);
        this.unexp_button.gameObject.SetActive(false);
    }

    //----------------------------------------------------------
    public void OnStartButtonClicked()
    {
        // Start and restart share one coroutine, which waits for Tasks.Instance.JoinTask before
        // OpenMissionChapter runs.
        StartCoroutine(RunStartTask());
    }

    //----------------------------------------------------------
    public void OnReStartButtonClicked()
    {
        StartCoroutine(RunStartTask());
    }

    //----------------------------------------------------------
    private System.Collections.IEnumerator RunStartTask()
    {
        //----------------------------------------------------------
        yield return Tasks.Instance.JoinTask(this.task_id);
        //----------------------------------------------------------
        OpenMissionChapter();
    }

    //----------------------------------------------------------
    public void OnContinueButtonClicked()
    {
        // Continue skips the join step and opens the chapter directly.
        OpenMissionChapter();
    }

    //----------------------------------------------------------
    private void OpenMissionChapter()
    {
        // The task is looked up again by id instead of reusing the Task passed to Show, so any
        // state change made by joining is seen. A null lookup, or any state other than OnTheWay,
        // opens nothing.
        var t = Tasks.Instance.GetTask(this.task_id);
        //----------------------------------------------------------
        if (t == null)
            return;

        if(t.state == TaskState.OnTheWay)
        {
            // 手动激活剧本, 则静默取消之前的活动剧本事件的激活.
            if (CurActivityEvent.Instance.cur_activity_id != -1)
            {
                CurActivityEvent.Instance.UnActiveEvent(CurActivityEvent.Instance.cur_activity_id, "玩家在剧本列表界面手动激活剧本, 静默取消活动事件激活");
            }
            //----------------------------------------------------------
            if (CurTask.Instance.cur_task_id != t.id)
            {
                // The current task is switched only when it differs, so reopening the active task
                // skips ActiveTask.
                CurTask.Instance.ActiveTask(t.id, "玩家在剧本列表界面手动激活剧本");
            }
            //----------------------------------------------------------
            UIMissionChapter.Instance.Show(t);
            // The chapter view is shown before the mission list is hidden.
            UIMission.Instance.Hide();
        }
    }
}
