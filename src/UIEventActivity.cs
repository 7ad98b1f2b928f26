/*
 * Popup for an activity event. The public Show treats the event as new: it flashes an effect, then
 * shows the event picture and a countdown that ends in the close handler. ShowOrFinishEvent shows
 * the event at once with no timer and can also run the finish flow, which waits on the Events
 * singleton, shows a prize popup on a Finish result, hides, and passes the event to
 * OnFinishActivityEventEnd. The shown event lives in e until Hide clears it, so handlers and
 * coroutines read it before hiding.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIEventActivity : MonoSingleton<UIEventActivity>
{
    public GameObject cover;
    public GameObject content;
    public GameObject efx;

    [Header("活动图片")]
    public WebPic pic;

    [Header("倒计时")]
    public float timeout;
    public Text timeout_text;

    [Header("运行时")]
    public bool is_new_event;
    EventData e;

    private void Start()
    {
        cover.SetActive(true);
        efx.SetActive(false);
        gameObject.SetActive(false);
    }

    public bool IsRun()
    {
        return gameObject.activeSelf;
    }

    public void Show(EventData e)
    {
        this.Show(e, true);
    }

    public void ShowOrFinishEvent(EventData e, bool finish)
    {
        this.Show(e, false);

        if (finish)
        {
            e.player_answer = string.Empty;
            FinishEvent();
        }
    }

    void Show(EventData e, bool is_new_event)
    {
        gameObject.SetActive(true);
        this.e = e;
        this.is_new_event = is_new_event;

        StartCoroutine(this.RunOut());
    }

    void Hide()
    {
        efx.SetActive(false);
        gameObject.SetActive(false);
        e = null;
    }

    /// <summary>
    /// For an event that is not new there is no yield, so all of this runs at once inside
    /// StartCoroutine.
    /// </summary>
    IEnumerator RunOut()
    {
        if (this.is_new_event)
        {
            this.content.SetActive(false);
            this.efx.SetActive(false);
            // The effect stays off for one frame, then stays on for 0.8 s before the content
            // appears.
            yield return null;

            this.efx.SetActive(true);
            yield return new WaitForSeconds(0.8f);
        }

        this.efx.SetActive(false);
        this.content.SetActive(true);
        this.pic.SetPicUrl(this.e.question.aeq_pic);
        if (this.is_new_event)
        {
            StartCoroutine(CountDown());
        }
        else
        {
            this.timeout_text.text = string.Empty;
        }
    }

    IEnumerator CountDown()
    {
        var t = timeout;
        for (; ; )
        {
            // Shows the remaining whole seconds rounded up, e.g. timeout 5 shows 5 and 0.8 s left
            // shows 1; the loop ends only after 0 has been shown.
            timeout_text.text = Mathf.CeilToInt(t) + "S后自动关闭";
            if (t <= 0)
            {
                break;
            }

            yield return null;
            t -= Time.deltaTime;
        }

        yield return null;

        OnCloseButtonClicked();
    }

    public void OnCloseButtonClicked()
    {
        StopAllCoroutines();
        // Only an event that was not new is deactivated here; a new one is just hidden.
        if (is_new_event)
        {
        }
        else
        {
            MonoSingleton<CurActivityEvent>.Instance.UnActiveEvent(e.id, "玩家在活动事件弹窗直接关闭UI, 自动取消活动事件激活");
        }
        Hide();
    }
    public void onOKButtonClick()
    {
        // Stops the countdown first; then the task is cancelled, the event is activated if it is
        // not already current, and navigation starts, all reading e before Hide clears it.
        StopAllCoroutines();
        if (MonoSingleton<CurTask>.Instance.cur_task_id != -1)
        {
            MonoSingleton<CurTask>.Instance.UnActiveTask(MonoSingleton<CurTask>.Instance.cur_task_id, "玩家在活动事件弹窗中选择立即前往活动目的地, 静默取消剧本激活");
        }
        if (MonoSingleton<CurActivityEvent>.Instance.cur_activity_id != e.id)
        {
            MonoSingleton<CurActivityEvent>.Instance.ActiveEvent(e.id, "玩家在新活动事件弹窗中选择立即前往活动目的地");
        }
        MonoSingleton<CurActivityEvent>.Instance.StartNavActivity(e.id, "玩家在活动事件弹窗中选择立即前往活动目的地");
        Hide();
    }

    void FinishEvent()
    {
        StartCoroutine(this.RunFinishEvent());
    }

    private IEnumerator RunFinishEvent()
    {
        // Waits for the Events singleton to finish the event, then branches on e.event_result;
        // only Finish shows anything.
        yield return MonoSingleton<Events>.Instance.FinishEvent(this.e);

        if (this.e.event_result == EventResultType.Interrupt)
        {
        }
        else if (this.e.event_result == EventResultType.TimeOut)
        {
        }
        else if (this.e.event_result == EventResultType.Finish)
        {
            UILog.Log("展示完成事件结果", this.e.id, EventData.EventTypeName(this.e.ae_type), this.e.ae_name, "目标id", this.e.question.id);
            // With no prizes the popup gets the thank-you text and a null list.
            if (this.e.finish_prize.Count == 0)
            {
                yield return new WaitPopPrize($"恭喜你到达活动地点，谢谢参与", null);
            }
            else
            {
                yield return new WaitPopPrize($"恭喜你到达活动地点，获得以下奖励：", this.e.finish_prize.ConvertAll(p => (PrizeItem)p));
            }
        }
        else if (this.e.event_result == EventResultType.ServerError)
        {
        }
        else if (this.e.event_result == EventResultType.NetworkError)
        {
        }

        // Hide sets e to null, so the event is kept in tmp to pass on after hiding.
        var tmp = this.e;
        Hide();
        MonoSingleton<Events>.Instance.OnFinishActivityEventEnd(tmp);
    }

}
