/*
 * Popup for a dice duel between the player and the system. Show resets the points, spins both
 * dice, and either shows a close button for task events or starts a timeout countdown. The first
 * of a player click, the timeout or a close goes through Stop, which marks the event and starts
 * the finish flow. The Events singleton finishes the event; on a Finish result the system point is
 * shown and compared with the player's, and a prize popup follows before Hide stops the dice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventDiceThrow : MonoSingleton<UIEventDiceThrow>
{
    public GameObject cover;
    public GameObject content;
    public Image sys_dice;
    public Text tip;
    public Image player_dice;

    [Header("倒计时-关闭")]
    public float timeout;
    public Text timeout_text;
    public Button close;

    [Header("运行时")]
    public int player_point = -1;
    public int sys_point = -1;
    /// <summary>
    /// Set by the first Stop call, so later clicks or the timeout are ignored until the next Show.
    /// </summary>
    public bool stoped;
    EventData e;

    private void Start()
    {
        cover.SetActive(true);
        gameObject.SetActive(false);
    }

    public bool IsRun()
    {
        return gameObject.activeSelf;
    }

    public void Show(EventData e)
    {
        gameObject.SetActive(true);
        this.e = e;
        this.player_point = -1;
        this.sys_point = -1;
        this.stoped = false;
        tip.text = "点击玩家骰子停止！";
        MonoSingleton<UIDiceAnimator>.Instance.Run(sys_dice, true);
        MonoSingleton<UIDiceAnimator>.Instance.Run(player_dice, true);

        if (this.e.is_task_event)
        {
            this.timeout_text.gameObject.SetActive(false);
            this.close.gameObject.SetActive(true);
        }
        else
        {
            this.timeout_text.gameObject.SetActive(true);
            this.close.gameObject.SetActive(false);
            StartCoroutine(CountDown());
        }
    }

    IEnumerator CountDown()
    {
        var t = timeout;
        for (; ; )
        {
            timeout_text.text = Mathf.CeilToInt(t) + "S后超时";
            if (t <= 0)
            {
                break;
            }

            yield return null;
            t -= Time.deltaTime;
        }

        // Timeout path: the countdown coroutine ends right after this call, so Stop stops no
        // coroutines here.
        this.Stop(0);
    }

    void Hide()
    {
        gameObject.SetActive(false);
        MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice);
        MonoSingleton<UIDiceAnimator>.Instance.Stop(player_dice);
        e = null;
    }

    public void OnPlayerDiceClick()
    {
        UILog.Log("OnPlayerDiceClick");
        this.Stop(1);
    }

    void Stop(int result)
    {
        if (this.stoped)
        {
            return;
        }
        this.stoped = true;

        // result is 0 for the timeout, 1 for the player's click and 2 for the close button.
        if (result == 0)
        {
            e.run_time_out = true;
            FinishEvent();
        }
        else if (result == 1)
        {
            // Random.Range on ints excludes the max, so the player rolls 1 to 6.
            this.player_point = UnityEngine.Random.Range(1, 7);

            MonoSingleton<UIDiceAnimator>.Instance.Stop(player_dice);
            MonoSingleton<UIDiceAnimator>.Instance.SetPoint(player_dice, this.player_point);

            e.player_answer = player_point.ToString();

            // Coroutines are stopped before FinishEvent, so the countdown ends while the finish
            // coroutine started afterwards keeps running.
            StopAllCoroutines();
            FinishEvent();
        }
        else if (result == 2)
        {
            e.interrupted = true;

            StopAllCoroutines();
            FinishEvent();
        }
    }

    public void OnCloseBTClick()
    {
        UILog.Log("OnCloseBTClick");
        this.Stop(2);
    }

    void FinishEvent()
    {
        StartCoroutine(this.RunFinishEvent());
    }

    private IEnumerator RunFinishEvent()
    {
        yield return MonoSingleton<Events>.Instance.FinishEvent(this.e);

        if (this.e.event_result == EventResultType.Interrupt)
        {
        }
        else if (this.e.event_result == EventResultType.TimeOut)
        {
        }
        else if (this.e.event_result == EventResultType.Finish)
        {
            // The system point comes from the event's aeq_option1, not from a local roll.
            this.sys_point = MyExtensions.TryParseInt(this.e.aeq_option1, 1);
            MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice);
            MonoSingleton<UIDiceAnimator>.Instance.SetPoint(sys_dice, this.sys_point);

            yield return new WaitForSeconds(0.1f);

            // Only a higher player point wins and equal points are a draw, e.g. system 4 vs player
            // 5 wins, 4 vs 4 draws, 5 vs 4 loses.
            var win = this.player_point > this.sys_point;
            var nowin = this.player_point == this.sys_point;

            UILog.Log("展示完成事件结果", this.e.id, EventData.EventTypeName(this.e.ae_type), this.e.ae_name, "玩家点数", this.player_point, "系统点数", this.sys_point);
            tip.text = $"(系统)<color=white>{this.sys_point}</color> vs <color=white>{this.player_point}</color>(你)，<color=red>{(win ? "你赢了" : (nowin ? "平局" : "你输了"))}</color>！";
            yield return new WaitForSeconds(2f);

            // With no prizes the popup gets the result text and a null list.
            if (e.finish_prize.Count == 0)
            {
                yield return new WaitPopPrize($"{(win ? "恭喜你赢了" : (nowin ? "很遗憾你没赢" : "很遗憾你输了"))}，谢谢参与", null);
            }
            else
            {
                yield return new WaitPopPrize($"{(win ? "恭喜你赢了" : (nowin ? "很遗憾你没赢" : "很遗憾你输了"))}，获得以下奖励：", this.e.finish_prize.ConvertAll(p => (PrizeItem)p));
            }
        }
        else if (this.e.event_result == EventResultType.ServerError)
        {
        }
        else if (this.e.event_result == EventResultType.NetworkError)
        {
        }

        // Every result, errors included, ends here; Hide also stops both dice animations.
        Hide();
    }
}
