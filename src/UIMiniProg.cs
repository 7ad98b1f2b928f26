using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The list of mini-programs; a row's click launches its mini-program.
/// </summary>
public class UIMiniProg : MonoSingleton<UIMiniProg>
{
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<UIMiniProgItem> items;

    protected override void Awake()
    {
        base.Awake();
        MiniProg.Instance.OnDataChanged += OnMiniProgDataChanged;
    }

    protected override void OnDestroy()
    {
        if (MiniProg.Instance)
        {
            MiniProg.Instance.OnDataChanged -= OnMiniProgDataChanged;
        }
        base.OnDestroy();
    }

    void OnMiniProgDataChanged(MiniProgDataChangedParam param)
    {
        Init();
    }

    public void Init()
    {
        var datas = MiniProg.Instance.datas;
        items.ShowRows(datas.Count, (row, i) => row.Show(datas[i]));
    }
}
