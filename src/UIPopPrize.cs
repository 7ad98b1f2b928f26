using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize popup: a title and one row per prize (picture, name and count).
/// </summary>
public class UIPopPrize : MonoSingleton<UIPopPrize>
{
    public Text title;
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<UIPopPrizeItem> items;

    Action on_close;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void ShowPrize(string msg, List<PrizeItem> prizes, Action close_callback = null)
    {
        UILog.Log("UIPopPrize", msg);
        title.text = msg;
        on_close = close_callback;
        int count = null == prizes ? 0 : prizes.Count;
        items.ShowRows(count, (row, i) => row.Show(prizes[i]));
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void OnOKButtonClicked()
    {
        var callback = on_close;
        on_close = null;
        this.gameObject.SetActive(false);
        callback?.Invoke();
    }
}
