/*
 * Shows a text with an optional callback; OK hides the popup and runs the callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup with a long text and OK.
/// </summary>
public class UIPopText : MonoSingleton<UIPopText>
{
    public Text text;

    Action on_close;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void Show(string text, Action close_callback = null)
    {
        this.text.text = text;
        on_close = close_callback;
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void OnOKButtonClicked()
    {
        var callback = on_close;
        // Cleared before invoking, so a callback that calls Show again keeps its new callback and
        // a second OK cannot run the old one.
        on_close = null;
        this.gameObject.SetActive(false);
        callback?.Invoke();
    }
}
