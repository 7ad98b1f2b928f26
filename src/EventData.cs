/*
 * Holds one event's data as public fields plus helpers: checks that a kind is supported, kind
 * display names, and, for Activity events, the target point found in Tenants by the question's
 * aeq_sid. It also defines question, option and prize records. EventPrize copies a TaskPrize and
 * exposes its picture, name and count as the PrizeItem members.
 */
using System.Collections.Generic;

public class EventData {
    public bool debug;  
    public int id;         
    public EventKind ae_type;     
    public string ae_name;    
    public string ae_pic;       
    public int joining;   
    public int ae_distance;
    public string ae_video_url;
    public string ae_audio_url;
    public int ae_somehowthetag;
    public string ae_card_copyright;
    public string ae_card_number;

    public EventQuestion question;
    public List<EventPrize> prize;

    public bool is_task_event;   
    public int task_id;       
    public int ae_atsid;     
    public string aeq_title;  
    public string aeq_pic;    
    public List<EventQuestionOption> aeq_options;

    public bool run_time_out;
    public bool interrupted;
    public string player_answer;

    public string aeq_option1;
    public string aeq_option2;
    public string aeq_option3;

    /// <summary>
    /// Supported kinds run from Activity through Choice in enum order, with Card left out.
    /// </summary>
    public static bool IsSupportedEventKind(EventKind k) {
        return !(k > EventKind.Choice || k < EventKind.Activity || k == EventKind.Card);
    }
    /// <summary>
    /// Chapter events accept kinds from FingerGuess through Choice in enum order; Card is not
    /// excluded here.
    /// </summary>
    public static bool IsSupportedEventKindByChapter(EventKind k) {
        return !(k > EventKind.Choice || k < EventKind.FingerGuess);
    }



    /// <summary>
    /// Kinds missing from the table get a fallback name instead of throwing.
    /// </summary>
    public static string EventTypeName(EventKind type) {
        return eventkind_name.ContainsKey(type) ? eventkind_name[type] : "未知";
    }
    private static Dictionary<EventKind, string> eventkind_name = new Dictionary<EventKind, string>() {
        { EventKind.Activity, "活动" },
        { EventKind.Card, "卡牌" },
        { EventKind.FingerGuess, "猜拳" },
        { EventKind.Choice, "选择题" },
        { EventKind.GuessSize, "猜大小" },
        { EventKind.DiceThrow, "掷色子" },
    };

    /// <summary>
    /// Only Activity events have a target, and they need question set to look it up.
    /// </summary>
    public LBSPoi GetTargetPoi() {
        if (EventKind.Activity == ae_type) {
            return Tenants.Instance.tenants.Get(question.aeq_sid);
        }
        return null;
    }

    public EventResultType event_result = EventResultType.None;
    public ChapterEventResultType chapter_event_result;

    public List<EventPrize> finish_prize;
}

public class EventQuestion {
    public int id;
    public string aeq_title;
    public string aeq_pic;
    public List<EventQuestionOption> aeq_options;
    public int aeq_sid;
}

public class EventQuestionOption {
    public string text;
    public string pic;
    public int type;
    public string number;
}

public static class FingerName {
    public static string Get(FingerGuess f) {
        if (FingerGuess.Stone == f) {
            return "石头";
        } else if (FingerGuess.Scissors == f) {
            return "剪刀";
        } else if (FingerGuess.Cloth == f) {
            return "布";
        } else {
            return "未知";
        }
    }
}

public class EventPrize : PrizeItem {
    public int id;
    public int aep_type;
    public string aep_name;
    public double aep_money;
    public int aep_counts;
    public string aep_pic;

    public EventPrize() {
    }
    /// <summary>
    /// Copies field by field, so a task prize can be shown wherever event prizes are expected.
    /// </summary>
    public EventPrize(TaskPrize tpr) {
        id = tpr.id;
        aep_type = tpr.atp_type;
        aep_name = tpr.atp_name;
        aep_money = tpr.atp_money;
        aep_counts = tpr.atp_counts;
        aep_pic = tpr.atp_pic;
    }

    /// <summary>
    /// These members map the event prize fields onto the PrizeItem members.
    /// </summary>
    public string icon { get { return aep_pic; } }
    public string name { get { return aep_name; } }
    public int count { get { return aep_counts; } }
}
