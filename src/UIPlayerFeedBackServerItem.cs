/*
 * A pooled row for one support reply. It prefixes the text with a colored label using Unity rich
 * text. idx is the row's position among server rows and is -1 while hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerFeedBackServerItem : MonoBehaviour
{
    //------------------------------------------------------
    public Text text;
    //------------------------------------------------------
    // 运行时
    //---------------------------------------------------------------
    [Header("运行时")]
    public int idx = -1;

    //---------------------------------------------------------------
    public void Show(int idx, FeedBackData d)
    {
        this.gameObject.SetActive(true);
        this.idx = idx;
        this.text.text = $"<color=#00B35D>客服：</color>{d.pf_info}";
    }

    //---------------------------------------------------------------
    public void Hide()
    {
        this.gameObject.SetActive(false);
        this.idx = -1;
    }
}
