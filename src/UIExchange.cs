/*
 * Shows the current exchange activity. Refresh reads Exchange.Current, sets the background, title
 * and ad pictures, and binds one UIExchangeItem to each formula. The item list grows by cloning
 * the first item and spare items are hidden, so the scene needs at least one item. While the panel
 * is visible, changes to Exchange or Bag data refresh it. If no activity remains the panel hides,
 * with a tip only when a data update caused it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 兑换
/// </summary>
public class UIExchange : MonoSingleton<UIExchange>
{
    public WebPic bg_pic;//背景
    public WebPic title_pic;//顶部标题
    public WebPic ad_pic;//底部宣传
    public List<UIExchangeItem> items;//兑换道具

    protected override void Awake()
    {
        base.Awake();

        MonoSingleton<Exchange>.Instance.OnDataChanged += OnExchangeDataChanged;
        MonoSingleton<Bag>.Instance.OnDataChanged += OnBagDataChanged;
    }

    private void Start()
    {
        ad_pic.img.preserveAspect = true;
        this.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        // The singletons may already be gone at shutdown, so each is null-checked before
        // unsubscribing.
        if (null != MonoSingleton<Exchange>.Instance)
        {
            MonoSingleton<Exchange>.Instance.OnDataChanged -= OnExchangeDataChanged;
        }
        if (null != MonoSingleton<Bag>.Instance)
        {
            MonoSingleton<Bag>.Instance.OnDataChanged -= OnBagDataChanged;
        }

        base.OnDestroy();
    }

    private void OnExchangeDataChanged(ExchangeDataChangedParam param)
    {
        // Updates while hidden are ignored; Show refreshes when the panel opens.
        if (this.gameObject.activeSelf)
        {
            Refresh(true);
        }
    }

    private void OnBagDataChanged(BagDataChangedParam param)
    {
        if (this.gameObject.activeSelf)
        {
            Refresh(true);
        }
    }

    private void Refresh(bool by_data_update)
    {
        var exchanges = MonoSingleton<Exchange>.Instance.Current();
        if (exchanges == null)
        {
            if (by_data_update)
            {
                App.PopTip("兑换活动结束了");
            }
            Hide();
            return;
        }

        this.bg_pic.SetPicUrl(exchanges.ala_background_pic);
        this.title_pic.SetPicUrl(exchanges.ala_title_pic);
        this.ad_pic.SetPicUrl(exchanges.ala_publicity_pic);

        // Three passes: reuse existing items, clone for extra formulas, hide leftovers. With 3
        // items and 5 formulas, items 0-2 are reused and 2 are cloned; with 3 items and 1 formula,
        // items 1-2 are hidden.
        int i = 0, m = exchanges.exchange.Count;
        for (int n = Mathf.Min(this.items.Count, m); i < n; ++i)
        {
            this.items[i].Show(exchanges.Id, exchanges.exchange[i]);
        }
        for (; i < m; ++i)
        {
            AddItem().Show(exchanges.Id, exchanges.exchange[i]);
        }

        for (; i < this.items.Count; i++)
        {
            this.items[i].Hide();
        }
    }
    UIExchangeItem AddItem()
    {
        // The clone gets the same parent as items[0], and false keeps its local layout values.
        var org_obj = this.items[0].gameObject;
        var item = Instantiate(org_obj).GetComponent<UIExchangeItem>();
        item.transform.SetParent(org_obj.transform.parent, false);
        this.items.Add(item);
        return item;
    }

    public void Show()
    {
        this.gameObject.SetActive(true);

        Refresh(false);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void OnCloseButtonClicked()
    {
        Hide();
    }
    public void OnIntroButtonClicked()
    {
        var exchanges = MonoSingleton<Exchange>.Instance.Current();
        if (exchanges == null)
        {
            return;
        }
        MonoSingleton<UIPopText>.Instance.Show(exchanges.ala_explain);
    }
}
