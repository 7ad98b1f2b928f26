/*
 * Shows an event's story panel. Show stores the EventData, resets the choice and the stop flag,
 * and starts RunOut, which plays a short effect and then fills the panel. It sets up the picture
 * or video, the audio, title, story text and prize line, and either the answer buttons or a
 * mini-game icon. For events that are not task events, a countdown coroutine runs; it pauses while
 * audio or video plays and calls Stop with a timeout or mini-game code when it reaches zero.
 * Option clicks, the close button and the mini-game button also go through Stop, whose flag lets
 * only the first call take effect. Timeouts, answers and closes continue in RunFinishEvent, which
 * waits for the Events singleton, pops a message on an Ok result, then hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 事件剧情界面
/// </summary>
public class UIEventStory : MonoSingleton<UIEventStory>
{
    public GameObject cover;
    public GameObject content;
    public GameObject efx;//演示动画

    [Header("卡牌图片")]
    public Sprite def_pic_v;
    /// <summary>
    /// Placeholder sprite for the horizontal layout, put on both the mask and the picture before
    /// the picture URL is set.
    /// </summary>
    public Sprite def_pic_h;
    public RectTransform pic_root;
    public Image pic_mask_img;
    public WebPic pic;

    [Header("卡牌信息")]
    public GameObject designer;
    public Text designer_txt;
    public GameObject card_id;
    public Text card_id_txt;

    [Header("音视频播放")]
    public UIEventAudioHelper audio_helper;
    public UIEventVideoHelper video_helper;

    [Header("事件信息")]
    public Text title;
    public Text story;//话术
    public UIEventPrizeScrollText prize;//奖励

    [Header("选择题")]
    public GameObject choce;//选择题
    public List<Button> opt_bts;//选择按钮
    public List<Text> opt_txts;//选择选项

    [Header("小游戏")]
    public Image start_minigame;//开始界面的小游戏图标
    public Sprite dice;
    public Sprite guess_big;
    public Sprite finger_guess;

    [Header("倒计时-关闭")]
    public float timeout;//选择超时时长
    public Text timeout_text;
    public Button close;

    [Header("运行时")]
    public Vector2 def_pic_size_h;
    public Vector2 def_pic_size_v;
    public bool pic_show_horizontal = false;
    /// <summary>
    /// Set by the first Stop call and cleared by Show, so a click landing on the same frame as a
    /// timeout still finishes the event once.
    /// </summary>
    private bool stoped = false;
    private EventData e;
    public int player_choice = -1;//从0开始计数

    protected override void Awake()
    {
        base.Awake();

        // Must run before any RunOut, which switches pic_root between these two sizes.
        this.def_pic_size_h = pic_root.sizeDelta;
        this.def_pic_size_v.x = this.def_pic_size_h.y;
        this.def_pic_size_v.y = this.def_pic_size_h.x;
    }
    private void Start()
    {
        cover.SetActive(true);
        this.efx.SetActive(false);

        // Starts hidden; Show activates the object before starting RunOut, because Unity cannot
        // start a coroutine on an inactive object.
        this.gameObject.SetActive(false);
    }
    public bool IsRun()
    {
        return this.gameObject.activeSelf;
    }
    public void Show(EventData e)
    {
        this.gameObject.SetActive(true);
        this.e = e;
        this.player_choice = -1;

        this.stoped = false;
        this.StartCoroutine(RunOut());
    }
    /// <summary>
    /// The video helper's Stop also restores the background music volume. Clearing e means nothing
    /// may read it after the panel hides.
    /// </summary>
    private void Hide()
    {
        this.video_helper.Stop();
        this.audio_helper.Stop();
        this.efx.SetActive(false);
        this.gameObject.SetActive(false);
        this.e = null;
    }
    private IEnumerator RunOut()
    {
        this.content.SetActive(false);
        this.efx.SetActive(false);
        // The one-frame gap between turning efx off and on lets its animation restart from the
        // beginning, then 0.8 s pass before the content appears.
        yield return null;
        this.efx.SetActive(true);
        yield return new WaitForSeconds(0.8f);
        this.efx.SetActive(false);
        this.content.gameObject.SetActive(true);
        // A value of 1 selects the horizontal size and sprites; any other value gives the vertical
        // ones.
        if (e.ae_somehowthetag == 1)
        {
            this.pic_show_horizontal = true;
            this.pic_root.sizeDelta = this.def_pic_size_h;
            this.pic_mask_img.sprite = this.def_pic_h;
            this.pic.img.sprite = this.def_pic_h;
        }
        else
        {
            this.pic_show_horizontal = false;
            this.pic_root.sizeDelta = this.def_pic_size_v;
            this.pic_mask_img.sprite = this.def_pic_v;
            this.pic.img.sprite = this.def_pic_v;
        }
        // With no video URL, the card picture, credits and audio are shown. With a video URL, the
        // video plays and the picture, credits and audio are cleared. Each helper gets an empty
        // string in the branch that does not use it, which resets it.
        if (string.IsNullOrEmpty(e.ae_video_url))
        {
            // 显示图片
            this.video_helper.Init(string.Empty);
            this.pic.SetPicUrl(this.e.question.aeq_pic);
            // 设计者和编号
            this.designer.SetActive(!string.IsNullOrEmpty(this.e.ae_card_copyright));
            this.designer_txt.text = "版权：" + this.e.ae_card_copyright;
            this.card_id.SetActive(!string.IsNullOrEmpty(this.e.ae_card_number));
            this.card_id_txt.text = "编号：" + this.e.ae_card_number;
            // 播放音频
            this.audio_helper.Init(e.ae_audio_url);
        }
        else
        {
            // 播放视频
            this.video_helper.Init(e.ae_video_url);
            // 显示图片
            pic.SetPicUrl(string.Empty);
            // 设计者和编号
            this.designer.SetActive(false);
            this.card_id.SetActive(false);
            // 播放音频
            this.audio_helper.Init(string.Empty);
        }
        // In the editor the event id is appended in red: the custom numeric format puts the number
        // in place of the 0, so id 12 gives <color=red>12</color>.
        this.title.text = e.ae_name + (Application.isEditor ? e.id.ToString("<color=red>0</color>") : string.Empty);
        this.story.text = this.e.question.aeq_title;

        // An empty prize list shows the word for none. Otherwise each prize is shown as a blue
        // name, Constants.space_x_space and its count, joined with commas.
        this.prize.ReSet("奖励：" + (this.e.prize.Count == 0 ? "无" : string.Join(",", this.e.prize.Select(ep => "<color=#029BFAFF>" + ep.aep_name + "</color>" + Constants.space_x_space + ep.aep_counts).ToArray())));

        if (e.ae_type == EventKind.Choice)
        {
            this.choce.SetActive(true);
            this.start_minigame.gameObject.SetActive(false);
            int k = 0;
            // Only as many buttons as both lists allow are shown, labelled by incrementing a char
            // from 'A'; the rest are hidden. With 4 buttons and 3 options, buttons 0-2 show A-C
            // and button 3 is hidden.
            var n = Mathf.Min(this.opt_bts.Count, e.question.aeq_options.Count);
            var a = 'A';
            for (; k < n; k++)
            {
                this.opt_bts[k].gameObject.SetActive(true);
                this.opt_txts[k].text = string.Format("{0}. {1}", a, e.question.aeq_options[k].text).Replace(" ", Constants.non_breaking_space);
                ++a;
            }
            for (; k < this.opt_bts.Count; k++)
            {
                this.opt_bts[k].gameObject.SetActive(false);
            }
        }
        else
        {
            this.choce.SetActive(false);
            this.start_minigame.gameObject.SetActive(true);
            // For any other event kind, start_minigame keeps whatever sprite it already had.
            if (e.ae_type == EventKind.DiceThrow)
            {
                this.start_minigame.sprite = this.dice;
            }
            else if (e.ae_type == EventKind.FingerGuess)
            {
                this.start_minigame.sprite = this.finger_guess;
            }
            else if (e.ae_type == EventKind.GuessSize)
            {
                this.start_minigame.sprite = this.guess_big;
            }
        }

        // Task events get a close button and no countdown. Other events get a countdown: Choice
        // events time out, and the rest go on to the mini-game.
        if (e.is_task_event)
        {
            this.timeout_text.gameObject.SetActive(false);
            this.close.gameObject.SetActive(true);
        }
        else
        {
            this.timeout_text.gameObject.SetActive(true);
            this.close.gameObject.SetActive(false);
            if (e.ae_type == EventKind.Choice)
            {
                this.StartCoroutine(CountDown1());
            }
            else
            {
                this.StartCoroutine(CountDown2());
            }
        }
    }
    private IEnumerator CountDown1()
    {
        var t = this.timeout;
        while (true)
        {
            // The label is written before the zero check, so it shows 0 for one frame before Stop
            // runs. With a timeout of 10 and 9.2 s left, CeilToInt shows 10.
            timeout_text.text = Mathf.CeilToInt(t) + "S后超时";
            yield return null;
            if (t <= 0)
            {
                break;
            }
            // A frame with audio or video playing uses no time, so the countdown waits until the
            // media ends or is paused.
            if (this.audio_helper.IsPlaying() || this.video_helper.IsPlaying())
            {
                continue;
            }
            else
            {
                t -= Time.deltaTime;
            }
        }
        this.Stop(0,0);
    }
    private IEnumerator CountDown2()
    {
        var t = this.timeout;
        while (true)
        {
            this.timeout_text.text = Mathf.CeilToInt(t) + "S后自动进入小游戏";
            yield return null;
            if (t <= 0)
            {
                break;
            }
            if (this.audio_helper.IsPlaying() || this.video_helper.IsPlaying())
            {
                continue;
            }
            else
            {
                t -= Time.deltaTime;
            }
        }
        // Code 3 skips FinishEvent: the panel only hides, and nothing is written to e.
        this.Stop(3,0);
    }
    public void OnOptButtonClick(int i)
    {
        UILog.Log(new object[] { "OnOptButtonClick", i });
        this.Stop(1, i);
    }
    /// <summary>
    /// Codes 0-2 record a timeout, an answer or an interruption on e and go through FinishEvent;
    /// codes 3 and 4 only hide the panel.
    /// </summary>
    private void Stop(int result, int choice = 0)
    {
        if (this.stoped)
        {
            return;
        }
        this.stoped = true;
        // There is no StopAllCoroutines here because the caller is the countdown coroutine itself,
        // which ends right after Stop returns.
        if (result == 0) //是超时
        {
            this.e.run_time_out = true;
            this.FinishEvent();
        }
        else if (result == 1) //是选择题的答案选择
        {
            // The zero-based index is stored as a string, e.g. button C gives "2". RunFinishEvent
            // compares it as a string with aeq_option1.
            this.e.player_answer = choice.ToString();
            // StopAllCoroutines comes before FinishEvent so that the RunFinishEvent coroutine
            // started next is not cancelled.
            this.StopAllCoroutines();
            this.FinishEvent();
        }
        else if (result == 2) //是关闭
        {
            this.e.interrupted = true;
            this.StopAllCoroutines();
            this.FinishEvent();
        }
        else if (result == 3)//进入小游戏
        {
            // Deactivating the object ends the countdown coroutine that made this call.
            this.Hide();
        }
        else if (result == 4)
        {
            this.StopAllCoroutines();
            this.Hide();
            // 关闭
        }
    }
    public void OnCloseBTClick()
    {
        UILog.Log(new object[] { "OnCloseBTClick" });
        this.Stop(2,0);
    }
    private void FinishEvent()
    {
        this.StartCoroutine(RunFinishEvent());
    }
    /// <summary>
    /// Waits for Events.FinishEvent to settle e. A popup appears only for an Ok result, and the
    /// panel hides afterwards whatever the result.
    /// </summary>
    private IEnumerator RunFinishEvent()
    {
        yield return MonoSingleton<Events>.Instance.FinishEvent(e);
        if (e.event_result == EventResultType.Ok)
        {
            UILog.Log(new object[] { "展示完成事件奖励", this.e.id, EventData.EventTypeName(this.e.ae_type), this.e.ae_name, "回答", this.e.player_answer,"答案", this.e.aeq_option1,"(0A,1B,2C,3D,-1无对错)"});
            // Per the log's legend, "-1" marks a question with no right answer. Only prizes are
            // shown then, and with no prizes a single frame passes with no popup.
            if ("-1" == this.e.aeq_option1)
            {
                if (this.e.finish_prize.Count == 0)
                {
                    yield return null;
                }
                else
                {
                    yield return new WaitPopPrize("恭喜你获得以下奖励：", e.finish_prize.ConvertAll<PrizeItem>(p => p));
                }
            }
            else
            {
                // A plain string comparison, which works because Stop writes player_answer with
                // choice.ToString().
                var win = this.e.aeq_option1 == this.e.player_answer;
                // Turns the answer index into its letter, e.g. "2" gives 'C'.
                var right_answer = (char)('A' + this.e.aeq_option1.TryParseInt(0));
                if (this.e.finish_prize.Count == 0)
                {
                    yield return new WaitPopPrize((win ? "恭喜你答对了" : ("很遗憾，正确答案是" + right_answer)) + "，谢谢参与");
                }
                else
                {
                    yield return new WaitPopPrize((win ? "恭喜你答对了" : ("很遗憾，正确答案是" + right_answer)) + "，获得以下奖励：", e.finish_prize.ConvertAll<PrizeItem>(p => p));
                }
            }
        }
        this.Hide();
    }
    public void OnMiniGameBTClick()
    {
        UILog.Log(new object[] { "OnMiniGameBTClick" });
        // Code 4 stops the countdown and hides the panel without finishing the event here.
        this.Stop(4, 0);
    }
}
