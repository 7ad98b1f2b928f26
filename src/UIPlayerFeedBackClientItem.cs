/*
 * A pooled row for one player-sent feedback message. Show fills the text and records the row's
 * position among client rows; Hide deactivates it and resets that index to -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerFeedBackClientItem : MonoBehaviour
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
        this.text.text = d.pf_info;

    }

    //---------------------------------------------------------------
    public void Hide()
    {
        this.gameObject.SetActive(false);
        this.idx = -1;
    }
}
