/*
 * Fetches the list of available head frames, each an id with a picture address. On code 1000,
 * RunGetHeadFrames replaces datas with the reply and raises a change event.
 * GetHeadFramesSuccessOnce records that any server reply arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

public class HeadFrameData
{
	public int id;              // 物品ID
	public string apf_pic;      // 地址
}

public class HeadFrameDataChangedParam : DataChangedParam
{
}

public class HeadFrames : DataManager<HeadFrames, HeadFrameDataChangedParam>
{
	public List<HeadFrameData> datas;


	// 只要获取过一次头像框列表，即为true
	public bool GetHeadFramesSuccessOnce { get; private set; }
	// 是否成功获取
	public bool GetHeadFramesSuccess { get; private set; }


	protected override void Awake()
	{
		base.Awake();

		ReSet();
	}


	void ReSet()
	{
		GetHeadFramesSuccessOnce = false;
		GetHeadFramesSuccess = false;

		datas = new List<HeadFrameData>();
	}


	public Coroutine GetHeadFrames(bool pop_error)
	{
		return StartCoroutine(RunGetHeadFrames(pop_error));
	}


	IEnumerator RunGetHeadFrames(bool pop_error)
	{
		GetHeadFramesSuccess = false;

		var api = new WaitWebAPI("GetHeadFrames", Constants.api_getheadframes);
		// No uid is added; the request carries only the timestamp and sign.
		api.AddFieldTimeStamp();
		api.AddFieldSign();

		yield return api.Start();

		if (api.success)
		{
			if (api.code == 1000)
			{
				// The reply replaces the list.
				datas.Clear();
				api.data.ForEach((childjsd) =>
				{
					var data = new HeadFrameData();
					data.id = childjsd["id"].AsInt();
					data.apf_pic = childjsd["apf_pic"].AsString();

					datas.Add(data);
				});

				UILog.Log("获取头像框列表成功", api.data.Count);
				GetHeadFramesSuccessOnce = true;
				GetHeadFramesSuccess = true;

				TriggerDataChanged(new HeadFrameDataChangedParam());

			}
			else
			{
				UILog.Log("获取头像框列表失败", api.msg, api.code);
				Message.DebugMessage("获取头像框列表失败", api.msg, api.code);
				// A non-1000 code still sets both flags true while keeping the old list and
				// raising no event. Only a transport error leaves GetHeadFramesSuccess false.
				GetHeadFramesSuccessOnce = true;
				GetHeadFramesSuccess = true;
			}
		}
		else
		{
			UILog.Log("获取头像框列表出错", api.error);

			if (pop_error)
				App.PopOK("获取头像框列表出错：" + api.error);
		}
	}


	void DebugTestHeadFrame()
	{
	}
}
