/*
 * Popup for a big-or-small guess on three system dice. Show resets the guess and the points, spins
 * the three dice, resets both guess buttons to their normal sprites, and shows either a close
 * button for task events or a timeout countdown. The first of a guess click, the timeout or a
 * close goes through Stop, which marks the event and starts the finish flow. After the Events
 * singleton finishes the event, a Finish result shows the three faces, compares their sum with the
 * guess and shows a prize popup; every result ends with Hide, which stops the dice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventGuessSize : MonoSingleton<UIEventGuessSize>
{
    public GameObject cover;
    public GameObject content;

    [Header("图片")]
    public Sprite normal_big;
    public Sprite normal_small;
    public Sprite gold_big;
    public Sprite gold_small;

    [Header("系统")]
    public Image sys_dice1;
    public Image sys_dice2;
    public Image sys_dice3;

    [Header("玩家")]
    public Text tip;
    public Image guess_big;
    public Image guess_small;

    [Header("倒计时-关闭")]
    public float timeout;
    public Text timeout_text;
    public Button close;

    [Header("运行时")]
    public int player_guess = -1;
    public int sys_point1 = -1;
    public int sys_point2 = -1;
    public int sys_point3 = -1;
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
        this.player_guess = -1;
        this.sys_point1 = -1;
        this.sys_point2 = -1;
        this.sys_point3 = -1;
        this.stoped = false;
        tip.text = "选择猜大或猜小，1-9点为小，10-18点为大";
        MonoSingleton<UIDiceAnimator>.Instance.Run(sys_dice1, true);
        MonoSingleton<UIDiceAnimator>.Instance.Run(sys_dice2, true);
        MonoSingleton<UIDiceAnimator>.Instance.Run(sys_dice3, true);
        this.guess_big.sprite = this.normal_big;
        this.guess_small.sprite = this.normal_small;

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

        // The timeout passes guess 0, but only the click path stores a guess; the countdown ends
        // right after this call.
        this.Stop(0, 0);
    }

    void Hide()
    {
        gameObject.SetActive(false);
        MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice1);
        MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice2);
        MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice3);
        e = null;
    }

    public void OnGuessBigClick()
    {
        UILog.Log("OnGuessBigClick");
        this.Stop(1, 1);
    }

    public void OnGuessSmallClick()
    {
        UILog.Log("OnGuessSmallClick");
        this.Stop(1, 0);
    }

    /// <summary>
    /// result is 0 for the timeout, 1 for a guess click and 2 for the close button.
    /// </summary>
    void Stop(int result, int guess = 0)
    {
        if (this.stoped)
        {
            return;
        }
        this.stoped = true;

        if (result == 0)
        {
            e.run_time_out = true;
            FinishEvent();
        }
        else if (result == 1)
        {
            if (guess == 0)
            {
                this.guess_small.sprite = this.gold_small;
            }
            else if (guess == 1)
            {
                this.guess_big.sprite = this.gold_big;
            }

            // Only this path sets player_guess and the answer, which is sent as 1 or 0 in text.
            this.player_guess = guess;
            e.player_answer = this.player_guess.ToString();

            // The countdown is stopped before the finish coroutine is started, so that coroutine
            // keeps running.
            StopAllCoroutines();
            this.FinishEvent();
        }
        else if (result == 2)
        {
            e.interrupted = true;

            StopAllCoroutines();
            this.FinishEvent();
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
            // Each die's point comes from its own option field of the event.
            this.sys_point1 = MyExtensions.TryParseInt(this.e.aeq_option1, 1);
            this.sys_point2 = MyExtensions.TryParseInt(this.e.aeq_option2, 2);
            this.sys_point3 = MyExtensions.TryParseInt(this.e.aeq_option3, 3);
            MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice1);
            MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice2);
            MonoSingleton<UIDiceAnimator>.Instance.Stop(sys_dice3);
            MonoSingleton<UIDiceAnimator>.Instance.SetPoint(sys_dice1, this.sys_point1);
            MonoSingleton<UIDiceAnimator>.Instance.SetPoint(sys_dice2, this.sys_point2);
            MonoSingleton<UIDiceAnimator>.Instance.SetPoint(sys_dice3, this.sys_point3);

            yield return new WaitForSeconds(0.1f);
            // Sums of 10 or more count as big (1) and 9 or less as small (0), e.g. 3+4+2=9 is
            // small and 3+4+3=10 is big.
            var sys_point_sum = this.sys_point1 + this.sys_point2 + this.sys_point3;
            // After a timeout player_guess is still -1, which matches neither 0 nor 1, so win is
            // false if a Finish result follows.
            var win = (sys_point_sum > 9 ? 1 : 0) == this.player_guess;

            UILog.Log("展示完成事件结果", this.e.id, EventData.EventTypeName(this.e.ae_type), this.e.ae_name, "玩家(1猜大0猜小)", this.player_guess, "色子1", this.sys_point1, "色子2", this.sys_point2, "色子3", this.sys_point3, "总点数(9小10大)", sys_point_sum, "胜负", win);
            tip.text = $"(系统)<color=white>{sys_point_sum}点{(sys_point_sum > 9 ? "大" : "小")}</color> vs <color=white>{(this.player_guess == 0 ? "小" : "大")}</color>(你)，<color=red>{(win ? "你猜对了" : "你猜错了")}</color>！";
            yield return new WaitForSeconds(2f);

            // With no prizes the popup gets the result text and a null list.
            if (e.finish_prize.Count == 0)
            {
                yield return new WaitPopPrize($"{(win ? "恭喜你猜对了" : "很遗憾你猜错了")}，谢谢参与", null);
            }
            else
            {
                yield return new WaitPopPrize($"{(win ? "恭喜你猜对了" : "很遗憾你猜错了")}，获得以下奖励：", this.e.finish_prize.ConvertAll(p => (PrizeItem)p));
            }
        }
        else if (this.e.event_result == EventResultType.ServerError)
        {
        }
        else if (this.e.event_result == EventResultType.NetworkError)
        {
        }

        Hide();
    }
}
