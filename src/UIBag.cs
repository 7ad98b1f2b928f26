/*
 * Runs the bag window: the player's gold and diamond counts, a filtered list of bag items, and a
 * detail panel for the selected item with its action buttons. Player and Bag change events, the
 * filter dropdown and row toggles all lead to RefreshBagItems, which rebuilds the list first and
 * then the detail panel, but only while the window is active. The selection is held in
 * cur_item_id, where -1 means nothing is selected, and UIBagItem rows update it through
 * ManualSelectItem. Dialog callbacks check it again, so an action runs only on the item that was
 * selected when the dialog opened. A ticket's expiry is counted down each frame from expire_date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIBag : MonoSingleton<UIBag>
{
	//UI数据================================================================================

	//顶部
	[Header("顶部")]
	public Text gold;
	public Text diamond;

	//背包简介
	[Header("背包简介")]
	public GameObject intro;

	//道具详情
	[Header("道具详情")]
	public GameObject detail;
	public WebPic detail_icon;
	public Text detail_date;
	public Text detail_name;
	public Text detail_look;
	public UILargeText detail_intro;
	public Button detail_use_bt;
	public Button detail_view_bt;
	public Button detail_change_bt;
	public Button detail_make_bt;
	public Button detail_sell_bt;
	public Button detail_nav_bt;

	//道具过滤
	[Header("道具过滤")]
	public Dropdown dropdown;
	/// <summary>
	/// Set once the dropdown options have been built, so later opens reuse them.
	/// </summary>
	bool drop_list_inited = false;

	//道具列表
	[Header("道具列表")]
	public List<UIBagItem> items;

	//运行时数据================================================================================

	//运行时
	[Header("运行时")]
	public int cur_item_id = -1;
	/// <summary>
	/// Null means there is no countdown running, and Update then does nothing; it is set only for
	/// tickets that have an end date.
	/// </summary>
	public DateTime? expire_date = null;

	//引擎事件================================================================================

	protected override void Awake()
	{
		base.Awake();

		// Subscribed in Awake so the handlers exist before the first Show; each handler skips work
		// while the window is hidden.
		MonoSingleton<Player>.Instance.OnDataChanged += OnPlayerDataChanged;
		MonoSingleton<Bag>.Instance.OnDataChanged += OnBagDataChanged;

		// Starts with nothing selected, so the detail area first shows the intro panel.
		cur_item_id = -1;
	}

	protected override void OnDestroy()
	{
		// Checked for null because the other singleton may already be gone when this one is
		// destroyed.
		if (null != MonoSingleton<Player>.Instance)
		{
			MonoSingleton<Player>.Instance.OnDataChanged -= OnPlayerDataChanged;
		}

		if (null != MonoSingleton<Bag>.Instance)
		{
			MonoSingleton<Bag>.Instance.OnDataChanged -= OnBagDataChanged;
		}

		base.OnDestroy();
	}

	private void Start()
	{
		// Start runs after Awake has subscribed, so the window is wired up but begins closed.
		gameObject.SetActive(false);
	}

	private void Update()
	{
		// Polled every frame so the remaining time keeps ticking; it returns at once when no
		// ticket is shown.
		RefreshTicketExpireDate();
	}

	//数据事件================================================================================

	void OnPlayerDataChanged(PlayerDataChangedParam param)
	{
		// Updates are skipped while hidden because Show refreshes everything when the window
		// opens.
		if (gameObject.activeSelf)
		{
			RefreshPlayerInfo();
		}
	}

	void OnBagDataChanged(BagDataChangedParam param)
	{
		if (gameObject.activeSelf)
		{
			RefreshBagItems();
		}
	}

	//逻辑方法================================================================================

	public void Show()
	{
		//初始化下列列表
		InitDropList();

		//展示全部类型
		dropdown.value = Mathf.Max(0, MonoSingleton<BagItemTypeGrouping>.Instance.datas
			.FindIndex((BagItemTypeGroupData d) => { return d.ast_name == "全部"; }));

		//设置可见
		gameObject.SetActive(true);

		//刷新玩家信息
		RefreshPlayerInfo();

		//刷新背包信息
		RefreshBagItems();
	}

	/// <summary>
	/// The selection is kept, so the next Show selects the same item again if it is still in the
	/// filtered list.
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	//下拉列表==================================================

	void InitDropList()
	{
		if (drop_list_inited)
		{
			return;
		}

		//由于列表数据一旦确定则长度不再变化，因此通过特定的机制在程序运行时初始化即可
		dropdown.options = MonoSingleton<BagItemTypeGrouping>.Instance.datas
			.Select((BagItemTypeGroupData who) => { return new Dropdown.OptionData(who.ast_name); }).ToList();

		// The options are built from the groups once and never rebuilt.
		drop_list_inited = true;
	}

	//玩家信息==================================================

	void RefreshPlayerInfo()
	{
		gold.text = MonoSingleton<Player>.Instance.RewardPoints.ToString();
		diamond.text = MonoSingleton<Player>.Instance.DiamondPoints.ToString();
	}

	//背包信息==================================================

	void RefreshBagItems()
	{
		// The list goes first because it may reset cur_item_id to -1 when the selected item is
		// filtered out, and the detail panel then shows the intro instead.
		RefreshItemList();
		RefreshItemDetail();
	}

	//道具列表==================================================

	void RefreshItemList()
	{
		//过滤后可用的道具列表
		var avai_items = MonoSingleton<BagItemTypeGrouping>.Instance.GetBagItemsByTypeGroup(dropdown.value);

		//调整显示列表数量
		int index_i = 0;

		int avai_cnt = avai_items.Count;
		// Rows are reused, added or hidden to match the data. With 5 items and 8 rows, 5 rows are
		// filled and 3 are hidden; with 8 items and 5 rows, 5 are filled and 3 are cloned.
		int real_cnt = Mathf.Min(items.Count, avai_cnt);

		for (; index_i < real_cnt; index_i++)
		{
			items[index_i].Show(avai_items[index_i]);
		}
		for (; index_i < avai_cnt; index_i++)
		{
			AddItem().Show(avai_items[index_i]);
		}
		for (; index_i < items.Count; index_i++)
		{
			items[index_i].Hide();
		}

		//选中条目
		int find_index = avai_items.FindIndex((BagItem who) => {
			return who.id == cur_item_id;
		});
		// find_index can index items because row i shows avai_items[i].
		if (find_index >= 0)
		{
			// Each row's Show clears its toggle, so the selection is set again here, passing
			// manual false so that UIBag is not called back.
			items[find_index].SetToggle(true, false);
		}
		else
		{
			// The selected item is not in the current filter, so the selection is dropped.
			cur_item_id = -1;
		}
	}

	private UIBagItem AddItem()
	{
		// The first row is the clone template, so items must hold at least one row.
		var org_obj = items[0].gameObject;
		var new_obj = GameObject.Instantiate(org_obj);
		// Passing false keeps the template's local layout under the same parent.
		new_obj.transform.SetParent(org_obj.transform.parent, false);

		var mono = new_obj.GetComponent<UIBagItem>();
		items.Add(mono);

		return mono;
	}

	//道具详情==================================================

	void RefreshItemDetail()
	{
		//显示背包简介
		if (-1 == cur_item_id)
		{
			intro.SetActive(true);
			detail.SetActive(false);
			// Clearing the date stops the per-frame countdown once nothing is selected.
			expire_date = null;
			return;
		}

		intro.SetActive(false);
		detail.SetActive(true);

		var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);

		detail_icon.SetPicUrl(item.pmk_pic);
		detail_name.text = item.pmk_name;
		detail_look.text = "获取途径: " + item.pmk_achieving_desc;
		detail_intro.SetText(item.a_special);
		// The date and countdown are reset before the type checks, so non-ticket items show no
		// date left over from a previous selection.
		detail_date.text = string.Empty;
		expire_date = null;

		// Every action button is turned off except sell; the type checks below turn on at most one
		// more.
		detail_use_bt.gameObject.SetActive(false);
		detail_view_bt.gameObject.SetActive(false);
		detail_change_bt.gameObject.SetActive(false);
		detail_make_bt.gameObject.SetActive(false);
		detail_sell_bt.gameObject.SetActive(true);

		if (BagItemType.Ticket == item.pmk_type)
		{
			detail_use_bt.gameObject.SetActive(true);
			if (!string.IsNullOrEmpty(item.pmk_enddate))
			{
				expire_date = App.str2date4bagitem(item.pmk_enddate);
				// Called at once so the date appears without waiting for the next Update.
				RefreshTicketExpireDate();
			}
		}
		else if (BagItemType.Ticket3 == item.pmk_type)
		{
			detail_view_bt.gameObject.SetActive(true);
			if (!string.IsNullOrEmpty(item.pmk_enddate))
			{
				expire_date = App.str2date4bagitem(item.pmk_enddate);
				RefreshTicketExpireDate();
			}
		}
		else if (BagItemType.MiniProg == item.pmk_type)
		{
			detail_change_bt.gameObject.SetActive(true);
		}
		else if (BagItemType.Piece == item.pmk_type)
		{
			detail_make_bt.gameObject.SetActive(true);
		}

		// The navigate button depends only on CanNav, whatever the item type.
		detail_nav_bt.gameObject.SetActive(item.CanNav());
	}

	//刷新票据有效期
	void RefreshTicketExpireDate()
	{
		if (expire_date == null)
		{
			return;
		}

		// The cast is safe here because expire_date was checked for null above.
		var t = (TimeSpan)(expire_date - DateTime.Now);
		// Once the end date has passed, the countdown stops for good and the use and view buttons
		// are hidden until a new item is selected.
		if (t.Ticks < 0)
		{
			expire_date = null;
			detail_date.text = "已过期";
			detail_use_bt.gameObject.SetActive(false);
			detail_view_bt.gameObject.SetActive(false);
		}
		else
		{
			// Each part is padded to at least two digits: 1 day 2 h 3 min 4 s left shows 01, 02,
			// 03, 04.
			detail_date.text = string.Format("有效期：{0:00}天{1:00}时{2:00}分{3:00}秒", t.Days, t.Hours, t.Minutes, t.Seconds);
		}
	}

	//UI事件================================================================================

	//关闭按钮点击
	public void OnCloseBTClicked()
	{
		Hide();
	}

	//秘籍入口点击
	int click_c;
	/// <summary>
	/// Time of the first click in the current run of ten.
	/// </summary>
	float click_t;
	public void OnTitleClicked()
	{
		click_c++;

		if (1 == click_c)
		{
			click_t = Time.realtimeSinceStartup;
		}

		// The counter resets at ten clicks whether or not they were fast enough. Ten clicks within
		// 2 seconds of the first one trigger a bag refresh.
		if (10 <= click_c)
		{
			click_c = 0;
			if (Time.realtimeSinceStartup - click_t < 2f)
			{
				App.PopTip("^.^", 0.01f);
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			}
		}
	}

	//过滤器选项改变时调用
	public void OnDropDownValueChanged(int value)
	{
		// When Show changes the value while the window is hidden, this skips the refresh and Show
		// does it afterwards.
		if (gameObject.activeSelf)
		{
			RefreshBagItems();
		}
	}

	//由界面中手动触发的选中行为
	public void ManualSelectItem(int id, bool select)
	{
		if (select)
		{
			// Selecting the item that is already selected does nothing; deselecting always clears
			// the selection and shows the intro.
			if (cur_item_id != id)
			{
				cur_item_id = id;
				RefreshItemDetail();
			}
		}
		else
		{
			cur_item_id = -1;
			RefreshItemDetail();
		}
	}

	//出售按钮点击
	public void OnSellButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		// The id is captured so the callback can tell whether the selection changed while the
		// dialog was open.
		int item_id = cur_item_id;
		var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);
		if (null == item)
		{
			return;
		}
		MonoSingleton<UIBagItemSell>.Instance.Show4ItemSell(item.pmk_pic, item.pmk_name, item.pmk_integral, item.pmk_counts,
			(int sell_count) =>
			{
				// The sale is dropped if the user picked another item before confirming.
				if (item_id != cur_item_id)
				{
					return;
				}

				MonoSingleton<Bag>.Instance.SellItem(
					cur_item_id,
					sell_count);
			},
			null);
	}

	//使用按钮点击
	public void OnUseButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		int item_id = cur_item_id;
		var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);
		if (null == item)
		{
			return;
		}

		if (BagItemType.Ticket == item.pmk_type)
		{
			// In the editor the code field starts pre-filled; elsewhere it starts empty.
			MonoSingleton<UIBagItemUse>.Instance.Show(item.pmk_pic, item.pmk_name,
				Application.isEditor ? "0011" : string.Empty,
				(string verify_code) =>
				{
					if (item_id != cur_item_id)
					{
						return;
					}

					MonoSingleton<Bag>.Instance.UseItem(
						cur_item_id,
						verify_code);
				},
				null);
		}
	}

	//查看按钮点击
	public void OnViewButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);
		if (null == item)
		{
			return;
		}

		if (BagItemType.Ticket3 == item.pmk_type)
		{
			MonoSingleton<UIPopCopy>.Instance.Show("查看兑换码", item.pmk_thirdcode);
		}
	}

	//改变按钮点击
	public void OnChangeButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		int item_id = cur_item_id;
		// A confirmation comes first, then the quantity dialog; each callback checks the selection
		// again, because either step can happen after the user has moved on.
		MonoSingleton<UIPop>.Instance.ShowOKCancel("请确认您的小程序账号与APP账号绑定的手机号码为同一个，否则此积分无法到账！\n兑换后，请至微信/支付宝平台，搜索“示例商业街”小程序，“个人中心”→“我的积分”内查看积分记录",
			() =>
			{
				if (item_id != cur_item_id)
				{
					return;
				}

				// The item is looked up again because the bag may have changed while the popup was
				// open, and it must still be a MiniProg item.
				var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);
				if (null == item)
				{
					return;
				}
				if (BagItemType.MiniProg != item.pmk_type)
				{
					return;
				}
				MonoSingleton<UIBagItemSell>.Instance.Show4ItemExchange(item.pmk_pic, item.pmk_name, item.pmk_counts,
					(int use_count) =>
					{
						if (item_id != cur_item_id)
						{
							return;
						}
						MonoSingleton<Bag>.Instance.UseMiniProgItem(
							cur_item_id,
							use_count);
					},
					null);
			},
			null);

		// Runs after ShowOKCancel and sets the labels of the popup that was just opened.
		MonoSingleton<UIPop>.Instance.SetYesCanceText("兑换", "取消");
	}

	//制作按钮点击
	public void OnMakeButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		// The combine dialog lists only the formulas that use this item.
		MonoSingleton<UIBagItemCombin>.Instance.Show(cur_item_id);
	}

	//导航按钮点击
	public void OnNavButtonClicked()
	{
		if (-1 == cur_item_id)
		{
			return;
		}

		var item = MonoSingleton<Bag>.Instance.FindItem(cur_item_id);
		if (null == item)
		{
			UILog.Log("道具导航出错", "找不到道具数据", cur_item_id);
			return;
		}
		if (!item.CanNav())
		{
			UILog.Log("道具导航出错", "非可导航道具", item.id, item.pmk_type, item.pmk_name, item.p_storeid);
			return;
		}
		// The item's store id is resolved to a tenant; a missing tenant gives a tip and a log
		// entry.
		var target = MonoSingleton<Tenants>.Instance.tenants.Get(item.p_storeid);
		if (null == target)
		{
			App.PopTip(string.Format("抱歉，找不到目标({0})", item.p_storeid));
			UILog.Log("道具导航出错", "找不到导航目标", item.id, item.pmk_type, item.pmk_name, item.p_storeid);
			return;
		}

		UILog.Log("道具导航触发", item.id, item.pmk_type, item.pmk_name, item.p_storeid, target.Name);

		// The bag is closed before the map target is selected.
		Hide();
		MonoSingleton<LBSPoiManager>.Instance.SelectPoi(target);
	}
}
