/*
 * Drives a fill bar and percentage label from loading events. Values from the
 * UpdateUIDownloadSliderArgs event are queued and animated one at a time in Update, each step
 * starting from the previous target. The _2 event sets a value directly, but only while no step is
 * animating, and ShowUILoading resets the display to zero. Disabling clears the queue and the
 * display.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class UpdateUIDownloadSliderArgs : EventArgs
{
    public string text;
    public float value;

    public UpdateUIDownloadSliderArgs(string _text, float _value)
    {
        text = _text;
        value = _value;
    }
}

public class UIDownloadSlider : MonoBehaviour
{
    public Image image;
    public Text text_value;

    private float lastValue = 0.0f;
    private float curValue = 0.0f;
    private float targetValue = 0.0f;
    private bool play = false;

    private Queue<float> m_queue = new Queue<float>();


    // Use this for initialization
    void Start()
    {
        UIEventMgr.Pool.Subscribe<EventArgs>(UIEventType.ShowUILoading, this.ShowUILoadingHandler);
        UIEventMgr.Pool.Subscribe<UpdateUIDownloadSliderArgs>(UIEventType.UpdateUIDownloadSliderArgs, UpdateUIDownloadSliderHandler);
        UIEventMgr.Pool.Subscribe<UpdateUIDownloadSliderArgs>(UIEventType.UpdateUIDownloadSliderArgs_2, UpdateUIDownloadSlider2Handler);
    }

    void OnDestroy()
    {
        UIEventMgr.Pool.Unsubscribe<EventArgs>(UIEventType.ShowUILoading, this.ShowUILoadingHandler);
        UIEventMgr.Pool.Unsubscribe<UpdateUIDownloadSliderArgs>(UIEventType.UpdateUIDownloadSliderArgs, UpdateUIDownloadSliderHandler);
        UIEventMgr.Pool.Unsubscribe<UpdateUIDownloadSliderArgs>(UIEventType.UpdateUIDownloadSliderArgs_2, UpdateUIDownloadSlider2Handler);
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        // Resetting on disable makes a re-enabled slider start empty with no leftover queued
        // steps.
        image.fillAmount = 0;
        text_value.text = "0%";

        lastValue = 0.0f;
        m_queue.Clear();
        targetValue = 0.0f;
        play = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (play)
        {
            // The rate is the step size divided by 0.15 s, so each step lasts about 0.15 s
            // whatever its size; lastValue 0.2 and targetValue 0.5 give 2 per second, reaching 0.5
            // after about 0.15 s.
            curValue = curValue + (targetValue - lastValue) / 0.15f * Time.deltaTime;
            // Clamping stops overshoot on a long frame; a target below the current value makes the
            // rate negative, and this clamp then snaps the bar down in one frame.
            if (curValue > targetValue) curValue = targetValue;

            image.fillAmount = curValue;
            text_value.text = Math.Round(curValue * 100).ToString() + "%";

            if (curValue >= targetValue)
            {
                play = false;
                lastValue = targetValue;
            }
        }
        else if (m_queue.Count > 0)
        {
            // A new queued value is taken only after the previous step finished, and lastValue
            // anchors the new step's rate.
            play = true;
            lastValue = targetValue;
            targetValue = m_queue.Dequeue();
        }
    }


    private void UpdateUIDownloadSliderHandler(object sender, UpdateUIDownloadSliderArgs args)
    {
        // Values sent while the object is inactive are dropped rather than queued.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        m_queue.Enqueue(args.value);
    }

    private void UpdateUIDownloadSlider2Handler(object sender, UpdateUIDownloadSliderArgs args)
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        // Ignored while a queued step animates, so it cannot contend with Update for the bar.
        if (play) return;

        image.fillAmount = args.value;
        text_value.text = Mathf.RoundToInt(args.value * 100).ToString() + "%";
        // Setting the target as well makes the next queued step start from this point.
        lastValue = args.value;
        curValue = args.value;
        targetValue = args.value;
    }

    private void ShowUILoadingHandler(object sender, System.EventArgs args)
    {
        // The queue is left intact, so pending values still animate afterwards, starting from
        // zero.
        image.fillAmount = 0;
        text_value.text = "0%";
        lastValue = 0.0f;
        curValue = 0.0f;
        targetValue = 0.0f;
    }
}
