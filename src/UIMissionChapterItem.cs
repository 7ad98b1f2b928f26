/*
 * Draws one chapter: its picture and name, the done mark when its joining count is above zero, and
 * the current mark when the caller says so.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chapter row.
/// </summary>
public class UIMissionChapterItem : MonoBehaviour
{
    public WebPic pic;
    public Text name_txt;
    public GameObject done;
    public GameObject current;

    public void Show(SubTask st, bool is_current)
    {
        pic.SetPicUrl(st.ats_pic);
        name_txt.text = st.ats_name;
        done.SetActive(st.joining > 0);
        current.SetActive(is_current);
    }
}
