/*
 * Tracks the one activity event the player has made current and moves it through idle, navigation
 * and finishing states. ActiveEvent picks the event and sets it Idle. StartNavActivity selects the
 * event's target point on the map and moves it to Nav. A per-frame coroutine started in Start
 * watches Nav: it drops back to Idle if the selection changes or the target is gone, and it
 * deactivates the event if joining becomes nonzero. Once location is good and the point is within
 * ae_distance, it asks Events to finish the event and enters FinishEvent. UnActiveEvent resets the
 * id to -1 and the state to None, and changes of activation refresh the event HUD selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// None pairs with cur_activity_id of -1; Idle, Nav and FinishEvent are the states an active event
/// moves through.
/// </summary>
public enum CurActivityState {
    None,
    Idle,
    Nav,
    FinishEvent
}

/// <summary>
/// A DataManager singleton, so it survives scene loads and is reached through Instance.
/// </summary>
public class CurActivityEvent : DataManager<CurActivityEvent, CurActivityChangedParam> {

    /// <summary>
    /// Id of the active event, or -1 when there is none; outside Awake, only ActiveEvent and
    /// UnActiveEvent set it.
    /// </summary>
    public int cur_activity_id { get; private set; }

    /// <summary>
    /// Public and writable from outside; the coroutine reads it every frame to decide which checks
    /// to run.
    /// </summary>
    public CurActivityState cur_activity_state;

    protected override void Awake() {
        base.Awake();

        // -1 is the "nothing active" marker that every public entry point compares against.
        cur_activity_id = -1;
    }

    protected override void OnDestroy() {
        // During shutdown Events may already be gone, so the handler is removed only while that
        // singleton still exists.
        if (null != Events.Instance) {
            Events.Instance.OnDataChanged -= OnEventsDataChanged;
        }

        base.OnDestroy();
    }

    private void Start() {
        // Start runs after Awake, so cur_activity_id is already -1 by the coroutine's first frame.
        Events.Instance.OnDataChanged += OnEventsDataChanged;

        StartCheckCurActivityState();
    }

    /// <summary>
    /// Returns at once when no event is active; otherwise it branches on the kind of change.
    /// </summary>
    private void OnEventsDataChanged(EventDataChangedParam param) {
        if (cur_activity_id == -1) {
            return ;
        }

        if (param.ev == EventDataChangedEv.Init) {
                    
        } else if (param.ev == EventDataChangedEv.UpdateOne) { 
                
        }
    }

    /// <summary>
    /// Calling with the id that is already active does nothing, so a navigating event is not pushed
    /// back to Idle. A different id replaces the current one and restarts at Idle.
    /// </summary>
    public void ActiveEvent(int event_id, string msg) {
        UILog.Log("CurActivity", "ActiveEvent", event_id, msg);

        if (cur_activity_id == event_id) {
            return ;
        }

        if (cur_activity_id != -1) {
        }

        cur_activity_id = event_id;
        cur_activity_state = CurActivityState.Idle;

        UpdateHUDSelect();
    }

    /// <summary>
    /// Ignores any id that is not the active one, so a stale caller cannot clear another event's
    /// activation.
    /// </summary>
    public void UnActiveEvent(int event_id, string msg) {
        UILog.Log("CurActivity", "UnActiveTask", event_id, msg);

        if (cur_activity_id != event_id) {
            return ;
        }

        cur_activity_id = -1;
        cur_activity_state = CurActivityState.None;

        UpdateHUDSelect();
    }

    /// <summary>
    /// Only the active event can start navigating. If it has a target, that point is selected and
    /// the state becomes Nav. If not, the selection is cleared, a tip pops up and the state is left
    /// as it was.
    /// </summary>
    public void StartNavActivity(int event_id, string msg) {
        UILog.Log("CurActivity", "StartNavActivity", event_id, msg);

        if (cur_activity_id != event_id) {
            return ;
        }

        EventData ev = Events.Instance.GetEvent(event_id);

        LBSPoi target_poi = ev.GetTargetPoi();
        if (null == target_poi) {
            LBSPoiManager.Instance.ClearSelectedPoi();
            App.PopTip("导航目标意外不存在");
        } else {
            LBSPoiManager.Instance.SelectPoi(target_poi);
            cur_activity_state = CurActivityState.Nav;
        }


    }


    /// <summary>
    /// Called when the player picks a different map point. During Nav, a selection that no longer
    /// matches the target deactivates the event outright, whereas the coroutine only drops back to
    /// Idle.
    /// </summary>
    public void OnPlayerChangeSelectedPoi() {
        if (cur_activity_id == -1) {
            return ;
        }

        if (cur_activity_state == CurActivityState.Nav) {
            EventData ev = Events.Instance.GetEvent(cur_activity_id);
            LBSPoi target_poi = ev.GetTargetPoi();
            if (target_poi != LBSPoiManager.Instance.current_poi) {
                UnActiveEvent(cur_activity_id, "玩家取消导航目标, 自动取消活动事件激活");    
            }
        }
    }

    /// <summary>
    /// Returns true only in FinishEvent, once a finish request has started; no event, Idle and Nav
    /// all give false.
    /// </summary>
    public bool CheckDelayForceOffline() {
        if (cur_activity_id == -1) {
            return false;
        }

        if (cur_activity_state == CurActivityState.Idle) {
            return false;
        } else if (cur_activity_state == CurActivityState.Nav) {
            return false;
        } else if (cur_activity_state == CurActivityState.FinishEvent) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Leaving location-based play deactivates whatever event is active.
    /// </summary>
    public void OnExitLBSPlay() {
        if (cur_activity_id == -1) {
            return ;
        }

        UnActiveEvent(cur_activity_id, "退出LBS场景, 自动取消活动事件激活");
    }


    /// <summary>
    /// Acts only for the active event. Timeout, success, server error and network error each
    /// deactivate it with their own log message; any other result leaves it active.
    /// </summary>
    public void OnCurActivityEventEnded(int event_id, EventResultType rslt_type) {
        if (cur_activity_id != event_id) {
            return ;
        }

        if (rslt_type == EventResultType.TimeOut) {
            UnActiveEvent(cur_activity_id, "活动事件未在规定时间内完成, 自动取消活动事件激活");
        } else if (rslt_type == EventResultType.Success) {
            UnActiveEvent(cur_activity_id, "成功完成活动事件, 自动取消活动事件激活");
        } else if (rslt_type == EventResultType.ServerError || 
                   rslt_type == EventResultType.NetworkError ) {
            UnActiveEvent(cur_activity_id, "请求完成活动事件过程中出错, 自动取消活动事件激活");
        }

    }


    /// <summary>
    /// For a non-guest with an active Activity event whose joining is 0, raising ae_distance to
    /// int.MaxValue makes the coroutine's distance test pass on its next Nav frame with a good
    /// location fix.
    /// </summary>
    public void DebugFinishCurActivityEvent() {
        if (Player.Instance.CheckGuest()) {
            return ;
        }

        if (-1 == cur_activity_id) {
            return ;
        }

        EventData ev = Events.Instance.GetEvent(cur_activity_id);
        if (null == ev) {
            return ;
        }

        if (ev.ae_type == EventKind.Activity && ev.joining == 0) {
            ev.ae_distance = int.MaxValue;
        }

    }



    private void StartCheckCurActivityState() {
        StartCoroutine(RunCheckCurActivityState());
    }

    /// <summary>
    /// Loops for the object's lifetime and runs its checks once per frame after yielding. It skips
    /// frames while location-based play is off or no event is active.
    /// </summary>
    private IEnumerator RunCheckCurActivityState() {
        while(true) {
            yield return null;

            if (!App.IsRunLBS()) {
                continue ;
            }

            if (-1 == cur_activity_id) {
                continue ;
            }


            EventData e = Events.Instance.GetEvent(cur_activity_id);

            // The event's data has vanished, so the activation is dropped.
            if (null == e) {
                UnActiveEvent(cur_activity_id, "活动事件数据意外不存在, 自动取消活动事件激活");
                continue ;
            }

            if (CurActivityState.Idle == cur_activity_state) {

            } else if (CurActivityState.Nav == cur_activity_state) {

                LBSPoi ep = e.GetTargetPoi();

                // Without a target, navigation cannot continue. The selection is cleared and the
                // state returns to Idle, but the event stays active.
                if (null == ep) {
                    LBSPoiManager.Instance.ClearSelectedPoi();
                    cur_activity_state = CurActivityState.Idle;
                    continue ;
                }

                if (ep != LBSPoiManager.Instance.current_poi) {
                    // 被修改 切换导航失败 以用户为准
                    cur_activity_state = CurActivityState.Idle;
                    continue ;
                }


                // A nonzero joining value during navigation deactivates the event.
                if (e.joining != 0) {
                    UnActiveEvent(cur_activity_id, "活动事件导航过程中状态改变(如超时), 自动取消活动事件激活, joining: " + e.joining);
                    continue ;
                }


                // Distance is not trusted without a good location fix, so the check waits for a
                // later frame.
                if (AMapLocationHelperMono.Instance.LocWorkState != LocationWorkState.EverythingOK ) {
                    continue ;
                }


                // Example: ep.dis 40 with ae_distance 50 passes. The selection is cleared and the
                // state moves to FinishEvent only if StartFinishActivityEvent reports that it
                // started; otherwise the same check repeats next frame.
                if (ep.dis <= e.ae_distance) {
                    if (Events.Instance.StartFinishActivityEvent(e)) {
                        LBSPoiManager.Instance.ClearSelectedPoi();
                        cur_activity_state = CurActivityState.FinishEvent;
                    }
                }


            } else if (CurActivityState.FinishEvent == cur_activity_state) {

            }


        }
    }


    /// <summary>
    /// The HUD may not exist yet, so the refresh is skipped when it is absent.
    /// </summary>
    private void UpdateHUDSelect() {
        if (null != UIHudEvent.Instance) {
            UIHudEvent.Instance.UpdateSelect();
        }
    }

}
