/*
 * Shows ScreenShot's last texture when opened; the two share buttons pass false for a friend and
 * true for the friend circle to wx_share.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the screenshot just taken, to share to WeChat.
/// </summary>
public class UIScreenShotShare : MonoSingleton<UIScreenShotShare>
{
    public RawImage shot;

    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    public void Show()
    {
        // The texture is read on each Show, so a newer screenshot replaces the older one.
        shot.texture = ScreenShot.Instance.last_screenshot_texture;
        this.gameObject.SetActive(true);
    }

    public void OnShareFriendBTClicked()
    {
        ScreenShot.Instance.wx_share(false);
    }

    public void OnShareFriendCircleBTClicked()
    {
        ScreenShot.Instance.wx_share(true);
    }

    public void OnCloseBTClicked()
    {
        this.gameObject.SetActive(false);
    }
}
