/*
 * Shows one mini-program's logo and name, and keeps its data so a click launches that same
 * mini-program.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One mini-program row.
/// </summary>
public class UIMiniProgItem : MonoBehaviour
{
    public WebPic logo;
    public Text name_txt;
    MiniProgData data;

    public void Show(MiniProgData mpd)
    {
        data = mpd;
        logo.SetPicUrl(mpd.psp_logo);
        name_txt.text = mpd.psp_name;
    }

    public void OnClick()
    {
        MiniProg.CallMiniProg(data);
    }
}
