/*
 * Popup for a rock-paper-scissors round against the system. Show resets the system image to the
 * unknown sprite and the three player buttons to their normal sprites, then either shows a close
 * button for task events or starts a timeout countdown. The first of a gesture click, the timeout
 * or a close goes through Stop, which marks the event and starts the finish flow. After the Events
 * singleton finishes the event, a Finish result reveals the system gesture, decides the round and
 * shows a prize popup, and every result ends with Hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventFingerGuess : MonoSingleton<UIEventFingerGuess>
{
    public GameObject cover;
    public GameObject content;

    [Header("图片")]
    public Sprite unkown;
    public Sprite normal_stone;
    public Sprite normal_scissors;
    public Sprite normal_cloth;
    public Sprite gold_stone;
    public Sprite gold_scissors;
    public Sprite gold_cloth;

    [Header("系统出拳")]
    public Image sys;

    [Header("玩家出拳")]
    public Text tip;
    public Image player_stone;
    public Image player_scissors;
    public Image player_cloth;

    [Header("倒计时-关闭")]
    public float timeout;
    public Text timeout_text;
    public Button close;

    [Header("运行时")]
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
        this.stoped = false;
        this.sys.sprite = this.unkown;
        tip.text = "请选择你要出的手势！";
        this.player_stone.sprite = this.normal_stone;
        this.player_scissors.sprite = this.normal_scissors;
        this.player_cloth.sprite = this.normal_cloth;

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

        // The countdown ends right after this call, so this path stops no coroutines.
        this.Stop(0);
    }

    void Hide()
    {
        gameObject.SetActive(false);
        e = null;
    }

    public void OnStoneButtonClick()
    {
        UILog.Log("OnStoneButtonClick");
        this.Stop(1, FingerGuess.Stone);
    }

    public void OnScissorsButtonClick()
    {
        UILog.Log("OnScissorsButtonClick");
        this.Stop(1, FingerGuess.Scissors);
    }

    public void OnClothButtonClick()
    {
        UILog.Log("OnClothButtonClick");
        this.Stop(1, FingerGuess.Cloth);
    }

    /// <summary>
    /// guess only matters when result is 1, a click; the timeout (0) and close (2) leave it at its
    /// default.
    /// </summary>
    void Stop(int result, FingerGuess guess = FingerGuess.Cloth)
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
            // The chosen gesture's button turns gold and stays that way until the next Show.
            if (guess == FingerGuess.Stone)
            {
                this.player_stone.sprite = this.gold_stone;
            }
            else if (guess == FingerGuess.Scissors)
            {
                this.player_scissors.sprite = this.gold_scissors;
            }
            else if (guess == FingerGuess.Cloth)
            {
                this.player_cloth.sprite = this.gold_cloth;
            }

            // The answer is sent as the enum's integer value, written as text.
            e.player_answer = ((int)guess).ToString();

            // The countdown is stopped before the finish coroutine is started, so only the
            // countdown ends.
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
            // The system gesture comes from aeq_option1; a value that matches none of the three
            // gestures leaves the unknown sprite and makes win false.
            var sys = (FingerGuess)MyExtensions.TryParseInt(this.e.aeq_option1, 1);
            if (sys == FingerGuess.Stone)
            {
                this.sys.sprite = this.normal_stone;
            }
            else if (sys == FingerGuess.Scissors)
            {
                this.sys.sprite = this.normal_scissors;
            }
            else if (sys == FingerGuess.Cloth)
            {
                this.sys.sprite = this.normal_cloth;
            }

            yield return new WaitForSeconds(0.1f);

            // The player's gesture is read back from the answer written in Stop.
            var ply = (FingerGuess)MyExtensions.TryParseInt(this.e.player_answer, 1);
            var win = false;
            // The player wins with Cloth against Stone, Stone against Scissors and Scissors
            // against Cloth.
            if (sys == FingerGuess.Stone)
            {
                win = ply == FingerGuess.Cloth;
            }
            else if (sys == FingerGuess.Scissors)
            {
                win = ply == FingerGuess.Stone;
            }
            else if (sys == FingerGuess.Cloth)
            {
                win = ply == FingerGuess.Scissors;
            }
            // Equal gestures are a tie; anything else that is not a win is a loss.
            var nowin = sys == ply;

            UILog.Log("展示完成事件结果", this.e.id, EventData.EventTypeName(this.e.ae_type), this.e.ae_name, "玩家出拳", ply, "系统出拳", sys);
            tip.text = $"(系统)<color=white>{FingerName.Get(sys)}</color> vs <color=white>{FingerName.Get(ply)}</color>(你)，<color=red>{(win ? "你赢了" : (nowin ? "平手" : "你输了"))}</color>！";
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

        Hide();
    }
}
