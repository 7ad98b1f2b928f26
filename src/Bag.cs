/*
 * Keeps the player's inventory. It fetches items from the server, drops unknown types, sorts them
 * for display and notifies listeners. Use, exchange and sell each post one request behind a
 * loading indicator, show the server's message and then refresh the bag. Use and sell also refresh
 * player data. A successful use shows its order number and offers a screenshot loop that repeats
 * until the image is saved or the user closes the popup. RefreshBag runs one fetch at a time; the
 * action methods start a new request on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using static App;

/// <summary>
/// One inventory entry as the server returns it; fields keep the server's names.
/// </summary>
public class BagItem
{
	public int id;
	public int pmk_aboutid;
	public BagItemType pmk_type;
	public string pmk_name;
	public string pmk_pic;
	public int pmk_counts;
	public ItemUIStyle pmk_uistyle;
	public string pmk_achieving_desc;
	public int pmk_integral;
	public string a_special;
	public int key_Id;
	public int p_storeid;
	public string pmk_enddate;
	public string pmk_thirdcode;

	public static bool IsValidItemType(int t)
	{
		// Accepts types 2 through 6 inclusive, the types display_priority ranks. RunRefreshBag
		// drops every other type.
		return t == 2 || (2 <= t && t <= 6);
	}

	/// <summary>
	/// True only for Ticket items that have a nonzero store id.
	/// </summary>
	public bool CanNav()
	{
		return pmk_type == BagItemType.Ticket && p_storeid != 0;
	}

	/// <summary>
	/// Lower numbers sort first. Any item type missing from this table makes SortItemList4Display
	/// throw KeyNotFoundException.
	/// </summary>
	public static Dictionary<BagItemType, int> display_priority = new Dictionary<BagItemType, int>() {
		{ BagItemType.Ticket, 1 },
		{ BagItemType.Ticket3, 2 },
		{ BagItemType.Piece, 3 },
		{ BagItemType.BoxKey, 4 },
		{ BagItemType.MiniProg, 5 },
    };
}

public class BagDataChangedParam : DataChangedParam
{
}

public class Bag : DataManager<Bag, BagDataChangedParam>
{
	public List<BagItem> items;

	public bool RefreshSuccessOnce { get; private set; }

	public bool RefreshSuccess { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		ReSet();
	}

	public void ReSet()
	{
		RefreshSuccessOnce = false;
		RefreshSuccess = false;
		items = new List<BagItem>();
	}

	public BagItem FindKeyItem(int key_id)
	{
		// Returns the first BoxKey item with a matching key_Id, or null.
		return items.Find(it => it.key_Id == key_id && it.pmk_type == BagItemType.BoxKey);
	}

	public BagItem FindItem(int id)
	{
		return items.Find(it => it.id == id);
	}

	/// <summary>
	/// Counts only the first matching entry, and gives 0 when there is none.
	/// </summary>
	public int ItemCountOfAboutIdAndType(int aboutid, BagItemType type) {
		BagItem item = items.Find(who => who.pmk_aboutid == aboutid && who.pmk_type == type);
		return item == null ? 0 : item.pmk_counts;
	}

	public void SortItemList4Display()
    {
		// Sorts by type priority, then newest id first; for example, Tickets with ids 9 and 5 come
		// out as 9, 5, followed by all Ticket3 items.
		items.Sort((a, b) => {
			int c = BagItem.display_priority[a.pmk_type].CompareTo(BagItem.display_priority[b.pmk_type]);
			return c == 0 ? b.id.CompareTo(a.id) : c;
		});
	}

	Coroutine cor_refresh_bag = null;

	/// <summary>
	/// Callers that arrive during a fetch get the running coroutine, so they can wait on one shared
	/// request.
	/// </summary>
	public Coroutine RefreshBag(bool pop_error = false)
	{
		if (cor_refresh_bag == null) {
			cor_refresh_bag = StartCoroutine(RunRefreshBag(pop_error));
		}
		return cor_refresh_bag;
	}

	IEnumerator RunRefreshBag(bool pop_error)
	{
		RefreshSuccess = false;

		var api = new WaitWebAPI("RefreshBag", Constants.api_getbagitems);
		api.AddField("uid", MonoSingleton<Player>.Instance.user_id);
		api.AddField("type", 0);
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		yield return api.Start();

		// Cleared before the reply is handled, so a refresh asked for from a listener starts a
		// fresh request.
		cor_refresh_bag = null;

		if (api.success) {
			if (api.code == 1000) {

				// The list is replaced only on a 1000 reply; on any failure the previous items
				// stay in place.
				items.Clear();
				int t = 0;
				int count_valid = 0;
				api.data.ForEach(childjsd => {
					t = childjsd["pmk_type"].AsInt();
					if (BagItem.IsValidItemType(t)) {
						var item = new BagItem();
						item.id = childjsd["id"].AsInt();
						// Fields read through GetInt, GetString or TryString fall back to the
						// given default; the ones indexed directly are expected in every entry.
						item.pmk_aboutid = childjsd.GetInt("pmk_aboutid", 0);
						item.pmk_type = (BagItemType)t;
						item.pmk_name = childjsd["pmk_name"].AsString();
						item.pmk_pic = childjsd["pmk_pic"].AsString();
						item.pmk_counts = childjsd["pmk_counts"].AsInt();
						item.pmk_uistyle = (ItemUIStyle)childjsd.GetInt("pmk_uistyle", 1);
						item.pmk_achieving_desc = childjsd.TryString("pmk_achieving_desc", string.Empty);
						item.pmk_integral = childjsd["pmk_integral"].AsInt();
						item.key_Id = childjsd.GetInt("key_Id", 0);
						item.a_special = childjsd.GetString("a_special", string.Empty);
						item.p_storeid = childjsd.GetInt("p_storeid", 0);
						item.pmk_enddate = childjsd.GetString("pmk_enddate", string.Empty);
						item.pmk_thirdcode = childjsd.TryString("pmk_thirdcode", string.Empty);
						items.Add(item);
						++count_valid;
					}
				});
				// Sorted before the event so listeners always get display order.
				SortItemList4Display();

				UILog.Log("获取背包数据成功", api.data.Count, "有效数据", count_valid);
				RefreshSuccessOnce = true;
				RefreshSuccess = true;
				TriggerDataChanged(new BagDataChangedParam());
			}
			else {
				UILog.Log("获取背包数据失败", api.msg, api.code);
				if (pop_error) {
					PopOK("获取背包数据失败：" + api.msg + "(" + api.code + ")");
				} else {
					Message.DebugMessage("获取背包数据失败", api.msg, api.code);
				}
			}
		} else {
			UILog.Log("获取背包数据出错", api.error);
			if (pop_error) {
				PopOK("获取背包数据出错：" + api.error);
			} else {
				Message.DebugMessage("获取背包数据出错", api.error);
			}
		}
	}

	/// <summary>
	/// Fake ids count up from here and are shared across calls, so repeated test batches get
	/// distinct ids.
	/// </summary>
	static int test_bagitem_id_counter = 2000000000;

	/// <summary>
	/// Appends one fake item for each of the five types in tps, without clearing the real items,
	/// then sorts and notifies like a fetch.
	/// </summary>
	public void DebugTestBagItem()
    {
		Func<string> icon = () => string.Format("http://app.mall.example/image/get?entityType=TenantCategory&property=ARIcon&id={0}&rowVersion=AAAAAADgIp0=", (UnityEngine.Random.Range(1, 14)));
		Func<string> logo = () => string.Format("http://app.mall.example/image/get?entityType=Tenant&property=Icon&id={0}&rowVersion=AAAAAAPauEM=",(UnityEngine.Random.Range(100, 201)));
		var tps = new BagItemType[] { BagItemType.BoxKey, BagItemType.Ticket, BagItemType.Piece, BagItemType.MiniProg, BagItemType.Ticket3 };
		var uis = new ItemUIStyle[] { ItemUIStyle.A, ItemUIStyle.R, ItemUIStyle.P };
		var names = new string[] { "假钥匙", "假点券", "假碎片", "假小程序道具", "第三方优惠券" };

		Enumerable.Range(0, tps.Length).ToList().ForEach(idx => {
			var item = new BagItem();
			item.id = test_bagitem_id_counter++;
			item.pmk_aboutid = item.id;
			item.pmk_type = tps[idx];
			item.pmk_name = names[idx];
			item.pmk_pic = icon();
			item.pmk_counts = item.pmk_type == BagItemType.Ticket3 ? 1 : UnityEngine.Random.Range(1, 100);
			item.pmk_uistyle = uis[idx % uis.Length];
			item.pmk_achieving_desc = "获取途径";
			item.pmk_integral = UnityEngine.Random.Range(10, 100);
			item.key_Id = 0;
			item.a_special = UnityEngine.Random.Range(0, 3) == 0 ? "简介" : "简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介简介";
			item.p_storeid = item.pmk_type == BagItemType.Ticket ? MonoSingleton<Tenants>.Instance.GetRandomTenant() : 0;
			// Ticket and Ticket3 items get an empty end date half the time; otherwise it is now
			// plus -5 to +5 minutes, so some have already expired.
			item.pmk_enddate = item.pmk_type == BagItemType.Ticket || item.pmk_type == BagItemType.Ticket3 ? (UnityEngine.Random.Range(0, 2) == 0 ? string.Empty : MonoSingleton<App>.Instance.Now.AddMinutes(UnityEngine.Random.Range(-5, 6)).ToString("yyyy-MM-dd HH:mm:ss")) : string.Empty;
			item.pmk_thirdcode = item.pmk_type == BagItemType.Ticket3 ? "CODE" + item.id : string.Empty;
			items.Add(item);
		});
		SortItemList4Display();

		TriggerDataChanged(new BagDataChangedParam());
	}

	public void UseItem(int item_id, string verify_code)
	{
		StartCoroutine(RunUseBagItem(item_id, verify_code));
	}

	IEnumerator RunUseBagItem(int item_id, string verify_code)
	{
		var api = new WaitWebAPI("UseBagItem", Constants.api_usebagitem);
		api.AddField("uid", MonoSingleton<Player>.Instance.user_id);
		api.AddField("Id", item_id);
		// The verify code goes in the num field.
		api.AddField("num", verify_code);
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		App.ShowHideNetLoading(true);
		yield return api.Start();
		App.ShowHideNetLoading(false);

		if (api.success) {
			if (api.code == 1000) {
				string ordernum = string.Empty;
				if (api.data != null) {
					// The reply data may be an array, in which case the first element is used, or
					// a single object; anything else leaves ordernum empty.
					LitJson.JsonData data = api.data.IsArray ? (api.data.Count > 0 ? api.data[0] : null) : (api.data.IsObject ? api.data : null);
					ordernum = data == null ? string.Empty : data.GetString("ordernum", string.Empty);
				}
				UILog.Log("使用道具成功", item_id, verify_code, ordernum);
				// The screenshot popup runs alongside the player and bag refreshes; neither waits
				// for the other.
				StartCoroutine(TakeScreenShotForOrderNum(ordernum));
				MonoSingleton<Player>.Instance.UpdatePlayerData();
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			} else {
				UILog.Log("使用道具失败", api.msg, api.code);
				App.PopOK(api.msg);
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			}
		} else {
			UILog.Log("使用道具出错", api.error);
			App.PopOK(api.error);
		}
	}

	/// <summary>
	/// Shows the order number with save and close buttons, then loops. save_album_success is 0
	/// while waiting, 1 when saved, -1 when saving failed and 2 when closed. A failure shows a
	/// notice and brings the popup back; save or close ends the loop. The first save press goes to
	/// TakeScreenAndSaveAlbum and later presses to save_screen_shot_album, counted by n.
	/// </summary>
	IEnumerator TakeScreenShotForOrderNum(string ordernum)
    {
		int n = 0;
		while (true) {
			int save_album_success = 0;

			Action<bool> save_callback = success => {
				save_album_success = success ? 1 : -1;
			};
			Action pop_ok = () => {
				if (n == 0) {
					MonoSingleton<ScreenShot>.Instance.TakeScreenAndSaveAlbum(save_callback);
				} else {
					MonoSingleton<ScreenShot>.Instance.save_screen_shot_album(save_callback);
				}
				++n;
			};
			Action pop_cancel = () => {
				save_album_success = 2;
			};

			MonoSingleton<UIPop>.Instance.ShowOKCancel(String.Format("使用成功！请向商家展示确认，或先截图保存到相册中！\n订单编号：{0}", ordernum), pop_ok, pop_cancel);
			MonoSingleton<UIPop>.Instance.SetYesCanceText("截图保存", "关闭");
			// Tapping the cover is set to act like the Yes button.
			MonoSingleton<UIPop>.Instance.SetClickCoverBehavior(UIClickCoverBehavior.Yes, null);

			// Waits until the save callback or the close button moves the state off 0; one more
			// frame then passes before the result is read.
			yield return new WaitWhile(() => 0 == save_album_success);
			yield return null;

			if (save_album_success == -1) {
				UILog.Log("截图保存订单号失败");
				// On iPhone the loop waits for the notice to be dismissed before showing the popup
				// again; elsewhere a tip appears and the popup comes back at once.
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					WaitPopOk pop = new WaitPopOk("截图保存失败，可能缺少相册权限，建议你手动截屏！\n提示：在应用运行时修改相册权限会导致系统强制重启该应用。");
					yield return pop;
				} else {
					App.PopTip("截图保存失败，可能缺少存储权限，建议你手动截屏！");
				}
			} else if (save_album_success == 1) {
				UILog.Log("截图保存订单号成功");
				App.PopTip("截图已保存");
				break;
			} else if (save_album_success == 2) {
				UILog.Log("截图保存订单号取消");
				break;
			}
		}
	}

	/// <summary>
	/// The item id is sent as pmkid.
	/// </summary>
	public void UseMiniProgItem(int item_id, int count)
	{
		StartCoroutine(RunChangeItem(item_id, count));
	}

	IEnumerator RunChangeItem(int item_id, int count)
	{
		var api = new WaitWebAPI("ChangeItem", Constants.api_usebagminiprogitem);
		api.AddField("uid", MonoSingleton<Player>.Instance.user_id);
		api.AddField("pmkid", item_id);
		api.AddField("count", count);
		api.AddFieldTimeStamp();
		api.AddFieldSign();
		
		App.ShowHideNetLoading(true);
		yield return api.Start();
		App.ShowHideNetLoading(false);
		
		if (api.success) {
			// Both a success and a rejection show the server's message and refresh the bag; a
			// transport error only shows the error.
			if (api.code == 1000) {
				UILog.Log("兑换小程序道具成功", item_id);
				App.PopOK(api.msg);
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			} else {
				UILog.Log("兑换小程序道具失败", api.msg, api.code);
				App.PopOK(api.msg);
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			}
		} else {
			UILog.Log("兑换小程序道具出错", api.error);
			App.PopOK(api.error);
		}
	}

	public void SellItem(int item_id, int count)
	{
		StartCoroutine(RunSellItem(item_id, count));
	}

    IEnumerator RunSellItem(int item_id, int count)
    {
		var api = new WaitWebAPI("SellItem", Constants.api_sellbagitem);
		api.AddField("uid", MonoSingleton<Player>.Instance.user_id);
		api.AddField("Id", item_id);
		api.AddField("Count", count);
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		App.ShowHideNetLoading(true);
		yield return api.Start();
		App.ShowHideNetLoading(false);

		if (api.success) {
			if (api.code == 1000) {
				UILog.Log("出售道具成功", item_id, count);
				App.PopOK(api.msg);
				// A successful sale also reloads player data along with the bag.
				MonoSingleton<Player>.Instance.UpdatePlayerData();
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			} else {
				UILog.Log("出售道具失败", api.msg, api.code);
				App.PopOK(api.msg);
				MonoSingleton<Bag>.Instance.RefreshBag(false);
			}
		} else {
			UILog.Log("出售道具出错", api.error);
			App.PopOK(api.error);
		}
	}
}
