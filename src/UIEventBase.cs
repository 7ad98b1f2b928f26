/*
 * Shared base for event panels that reports the player's answer to the server and then ends the
 * event. FinishEvent picks one of three paths: a timed-out question closes at once, a chapter
 * event goes through RunFinishChapterEvent and any other event through RunFinishEvent. Both
 * coroutines show the net-loading indicator around the request, write the returned correct key and
 * prizes into the event's question, refresh player and bag data, and wait on the popup that
 * OnFinishEventSuccessNotifyPlayer returns. Every path ends in OnFinishEventOver, which subclasses
 * override to stop media and clear state; the base only hides the panel. Events flagged debug skip
 * the request and fake a success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

/// <summary>
/// T is the deriving panel itself, as in UIEventChoice : UIEventBase&lt;UIEventChoice&gt;, so the
/// singleton base is typed by each concrete panel.
/// </summary>
public abstract class UIEventBase<T> : MonoSingleton<T> where T : UIEventBase<T>
{
    public virtual bool IsRun()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Returns the started coroutine, or null when a timed-out event was closed on the spot.
    /// </summary>
    protected Coroutine FinishEvent(Event e)
    {
        // Stops whatever the panel still has running, such as a countdown, so a second finish
        // request cannot run alongside this one.
        StopAllCoroutines();

        if (e.question.run_time_out)
        {
            OnFinishEventOver(e);
            return null;
        }

        if(e.chapter_event)
        {
            return StartCoroutine(RunFinishChapterEvent(e));
        }

        return StartCoroutine(RunFinishEvent(e));
    }
    /// <summary>
    /// 完成事件
    /// </summary>
    IEnumerator RunFinishEvent(Event e)
    {
        // Each pass builds a fresh request; only a network failure followed by the player choosing
        // OK loops back, every other outcome breaks out to OnFinishEventOver.
        while (true)//弹出奖励封装了一层循环，玩家点击后就跳出循环
        {
            WaitWebAPI api = new WaitWebAPI("FinishEvent", Constants.api_finishevent);

            api.AddField("eid", e.id);
            api.AddField("userid", Player.Instance.user_id);
            api.AddField("qid", e.question.id);
            api.AddField("answer", e.question.player_answer);

            App.ShowHideNetLoading(true);
            // Debug events wait 0.1 s in place of the request and then fake a success with code
            // 1000 and an empty message.
            if (e.debug)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return api.Start();
            }
            App.ShowHideNetLoading(false);
            if (e.debug)
            {
                api.success = true;
                api.code = 1000;
                api.msg = string.Empty;
            }

            if (api.success)
            {
                // Only code 1000 counts as success; any other code from a reachable server is
                // shown once and not retried.
                if (api.code == 1000)
                {
                    e.joining = 1;


                    if (e.debug)
                    {
                        // The correct key goes into aeq_option1 and the other two options are
                        // cleared; UIEventChoice compares aeq_option1 with player_answer to judge
                        // the answer.
                        e.question.aeq_option1 = e.question.aeq_rightkey;
                        e.question.aeq_option2 = string.Empty;
                        e.question.aeq_option3 = string.Empty;
                        e.question.prize = e.prize;
                    }
                    else
                    {
                        // Option fields come from api.data and the prize list from api.model as a
                        // JSON array; a null model leaves the prize list empty.
                        e.question.aeq_option1 = api.data.GetString("aeq_option1");
                        e.question.aeq_option2 = api.data.GetString("aeq_option2");
                        e.question.aeq_option3 = api.data.GetString("aeq_option3");

                        e.question.prize = new List<EventPrize>();
                        ((JsonData)api.model)?.ForEach((JsonData jsd) =>
                        {
                            EventPrize ep = new EventPrize
                            {
                                id = jsd["id"].AsInt(),
                                aep_type = jsd["aep_type"].AsInt(),
                                aep_name = jsd["aep_name"].AsString(),
                                aep_money = jsd["aep_money"].AsDouble(),
                                aep_counts = jsd["aep_counts"].AsInt(),
                                aep_pic = jsd["aep_pic"].AsString()
                            };
                            e.question.prize.Add(ep);

                        }
                        );
                    }

                    // Player data and the bag are refreshed only when something was won; with zero
                    // prizes both are left alone.
                    if (0 < e.question.prize.Count)
                    {
                        Player.Instance.UpdatePlayerData();
                        MonoSingleton<Bag>.Instance.RefreshBag();
                    }

                    // A null popup from the base hook makes this yield wait just one frame before
                    // the loop is left.
                    WaitPopPrize pop = OnFinishEventSuccessNotifyPlayer(e);
                    yield return pop;
                    break;
                }
                else
                {
                    UILog.Log($"请求完成事件出错：{api.msg}({api.code})");

                    WaitPopOk pop = new WaitPopOk($"请求完成事件出错：{api.msg}({api.code})");
                    yield return pop;
                    break;
                }
            }
            else
            {
                UILog.Log($"请求完成事件出错: {api.www.error}");

                // A network failure offers a retry: OK rebuilds and resends the request, Cancel
                // gives up and still closes the event.
                WaitPopOkCancel pop = new WaitPopOkCancel($"请求完成事件出错：{api.www.error}。你要重试吗？");
                yield return pop;
                if (pop.sel_ok)
                {
                    continue;
                }
                break;
            }
        }

        OnFinishEventOver(e);
    }

    protected virtual WaitPopPrize OnFinishEventSuccessNotifyPlayer(Event e)
    {
        return null;
    }

    /// <summary>
    /// Last step of every finish path, timeout included; the base only deactivates the panel.
    /// </summary>
    protected virtual void OnFinishEventOver(Event e)
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Chapter variant: api.msg tells what follows the event, "1" a next event, "2" the end of the
    /// chapter, "0" the end of the whole script. Unlike RunFinishEvent, every failure ends the
    /// chapter event through CurTask with no retry, and the background music volume is resumed on
    /// the way out.
    /// </summary>
    IEnumerator RunFinishChapterEvent(Event e)
    {
        while (true)//弹出奖励封装了一层循环，玩家点击后就跳出循环
        {
            WaitWebAPI api = new WaitWebAPI("FinishChapterEvent", Constants.api_artaskeventcompleted);

            api.AddField("userid", Player.Instance.user_id);
            api.AddField("tsid", e.ae_atsid);
            api.AddField("eid", e.id);
            api.AddField("answer", e.question.player_answer);

            App.ShowHideNetLoading(true);
            if (e.debug)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return api.Start();
            }
            App.ShowHideNetLoading(false);

            // The task comes from e.task_id and the subtask is the entry in its list whose id
            // equals ae_atsid; both feed the debug branch, the task update and the error messages.
            Task t = Tasks.Instance.GetTask(e.task_id);
            SubTask sub = t.subtask.Find((SubTask s) => { return s.id == e.ae_atsid; });

            if (e.debug)
            {
                api.success = true;
                api.code = 1000;
                // Random.Range(0, 3) on ints yields 0, 1 or 2, so the faked outcome is "1" one
                // time in three; otherwise the last chapter ends the script with "0" and any other
                // chapter ends with "2".
                if (sub.ats_lastchapter)
                {
                    api.msg = UnityEngine.Random.Range(0, 3) == 1 ? "1" : "0";
                }
                else
                {
                    api.msg = UnityEngine.Random.Range(0, 3) == 1 ? "1" : "2";
                }

                if ("0" == api.msg)
                {
                    // Setting the keys to "-1" marks the ended script; UIEventChoice returns no
                    // popup for a chapter event whose ae_answer is "-1".
                    e.question.aeq_rightkey = e.ae_answer = "-1";
                }

            }

            if (api.success)
            {
                if (api.code == 1000)
                {
                    e.joining = 1;

                    e.question.aeq_option1 = e.question.aeq_rightkey;
                    e.question.aeq_option2 = string.Empty;
                    e.question.aeq_option3 = string.Empty;


                    // Chapter prizes arrive in api.others with atp_ keys and are mapped onto
                    // EventPrize's aep_ fields; a null others gives an empty list.
                    List<EventPrize> others = new List<EventPrize>();
                    ((JsonData)api.others)?.ForEach((JsonData jsd) =>
                    {
                        EventPrize ep = new EventPrize
                        {
                            id = jsd["id"].AsInt(),
                            aep_type = jsd["atp_type"].AsInt(),
                            aep_name = jsd["atp_name"].AsString(),
                            aep_money = jsd["atp_money"].AsDouble(),
                            aep_counts = jsd["atp_counts"].AsInt(),
                            aep_pic = jsd["atp_pic"].AsString(),
                        };
                        others.Add(ep);
                    }
                    );

                    // On "1" the event pays the others list and the next event, built from
                    // api.data[0], is added to Events under the current task id.
                    if (api.msg == "1")
                    {
                        if (e.debug)
                        {
                            e.question.prize = e.prize;
                            Event first = MonoSingleton<Events>.Instance.CreTestChapterEvent(t.id, sub.id);
                            MonoSingleton<Events>.Instance.AddChapterEvent(first);
                        }
                        else
                        {
                            e.question.prize = others;

                            //返回为新事件
                            JsonData new_event_jsd = api.data[0];
                            Event o = MonoSingleton<Tasks>.Instance.Json2ChapterEvent(new_event_jsd);
                            o.task_id = e.task_id;
                            MonoSingleton<Events>.Instance.AddChapterEvent(o);
                        }
                    }
                    else
                    {
                        // Stays null in debug runs and for any msg other than "0" or "2", so the
                        // task is then only re-checked, not reloaded.
                        JsonData new_task_jsd = null;
                        if (api.msg == "0")//剧本结束
                        {
                            // At the script's end the event itself pays nothing; the others list
                            // becomes the task's finish_prize instead, one TaskPrize per
                            // EventPrize, and the updated task is api.model[0].
                            e.question.prize = new List<EventPrize>();

                            if (e.debug)
                            {
                                t.finish_prize = t.prize;
                                sub.joining = 1;
                            }
                            else
                            {
                                //将事件奖励归并到任务奖励
                                t.finish_prize = others.Select(epr => new TaskPrize(epr)).ToList();

                                new_task_jsd = api.model[0];
                            }
                        }
                        else if (api.msg == "2")//章节结束
                        {
                            if (e.debug)
                            {
                                e.question.prize = e.prize;
                                sub.joining = 1;

                                //直接创建下一章节
                                SubTask ts = Tasks.Instance.DebugCreTestSubTask();
                                t.subtask.Add(ts);
                            }
                            else
                            {
                                e.question.prize = others;

                                new_task_jsd = api.model[0];
                            }
                        }

                        if (null != new_task_jsd)
                        {
                            // An id mismatch is only logged; the returned data is still merged
                            // into t.
                            if (e.task_id != new_task_jsd["id"].AsInt())
                            {
                                UILog.Log("接口数据异常·: 完成章节事件接口返回的剧本ID和传入的剧本ID不一致");
                            }
                            Tasks.Instance.Json2Task(t, new_task_jsd);
                        }
                        // After any outcome but "1" the task's state is re-checked against the
                        // current time, the display list re-sorted and an UpdateOne change raised
                        // for this task so listeners refresh it.
                        t.CheckState(DateTime.Now);
                        MonoSingleton<Tasks>.Instance.SortTaskList4Display();

                        TaskDataChangedParam tdcp = new TaskDataChangedParam()
                        {
                            ev = TaskDataChangedEv.UpdateOne,
                            task_id = t.id
                        };
                        MonoSingleton<Tasks>.Instance.TriggerDataChanged(tdcp);
                    }


                    // Unlike RunFinishEvent, player data and the bag are refreshed whether or not
                    // prizes were given.
                    Player.Instance.UpdatePlayerData();
                    MonoSingleton<Bag>.Instance.RefreshBag();

                    WaitPopPrize pop = OnFinishEventSuccessNotifyPlayer(e);
                    yield return pop;

                    // CurTask is told the outcome only after the popup closes; a msg other than
                    // "0", "1" or "2" tells it nothing.
                    if (api.msg == "0")
                    {
                        CurTask.Instance.OnCurTaskChapterEventEnded(t.id, CurTask.Evchapterevent_ResultState.剧本结束, "完成章节事件, 剧本结束");
                    }
                    else if (api.msg == "1")
                    {
                        CurTask.Instance.OnCurTaskChapterEventEnded(t.id, CurTask.Evchapterevent_ResultState.进入下一事件, "完成章节事件, 进入下一事件");
                    }
                    else if (api.msg == "2")
                    {
                        CurTask.Instance.OnCurTaskChapterEventEnded(t.id, CurTask.Evchapterevent_ResultState.进入下一章节, "完成章节事件, 进入下一章节");
                    }
                    break;
                }
                else
                {
                    UILog.Log($"完成章节事件[{t.at_name}-{sub.ats_name})]出错：{api.msg}({api.code})");

                    WaitPopOk pop = new WaitPopOk($"完成章节事件[{t.at_name}-{sub.ats_name}]出错：{api.msg}({api.code})");

                    Message.Instance.AddLocalMessage($"完成章节事件[{t.at_name}-{sub.ats_name})]出错：{api.msg}({api.code})");

                    yield return pop;
                    // A server error code, like the network failure below, ends the chapter event
                    // with an error state once the player closes the popup.
                    CurTask.Instance.OnCurTaskChapterEventEnded(t.id, CurTask.Evchapterevent_ResultState.出错, "到达章节目标后, 向服务器请求完成章节事件时返回出错, 被动取消剧本激活");
                    break;
                }
            }
            else
            {
                UILog.Log($"完成章节事件[{t.at_name}-{sub.ats_name}]出错：{api.www.error}");

                WaitPopOk pop = new WaitPopOk($"完成章节事件[{t.at_name}-{sub.ats_name}]出错：{api.www.error}");

                Message.Instance.AddLocalMessage($"完成章节事件[{t.at_name}-{sub.ats_name}]出错：{api.www.error}");

                yield return pop;
                CurTask.Instance.OnCurTaskChapterEventEnded(t.id, CurTask.Evchapterevent_ResultState.网络错误, "到达章节目标后, 向服务器请求完成章节事件时出现网络错误, 被动取消剧本激活");
                break;
            }
        }
        Sound.Instance.BgMusicVolumeResume();
        OnFinishEventOver(e);
    }
}
