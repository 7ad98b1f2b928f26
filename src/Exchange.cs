/*
 * Holds the current exchange activity fetched from the server and carries out exchanges against
 * it. RefreshExchangeData posts the user id. On code 1000 it rebuilds datas from the reply, one
 * ExchangeData with its ExchangeFormula list per entry, and raises a change event. Current exposes
 * only the first entry. DoExchangeActivity submits one formula of that activity and bumps its
 * local count on success; for server data it then re-fetches player, bag and activity data.
 * DebugTestExchangeData fills datas with random local data flagged debug, and the exchange path
 * answers that data without any request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;
using LitJson;


public class ExchangeData
{
	public bool debug;											// 测试数据标志
	public int Id;												// 配置id
	public string ala_hudicon;									// 图标
	public string ala_explain;									// 活动描述
	public string ala_background_pic;							// 顶部背景图
	public string ala_title_pic;								// 标题图
	public string ala_publicity_pic;							// 宣传图
	public List<ExchangeFormula> exchange;						// 兑换公式列表
}


public class ExchangeDataChangedParam : DataChangedParam
{
}


public class Exchange : DataManager<Exchange, ExchangeDataChangedParam>
{
	// 数据属性
	public List<ExchangeData> datas;
	/// <summary>
	/// Static, so these counters keep climbing across ReSet and give each generated test activity,
	/// formula and item a distinct id within one run.
	/// </summary>
	private static int test_exchange_id_counter = 2000000000;
	private static int test_formula_id_counter = 2100000000;
	private static int test_formula_item_id_counter = 2110000000;


	// 只要获取过一次兑换活动数据，即为true
	public bool RefreshSuccessOnce { get; private set; }
	// 是否成功获取，无论成功失败，每次重置为false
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

		datas = new List<ExchangeData>();
	}


	/// <summary>
	/// Only the first activity is ever exposed. Before a successful refresh, or after one that
	/// returns no entries, callers get null.
	/// </summary>
	public ExchangeData Current()
	{
		if (datas.Count > 0)
			return datas[0];

		return null;
	}


	public Coroutine RefreshExchangeData(bool pop_error)
	{
		return StartCoroutine(RunRefreshExchangeData(pop_error));
	}


	IEnumerator RunRefreshExchangeData(bool pop_error)
	{
		// Reset first, so RefreshSuccess is false while the request is in flight and stays false
		// after a transport error. A non-1000 code still sets both flags to true but keeps the old
		// datas and raises no event.
		RefreshSuccess = false;

		var api = new WaitWebAPI("RefreshExchangeData", Constants.api_getexchangeactivitydata);
		api.AddField("uid", Player.Instance.user_id);
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		yield return api.Start();

		if (api.success)
		{
			if (api.code == 1000)
			{
				// Clearing happens only on code 1000, so a failed refresh keeps the previous
				// activity in place.
				datas.Clear();

				// 拉取成功
				api.data.ForEach((childjsd) =>
				{
					var data = new ExchangeData();
					data.Id = childjsd["Id"].AsInt();
					data.ala_hudicon = childjsd.GetString("ala_hudicon", string.Empty);
					data.ala_explain = childjsd.GetString("ala_explain", string.Empty);
					data.ala_background_pic = childjsd.GetString("ala_background_pic", string.Empty);
					data.ala_title_pic = childjsd.GetString("ala_title_pic", string.Empty);
					data.ala_publicity_pic = childjsd.GetString("ala_publicity_pic", string.Empty);

					// A null result leaves the activity with an empty formula list rather than a
					// null one.
					var jsd_exchange = childjsd.TryChildStr2Array("exchange");
					data.exchange = new List<ExchangeFormula>();

					if (jsd_exchange != null)
						jsd_exchange.ForEach((jsd) =>
						{
							var formula = new ExchangeFormula();
							formula.id = jsd["id"].AsInt();
							formula.afc_groupcount = jsd["afc_groupcount"].AsInt();
							formula.already_count = jsd["already_count"].AsInt();
							formula.af_id = jsd["af_id"].AsInt();
							// A missing af_type becomes -1 cast to BagItemType; a missing gaf_id
							// or gaf_count becomes 0.
							formula.af_type = (BagItemType)jsd.GetInt("af_type", -1);
							formula.af_name = jsd.GetString("af_name", string.Empty);
							formula.af_pic = jsd.GetString("af_pic", string.Empty);
							formula.af_count = jsd["af_count"].AsInt();
							formula.gaf_id = jsd.GetInt("gaf_id", 0);
							formula.gaf_name = jsd.GetString("gaf_name", string.Empty);
							formula.gaf_pic = jsd.GetString("gaf_pic", string.Empty);
							formula.gaf_count = jsd.GetInt("gaf_count", 0);

							data.exchange.Add(formula);
						});

					datas.Add(data);
				});

				UILog.Log("更新兑换活动数据成功", api.data.Count);
				RefreshSuccessOnce = true;
				RefreshSuccess = true;

				TriggerDataChanged(new ExchangeDataChangedParam());

			}
			else
			{
				UILog.Log("更新兑换活动数据失败", api.msg, api.code);
				Message.DebugMessage("更新兑换活动数据失败", api.msg, api.code);
				RefreshSuccessOnce = true;
				RefreshSuccess = true;
			}
		}
		else
		{
			UILog.Log("更新兑换活动数据出错", api.error);

			if (pop_error)
				App.PopOK("更新兑换活动数据出错：" + api.error);
		}
	}


	/// <summary>
	/// Replaces datas with one random activity marked debug, so DoExchangeActivity skips the
	/// network for it. A change event is raised whether or not an activity is created.
	/// </summary>
	public void DebugTestExchangeData()
	{
		datas.Clear();

		// Int Random.Range excludes the maximum, so this picks 0 to 4 and leaves the list empty
		// about one call in five.
		if (Random.Range(0, 5) == 0)
		{
			// will have no data
			TriggerDataChanged(new ExchangeDataChangedParam());

			return;
		}

		var exchange_data = new ExchangeData();
		exchange_data.debug = true;
		exchange_data.Id = test_exchange_id_counter++;
		exchange_data.ala_hudicon = "https://img.pics.example/20200928/3daf2704-dc7d-475d-ab76-7e22fc0cdaa0.png";
		exchange_data.ala_explain = "假兑换活动数据" + exchange_data.Id;
		exchange_data.ala_background_pic = Random.Range(0, 2) == 0 ? string.Empty : "https://img.pics.example/20201022/6e56e36b-8229-4e58-a378-efa825d7ab56.jpg";
		exchange_data.ala_title_pic = Random.Range(0, 2) == 0 ? "https://img.pics.example/20200917/1401c9c9-6da2-4431-ad19-e5dd39ae7d2e.png" : "https://img.pics.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png";
		exchange_data.ala_publicity_pic = Random.Range(0, 2) == 0 ? "https://img.pics.example/20200928/14ce5597-ea9a-43f3-8930-0c1cd878d16d.png" : "https://img.pics.example/20200911/766f8444-785d-41aa-95ac-db1ae37fc2f0.jpg";
		exchange_data.exchange = new List<ExchangeFormula>();

		int count = Random.Range(1, 6);
		for (int k = 0; k < count; k++)
		{
			var formula = new ExchangeFormula();
			formula.id = test_formula_id_counter++;
			formula.afc_groupcount = Random.Range(1, 10);
			// already_count is drawn from 0 to afc_groupcount - 1, so every generated formula
			// still has exchanges left: a limit of 4 gives a count of 0 to 3.
			formula.already_count = Random.Range(0, formula.afc_groupcount);

			// Half the time a random bag index is chosen; otherwise Count, which routes to the
			// made-up item below. An empty bag always yields Count, because Random.Range(0, 0)
			// returns 0.
			int item_index = Random.Range(0, 2) == 0 ? Random.Range(0, Bag.Instance.items.Count) : Bag.Instance.items.Count;
			if (item_index < Bag.Instance.items.Count)
			{
				var bag_item = Bag.Instance.items[item_index++];
				formula.af_id = bag_item.pmk_aboutid;
				formula.af_type = bag_item.pmk_type;
				formula.af_name = bag_item.pmk_name;
				formula.af_pic = bag_item.pmk_pic;
				// Either half the owned amount (at least 1) or more than is owned: with pmk_counts
				// 7 this gives 3, or 8 to 16.
				formula.af_count = Random.Range(0, 2) == 0 ? Mathf.Max(1, (int)(bag_item.pmk_counts * 0.5f)) : (bag_item.pmk_counts + Random.Range(1, 10));
			}
			else
			{
				formula.af_id = test_formula_item_id_counter++;
				formula.af_type = BagItemType.Piece;
				formula.af_name = "兑换道具" + formula.af_id;
				formula.af_pic = "https://img.pics.example/20200828/6e338416-6782-4570-9c0c-c27d2f54a598.jpg";
				formula.af_count = Random.Range(1, 100);
			}

			formula.gaf_id = test_formula_item_id_counter++;
			formula.gaf_name = "兑得道具" + formula.gaf_id;
			formula.gaf_pic = "https://img.pics.example/20200907/8f211599-5660-45d3-9b86-71bac6545306.jpg";
			formula.gaf_count = Random.Range(1, 10);

			exchange_data.exchange.Add(formula);
		}

		datas.Add(exchange_data);

		TriggerDataChanged(new ExchangeDataChangedParam());
	}


	public void DoExchangeActivity(int id, int formula_id)
	{
		StartCoroutine(RunDoExchangeActivity(id, formula_id));
	}


	IEnumerator RunDoExchangeActivity(int id, int formula_id)
	{
		var exchange_data = Current();
		// The formula object is found before the request so the success branch can update that
		// same object.
		var formula = exchange_data.exchange.Find((who) => { return who.id == formula_id; });

		var api = new WaitWebAPI("DoExchangeActivity", Constants.api_doexchangeactivity);
		api.AddField("uid", Player.Instance.user_id);
		api.AddField("peid", formula_id);
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		App.ShowHideNetLoading(true);

		// Debug data never reaches the server: after one frame the call is treated as succeeded
		// with code 1000.
		if (exchange_data.debug)
		{
			yield return null;
			api.success = true;
			api.code = 1000;

		}
		else
		{
			yield return api.Start();
		}

		App.ShowHideNetLoading(false);

		if (api.success)
		{
			if (api.code == 1000)
			{
				// The local increment and event update the UI at once. For server data, the
				// refresh started below then replaces datas with fresh objects from the reply.
				formula.already_count++;
				TriggerDataChanged(new ExchangeDataChangedParam());
				UILog.Log("兑换成功", exchange_data.Id, formula.id);
				App.PopTip("兑换成功");

				if (!exchange_data.debug)
				{
					MonoSingleton<Player>.Instance.UpdatePlayerData();
					MonoSingleton<Bag>.Instance.RefreshBag();
					MonoSingleton<Exchange>.Instance.RefreshExchangeData(false);
				}

			}
			else
			{
				// A rejected exchange still refreshes bag and activity data, but not player data.
				UILog.Log("兑换失败", api.msg, api.code);
				App.PopOK(api.msg);
				MonoSingleton<Bag>.Instance.RefreshBag();
				MonoSingleton<Exchange>.Instance.RefreshExchangeData(false);
			}
		}
		else
		{
			UILog.Log("兑换出错", api.error);
			App.PopOK(api.error);
		}
	}
}
