/*
 * Pops up announcement images one at a time. Show starts at the first entry unless there are none
 * or the do-not-show-today flag is set. Each close advances to the next entry, and after the last
 * one the panel hides. The invite-code check runs both when nothing is shown and when the panel
 * hides.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIAnnouncement : MonoSingleton<UIAnnouncement>
{
    public GameObject content;
    public WebPic pic;
    public Toggle toggle;
    int current = 0;

    void Start()
    {
        // Stays hidden from startup until Show finds something to display.
        gameObject.SetActive(false);
    }

    public bool Show()
    {
        bool result = false;
        if (MonoSingleton<Announcement>.Instance.datas.Count == 0)
        {
            UILog.Log("UIAnnouncement.Show", "没有公告, 自动取消弹出公告UI");
        }
        else if (MonoSingleton<Announcement>.Instance.DontPopAnnouncementToday)
        {
            UILog.Log("UIAnnouncement.Show", "今日内不再弹出, 自动取消弹出公告UI");
        }
        else
        {
            current = 0;
            _Show();
            result = true;
        }

        // When nothing pops up, the invite-code check runs at once instead of waiting for a close.
        if (!result)
            MonoSingleton<InviteCode>.Instance.CheckPopBindInviteCode();

        return result;
    }

    void _Show()
    {
        UILog.Log("UIAnnouncement.Show", current);
        gameObject.SetActive(true);
        // The coroutine body has no yield before it ends, so it runs to completion inside
        // StartCoroutine.
        StartCoroutine(RunShowOut());
    }

    IEnumerator RunShowOut()
    {
        string url = MonoSingleton<Announcement>.Instance.datas[current].a_pic;
        pic.SetPicUrl(url);
        // The toggle shows the saved flag, and OnToggleValueChanged writes any change back.
        toggle.isOn = MonoSingleton<Announcement>.Instance.DontPopAnnouncementToday;

        yield break;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        MonoSingleton<InviteCode>.Instance.CheckPopBindInviteCode();
    }

    public void OnCloseBTClicked()
    {
        // With three entries, closing the one at index 2 moves to 3, which is past the end, so the
        // panel hides.
        current++;
        if (current < MonoSingleton<Announcement>.Instance.datas.Count)
        {
            _Show();
        }
        else
        {
            Hide();
        }
    }

    public void OnToggleValueChanged(bool value)
    {
        MonoSingleton<Announcement>.Instance.DontPopAnnouncementToday = value;
    }
}
