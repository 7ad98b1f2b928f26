/*
 * Shows the feedback conversation as a scrolling list of player and support messages, and sends
 * new player messages. The data lives in FeedBack.Instance.datas. Each Refresh walks it in order,
 * putting entries of type 0 into pooled client items and all others into pooled server items, then
 * hides leftovers and scrolls to the bottom. Refresh runs on Show and again whenever FeedBack
 * reports newly added entries. Sending runs in a coroutine that clears the input only after
 * FeedBack reports success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 意见反馈界面
/// </summary>
[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIPlayerFeedBack : MonoSingleton<UIPlayerFeedBack>
{
    //--------------------------------------------------------
    // 0 玩家 ， 1 服务端
    //--------------------------------------------------------
    public ScrollRect scroll;
    public InputField input;
    /// <summary>
    /// Pools of message rows. Index 0 of each list is the template that AddServerItem and
    /// AddClientItem clone, so each list needs at least one entry before Refresh meets that kind of
    /// message.
    /// </summary>
    public List<UIPlayerFeedBackServerItem> server_items;
    public List<UIPlayerFeedBackClientItem> client_items;
    //--------------------------------------------------------
    [Header("运行时")]
    public List<GameObject> items;

    //--------------------------------------------------------
    protected override void Awake()
    {
        // The data listener is attached in Awake, before Start deactivates the panel, so it stays
        // subscribed while the panel is hidden.
        base.Awake();
        //--------------------------------------------------------
        // 监听数据
        FeedBack.Instance.OnDataChanged += OnFeedBackDataChanged;
    }

    //--------------------------------------------------------
    protected override void OnDestroy()
    {
        // Unity's object truth check skips unsubscribing when the FeedBack singleton has already
        // been destroyed during teardown.
        if (FeedBack.Instance)
        {
            FeedBack.Instance.OnDataChanged -= OnFeedBackDataChanged;
        }
        base.OnDestroy();
    }

    //--------------------------------------------------------
    void Start()
    {
        // Starts hidden, while the subscription from Awake stays in place.
        this.gameObject.SetActive(false);
    }

    //--------------------------------------------------------
    void OnFeedBackDataChanged(FeedBackDataChangedParam param)
    {
        // Only additions rebuild the list; a change with no new entries leaves it as it is.
        if (param.new_added.Count > 0)
        {
            Refresh();
        }
    }

    //--------------------------------------------------------
    public void Show()
    {
        // Cached messages are shown first, then FeedBack is asked for the latest. New entries come
        // back through OnFeedBackDataChanged, which refreshes again.
        this.gameObject.SetActive(true);
        //--------------------------------------------------------
        Refresh();
        // 重新获取当前最新消息
        FeedBack.Instance.GetFeedBack(true);
    }

    //--------------------------------------------------------
    void Refresh()
    {
        //--------------------------------------------------------
        var i = 0;
        var cc = 0;
        var ci = 0;
        var feedbacks = FeedBack.Instance.datas;
        var li_feedbacks = feedbacks.Count;
        // Pool sizes are captured before the loop. Once an index passes the original count, each
        // further entry of that kind appends one clone, and the hide loop for that kind then does
        // nothing. For example, with 2 client items and 4 player messages, entries 3 and 4 each
        // add a clone and the pool ends at 4.
        var li_client_items = this.client_items.Count;
        var li_server_items = this.server_items.Count;
        FeedBackData d = null;
        //--------------------------------------------------------
        this.items.Clear();
        //--------------------------------------------------------
        for(i = 0; i < li_feedbacks; i++)
        {
            // Each entry takes the next free row of its kind, and that row's sibling index is set
            // to the entry's position in the data. This keeps mixed player and support rows in
            // data order.
            d = feedbacks[i];
            //--------------------------------------------------------
            // 玩家
            if (d.pf_type == 0)
            {
                if(cc >= li_client_items)
                {
                    AddClientItem();
                }
                this.client_items[cc].Show(cc, d);
                this.items.Add(this.client_items[cc].gameObject);
                cc++;
            }
            // 服务端
            else
            {
                if (ci >= li_server_items)
                {
                    AddServerItem();
                }
                this.server_items[ci].Show(ci, d);
                this.items.Add(this.server_items[ci].gameObject);
                ci++;
            }
            //--------------------------------------------------------
            this.items[i].transform.SetSiblingIndex(i);
        }
        //--------------------------------------------------------
        while (cc < li_client_items)
        {
            // Unused pool rows are hidden rather than destroyed, so later refreshes can reuse
            // them.
            this.client_items[cc].Hide();
            cc++;
        }
        //--------------------------------------------------------
        while (ci < li_server_items)
        {
            this.server_items[ci].Hide();
            ci++;
        }
        //--------------------------------------------------------
        Invoke("ScrollBottom", 0.05f);
    }

    //--------------------------------------------------------
    void ScrollBottom()
    {
        // A normalized position of 0 is the bottom of a vertical ScrollRect. Refresh calls this
        // through Invoke 0.05 s later rather than immediately.
        this.scroll.verticalNormalizedPosition = 0;
    }

    //--------------------------------------------------------
    UIPlayerFeedBackServerItem AddServerItem()
    {
        var go = this.server_items[0].gameObject;
        UIPlayerFeedBackServerItem item = GameObject.Instantiate<GameObject>(go).GetComponent<UIPlayerFeedBackServerItem>();
        // Passing false keeps the clone's local layout values when it is parented next to the
        // template, instead of preserving its world position.
        item.transform.SetParent(go.transform.parent, false);
        this.server_items.Add(item);
        return item;
    }

    //--------------------------------------------------------
    UIPlayerFeedBackClientItem AddClientItem()
    {
        var go = this.client_items[0].gameObject;
        UIPlayerFeedBackClientItem item = GameObject.Instantiate<GameObject>(go).GetComponent<UIPlayerFeedBackClientItem>();
        item.transform.SetParent(go.transform.parent, false);
        this.client_items.Add(item);
        return item;
    }

    //--------------------------------------------------------
    public void OnCloseBTClicked()
    {
        this.gameObject.SetActive(false);
    }
    //--------------------------------------------------------
    public void OnSendBTClicked()
    {
        //--------------------------------------------------------
        var info = input.text;
        // Empty input sends nothing.
        if (string.IsNullOrEmpty(info))
        {
            return;
        }
        //--------------------------------------------------------
        if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // 编辑器和IOS下输入"我要兑换"/"礼包兑换"打开礼包兑换界面
            if (info == "我要兑换" || info == "礼包兑换")
            {
                // In the editor and on iOS, the two listed phrases open gift exchange instead of
                // being sent. The input is cleared before the store call.
                input.text = string.Empty;
                UIStore.GiftPackageExchange();
                return;
            }
        }
        //--------------------------------------------------------
        StartCoroutine(RunSend(info));
    }

    //--------------------------------------------------------
    IEnumerator RunSend(string msg)
    {
        //--------------------------------------------------------
        Coroutine cor = FeedBack.Instance.AddFeedBack(msg);
        // Waits for FeedBack's send coroutine. On failure the text stays in the box so it can be
        // sent again.
        yield return cor;
        //--------------------------------------------------------
        if (FeedBack.Instance.AddFeedBackSuccess)
        {
            input.text = string.Empty;
        }
    }
}
