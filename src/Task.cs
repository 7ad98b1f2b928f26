using System;
using System.Collections.Generic;

/// <summary>
/// One story task (剧本) as Tasks fills it from the server: its chapters, prizes and dates, and the
/// state worked out from them.
/// </summary>
public class Task
{
    public bool debug;
    public int id;
    public string at_name;
    public string at_pic;
    public string at_info;
    public string at_startdate;
    public string at_enddate;
    public int joining;
    /// <summary>
    /// The time limit, counted in minutes throughout the game despite its name.
    /// </summary>
    public int at_hours;
    public string start_date;
    public int at_minimum;
    public int at_completedcounts;
    public int at_failcounts;
    public string at_adpic;
    public string at_media;
    public string at_audio_url;
    public List<SubTask> subtask = new List<SubTask>();
    public List<TaskPrize> prize = new List<TaskPrize>();
    public List<TaskPrize> finish_prize = new List<TaskPrize>();
    public DateTime join_date;
    public DateTime out_time_date;
    public TaskState state;

    /// <summary>
    /// Not joined: NotStart. Joined: Finished once the last chapter is done, OutTime once the time
    /// limit (if any) has passed, else OnTheWay.
    /// </summary>
    public void CheckState(DateTime now)
    {
        SubTask last = LastSubTask();
        if (joining <= 0) {
            state = TaskState.NotStart;
        } else if (null != last && last.ats_lastchapter && last.joining > 0) {
            state = TaskState.Finished;
        } else if (at_hours > 0 && now > out_time_date) {
            state = TaskState.OutTime;
        } else {
            state = TaskState.OnTheWay;
        }
    }

    public SubTask LastSubTask()
    {
        return subtask.Count == 0 ? null : subtask[subtask.Count - 1];
    }

    /// <summary>
    /// The first chapter not done yet, or null.
    /// </summary>
    public SubTask GetCurSubTask()
    {
        return subtask.Find(st => st.joining == 0);
    }

    public LBSPoi GetCurTargetPoi()
    {
        SubTask st = GetCurSubTask();
        return null == st ? null : st.GetTargetPoi();
    }

    /// <summary>
    /// Plays the task's track, or the default music when it has none.
    /// </summary>
    public void PlayBgMusic()
    {
        Sound.Instance.PlayBgMusic(at_audio_url);
    }
}
