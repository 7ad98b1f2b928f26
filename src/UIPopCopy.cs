using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup showing a code the player can copy.
/// </summary>
public class UIPopCopy : MonoSingleton<UIPopCopy>
{
    public Text title;
    public Text text;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void Show(string title, string text)
    {
        this.title.text = title;
        this.text.text = text;
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// The player's own invite code, to copy and send to friends.
    /// </summary>
    public void ShareInviteCode(string title, string code)
    {
        Show(title, code);
    }

    //-------------------------------------------------
    public void OnCopyBTClicked()
    {
        NativeApp.Instance.CopyText2Clipboard(text.text);
        App.PopTip("已复制");
    }

    //-------------------------------------------------
    public void OnCloseBTClicked()
    {
        this.gameObject.SetActive(false);
    }
}
