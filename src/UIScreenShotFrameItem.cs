using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One photo frame row: its picture goes to frame_pic once downloaded.
/// </summary>
public class UIScreenShotFrameItem : MonoBehaviour
{
    public Toggle toggle;
    public WebPic pic;
    public Image frame_pic;
    int idx;

    public void Show(int idx, string url)
    {
        this.idx = idx;
        pic.OnSpriteChanged = p => frame_pic.sprite = p.sprite;
        pic.SetPicUrl(url);
    }

    public void OnClick()
    {
        UIScreenShot.Instance.frame_list.ClearSelect();
        toggle.isOn = true;
        UIScreenShot.Instance.OnPhotoFrameSelected(idx);
    }
}
