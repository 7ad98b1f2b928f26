/*
 * Tracks the one story task the player has made current, plays its background music, and moves it
 * from idle through navigation to a chapter event. ActiveTask sets the task to Idle. StartNavTask
 * selects the current sub-task's target point and sets Nav. A per-frame coroutine watches Nav: it
 * falls back to Idle on a changed selection or missing target, and it deactivates the task once it
 * leaves OnTheWay. When location is good, the point is within ats_distance and no UI blocker is
 * open, it enters ChapteEvent and requests the chapter event from Events.
 * OnCurTaskChapterEventEnded then shows chapters, keeps ChapteEvent or deactivates, depending on
 * the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// None pairs with cur_task_id of -1; ChapteEvent covers the time between reaching the target and
/// getting the chapter event's result.
/// </summary>
public enum CurTaskState {
    None,
    Idle,
    Nav,
    ChapteEvent
}

/// <summary>
/// Adds no fields of its own to DataChangedParam.
/// </summary>
public class CurTaskChangedParam : DataChangedParam {
}

public class CurTask : DataManager<CurTask, CurTaskChangedParam> {

    /// <summary>
    /// Id of the active task, or -1 when there is none.
    /// </summary>
    public int cur_task_id { get; private set; }

    /// <summary>
    /// Public field; ShowChapters resets it to Idle and the coroutine reads it each frame.
    /// </summary>
    public CurTaskState cur_task_state;

    protected override void Awake() {
        base.Awake();

        cur_task_id = -1;
    }

    protected override void OnDestroy() {
        // During shutdown Tasks may already be gone, so the handler is removed only while it still
        // exists.
        if (null != Tasks.Instance) {
            Tasks.Instance.OnDataChanged -= OnTasksDataChanged;
        }

        base.OnDestroy();
    }

    private void Start() {
        Tasks.Instance.OnDataChanged += OnTasksDataChanged;

        StartCheckCurTaskState();
    }

    private void OnTasksDataChanged(TaskDataChangedParam param) {
        if (cur_task_id == -1) {
            return ;
        }

        if (param.ev == TaskDataChangedEv.Init) {
                    
        } else if (param.ev == TaskDataChangedEv.UpdateOne) { 
                
        }
    }

    /// <summary>
    /// Repeating the active id returns before the music restarts. GetTask's result is used
    /// directly, so the id must name a loaded task.
    /// </summary>
    public void ActiveTask(int task_id, string msg) {
        UILog.Log("CurTask", "ActiveTask", task_id, msg);

        if (cur_task_id == task_id) {
            return ;
        }

        if (cur_task_id != -1) {
        }

        cur_task_id = task_id;
        cur_task_state = CurTaskState.Idle;

        Task t = Tasks.Instance.GetTask(cur_task_id);
        t.PlayBgMusic();

        UpdateHUDSelect();
    }


    /// <summary>
    /// Ignores any id other than the active one. Otherwise it clears id and state, replaces the
    /// task music through Sound, and refreshes the HUD.
    /// </summary>
    public void UnActiveTask(int task_id, string msg) {
        UILog.Log("CurTask", "UnActiveTask", task_id, msg);

        if (cur_task_id != task_id) {
            return ;
        }

        cur_task_id = -1;
        cur_task_state = CurTaskState.None;

        Sound.Instance.PlayBgMusic(string.Empty);

        UpdateHUDSelect();
    }
    
    /// <summary>
    /// Only the active task can navigate, toward its current sub-task's target. A missing target
    /// clears the selection and pops a tip without entering Nav.
    /// </summary>
    public void StartNavTask(int task_id, string msg) {
        UILog.Log("CurTask", "StartNavTask", task_id, msg);

        if (cur_task_id != task_id) {
            return ;
        }

        Task task = Tasks.Instance.GetTask(task_id);

        LBSPoi target_poi = task.GetCurTargetPoi();
        if (null == target_poi) {
            LBSPoiManager.Instance.ClearSelectedPoi();
            App.PopTip("导航目标意外不存在");
        } else {
            LBSPoiManager.Instance.SelectPoi(target_poi);
            cur_task_state = CurTaskState.Nav;
        }


    }


    /// <summary>
    /// During Nav, a player selection that differs from the task's target deactivates the task,
    /// whereas the coroutine only returns to Idle.
    /// </summary>
    public void OnPlayerChangeSelectedPoi() {
        if (cur_task_id == -1) {
            return ;
        }

        if (cur_task_state == CurTaskState.Nav) {
            Task task = Tasks.Instance.GetTask(cur_task_id);
            LBSPoi target_poi = task.GetCurTargetPoi();
            if (target_poi != LBSPoiManager.Instance.current_poi) {
                UnActiveTask(cur_task_id, "玩家取消导航目标, 自动取消剧本激活");    
            }
        }
    }

    /// <summary>
    /// Returns true only in ChapteEvent; no task, Idle and Nav give false.
    /// </summary>
    public bool CheckDelayForceOffline() {
        if (cur_task_id == -1) {
            return false;
        }

        if (cur_task_state == CurTaskState.Idle) {
            return false;
        } else if (cur_task_state == CurTaskState.Nav) {
            return false;
        } else if (cur_task_state == CurTaskState.ChapteEvent) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Leaving location-based play deactivates whatever task is active.
    /// </summary>
    public void OnExitLBSPlay() {
        if (cur_task_id == -1) {
            return ;
        }

        UnActiveTask(cur_task_id, "退出LBS场景, 自动取消剧本激活");
    }




    /// <summary>
    /// Acts only for the active task. Request errors, unsupported kinds and unknown parameters show
    /// the chapter list (back to Idle) with a popup. Finish shows chapters and prizes, NextEvent
    /// keeps ChapteEvent, and NextChapter just shows chapters. A player close or a finish-event
    /// error deactivates the task.
    /// </summary>
    public void OnCurTaskChapterEventEnded(int task_id, ChapterEventResultType rslt_type, string req_error_msg="") {
        if (cur_task_id != task_id) {
            return ;
        }

        Task task = Tasks.Instance.GetTask(cur_task_id);

        if (rslt_type == ChapterEventResultType.ReqEventRetUnsupportedEvent) {
            ShowChapters(task);
            App.PopOK(string.Format("你到达了剧本目标，但遇到数据问题，请等待官方修复。\n(未知事件类型)"));
        } else if (rslt_type == ChapterEventResultType.ReqEventServerError) {
            ShowChapters(task);
            App.PopOK(string.Format("你到达了剧本目标，但遇到服务器错误，请检查网络或稍后重试。\n{0}", req_error_msg));
        } else if (rslt_type == ChapterEventResultType.ReqEventNetworkError) {
            ShowChapters(task);
            App.PopOK(string.Format("你到达了剧本目标，但连接服务器出错，请检查网络或稍后重试。\n{0}", req_error_msg));
        } else if (rslt_type == ChapterEventResultType.PlayerCloseEvent) {
            UnActiveTask(cur_task_id, "玩家主动关闭剧本章节事件, 自动取消剧本激活");
        } else if (rslt_type == ChapterEventResultType.UnknowMsgParam) {
            ShowChapters(task);
            App.PopOK(string.Format("抱歉，遇到数据问题，请等待官方修复。\n(未知msg参数)"));

        } else if (rslt_type == ChapterEventResultType.Finish) {
            ShowChapters(task);

            // A null or empty prize list shows the thanks text with no items; otherwise each prize
            // is passed on as a PrizeItem.
            if (null == task.finish_prize || task.finish_prize.Count == 0) {
                UIPopPrize.Instance.ShowPrize("你完成了剧本，谢谢参与！", null);
            } else {
                UIPopPrize.Instance.ShowPrize("你完成了剧本，获得以下奖励：", 
                                              task.finish_prize.ConvertAll<PrizeItem>(p=>p));
            }


            // Only logs a mismatch in the task state; the chapter list and prize popup have
            // already been shown.
            if (task.state != TaskState.Finished) {
                UILog.Log("完成章节事件接口返回剧本结束, 但剧本状态不对",
                    task.state, 
                    "最后章节ats_lastchapter", task.LastSubTask().ats_lastchapter,
                    "最后章节joining", task.LastSubTask().joining);
            }

        } else if (rslt_type == ChapterEventResultType.NextEvent) {
            cur_task_state = CurTaskState.ChapteEvent;
            // 接下来开启章节事件 应该就不需要处理了
        } else if (rslt_type == ChapterEventResultType.NextEventUnsupported) {
            ShowChapters(task);
            App.PopOK(string.Format("抱歉，遇到数据问题，请等待官方修复。\n(未知事件类型)"));

        } else if (rslt_type == ChapterEventResultType.NextChapter) {
            // 继续下一章
            ShowChapters(task);

        } else if (rslt_type == ChapterEventResultType.FinishEventServerError) {
            UnActiveTask(cur_task_id, "完成剧本章节事件失败, 自动取消剧本激活");

        } else if (rslt_type == ChapterEventResultType.FinishEventNetworkError) {
            UnActiveTask(cur_task_id, "完成剧本章节事件出错, 自动取消剧本激活");
        }
    }

    /// <summary>
    /// Setting Idle first stops the coroutine's Nav checks while the chapter panel is open; the
    /// task music is then restarted.
    /// </summary>
    private void ShowChapters(Task t) {
        cur_task_state = CurTaskState.Idle;
        UIMissionChapter.Instance.Show(t);
        t.PlayBgMusic();
    }


    /// <summary>
    /// For a non-guest with an OnTheWay task, this sets the current sub-task's ats_distance to
    /// int.MaxValue. The coroutine copies that into visit_dis, so the next Nav check with good
    /// location passes the distance test.
    /// </summary>
    public void DebugFinishCurSubTask() {
        if (Player.Instance.CheckGuest()) {
            return ;
        }

        if (-1 == cur_task_id) {
            return ;
        }

        Task t = Tasks.Instance.GetTask(cur_task_id);
        if (null == t) {
            return ;
        }

        if (t.state == TaskState.OnTheWay) {
            SubTask st = t.GetCurSubTask();
            if (null != st) {
                st.ats_distance = int.MaxValue;
            }
        }

    }

    private void StartCheckCurTaskState() {
        StartCoroutine(RunCheckCurTaskState());
    }

    /// <summary>
    /// Loops for the object's lifetime and runs its checks once per frame after yielding. It skips
    /// frames while location-based play is off or no task is active.
    /// </summary>
    private IEnumerator RunCheckCurTaskState() {
        while(true) {
            yield return null;

            if (!App.IsRunLBS()) {
                continue ;
            }

            if (-1 == cur_task_id) {
                continue ;
            }

            Task t = Tasks.Instance.GetTask(cur_task_id);

            // The task's data has vanished, so the activation is dropped.
            if (null == t) {
                UnActiveTask(cur_task_id, "剧本数据意外不存在, 自动取消剧本激活");
                continue ;
            }

            if (CurTaskState.Idle == cur_task_state) {

            } else if (CurTaskState.Nav == cur_task_state) {

                LBSPoi tp = t.GetCurTargetPoi();

                // Without a target, navigation stops and the selection is cleared, but the task
                // stays active in Idle.
                if (null == tp) {
                    LBSPoiManager.Instance.ClearSelectedPoi();
                    cur_task_state = CurTaskState.Idle;
                    continue ;
                }

                if (tp != LBSPoiManager.Instance.current_poi) {
                    // 被修改 切换导航失败 以用户为准
                    cur_task_state = CurTaskState.Idle;
                    continue ;
                }

                // Any task state other than OnTheWay during navigation deactivates the task.
                if (TaskState.OnTheWay != t.state) {
                    UnActiveTask(cur_task_id, "剧本导航过程中状态改变(如超时), 自动取消剧本激活, state: " + t.state);
                    continue ;
                }

                // Distance is not trusted without a good location fix, so the check waits for a
                // later frame.
                if (AMapLocationHelperMono.Instance.LocWorkState != LocationWorkState.EverythingOK ) {
                    continue ;
                }

                SubTask st = t.GetCurSubTask();
                // visit_dis is refreshed from the sub-task every frame, so a changed ats_distance
                // takes effect at once. Example: dis 30 against ats_distance 50 triggers the
                // chapter event.
                tp.visit_dis = st.ats_distance;

                if (tp.dis <= tp.visit_dis) {

                    // While any UI blocker is registered, triggering is postponed: the state stays
                    // Nav and the check repeats next frame.
                    if (BlockCheckTriggerEventUIMarker.ui_blockers.Count > 0) {
                        continue ;
                    }

                    // Moving to ChapteEvent before the request keeps the next frame from sending
                    // it again.
                    LBSPoiManager.Instance.ClearSelectedPoi();
                    cur_task_state = CurTaskState.ChapteEvent;
                    Events.Instance.GetChapterEvent(t.id);
                }


            } else if (CurTaskState.ChapteEvent == cur_task_state) {

            }



                
        }
    }

    /// <summary>
    /// The HUD may not exist yet, so the refresh is skipped when it is absent.
    /// </summary>
    private void UpdateHUDSelect() {
        if (null != UIHudMission.Instance) {
            UIHudMission.Instance.UpdateSelect();
        }
    }

}
