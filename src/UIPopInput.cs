/*
 * Show sets the title, the default text and the callback and opens the popup; OK closes it and
 * passes the field's text, while Cancel closes it with no callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup that asks for one line of text; OK hands the text to the callback.
/// </summary>
public class UIPopInput : MonoSingleton<UIPopInput>
{
    public Text title;
    public InputField input;

    Action<string> on_ok;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void Show(string title, string def_text, Action<string> ok)
    {
        this.title.text = title;
        input.text = def_text;
        on_ok = ok;
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void OnOKButtonClicked()
    {
        var callback = on_ok;
        // Copied and cleared before hiding and invoking, so a callback that calls Show again keeps
        // its new callback.
        on_ok = null;
        this.gameObject.SetActive(false);
        callback?.Invoke(input.text);
    }

    //-------------------------------------------------
    public void OnCancelButtonClicked()
    {
        on_ok = null;
        this.gameObject.SetActive(false);
    }
}
