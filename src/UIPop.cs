/*
 * Both Show methods go through Open, which resets the button texts, the callbacks and the cover
 * behaviour to None, so SetYesCanceText and SetClickCoverBehavior take effect only when called
 * after a Show. Each button, and the cover when a behaviour is set, ends in Close, which clears
 * every stored callback before running the chosen one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message popup with OK, or OK and Cancel. A button hides it and then runs its callback, so
/// a callback may show the popup again.
/// </summary>
public class UIPop : MonoSingleton<UIPop>
{
    public Text msg_text;
    public Text yes_text;
    public Text cancel_text;
    public GameObject cancel_bt;

    Action on_yes;
    Action on_cancel;
    Action on_cover;
    UIClickCoverBehavior cover_behavior;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void ShowOK(string msg, Action ok)
    {
        Open(msg, ok, null, false);
    }

    //-------------------------------------------------
    public void ShowOKCancel(string msg, Action ok, Action cancel)
    {
        Open(msg, ok, cancel, true);
    }

    void Open(string msg, Action ok, Action cancel, bool with_cancel)
    {
        UILog.Log("UIPop", msg);
        msg_text.text = msg;
        yes_text.text = "确定";
        cancel_text.text = "取消";
        cancel_bt.SetActive(with_cancel);
        on_yes = ok;
        on_cancel = cancel;
        on_cover = null;
        cover_behavior = UIClickCoverBehavior.None;
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void SetYesCanceText(string yes, string cancel)
    {
        yes_text.text = yes;
        cancel_text.text = cancel;
    }

    /// <summary>
    /// A tap on the cover then acts as Yes or Cancel, and also calls cover_callback.
    /// </summary>
    public void SetClickCoverBehavior(UIClickCoverBehavior behavior, Action cover_callback)
    {
        cover_behavior = behavior;
        on_cover = cover_callback;
    }

    //-------------------------------------------------
    public void OnOKButtonClicked()
    {
        Close(on_yes);
    }

    //-------------------------------------------------
    public void OnCancelButtonClicked()
    {
        Close(on_cancel);
    }

    //-------------------------------------------------
    public void OnCoverClicked()
    {
        // With the behaviour None, a tap on the cover does nothing and the popup stays open.
        if (cover_behavior == UIClickCoverBehavior.Yes)
        {
            // The combined delegate runs on_yes, then on_cover; a null side is dropped, and two
            // nulls give null, which Close then skips.
            Close(on_yes + on_cover);
        }
        else if (cover_behavior == UIClickCoverBehavior.Cancel)
        {
            Close(on_cancel + on_cover);
        }
    }

    void Close(Action callback)
    {
        // The chosen callback is already held in the parameter, so clearing here does not stop it,
        // and callbacks set by an Open from inside it are not wiped afterwards.
        on_yes = on_cancel = on_cover = null;
        this.gameObject.SetActive(false);
        callback?.Invoke();
    }
}
