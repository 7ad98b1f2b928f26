/*
 * Shows the current activity event's name on the HUD when one is chosen, and runs the LBS
 * tutorial. A ShowTutorial event first downloads the teach pictures, then each Next click steps
 * one page forward until the last page is passed, which hides the tutorial and fires TutorialOver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's mark of the current activity event, and the LBS tutorial pages.
/// </summary>
public class UIHudEvent : MonoSingleton<UIHudEvent>
{
    public enum HudEvent
    {
        ShowTutorial,
        TutorialOver,
    }

    [Header("当前活动事件")]
    public GameObject cur_event;
    public Text cur_event_name;

    [Header("教学")]
    public GameObject tutorial;
    public Image tutorial_pic;

    /// <summary>
    /// Index of the page on show; it is set to -1 before the first page, so the first Next moves it
    /// to 0.
    /// </summary>
    int tutorial_page;

    protected override void Awake()
    {
        base.Awake();
        cur_event.SetActive(false);
        tutorial.SetActive(false);
        // Paired with the Unsubscribe in OnDestroy, so the handler is removed when the component
        // goes.
        UIEventMgr.Pool.Subscribe(HudEvent.ShowTutorial, OnShowTutorial);
    }

    protected override void OnDestroy()
    {
        UIEventMgr.Pool.Unsubscribe(HudEvent.ShowTutorial, OnShowTutorial);
        base.OnDestroy();
    }

    public void Init()
    {
        UpdateSelect();
    }

    public void UpdateSelect()
    {
        // A cur_activity_id of -1 means no activity is chosen; a null from GetEvent is handled the
        // same way, hiding the mark and emptying the name.
        EventData e = CurActivityEvent.Instance.cur_activity_id == -1 ? null : Events.Instance.GetEvent(CurActivityEvent.Instance.cur_activity_id);
        cur_event.SetActive(null != e);
        cur_event_name.text = null == e ? string.Empty : e.ae_name;
    }

    #region 教学

    void OnShowTutorial(object sender, EventArgs args)
    {
        TeachData.Instance.BeginDownloadTeachImage(() =>
        {
            tutorial_page = -1;
            tutorial.SetActive(true);
            OnTutorialNextBTClicked();
        });
    }

    /// <summary>
    /// The next page; after the last one the tutorial is over.
    /// </summary>
    public void OnTutorialNextBTClicked()
    {
        List<Sprite> pics = TeachData.Instance.Teach_Pic_LBS;
        // With 3 pictures the page goes 0, 1, 2; the fourth call makes it 3, which is not below
        // Count, so the tutorial closes. With no pictures the very first call ends it.
        tutorial_page++;
        if (tutorial_page < pics.Count)
        {
            tutorial_pic.sprite = pics[tutorial_page];
            return;
        }
        tutorial.SetActive(false);
        UIEventMgr.Pool.Fire(HudEvent.TutorialOver, this);
    }

    #endregion
}
