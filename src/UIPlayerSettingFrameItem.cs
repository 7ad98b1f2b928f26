/*
 * One toggle in the head-frame list, bound by index to HeadFrames.Instance.datas. SetToggle
 * changes the toggle only when the value actually differs. It reports to UIPlayerSetting only for
 * player clicks, so programmatic selection by the settings panel does not feed back into the
 * preview.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerSettingFrameItem : MonoBehaviour
{
    //------------------------------------------------------
    public Toggle toggle;
    public WebPic frame;
    //------------------------------------------------------
    // 运行时
    //---------------------------------------------------------------
    [Header("运行时")]
    public int idx;

    //---------------------------------------------------------------
    public void Show(int data_idx)
    {
        this.gameObject.SetActive(true);
        this.idx = data_idx;
        var data = HeadFrames.Instance.datas[this.idx];
        this.frame.SetPicUrl(data.apf_pic);
        // Show always clears the toggle. The settings panel turns on the right one afterwards.
        SetToggle(false, false);
    }

    //---------------------------------------------------------------
    public void Hide()
    {
        this.gameObject.SetActive(false);
        this.idx = -1;
    }

    //---------------------------------------------------------------
    // manual 手动
    public void SetToggle(bool value, bool manual)
    {
        // An unchanged value does nothing, so repeated calls with the same value never re-notify.
        if(this.toggle.isOn != value)
        {
            this.toggle.isOn = value;
            if (manual)
            {
                UIPlayerSetting.Instance.ManualSetHeadFrame(idx, this.toggle.isOn);
            }
        }
    }
    //---------------------------------------------------------------
    // 手动点击
    public void OnClick()
    {
        // A click flips the current state. Selecting shows the frame as a preview, and deselecting
        // returns to the equipped frame.
        SetToggle(!this.toggle.isOn, true);
    }
}
