/*
 * Shows an event's trigger card with its picture, sets the background music, and runs a countdown.
 * The exit flip plays when the countdown ends or when the card is clicked. Task events use the
 * sub-task's audio if it has a URL, then the task's, and otherwise an empty track; other events
 * get the empty track. is_run stays true until the flip finishes.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 事件触发界面
/// </summary>
public class UIEventTrigger : MonoSingleton<UIEventTrigger>
{
    public GameObject cover;
    public GameObject content;
    public Button card;
    public WebPic pic;
    public Text timeout_text;
    public float timeout;

    [Header("运行时")]
    public bool is_run = false;
    private EventData e;

    private void Start()
    {
        cover.SetActive(true);
        this.gameObject.SetActive(false);
    }
    public bool IsRun()
    {
        return this.is_run;
    }
    public void Show(EventData e)
    {
        this.gameObject.SetActive(true);
        // Cancels a countdown or exit still running from an earlier Show, so neither can hide the
        // new card.
        this.StopAllCoroutines();
        this.is_run = true;
        this.e = e;

        // Undoes the 90-degree rotation left by an earlier Exit.
        this.content.transform.localRotation = Quaternion.identity;
        this.card.enabled = true;
        this.pic.SetPicUrl(this.e.ae_pic);
        this.StartCoroutine(CountDown());

        if (this.e.is_task_event)
        {
            var task = MonoSingleton<Tasks>.Instance.GetTask(e.task_id);
            var sub_task = task.subtask.Find(s => s.id == e.ae_atsid);
            if (!string.IsNullOrEmpty(sub_task.ats_audio_url))
            {
                sub_task.PlayBgMusic();
            }
            else if (!string.IsNullOrEmpty(task.at_audio_url))
            {
                task.PlayBgMusic();
            }
            else
            {
                MonoSingleton<Sound>.Instance.PlayBgMusic(string.Empty);
            }
        }
        else
        {
            MonoSingleton<Sound>.Instance.PlayBgMusic(string.Empty);
        }
    }
    /// <summary>
    /// Unlike the story panel, this countdown does not pause for media and checks for zero before
    /// yielding, so a timeout of 0 exits on the first frame.
    /// </summary>
    private IEnumerator CountDown()
    {
        float t = this.timeout;
        while (true)
        {
            this.timeout_text.text = Mathf.CeilToInt(t) + "S后自动触发";
            if (t <= 0)
            {
                break;
            }
            yield return null;
            t -= Time.deltaTime;
        }
        this.StartCoroutine(this.Exit());
    }
    public void onOKButtonClick()
    {
        this.StopAllCoroutines();
        this.StartCoroutine(this.Exit());
    }
    private IEnumerator Exit()
    {
        // Disabling the button blocks repeated clicks during the 0.5 s turn to 90 degrees.
        this.card.enabled = false;
        var t = 0.5f;
        this.content.transform.DOLocalRotate(new Vector3(0, 90, 0), t);
        yield return new WaitForSeconds(t);
        this.is_run = false;
        // is_run turns false one frame before the object deactivates.
        yield return null;
        this.gameObject.SetActive(false);
        this.e = null;
    }
}
