/*
 * Multiple-choice event panel. Show opens it and starts RunOut, which plays a 0.8 s effect, then
 * fills the title, question, prize line and option buttons and starts the video, or the audio when
 * there is no video. Non-chapter events also run a countdown that flags the question as timed out
 * and finishes it. An option button stores its index as the answer and calls FinishEvent; on
 * success OnFinishEventSuccessNotifyPlayer judges the answer and builds the prize popup, and
 * OnFinishEventOver stops the media and drops the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class UIEventChoice : UIEventBase<UIEventChoice>
{
    public GameObject content;
    public GameObject efx;
    public Text timeout_text;

    /// <summary>
    /// Seconds allowed before a non-chapter question times out; read once when CountDown starts.
    /// </summary>
    public float timeout;

    public WebPic pic;
    public Text title;
    public Text question;
    public UIEventPrizeScrollText prize;


    public List<Button> opt_bts;
    public List<Text> opt_txts;
    public Button play_video_bt;
    public Button pause_video_bt;
    public EasyMoviePlayer easy_movie;

    public Button play_audio_bt;
    public Button pause_audio_bt;
    public XMLYPlayerHelper xmla;

    /// <summary>
    /// Event on show: set by Show, read by every handler and cleared when the event finishes.
    /// </summary>
    Event e;
    // Start is called before the first frame update
    void Start()
    {
        efx.SetActive(false);
        gameObject.SetActive(false);
    }
    public override bool IsRun()
    {
        return gameObject.activeSelf;
    }


    public void Show(Event e)
    {
        gameObject.SetActive(true);
        content.SetActive(false);
        efx.SetActive(false);
        this.e = e;

        // The content stays hidden until RunOut has played the effect.
        StartCoroutine(RunOut());
    }

    void Hide()
    {
        easy_movie.Stop();
        xmla.Stop();

        efx.SetActive(false);
        gameObject.SetActive(false);
    }

    IEnumerator RunOut()
    {
        yield return null;
        efx.SetActive(true);
        yield return new WaitForSeconds(0.8f);
        efx.SetActive(false);

        content.gameObject.SetActive(true);

        title.text = e.ae_name;
        question.text = e.question.aeq_title;
        // Prizes are joined with commas, each name wrapped in a color tag and followed by its
        // count; an empty list shows 无 instead.
        prize.ReSet("奖励：" + (e.prize.Count == 0 ? "无" : string.Join(",", e.prize.Select((EventPrize ep) => { return $"<color=#029BFAFF>{ep.aep_name}</color>{Constants.space_x_space}{ep.aep_counts}"; }).ToArray())));

        int i = 0;
        // Extra buttons are hidden and extra options dropped: with 4 buttons and 3 options,
        // buttons 0 to 2 get text and button 3 is hidden.
        int n = Mathf.Min(opt_bts.Count, e.question.aeq_options.Count);
        while (i < n)
        {
            opt_bts[i].gameObject.SetActive(true);
            opt_txts[i].text = e.question.aeq_options[i].text.Replace(" ", Constants.non_breaking_space);
            i++;
        }
        while (i < opt_bts.Count)
        {
            opt_bts[i].gameObject.SetActive(false);
            i++;
        }
        // A video takes precedence, clearing the picture and disabling audio; only without a video
        // is the question picture shown and the audio, if any, started.
        if (string.IsNullOrEmpty(e.ae_video_url))
        {
            easy_movie.Init(string.Empty);
            easy_movie.raw_image.gameObject.SetActive(false);
            play_video_bt.gameObject.SetActive(false);
            pause_video_bt.gameObject.SetActive(false);

            pic.SetPicUrl(e.question.aeq_pic);

            if (string.IsNullOrEmpty(e.ae_audio_url))
            {
                xmla.Init(string.Empty);
                play_audio_bt.gameObject.SetActive(false);
                pause_audio_bt.gameObject.SetActive(false);
            }
            else
            {
                xmla.Init(e.ae_audio_url);
                play_audio_bt.gameObject.SetActive(false);
                pause_audio_bt.gameObject.SetActive(true);
                xmla.Play();
            }
        }
        else
        {
            easy_movie.Init(e.ae_video_url);
            easy_movie.raw_image.gameObject.SetActive(true);
            play_video_bt.gameObject.SetActive(false);
            pause_video_bt.gameObject.SetActive(true);

            easy_movie.Play();

            pic.SetPicUrl(string.Empty);
            xmla.Init(string.Empty);
            play_audio_bt.gameObject.SetActive(false);
            pause_audio_bt.gameObject.SetActive(false);
        }
        // Chapter events have no time limit.
        if (this.e.chapter_event)
        {
            timeout_text.gameObject.SetActive(false);
        }
        else
        {
            timeout_text.gameObject.SetActive(true);
            StartCoroutine(CountDown());
        }
    }

    IEnumerator CountDown()
    {
        // With timeout 3 the label reads 3 while total is in (2, 3], 2 in (1, 2], and so on; the
        // loop ends on the first frame total is at or below 0.
        float total = timeout;

        while (true)
        {
            timeout_text.text = Mathf.CeilToInt(total) + "S后超时";
            if (total <= 0)
                break;

            yield return null;

            total -= Time.deltaTime;
        }

        // The flag makes FinishEvent close the panel without any server request.
        e.question.run_time_out = true;

        WaitPopOk pop = new WaitPopOk("很遗憾，你已超时！");
        yield return pop;

        FinishEvent(e);
    }

    public void OnOptButtonClick(int i)
    {
        UILog.Log("UIEventChoice", i);

        // The answer is the option index as text, so the third button sends "2"; the success hook
        // compares it with aeq_option1.
        e.question.player_answer = i.ToString();

        FinishEvent(e);
    }

    //视频控制
    public void OnPlayVideoBTClicked()
    {
        UILog.Log("OnPlayVideoBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), easy_movie.media_player.GetCurrentState()), e.ae_video_url);

        // Play and pause swap which of the two buttons is visible, so only the action that applies
        // can be pressed; a play end shows the play button again.
        play_video_bt.gameObject.SetActive(false);
        pause_video_bt.gameObject.SetActive(true);
        easy_movie.Play();
    }
    public void OnPauseVideoBTClicked()
    {
        UILog.Log("OnPauseVideoBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), easy_movie.media_player.GetCurrentState()), e.ae_video_url);

        play_video_bt.gameObject.SetActive(true);
        pause_video_bt.gameObject.SetActive(false);
        easy_movie.Pause();
    }
    public void OnVideoPlayEnd(EasyMoviePlayer player)
    {
        UILog.Log("OnVideoPlayEnd", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), easy_movie.media_player.GetCurrentState()), e.ae_video_url);

        play_video_bt.gameObject.SetActive(true);
        pause_video_bt.gameObject.SetActive(false);
    }

    //音频控制
    public void OnPlayAudioBTClicked()
    {
        UILog.Log("OnPlayAudioBTClicked", e.ae_audio_url);
        play_audio_bt.gameObject.SetActive(false);
        pause_audio_bt.gameObject.SetActive(true);
        xmla.Play();
    }
    public void OnPauseAudioBTClicked()
    {
        UILog.Log("OnPauseAudioBTClicked", e.ae_audio_url);
        play_audio_bt.gameObject.SetActive(true);
        pause_audio_bt.gameObject.SetActive(false);
        xmla.Pause();
    }
    public void OnAudioPlayEnd()
    {
        UILog.Log("OnAudioPlayEnd", e.ae_audio_url);
        play_audio_bt.gameObject.SetActive(true);
        pause_audio_bt.gameObject.SetActive(false);
    }

    protected override WaitPopPrize OnFinishEventSuccessNotifyPlayer(Event e)
    {
        // A chapter event whose answer was set to "-1" at the script's end gets no popup.
        if(e.chapter_event)
        {
            if("-1" == e.ae_answer)
                return null;
        }

        // An empty correct key defaults to "0", the first option.
        if (string.IsNullOrEmpty(e.question.aeq_option1))
        {
            e.question.aeq_option1 = "0";
        }
        bool result = e.question.aeq_option1 == e.question.player_answer;

        UILog.Log("请求完成事件成功", Event.eventkind_name[e.ae_type], "回答", e.question.player_answer, "答案", e.question.aeq_option1, "对错", result);

        if (result)
        {
            if (e.question.prize.Count == 0)
                return new WaitPopPrize("恭喜你回答正确，谢谢参与");
            else
                return new WaitPopPrize("恭喜你回答正确，获得以下奖励：", e.question.prize.ConvertAll<PrizeItem>((EventPrize p) => { return p; }));
        }
        else
        {
            // Index to letter: 65 is 'A', so a key of "2" gives 67, which is 'C'.
            char c = (char)((int.Parse(e.question.aeq_option1)) + 65);
            if (e.question.prize.Count == 0)
                return new WaitPopPrize($"正确答案是{c}，谢谢参与");
            else
                return new WaitPopPrize($"正确答案是{c}，获得以下奖励：", e.question.prize.ConvertAll<PrizeItem>((EventPrize p) => { return p; }));
        }
    }
    protected override void OnFinishEventOver(Event e)
    {
        // Hide stops video and audio before the base deactivates the panel; the event is dropped
        // last.
        Hide();
        base.OnFinishEventOver(e);

        this.e = null;
    }
}
