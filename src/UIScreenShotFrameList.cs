using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The photo frames to choose from on the screenshot screen, one row per PhotoFrame.datas entry,
/// in the same order, so a row's index is its frame's index.
/// </summary>
public class UIScreenShotFrameList : MonoBehaviour
{
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<UIScreenShotFrameItem> items;

    public void InitList()
    {
        var datas = PhotoFrame.Instance.datas;
        items.ShowRows(datas.Count, (row, i) => row.Show(i, datas[i].a_pic));
        ClearSelect();
        this.gameObject.SetActive(true);
    }

    public void ClearSelect()
    {
        items.ForEach(it => it.toggle.isOn = false);
    }
}
