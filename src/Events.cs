/*
 * Runs the player's random location-based events. It loads a poll interval and the stored event
 * list from the server, then polls with the latest location for newly triggered events and shows
 * queued events one at a time through a chain of UIs. Two coroutines share state. The check loop
 * appends parsed events to new_events. The trigger loop moves one of them into current_new_event,
 * and while that field is set, polling, activity finishing and forced-offline are all held back.
 * Chapter events enter the same queue, take priority, and report results to CurTask instead of
 * being stored. Debug events skip the network and get simulated results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using LitJson;
using System.Linq;

//游戏随机事件管理
public class Events : DataManager<Events, EventDataChangedParam>
{
    /// <summary>
    /// Seconds between server polls. The check loop reads it on every iteration, so a value changed
    /// by RunGetEventInterval takes effect on the next wait.
    /// </summary>
    [Header("定时检查触发事件(秒)")]
    public int checkTriggerEventInterval = 60;

    /// <summary>
    /// Stored events, keyed by id. The list order is the display order kept by SortList4Display.
    /// RunUpdateEventList replaces the contents, and the trigger loop adds each normal or activity
    /// event after it has been shown.
    /// </summary>
    public ListDict<int, EventData> events;
    /// <summary>
    /// Queue of events waiting to be shown. The check loop, DebugTriggerNewEvent and
    /// AddChapterEvent append to it, and RunTriggerNewEventLoop removes one entry at a time.
    /// </summary>
    public List<EventData> new_events;
    /// <summary>
    /// Read only by CreTestEvent. A value other than 1 or 2 leaves both media URLs empty, the same
    /// as 0.
    /// </summary>
    public static int debug_cre_test_event_pic_audio_video = 0;   //0-什么都没有, 1-音频, 2-视频
    /// <summary>
    /// Kind used by CreTestTaskEvent. If this kind is not supported for chapters, no test chapter
    /// event is created and callers get null.
    /// </summary>
    public EventKind debug_create_test_task_event_type = EventKind.Choice;
    /// <summary>
    /// A non-null handle here means both loops are running. Start and stop test only this field for
    /// the pair.
    /// </summary>
    private Coroutine cor_check_loop = null;
    private Coroutine cor_trigger_loop = null;
    /// <summary>
    /// Event the trigger loop is presenting right now, or null when it is idle.
    /// </summary>
    private EventData current_new_event = null;
    /// <summary>
    /// Static and post-incremented by CreTestEvent, so test ids are unique across all test events
    /// in the process.
    /// </summary>
    private static int test_event_id_counter = 2000000000;

    /// <summary>
    /// The two Once flags stay true after the first request that reaches the server, until ReSet.
    /// The plain flags drop to false whenever a new request starts.
    /// </summary>
    public bool GetEventIntervalSuccessOnce { get; private set; }
    public bool GetEventIntervalSuccess { get; private set; }
    public bool GetEventListSuccessOnce { get; private set; }
    public bool GetEventListSuccess { get; private set; }

    protected override void Awake()
    {
        // The base setup runs before ReSet, so the collections exist before any other code on this
        // object uses them.
        base.Awake();
        ReSet();
    }

    /// <summary>
    /// Clears all four flags and swaps in new empty collections, dropping any queued events. It
    /// does not stop the running loops or clear current_new_event.
    /// </summary>
    public void ReSet()
    {
        GetEventIntervalSuccessOnce = false;
        GetEventIntervalSuccess = false;
        GetEventListSuccessOnce = false;
        GetEventListSuccess = false;
        events = new ListDict<int, EventData>();
        new_events = new List<EventData>();
    }

    private void SortList4Display()
    {
        // Puts activity events with joining == 0 at the front. Every other pair compares as equal.
        // List.Sort is not a stable sort, so items within the same group may change their relative
        // order.
        events.List.Sort((EventData a, EventData b) =>
        {
            // Example: [Choice, Activity(joining 1), Activity(joining 0)] sorts with
            // Activity(joining 0) first. The other two count as equal to each other.
            if (a.ae_type == EventKind.Activity && a.joining == 0)
            {
                if (!(b.ae_type == EventKind.Activity && b.joining == 0))
                    return -1;
            }
            else
            {
                if (b.ae_type == EventKind.Activity && b.joining == 0)
                {
                    if (!(a.ae_type == EventKind.Activity && a.joining == 0))
                        return 1;
                }
            }
            return 0;
        });
    }

    public EventData GetEvent(int event_id)
    {
        // Returns null for an id that is not stored, so callers must check before use.
        if (events.ContainsKey(event_id))
            return events.Get(event_id);
        else
            return null;
    }

    //定时获取事件触发间隔
    public Coroutine GetEventInterval(bool pop_error)
    {
        // Returns the Coroutine so a caller can yield on it and then read GetEventIntervalSuccess.
        return StartCoroutine(RunGetEventInterval(pop_error));
    }

    IEnumerator RunGetEventInterval(bool pop_error)
    {
        // Cleared first so anyone waiting sees false while the request is in flight.
        GetEventIntervalSuccess = false;
        WaitWebAPI api = new WaitWebAPI("GetEventInterval", Constants.api_geteventinterval, true);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();
        if (api.success)
        {
            if (api.code == 1000)
            {
                // The current value is the fallback, so a missing "value" key keeps the old
                // interval.
                checkTriggerEventInterval = api.data.GetInt("value", checkTriggerEventInterval);
                UILog.Log("获取事件检查间隔成功", checkTriggerEventInterval);
                // Lower bound of 30 seconds. A server value of 10 becomes 30, while 45 stays 45.
                if (checkTriggerEventInterval < 30)
                {
                    checkTriggerEventInterval = 30;
                    UILog.Log("服务器设置的事件检查间隔过小, 强制设置为: " + checkTriggerEventInterval);
                }
            }
            else
            {
                UILog.Log("获取事件检查间隔失败", api.msg, api.code);
            }
            // Set whenever the request reached the server, even when the code was not 1000. A
            // server-side refusal therefore still counts as finished for callers.
            GetEventIntervalSuccessOnce = true;
            GetEventIntervalSuccess = true;
        }
        else
        {
            UILog.Log("获取事件检查间隔出错", api.error);
            // The popup appears only for transport errors. Server error codes are only logged.
            if (pop_error)
            {
                App.PopOK("获取事件检查间隔出错：" + api.error);
            }
        }
    }

    //业务界面初始化时获取历史未完成事件列表
    public Coroutine UpdateEventList(bool pop_error)
    {
        // Returns the Coroutine so a caller can wait for the list, then check GetEventListSuccess.
        return StartCoroutine(RunUpdateEventList(pop_error));
    }

    IEnumerator RunUpdateEventList(bool pop_error)
    {
        GetEventListSuccess = false;
        WaitWebAPI api = new WaitWebAPI("UpdateEventList", Constants.api_geteventlist, true);
        api.AddField("userid", Player.Instance.user_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();
        if (api.success)
        {
            // Both codes are parsed as a list of events.
            if (api.code == 1000 || api.code == 1013)
            {
                // Cleared before refilling, so the stored list is replaced, never merged.
                events.Clear();
                int valid_cnt = 0;
                for (int i = 0; i < api.data.Count; i++)
                {
                    JsonData childjsd = api.data[i];
                    EventData e = Json2Event(childjsd);
                    // Unsupported or malformed entries are skipped. Example: 5 entries with one
                    // unsupported type logs "4/5".
                    if (e == null)
                        continue;
                    events.Add(e, e.id);
                    valid_cnt++;
                }

                //暂时不知道活动事件第二次参加会如何, 加个排列吧
                SortList4Display();
                UILog.Log("获取事件列表成功", string.Format("有效数据{0}/{1}个", valid_cnt, api.data.Count));

                GetEventListSuccessOnce = true;
                GetEventListSuccess = true;
                // Listeners get UpdateList only after a successful parse.
                EventDataChangedParam change_param = new EventDataChangedParam();
                change_param.ev = EventDataChangedEv.UpdateList;
                TriggerDataChanged(change_param);
            }
            else
            {
                UILog.Log("获取事件列表失败", api.msg, api.code);
                // A server error code still sets both flags, but it leaves events untouched and
                // sends no change notice.
                GetEventListSuccessOnce = true;
                GetEventListSuccess = true;
            }
        }
        else
        {
            UILog.Log("获取事件列表出错", api.error);
            if (pop_error)
            {
                App.PopOK("获取事件列表出错：" + api.error);
            }
        }
    }

    /// <summary>
    /// Builds an EventData from one server entry. It returns null when the kind is unsupported or
    /// the question field cannot be read, and both callers skip a null.
    /// </summary>
    EventData Json2Event(JsonData childjsd)
    {
        EventData e = new EventData();
        e.id = childjsd["id"].AsInt();
        e.ae_type = (EventKind)(childjsd["ae_type"].AsInt());
        if (!EventData.IsSupportedEventKind(e.ae_type))
        {
            UILog.Log("遇到不支持的事件类型", "id", e.id, "ae_type", e.ae_type);
            return null;
        }
        e.ae_name = childjsd.GetString("ae_name", string.Empty);
        e.ae_pic = childjsd.GetString("ae_pic", string.Empty);
        e.joining = childjsd["joining"].AsInt();
        e.ae_video_url = childjsd.GetString("ae_video_url", string.Empty);
        e.ae_audio_url = childjsd.GetString("ae_audio_url", string.Empty);
        e.ae_somehowthetag = childjsd["ae_somehowthetag"].AsInt();
        e.ae_card_copyright = childjsd.GetString("ae_card_copyright", string.Empty);
        e.ae_card_number = childjsd.GetString("ae_card_number", string.Empty);
        e.ae_distance = childjsd.GetInt("ae_distance", 0);

        //事件数据@question
        JsonData questionJSD = childjsd.TryChildStr2Array("question");
        // Without a usable question the whole event is dropped, not just the question.
        if (questionJSD == null)
        {
            UILog.Log("遇到非法事件数据", "question字段数据异常", "id", e.id, "ae_name", e.ae_name);
            return null;
        }
        e.question = new EventQuestion();
        // Only the first question element is read. Any others are ignored.
        JsonData questionItem = questionJSD[0];
        e.question.id = questionItem["id"].AsInt();
        e.question.aeq_title = questionItem.GetString("aeq_title", string.Empty);
        e.question.aeq_pic = questionItem.GetString("aeq_pic", string.Empty);
        if (e.ae_type == EventKind.Choice)
        {
            //选择类型特有选项
            JsonData optionJSD = questionItem.TryChildStr2Array("aeq_options");
            e.question.aeq_options = new List<EventQuestionOption>();
            if (optionJSD != null)
            {
                optionJSD.ForEach((jd) =>
                {
                    EventQuestionOption o = new EventQuestionOption();
                    o.text = jd["text"].AsString();
                    o.pic = jd["pic"].AsString();
                    e.question.aeq_options.Add(o);
                });
            }
            // If options are absent or empty, one placeholder option is added, so a Choice event
            // always has at least one option.
            if (e.question.aeq_options.Count < 1)
            {
                e.question.aeq_options.Add(new EventQuestionOption()
                {
                    text = "选项数据缺失",
                    pic = string.Empty
                });
            }
        }
        if (e.ae_type == EventKind.Activity)
        {
            // aeq_sid is read only for activity events, with 0 when missing.
            e.question.aeq_sid = questionItem.GetInt("aeq_sid", 0);
        }

        //事件奖励@prize
        JsonData prizeJSD = childjsd.TryChildStr2Array("prize");
        // prize is always a list, possibly empty, even when the field is absent.
        e.prize = new List<EventPrize>();
        if (prizeJSD != null)
        {
            prizeJSD.ForEach((jsd) =>
            {
                EventPrize p = new EventPrize();
                p.id = jsd["id"].AsInt();
                p.aep_type = jsd["aep_type"].AsInt();
                p.aep_name = jsd["aep_name"].AsString();
                p.aep_money = jsd["aep_money"].AsDouble();
                p.aep_counts = jsd["aep_counts"].AsInt();
                p.aep_pic = jsd["aep_pic"].AsString();
                e.prize.Add(p);
            });
        }
        return e;
    }

    private void FillTestEvent()
    {
        // Kinds 0 to 5 except 1, each with one unfinished and one finished copy: 5 kinds × 2 = 10
        // events added to events.
        Enumerable.Range(0, 6).ToList().ForEach((kd) =>
        {
            if (kd != 1)
            {
                EventData fake = CreTestEvent((EventKind)kd, false);
                EventData finish = CreTestEvent((EventKind)kd, true);
                events.Add(fake, fake.id);
                events.Add(finish, finish.id);
            }
        });
    }

    /// <summary>
    /// Builds a debug event with random content. Setting debug = true makes RunFinishEvent use
    /// SimulateFinishEvent instead of the network.
    /// </summary>
    public EventData CreTestEvent(EventKind kd, bool finished)
    {
        EventData e = new EventData();

        //basedata@
        e.debug = true;
        // Post-increment, so the question id assigned below is this event's id plus one. Example:
        // counter 2000000000 gives e.id 2000000000 and question.id 2000000001.
        e.id = test_event_id_counter++;
        e.ae_type = kd;
        e.ae_name = EventData.EventTypeName(e.ae_type) + e.id;
        e.ae_pic = UnityEngine.Random.Range(0, 2) == 0 ? string.Empty : "https://img.cityplay.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png";
        e.joining = finished ? 1 : 0;
        // Range(50, 100) with int arguments excludes the upper bound, so activity distances fall
        // between 50 and 99. Other kinds get 0.
        e.ae_distance = e.ae_type == EventKind.Activity ? UnityEngine.Random.Range(50, 100) : 0;
        e.ae_video_url = string.Empty;
        e.ae_audio_url = string.Empty;
        // Gives 1 or 2.
        e.ae_somehowthetag = UnityEngine.Random.Range(1, 3);
        // Each of these two fields is empty with a 1-in-3 chance.
        e.ae_card_copyright = UnityEngine.Random.Range(0, 3) == 0 ? string.Empty : "XXXXXX";
        e.ae_card_number = UnityEngine.Random.Range(0, 3) == 0 ? string.Empty : "DFSAJKFHNSJK";

        //@question
        e.question = new EventQuestion();
        e.question.id = test_event_id_counter; //fake question id
        e.question.aeq_title = "假事件描述-" + EventData.EventTypeName(e.ae_type);
        e.question.aeq_pic = "https://img.cityplay.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png";

        if (debug_cre_test_event_pic_audio_video == 1)
        {
            // Audio gets one of two fixed values, picked at random.
            e.ae_audio_url = UnityEngine.Random.Range(0, 2) == 0 ? "308340727" : "302332250,296992246";
        }
        else if (debug_cre_test_event_pic_audio_video == 2)
        {
            // Picks one of three fixed video URLs. The value v is always 0, 1 or 2, so one of the
            // branches always applies.
            int v = UnityEngine.Random.Range(0, 3);
            if (v == 0)
                e.ae_video_url = "https://img.cityplay.example/20200924/e375a743-ebd9-4993-986f-5a4f70016a2a.mp4";
            else if (v == 1)
                e.ae_video_url = "http://commondatastorage.googleapis.com/gtv-videos-bucket/sample/BigBuckBunny.mp4";
            else if (v == 2)
                e.ae_video_url = "https://img.cityplay.example/20210406/765c54a4-6f91-4f4b-af2d-90ca61e6363c.mp4";
        }

        if (e.ae_type == EventKind.Choice)
        {
            // Choice events get four options, "假选项1" through "假选项4". All other kinds get an empty
            // list.
            e.question.aeq_options = Enumerable.Range(1, 4).ToList()
                .Select((o) =>
                {
                    return new EventQuestionOption()
                    {
                        text = "假选项" + o,
                        pic = string.Empty
                    };
                })
                .ToList();
        }
        else
        {
            e.question.aeq_options = new List<EventQuestionOption>();
        }

        if (e.ae_type == EventKind.Activity)
        {
            // Activity events point at a random tenant. Every other kind gets 0.
            e.question.aeq_sid = Tenants.Instance.GetRandomTenant(0);
        }
        else
        {
            e.question.aeq_sid = 0;
        }

        //@reward, 1/3被测试活动会有空奖励列表
        e.prize = new List<EventPrize>();
        // Two thirds of test events get prizes. Range(1, 10) then gives 1 to 9 prizes, with ids
        // 1..n, type 2 and money 50.
        if (UnityEngine.Random.Range(0, 3) != 0)
        {
            Enumerable.Range(1, UnityEngine.Random.Range(1, 10)).ToList().ForEach((idx) =>
            {
                EventPrize fake_reward = new EventPrize();
                fake_reward.id = idx;
                fake_reward.aep_type = 2;
                fake_reward.aep_name = "假事件奖励" + idx;
                fake_reward.aep_money = 50;
                fake_reward.aep_counts = 1;
                fake_reward.aep_pic = UnityEngine.Random.Range(0, 2) == 0 ? string.Empty : "https://img.cityplay.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png";
                e.prize.Add(fake_reward);
            });
        }

        return e;
    }

    //开启, 停止定时检查新触发事件流程
    public void StartCheckTriggerEventLoop()
    {
        // Guests never start the loops. The non-null check keeps repeated calls from starting a
        // second pair.
        UILog.Log("StartCheckTriggerEventLoop");
        if (Player.Instance.CheckGuest())
            return;
        if (cor_check_loop != null)
            return;

        // Both loops start together. The trigger loop shows whatever the check loop queues.
        cor_check_loop = StartCoroutine(RunCheckNewEventLoop());
        cor_trigger_loop = StartCoroutine(RunTriggerNewEventLoop());
    }

    public void StopCheckTriggerEventLoop()
    {
        UILog.Log("StopCheckTriggerEventLoop");
        // Mirrors the guest check in the start method, so a guest call does nothing.
        if (Player.Instance.CheckGuest())
            return;
        if (cor_check_loop == null)
            return;

        StopCoroutine(cor_check_loop);
        cor_check_loop = null;

        // Both loops are stopped together, matching how they were started. An event being shown is
        // dropped with them, so a restarted loop is not held up by it.
        StopCoroutine(cor_trigger_loop);
        cor_trigger_loop = null;
        current_new_event = null;
    }

    /// <summary>
    /// Skips the server and queues a test event directly. It is shown on the next trigger tick, but
    /// only if the loops are running.
    /// </summary>
    public void DebugTriggerNewEvent(EventKind kind)
    {
        if (Player.Instance.CheckGuest())
            return;
        EventData e = CreTestEvent(kind, false);
        new_events.Add(e);
    }

    //定位触发事件的主流程
    private IEnumerator RunCheckNewEventLoop()
    {
        // The wait comes first, so the first poll happens one full interval after start. Every
        // skipped check also waits a full interval before trying again. WaitForSecondsRealtime
        // ignores Time.timeScale.
        while (true)
        {
            yield return new WaitForSecondsRealtime(checkTriggerEventInterval);

            //仅LBS服务开启时才继续
            if (!App.IsRunLBS())
                continue;

            //用户游戏参数设置中关闭了"随机游戏", 不触发事件
            if (!GameSetting.Instance.EnableRandomEvent)
            {
                UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "玩家设置中关闭了\"随机游戏\"");
                continue;
            }

            //如果有通知界面显示, 停止, 待通知结束再继续
            if (BlockCheckTriggerEventUIMarker.ui_blockers.Count > 0)
            {
                // Logs the name of the first blocker only.
                UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "有其它界面显示遮挡...", BlockCheckTriggerEventUIMarker.ui_blockers[0].name);
                continue;
            }
            //不触发剧本事件
            if (current_new_event != null)
            {
                // No request is sent while any event is being presented, whether it is a chapter
                // event or a normal one.
                if (current_new_event.is_task_event)
                    UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "正在显示剧本事件...", current_new_event.id, current_new_event.ae_name);
                else
                    UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "正在显示普通事件...", current_new_event.id, current_new_event.ae_name);
                continue;
            }

            //剧本进行中, 不触发事件
            if (CurTask.Instance.cur_task_id != -1)
            {
                // While a task is active, normal events are not requested.
                Task t = Tasks.Instance.GetTask(CurTask.Instance.cur_task_id);
                UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "正在进行剧本...", t.id, t.at_name);
                continue;
            }

            // Only the EverythingOK state lets a request go out, so stale or failed location data
            // is never sent.
            if (AMapLocationHelperMono.Instance.LocWorkState != LocationWorkState.EverythingOK)
            {
                UILog.Log("定时请求触发事件取消", checkTriggerEventInterval, "定位出错或无新定位数据...");
                continue;
            }
            LocationData loc = AMapLocationHelperMono.Instance.LatestLocation;

            //定时请求event
            UILog.Log("定时请求触发事件启动", checkTriggerEventInterval);
            WaitWebAPI api = new WaitWebAPI("CheckTriggerEventV2", Constants.api_checktriggerevent_v2, true);
            api.AddField("userid", Player.Instance.user_id);
            // InvariantCulture keeps '.' as the decimal separator whatever the device locale, e.g.
            // "121.5" and not "121,5".
            api.AddField("longitude", loc.longitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("latitude", loc.latitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("accuracy", loc.accuracy.ToString(CultureInfo.InvariantCulture));
            api.AddFieldTimeStamp();
            api.AddFieldSign();
            yield return api.Start();
            if (api.success)
            {
                // Parsed events are appended, not replaced. If the trigger loop is blocked, the
                // queue keeps growing.
                if (api.code == 1000 || api.code == 1013)
                {
                    int valid_cnt = 0;
                    for (int i = 0; i < api.data.Count; i++)
                    {
                        JsonData childjsd = api.data[i];
                        EventData e = Json2Event(childjsd);
                        if (e == null)
                            continue;
                        // Added to the queue only. They reach events after the trigger loop has
                        // shown them.
                        new_events.Add(e);
                        valid_cnt++;
                    }
                    UILog.Log("请求触发事件成功", string.Format("有效数据{0}/{1}个", valid_cnt, api.data.Count));
                }
                else
                {
                    UILog.Log("请求触发事件失败", api.msg, api.code);
                    Message.DebugMessage("请求触发事件失败", api.msg, api.code);
                }
            }
            else
            {
                UILog.Log("请求触发事件出错", api.error);
                Message.DebugMessage("请求触发事件出错", api.error);
            }
        }
    }
    //游戏事件流程
    private IEnumerator RunTriggerNewEventLoop()
    {
        // A one-off 5-second start delay, then a check every 0.1 s. Both waits use scaled time, so
        // they stretch with Time.timeScale.
        yield return new WaitForSeconds(5);
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            //待显示列表为空, 没有新事件
            if (new_events.Count == 0)
                continue;

            //没有打开, 有选择过轮转开关的情况
            if (!App.IsRunLBS())
                continue;

            //一个统一遮挡锁, 表明其它界面遮挡层正在显示当中
            if (BlockCheckTriggerEventUIMarker.ui_blockers.Count > 0)
              continue;

            //事件优先级:剧本事件>普通事件
            int idx = new_events.FindIndex((EventData ev) => 
            {
                // The first chapter event in the queue wins. Otherwise index 0 is taken. Example:
                // [normal A, task B, normal C] shows B, then A, then C.
                return ev.is_task_event;
            });
            if (idx == -1)
                idx = 0;   //不含剧本事件, 取第一个普通事件
            // current_new_event is set before anything is shown. While it is non-null, the check
            // loop skips its requests, StartFinishActivityEvent refuses to run, and
            // CheckDelayForceOffline returns true.
            current_new_event = new_events[idx];
            // Removed from the queue before any UI opens, so it cannot be picked twice.
            new_events.RemoveAt(idx);

            //开启本事件处理过程
            UIEventTrigger.Instance.Show(current_new_event);
            // Waits until the intro UI reports that it is no longer running.
            yield return new WaitWhile(() => { return UIEventTrigger.Instance.IsRun(); }); //等用户看完提示

            // For activity events the loop does not wait for the activity UI. It goes straight on
            // to store the event below. The later finish goes through StartFinishActivityEvent
            // and OnFinishActivityEventEnd.
            if (current_new_event.ae_type == EventKind.Activity)
            {
                UIEventActivity.Instance.Show(current_new_event);
                //等用户同意(不同意)参加活动, 由用户主动结束本事件
            }
            else
            {
                // Non-activity events go through the story UI, then a kind-specific mini-game if
                // there is one.
                UIEventStory.Instance.Show(current_new_event);
                yield return new WaitWhile(() => { return UIEventStory.Instance.IsRun(); }); //等用户看完事件描述

                //已超时/已中断抢答时直接结束
                if (current_new_event.event_result != EventResultType.TimeOut && current_new_event.event_result != EventResultType.Interrupt)
                {
                    if (current_new_event.ae_type == EventKind.Choice)
                    {
                        //不弹出额外的问答界面
                    }
                    else if (current_new_event.ae_type == EventKind.FingerGuess)
                    {
                        //进入猜拳
                        UIEventFingerGuess.Instance.Show(current_new_event);
                        yield return new WaitWhile(() => { return UIEventFingerGuess.Instance.IsRun(); });
                    }
                    else if (current_new_event.ae_type == EventKind.GuessSize)
                    {
                        //进入猜大小
                        UIEventGuessSize.Instance.Show(current_new_event);
                        yield return new WaitWhile(() => { return UIEventGuessSize.Instance.IsRun(); });
                    }
                    else if (current_new_event.ae_type == EventKind.DiceThrow)
                    {
                        //进入投掷骰子比点数
                        UIEventDiceThrow.Instance.Show(current_new_event);
                        yield return new WaitWhile(() => { return UIEventDiceThrow.Instance.IsRun(); });
                    }
                }
            }

            // Chapter events hand their chapter_event_result to CurTask and are never stored.
            // Other events are added to events, re-sorted and announced.
            if (current_new_event.is_task_event)
            {
                CurTask.Instance.OnCurTaskChapterEventEnded(current_new_event.task_id, current_new_event.chapter_event_result);
            }
            else
            {
                //保存新事件
                events.Add(current_new_event, current_new_event.id);
                SortList4Display();
                EventDataChangedParam change_param = new EventDataChangedParam();
                change_param.ev = EventDataChangedEv.UpdateList;
                TriggerDataChanged(change_param);
            }
            // Cleared last, which lets polling, StartFinishActivityEvent and forced-offline
            // proceed again.
            current_new_event = null;
        }
    }

    public bool CheckDelayForceOffline()
    {
        // True exactly while the trigger loop holds an event.
        if (current_new_event == null)
            return false;
        return true;
    }

    //活动事件后续处理
    public bool StartFinishActivityEvent(EventData e)
    {
        //确保没有弹窗遮挡
        if (BlockCheckTriggerEventUIMarker.ui_blockers.Count > 0)
            return false;
        //确保不打断事件播报
        if (current_new_event != null)
            return false;
        // Returns false without doing anything while a blocker or an event is on screen, so the
        // caller must try again later. True means the activity UI was asked to finish e.
        UIEventActivity.Instance.ShowOrFinishEvent(e, true);
        return true;
    }

    public void OnFinishActivityEventEnd(EventData e)
    {
        // Passes the result to CurActivityEvent, re-sorts because the event's position may change,
        // then notifies with UpdateOne for this id only.
        CurActivityEvent.Instance.OnCurActivityEventEnded(e.id, e.event_result);
        SortList4Display();
        EventDataChangedParam change_param = new EventDataChangedParam();
        change_param.ev = EventDataChangedEv.UpdateOne;
        change_param.event_id = e.id;
        TriggerDataChanged(change_param);
    }

    public Coroutine FinishEvent(EventData e)
    {
        // Picks the finish flow by is_task_event. The returned Coroutine lets a UI wait for the
        // result fields to be filled in.
        if (e.is_task_event)
            return StartCoroutine(RunFinishTaskEvent(e));
        else
            return StartCoroutine(RunFinishEvent(e));
    }

    //正常事件完成流程
    IEnumerator RunFinishEvent(EventData e)
    {
        // The timeout check comes before the interrupt check, so if both flags are set the result
        // is TimeOut. Neither case sends a request.
        if (e.run_time_out)
        {
            e.event_result = EventResultType.TimeOut;
            UILog.Log("事件超时未完成", e.id, EventData.EventTypeName(e.ae_type), e.ae_name);
            WaitPopOk pop = new WaitPopOk("很遗憾，你超时了！");
            yield return pop;
            yield break;
        }
        // A closed event sends nothing to the server either. Its result becomes Interrupt.
        if (e.interrupted)
        {
            e.event_result = EventResultType.Interrupt;
            UILog.Log("事件中断未完成", e.id, EventData.EventTypeName(e.ae_type), e.ae_name);
            yield break;
        }
        //进行事件并处理网络错误
        while (true)
        {
            // Location, timestamp and signature are rebuilt on each retry, so a retried request
            // carries fresh values.
            LocationData loc = AMapLocationHelperMono.Instance.LatestLocation;
            WaitWebAPI api = new WaitWebAPI("FinishEventV2", Constants.api_finishevent_v2, true);
            api.AddField("eid", e.id);
            api.AddField("userid", Player.Instance.user_id);
            api.AddField("qid", e.question.id);
            api.AddField("answer", e.player_answer);
            api.AddField("longitude", loc.longitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("latitude", loc.latitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("accuracy", loc.accuracy.ToString(CultureInfo.InvariantCulture));
            api.AddFieldTimeStamp();
            api.AddFieldSign();
            // The loading indicator covers both the real and the simulated request and is hidden
            // again afterwards.
            App.ShowHideNetLoading(true);
            // Debug events wait 0.1 s, then SimulateFinishEvent fills in the api fields, so the
            // checks below see success and code 1000.
            if (e.debug)
            {
                yield return new WaitForSeconds(0.1f);
                SimulateFinishEvent(api, e);
            }
            else
            {
                yield return api.Start();
            }
            App.ShowHideNetLoading(false);
            if (api.success)
            {
                // Only 1000 counts as success here. 1013 is accepted only by the list requests.
                if (api.code == 1000)
                {
                    // joining = 1 marks the event done, so SortList4Display no longer moves it to
                    // the front when it is an activity.
                    e.joining = 1;
                    e.event_result = EventResultType.Success;
                    // Debug events keep the options and finish_prize already set by
                    // SimulateFinishEvent.
                    if (!e.debug)
                    {
                        e.aeq_option1 = api.data.GetString("aeq_option1", string.Empty);
                        e.aeq_option2 = api.data.GetString("aeq_option2", string.Empty);
                        e.aeq_option3 = api.data.GetString("aeq_option3", string.Empty);
                        e.finish_prize = new List<EventPrize>();
                        // With no model, finish_prize stays an empty list, which skips the refresh
                        // below.
                        if (api.model != null)
                        {
                            api.model.ForEach((jsd) =>
                            {
                                EventPrize p = new EventPrize();
                                p.id = jsd["id"].AsInt();
                                p.aep_type = jsd["aep_type"].AsInt();
                                p.aep_name = jsd["aep_name"].AsString();
                                p.aep_money = jsd["aep_money"].AsDouble();
                                p.aep_counts = jsd["aep_counts"].AsInt();
                                p.aep_pic = jsd["aep_pic"].AsString();
                                e.finish_prize.Add(p);
                            });
                        }
                    }
                    UILog.Log("完成事件成功", e.id, EventData.EventTypeName(e.ae_type), e.ae_name);
                    // Player data and bag are refreshed only when at least one prize came back.
                    if (e.finish_prize.Count > 0)
                    {
                        Player.Instance.UpdatePlayerData();
                        Bag.Instance.RefreshBag(false);
                    }
                    break;
                }
                else
                {
                    // A server refusal shows its message once and ends the flow with no retry.
                    e.event_result = EventResultType.ServerError;
                    UILog.Log("完成事件失败", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, ">>>", api.msg, api.code);
                    WaitPopOk pop = new WaitPopOk(api.msg);
                    yield return pop;
                    break;
                }
            }
            else
            {
                e.event_result = EventResultType.NetworkError;
                UILog.Log("完成事件出错", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, ">>>", api.error);
                // OK repeats the whole request. Cancel ends the flow with event_result left at
                // NetworkError.
                WaitPopOkCancel pop = new WaitPopOkCancel("遇到网络问题，你要重试吗？\n" + api.error);
                yield return pop;
                if (pop.sel_ok)
                    continue;
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Fakes a successful reply. It sets code 1000, fills the result fields per kind, and copies
    /// the prize list reference to finish_prize, so both fields point to the same list.
    /// </summary>
    void SimulateFinishEvent(WaitWebAPI api, EventData e)
    {
        if (e.debug)
        {
            api.success = true;
            api.code = 1000;
            api.msg = string.Empty;
            if (e.ae_type == EventKind.Choice)
            {
                e.aeq_option1 = "0";
                e.aeq_option2 = string.Empty;
                e.aeq_option3 = string.Empty;
            }
            else if (e.ae_type == EventKind.FingerGuess)
            {
                e.aeq_option1 = "1";
                e.aeq_option2 = string.Empty;
                e.aeq_option3 = string.Empty;
            }
            else if (e.ae_type == EventKind.GuessSize)
            {
                e.aeq_option1 = "1"; //最小值
                e.aeq_option2 = "2"; //最大值
                e.aeq_option3 = "3"; //最终值
            }
            else if (e.ae_type == EventKind.DiceThrow)
            {
                e.aeq_option1 = "1";  //最终值
                e.aeq_option2 = string.Empty;
                e.aeq_option3 = string.Empty;
            }
            else
            {
                e.aeq_option1 = string.Empty;
                e.aeq_option2 = string.Empty;
                e.aeq_option3 = string.Empty;
            }
            e.finish_prize = e.prize;
        }
    }

    //获得剧本事件流程
    public Coroutine GetChapterEvent(int task_id)
    {
        // Returns the Coroutine. The outcome is reported to CurTask or the event is queued, and
        // nothing is returned to the caller.
        return StartCoroutine(RunGetChapterEvent(task_id));
    }

    IEnumerator RunGetChapterEvent(int task_id)
    {
        // Relies on the task having a current sub-task and that sub-task having a target POI.
        Task t = Tasks.Instance.GetTask(task_id);
        SubTask sub = t.GetCurSubTask();
        LBSPoi poi = sub.GetTargetPoi();
        LocationData loc = AMapLocationHelperMono.Instance.LatestLocation;
        WaitWebAPI api = new WaitWebAPI("GetChapterEventV2", Constants.api_artaskevent_v2, true);
        api.AddField("userid", Player.Instance.user_id);
        api.AddField("tsid", sub.id);
        api.AddField("longitude", loc.longitude.ToString(CultureInfo.InvariantCulture));
        api.AddField("latitude", loc.latitude.ToString(CultureInfo.InvariantCulture));
        api.AddField("accuracy", loc.accuracy.ToString(CultureInfo.InvariantCulture));
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        // Debug tasks skip the network. They wait one frame and mark the request as a success with
        // code 1000.
        if (t.debug)
        {
            yield return null;
            api.code = 1000;
            api.success = true;
        }
        else
        {
            yield return api.Start();
        }
        if (api.success)
        {
            if (api.code == 1000)
            {
                EventData e = null;
                if (t.debug)
                {
                    e = CreTestTaskEvent(t.id, sub.id);
                }
                else
                {
                    // Only the first element of data is used.
                    JsonData childjsd = api.data[0];
                    e = Json2TaskEvent(childjsd, t.id);
                }
                // An unsupported kind is reported to CurTask as ReqEventRetUnsupportedEvent and
                // nothing is queued.
                if (e == null)
                {
                    UILog.Log("触发剧本事件成功", t.at_name, sub.ats_name, "但遇到不支持的事件类型");
                    CurTask.Instance.OnCurTaskChapterEventEnded(t.id, ChapterEventResultType.ReqEventRetUnsupportedEvent);
                }
                else
                {
                    // Queued. The trigger loop shows chapter events ahead of any normal ones.
                    AddChapterEvent(e);
                    UILog.Log("触发剧本事件成功", t.at_name, sub.ats_name, "目标", poi.tenant_Id, poi.Name);
                }
            }
            else
            {
                UILog.Log("触发剧本事件失败", t.at_name, sub.ats_name, ">>>", api.msg, api.code);
                // Both failure paths report to CurTask with the server message or the transport
                // error, so the task flow gets an outcome for every request.
                CurTask.Instance.OnCurTaskChapterEventEnded(t.id, ChapterEventResultType.ReqEventServerError, string.Format("{0}({1})", api.msg, api.code));
            }
        }
        else
        {
            UILog.Log("获取剧本事件出错", t.at_name, sub.ats_name, ">>>", api.error);
            CurTask.Instance.OnCurTaskChapterEventEnded(t.id, ChapterEventResultType.ReqEventNetworkError, api.error);
        }
    }

    //剧本事件数据
    public EventData Json2TaskEvent(JsonData childjsd, int task_id)
    {
        // Parses a chapter event. Unlike Json2Event, the title, picture and options are top-level
        // fields, and the prizes arrive as TaskPrize entries.
        EventData e = new EventData();
        e.is_task_event = true;
        e.task_id = task_id;
        e.id = childjsd["id"].AsInt();
        e.ae_atsid = childjsd["ae_atsid"].AsInt();
        // TryInt with fallback 3 when ae_type cannot be read. Support is checked against the
        // chapter list, which differs from the one Json2Event uses.
        e.ae_type = (EventKind)(childjsd.TryInt("ae_type", 3));
        if (!EventData.IsSupportedEventKindByChapter(e.ae_type))
        {
            UILog.Log("遇到不支持的事件类型", "id", e.id, "ae_type", e.ae_type);
            return null;
        }

        e.ae_name = childjsd.GetString("ae_name", string.Empty);
        e.ae_pic = childjsd.GetString("ae_pic", string.Empty);
        // Chapter events always start not joined and with distance 0, whatever the server sends.
        e.joining = 0;
        e.ae_distance = 0;
        e.ae_video_url = childjsd.GetString("ae_video_url", string.Empty);
        e.ae_audio_url = childjsd.GetString("ae_audio_url", string.Empty);
        e.ae_somehowthetag = childjsd["ae_somehowthetag"].AsInt();
        e.ae_card_copyright = childjsd.GetString("ae_card_copyright", string.Empty);
        e.ae_card_number = childjsd.GetString("ae_card_number", string.Empty);

        e.aeq_title = childjsd.GetString("aeq_title", string.Empty);
        e.aeq_pic = childjsd.GetString("aeq_pic", string.Empty);

        //事件选项特有参数
        JsonData optionJSD = childjsd.TryChildStr2Array("aeq_options");
        // Options are read for every kind, with type and number. The placeholder is added only for
        // Choice.
        e.aeq_options = new List<EventQuestionOption>();
        if (optionJSD != null)
        {
            optionJSD.ForEach((jd) =>
            {
                EventQuestionOption o = new EventQuestionOption();
                o.text = jd["text"].AsString();
                o.pic = string.Empty;
                o.type = jd.GetInt("type", 0);
                o.number = jd.GetString("number", string.Empty);
                e.aeq_options.Add(o);
            });
        }
        if (e.ae_type == EventKind.Choice)
        {
            if (e.aeq_options.Count < 1)
            {
                e.aeq_options.Add(new EventQuestionOption()
                {
                    text = "选项数据缺失",
                    pic = string.Empty,
                    type = 0,
                    number = string.Empty
                });
            }
        }

        //事件奖励@prize
        JsonData prizeJSD = childjsd.TryChildStr2Array("prize");
        e.prize = new List<EventPrize>();
        if (prizeJSD != null)
        {
            prizeJSD.ForEach((jsd) =>
            {
                // Read with atp_ keys and wrapped in EventPrize, so UIs read chapter prizes the
                // same way as normal ones.
                TaskPrize p = new TaskPrize();
                p.id = jsd["id"].AsInt();
                p.atp_type = jsd["atp_type"].AsInt();
                p.atp_name = jsd["atp_name"].AsString();
                p.atp_money = jsd["atp_money"].AsDouble();
                p.atp_counts = jsd["atp_counts"].AsInt();
                p.atp_pic = jsd["atp_pic"].AsString();
                e.prize.Add(new EventPrize(p));
            });
        }

        //创建兼容事件查询数据
        e.question = new EventQuestion();
        // Mirrors the top-level fields into question, so code that reads e.question works for both
        // kinds. question.aeq_options is the same list object as aeq_options.
        e.question.id = 0;
        e.question.aeq_title = e.aeq_title;
        e.question.aeq_pic = e.aeq_pic;
        e.question.aeq_options = e.aeq_options;
        e.question.aeq_sid = 0;
        return e;
    }

    EventData CreTestTaskEvent(int task_id, int sub_id)
    {
        // Returns null when the configured debug kind is not allowed for chapters, and callers
        // treat that like an unsupported server event.
        if (!EventData.IsSupportedEventKindByChapter(debug_create_test_task_event_type))
            return null;
        EventData e = CreTestEvent(debug_create_test_task_event_type, false);
        e.is_task_event = true;
        e.task_id = task_id;
        e.ae_atsid = sub_id;
        // Copies the question fields up to top level, matching the layout Json2TaskEvent produces.
        e.aeq_title = e.question.aeq_title;
        e.aeq_pic = e.question.aeq_pic;
        e.aeq_options = e.question.aeq_options;
        e.ae_name = "[剧]" + e.ae_name;
        return e;
    }

    void AddChapterEvent(EventData e)
    {
        // Used for the first event of a chapter and for any follow-up event, so both go through
        // the trigger loop's priority pick.
        new_events.Add(e);
    }

    //剧本事件完成流程
    IEnumerator RunFinishTaskEvent(EventData e)
    {
        // The sub-task is looked up by ae_atsid, not by the task's current sub-task.
        Task t = Tasks.Instance.GetTask(e.task_id);
        SubTask sub = t.subtask.Find((SubTask s) => { return s.id == e.ae_atsid; });

        // There is no timeout check here. An interrupted chapter event gets PlayerCloseEvent, a
        // popup, and no request.
        if (e.interrupted)
        {
            e.event_result = EventResultType.Interrupt;
            e.chapter_event_result = ChapterEventResultType.PlayerCloseEvent;
            UILog.Log("剧本事件中断未完成", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, "剧本", t.id, t.at_name, sub.ats_name);
            WaitPopOk pop = new WaitPopOk("你中断了剧本事件，要继续请重新激活剧本！");
            yield return pop;
            yield break;
        }

        //进行事件并处理网络错误
        while (true)
        {
            LocationData loc = AMapLocationHelperMono.Instance.LatestLocation;
            WaitWebAPI api = new WaitWebAPI("FinishChapterEventV2", Constants.api_artaskeventcompleted_v2, true);
            api.AddField("userid", Player.Instance.user_id);
            api.AddField("tsid", e.ae_atsid);
            api.AddField("eid", e.id);
            api.AddField("answer", e.player_answer);
            api.AddField("longitude", loc.longitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("latitude", loc.latitude.ToString(CultureInfo.InvariantCulture));
            api.AddField("accuracy", loc.accuracy.ToString(CultureInfo.InvariantCulture));
            api.AddFieldTimeStamp();
            api.AddFieldSign();
            App.ShowHideNetLoading(true);
            if (e.debug)
            {
                yield return new WaitForSeconds(0.1f);
                SimulateFinishChapterEvent(api, e);
            }
            else
            {
                yield return api.Start();
            }
            App.ShowHideNetLoading(false);
            if (api.success)
            {
                if (api.code == 1000)
                {
                    e.joining = 1; //标记已完成后端可能不返回已完成此事件
                    e.event_result = EventResultType.Success;
                    if (!e.debug)
                    {
                        // msg carries the chapter outcome: "1" next event, "2" next chapter, "0"
                        // task end, and any other value UnknowMsgParam.
                        if (api.msg == "1")
                            e.chapter_event_result = ChapterEventResultType.NextEvent;
                        else if (api.msg == "2")
                            e.chapter_event_result = ChapterEventResultType.NextChapter;
                        else if (api.msg == "0")
                            e.chapter_event_result = ChapterEventResultType.TaskEnd;
                        else
                        {
                            UILog.Log("完成剧本事件返回的msg字段取值超出范围", api.msg);
                            e.chapter_event_result = ChapterEventResultType.UnknowMsgParam;
                        }

                        e.aeq_option1 = api.data.GetString("aeq_option1", string.Empty);
                        e.aeq_option2 = api.data.GetString("aeq_option2", string.Empty);
                        e.aeq_option3 = api.data.GetString("aeq_option3", string.Empty);
                        e.finish_prize = new List<EventPrize>();

                        // Prizes are read only when model is an array. Otherwise finish_prize
                        // stays empty.
                        if (api.model != null && api.model.IsArray)
                        {
                            api.model.ForEach((jsd) =>
                            {
                                TaskPrize p = new TaskPrize();
                                p.id = jsd["id"].AsInt();
                                p.atp_type = jsd["atp_type"].AsInt();
                                p.atp_name = jsd["atp_name"].AsString();
                                p.atp_money = jsd["atp_money"].AsDouble();
                                p.atp_counts = jsd["atp_counts"].AsInt();
                                p.atp_pic = jsd["atp_pic"].AsString();
                                e.finish_prize.Add(new EventPrize(p));
                            });
                        }
                        //如果需要, 增加本完成事件之后的新事件
                        if (e.chapter_event_result == ChapterEventResultType.NextEvent)
                        {
                            // The follow-up event is the first element of others and is parsed for
                            // the same task. An unsupported kind changes the result to
                            // NextEventUnsupported.
                            JsonData childjsd = api.others[0];
                            EventData new_event = Json2TaskEvent(childjsd, e.task_id);
                            if (new_event == null)
                            {
                                e.chapter_event_result = ChapterEventResultType.NextEventUnsupported;
                            }
                            else
                            {
                                AddChapterEvent(new_event);
                            }
                        }
                        //如果需要, 增加章节Extends新数据
                        else
                        {
                            // extend1 is taken as its first element when it is an array, used
                            // directly when it is an object, and ignored otherwise. Example: []
                            // gives null, [{...}] gives that object.
                            JsonData extend1_jsd = api.rootjsd.TryKey("extend1");
                            JsonData extend2_jsd = api.rootjsd.TryKey("extend2");
                            //该字段为array, 取第一个元素
                            JsonData child_jsd = extend1_jsd == null ? null : (extend1_jsd.IsArray ? (extend1_jsd.Count > 0 ? extend1_jsd[0] : null) : (extend1_jsd.IsObject ? extend1_jsd : null));
                            //如果返回的msg==0, 表示剧本结束, 记录剧本奖励
                            if (e.chapter_event_result == ChapterEventResultType.TaskEnd)
                            {
                                // The task's finish_prize is reset only when the task ends, then
                                // filled from extend2 when that is an array.
                                t.finish_prize = new List<TaskPrize>();
                                if (extend2_jsd != null && extend2_jsd.IsArray)
                                {
                                    extend2_jsd.ForEach((jsd) =>
                                    {
                                        TaskPrize p = new TaskPrize();
                                        p.id = jsd["id"].AsInt();
                                        p.atp_type = jsd["atp_type"].AsInt();
                                        p.atp_name = jsd["atp_name"].AsString();
                                        p.atp_money = jsd["atp_money"].AsDouble();
                                        p.atp_counts = jsd["atp_counts"].AsInt();
                                        p.atp_pic = jsd["atp_pic"].AsString();
                                        t.finish_prize.Add(p);
                                    });
                                }
                            }
                            if (child_jsd != null)
                            {
                                // Refreshes the task from extend1, rechecks its state against
                                // local time, re-sorts the task list and notifies Tasks listeners
                                // for this task id.
                                Tasks.Instance.Json2Task(t, child_jsd);
                                t.CheckState(DateTime.Now);
                                Tasks.Instance.SortTaskList4Display();
                                TaskDataChangedParam change_param = new TaskDataChangedParam();
                                change_param.ev = TaskDataChangedEv.UpdateOne;
                                change_param.task_id = t.id;
                                Tasks.Instance.TriggerDataChanged(change_param);
                            }
                        }
                    }
                    UILog.Log("完成剧本事件成功", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, "@剧本", t.id, t.at_name, sub.ats_name);
                    // Unlike RunFinishEvent, this refresh runs after every successful chapter
                    // event, whether or not prizes came back.
                    Player.Instance.UpdatePlayerData();
                    Bag.Instance.RefreshBag(false);
                    break;
                }
                else
                {
                    // Server and network failures both end without a retry. The chapter result is
                    // still set, so the trigger loop can report it to CurTask.
                    e.event_result = EventResultType.ServerError;
                    e.chapter_event_result = ChapterEventResultType.FinishEventServerError;
                    UILog.Log("完成剧本事件失败", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, "@剧本", t.id, t.at_name, sub.ats_name, ">>>", api.msg, api.code);
                    WaitPopOk pop = new WaitPopOk(api.msg);
                    yield return pop;
                    break;
                }
            }
            else
            {
                e.event_result = EventResultType.NetworkError;
                e.chapter_event_result = ChapterEventResultType.FinishEventNetworkError;
                UILog.Log("完成剧本事件出错", e.id, EventData.EventTypeName(e.ae_type), e.ae_name, "@剧本", t.id, t.at_name, sub.ats_name, ">>>", api.error);
                WaitPopOk pop = new WaitPopOk(api.error);
                yield return pop;
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Builds on SimulateFinishEvent, then picks a random chapter outcome. Range(0, 3) == 1 gives
    /// NextEvent one time in three. Otherwise the result is TaskEnd on the last chapter or
    /// NextChapter elsewhere.
    /// </summary>
    void SimulateFinishChapterEvent(WaitWebAPI api, EventData e)
    {
        if (e.debug)
        {
            Task t = Tasks.Instance.GetTask(e.task_id);
            SubTask sub = t.subtask.Find((SubTask s) => { return s.id == e.ae_atsid; });

            SimulateFinishEvent(api, e);

            //测试阶段, 如果:
            //  1.当前章节是最后一章, 本事件随机返回下一事件或剧本结束
            //  2.非最后一章, 本事件随机返回下一事件或下一章
            ChapterEventResultType ret = ChapterEventResultType.TaskEnd;
            if (sub.ats_lastchapter)
            {
                ret = UnityEngine.Random.Range(0, 3) == 1 ? ChapterEventResultType.NextEvent : ChapterEventResultType.TaskEnd;
            }
            else
            {
                ret = UnityEngine.Random.Range(0, 3) == 1 ? ChapterEventResultType.NextEvent : ChapterEventResultType.NextChapter;
            }
            // Written for completeness only. RunFinishTaskEvent reads msg only for non-debug
            // events.
            api.msg = ((int)ret).ToString();

            //允许假事件为"没有正确答案"
            if (e.ae_type == EventKind.Choice && UnityEngine.Random.Range(0, 2) == 0)
            {
                // For a Choice event, half the time "-1" replaces the simulated "0".
                e.aeq_option1 = "-1";
            }

            //调试增加各种测试真实后台数据
            if (ret == ChapterEventResultType.UnknowMsgParam)
            {
            }
            else if (ret == ChapterEventResultType.TaskEnd)
            {
                // Marks the current sub-task as done. The task's prize list reference is then
                // reused as its finish prizes.
                sub.joining = 1;
                //调试阶段, 假得任务完成时, 将剧本的奖励返回
                t.finish_prize = t.prize;
            }
            else if (ret == ChapterEventResultType.NextChapter)
            {
                sub.joining = 1;
                // Appends a new test sub-task to the task.
                SubTask next_sub = Tasks.Instance.DebugCreTestSubTask();
                t.subtask.Add(next_sub);
            }
            else if (ret == ChapterEventResultType.NextEvent)
            {
                // Queues a new test event for the same sub-task. If none can be made, the result
                // becomes NextEventUnsupported.
                EventData next_e = CreTestTaskEvent(t.id, sub.id);
                if (next_e == null)
                {
                    ret = ChapterEventResultType.NextEventUnsupported;
                }
                else
                {
                    AddChapterEvent(next_e);
                }
            }
            // The result is stored after any change made above, so the trigger loop reports the
            // final value.
            e.chapter_event_result = ret;
        }
    }
}
