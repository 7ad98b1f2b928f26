/*
 * Plain data for one event and its answer choices, read and updated by the event panels; a static
 * table maps each EventKind to the display name used in log lines.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class Event
{
    public bool debug;
    public bool chapter_event;
    public int task_id;
    public int ae_atsid;
    public string ae_video_url;
    public string ae_audio_url;
    public List<ChoiceData> ae_options;
    public string ae_answer;
    public string ae_background_pic;

    public int id;
    public EventKind ae_type;
    public string ae_name;
    public string ae_pic;
    public int joining;
    public int ae_distance;
    public EventQuestion question;
    public List<EventPrize> prize;

    /// <summary>
    /// Only Activity events have a target point, looked up in LBSPois by the question's aeq_sid;
    /// every other kind gets null.
    /// </summary>
    public LBSPoi GetTargetPoi()
    {
        if (ae_type == EventKind.Activity)
        {
            return LBSPois.Instance.GetPoi(question.aeq_sid);
        }
        return null;
    }


    public static Dictionary<EventKind, string> eventkind_name = new Dictionary<EventKind, string>()
    {
        {EventKind.Activity, "活动"},
        {EventKind.Card, "卡牌"},
        {EventKind.FingerGuess, "猜拳"},
        {EventKind.Choice, "选择题"},
        {EventKind.GuessBig, "猜大小"},
        {EventKind.Dice, "掷色子"},
    };
}

public class ChoiceData
{
    public string text;
    public string pic;
    public int type;
    public string number;
}
