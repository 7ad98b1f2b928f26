/*
 * Keeps the feedback conversation between the player and support as an append-only list.
 * GetFeedBack and AddFeedBack both send maxid, the highest entry id seen so far, and parse the
 * reply the same way. Each returned entry is appended to datas, raises maxid, and is listed in the
 * event's new_added so listeners can add just those rows. ReSet empties the list and sets maxid
 * back to 0, so the next fetch starts from the beginning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

public class FeedBackData
{
	public int id;                          // 反馈ID
	public string pf_info;                  // 反馈信息
	public int pf_type;                     // 反馈类型：0=客户 1=客服
}

public class FeedBackDataChangedParam : DataChangedParam
{
	/// <summary>
	/// Only the entries added by the call that raised the event, not the whole list.
	/// </summary>
	public List<FeedBackData> new_added = new List<FeedBackData>();
}

public class FeedBack : DataManager<FeedBack, FeedBackDataChangedParam>
{
	// 测试数据ID
	private static int test_feed_id_counter = 2000000000;

	// 数据属性
	public List<FeedBackData> datas;

	// 拉取数据的最大id
	private int maxid = 0;


	// 是否成功获取反馈数据，每次重置为false
	public bool GetFeedBackSuccess { get; private set; }
	// 是否成功发送反馈
	public bool AddFeedBackSuccess { get; private set; }


	protected override void Awake()
	{
		base.Awake();

		ReSet();
	}


	public void ReSet()
	{
		GetFeedBackSuccess = false;
		AddFeedBackSuccess = false;

		datas = new List<FeedBackData>();
		maxid = 0;
	}


	public Coroutine GetFeedBack(bool pop_error)
	{
		return StartCoroutine(RunGetFeedBack(pop_error));
	}


	IEnumerator RunGetFeedBack(bool pop_error)
	{
		GetFeedBackSuccess = false;

		var api = new WaitWebAPI("GetFeedBack", Constants.api_getfeedback);
		api.AddField("uid", Player.Instance.user_id);
		api.AddField("maxid", maxid.ToString());
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		App.ShowHideNetLoading(true);

		yield return api.Start();

		App.ShowHideNetLoading(false);

		if (api.success)
		{
			if (api.code == 1000)
			{
				// 拉取成功
				var param = new FeedBackDataChangedParam();
				// Walks the reply backwards, so entries are appended in reverse of the reply
				// order: ids 12, 11, 10 are appended as 10, 11, 12.
				for (int k = api.data.Count - 1; k >= 0; k--)
				{
					var jsd = api.data[k];
					var data = new FeedBackData();
					data.id = jsd["id"].AsInt();
					data.pf_info = jsd.GetString("pf_info", string.Empty);
					data.pf_type = jsd.GetInt("pf_type", 0);

					// Takes the larger value, so maxid never goes down; with the reply above it
					// ends at 12.
					maxid = Mathf.Max(data.id, maxid);

					this.datas.Add(data);
					param.new_added.Add(data);
				}

				UILog.Log("更新问题反馈数据成功", api.data.Count, this.datas.Count);
				GetFeedBackSuccess = true;

				TriggerDataChanged(param);
			}
			else
			{
				UILog.Log("更新问题反馈数据失败", api.msg, api.code);

				if (pop_error)
					App.PopOK("更新问题反馈数据失败：" + api.msg + "(" + api.code + ")");

				// A non-1000 code still sets GetFeedBackSuccess to true but appends nothing and
				// raises no event. Only a transport error leaves it false.
				GetFeedBackSuccess = true;
			}
		}
		else
		{
			UILog.Log("更新问题反馈数据出错", api.error);

			if (pop_error)
				App.PopOK("更新问题反馈数据出错：" + api.error);
		}
	}


	public void DebugTestFeedBack()
	{
		var param = new FeedBackDataChangedParam();
		// ToList forces the lazy Select to run; without it none of the five entries would be
		// created. Test ids are not fed into maxid.
		Enumerable.Range(1, 5).Select((int idx) =>
		{
			var data = new FeedBackData();
			data.id = test_feed_id_counter++;
			data.pf_type = UnityEngine.Random.Range(0, 2);
			data.pf_info = data.pf_type == 0 ? "假玩家反馈" + data.id : "假客服回答" + data.id;

			datas.Add(data);
			param.new_added.Add(data);

			return data;
		}).ToList();

		TriggerDataChanged(param);
	}


	public Coroutine AddFeedBack(string info)
	{
		return StartCoroutine(RunAddFeedBack(info));
	}


	IEnumerator RunAddFeedBack(string info)
	{
		AddFeedBackSuccess = false;

		var api = new WaitWebAPI("AddFeedBack", Constants.api_addfeedback);
		api.AddField("uid", Player.Instance.user_id);
		api.AddField("info", info);
		// The reply is parsed exactly as in RunGetFeedBack, appending entries and raising maxid.
		api.AddField("maxid", maxid.ToString());
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		App.ShowHideNetLoading(true);

		yield return api.Start();

		App.ShowHideNetLoading(false);

		if (api.success)
		{
			if (api.code == 1000)
			{
				// 发送成功
				var param = new FeedBackDataChangedParam();
				for (int k = api.data.Count - 1; k >= 0; k--)
				{
					var jsd = api.data[k];
					var data = new FeedBackData();
					data.id = jsd["id"].AsInt();
					data.pf_info = jsd.GetString("pf_info", string.Empty);
					data.pf_type = jsd.GetInt("pf_type", 0);

					maxid = Mathf.Max(data.id, maxid);

					this.datas.Add(data);
					param.new_added.Add(data);
				}

				UILog.Log("发送问题反馈数据成功", api.data.Count, this.datas.Count);
				AddFeedBackSuccess = true;

				TriggerDataChanged(param);
			}
			else
			{
				UILog.Log("发送问题反馈数据失败", api.msg, api.code);
				// Failures here always pop a message, while RunGetFeedBack does so only when
				// pop_error is set.
				App.PopOK(api.msg);
			}
		}
		else
		{
			UILog.Log("发送问题反馈数据出错", api.error);
			App.PopOK(api.error);
		}
	}
}
