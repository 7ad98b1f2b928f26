/*
 * Loads announcement entries, each an id and a picture URL, from the server into datas and raises
 * the data-changed event when they arrive. A per-day opt-out is kept in PlayerPrefs as the short
 * date string of the day it was set. ReSet, called from Awake, clears the flags and the list. It
 * also sets PopAnnouncementOnce to true for other code to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using static App;

public class Announcement : DataManager<Announcement, AnnouncementDataChangedParam>
{
	public bool DontPopAnnouncementToday {
		get {
			// True only while the stored date equals today's, so the opt-out lapses on its own the
			// next day. Setting false stores an empty string.
			return MonoSingleton<App>.Instance.Now.ToString("d") == PlayerPrefs.GetString("Announcement.DontPopAnnouncementToday", string.Empty);
		} set {
			PlayerPrefs.SetString("Announcement.DontPopAnnouncementToday", value ? MonoSingleton<App>.Instance.Now.ToString("d") : string.Empty);
		}
	}

	public List<AnnouncementData> datas;

	public bool GetAnnouncementSuccessOnce { get; private set;}

	public bool GetAnnouncementSuccess{ get; private set;}

    public bool PopAnnouncementOnce { get; set; }

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
	{
		this.GetAnnouncementSuccessOnce = false;
		this.GetAnnouncementSuccess = false;
		this.datas = new List<AnnouncementData>();
        PopAnnouncementOnce = true;
    }

	/// <summary>
	/// Unlike the token and bag fetches, each call starts a new request; overlapping calls are not
	/// merged.
	/// </summary>
	public Coroutine GetAnnouncement(bool pop_error)
	{
		return StartCoroutine(RunGetAnnouncement(pop_error));
	}

	/// <summary>
	/// A 1000 reply replaces datas with its entries.
	/// </summary>
	private IEnumerator RunGetAnnouncement(bool pop_error)
	{
		GetAnnouncementSuccess = false;
        var api = new WaitWebAPI("GetAnnouncement", Constants.api_getannouncement);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        if (api.success) {
			if (api.code == 1000) {
				// The list is cleared in place, so references to datas that others already hold
				// see the new entries.
				datas.Clear();
				api.data.ForEach(childjsd => {
					var ad = new AnnouncementData();
					ad.id = childjsd["id"].AsInt();
					ad.a_pic = childjsd["a_pic"].AsString();
					datas.Add(ad);
				});
				
				UILog.Log("获取公告数据成功", api.data.Count);
				GetAnnouncementSuccessOnce = true;
				GetAnnouncementSuccess = true;
                 TriggerDataChanged(new AnnouncementDataChangedParam());
            } else {
				// A reply other than 1000 still counts as a finished fetch: both flags go true,
				// but datas is left unchanged and no event fires.
				UILog.Log("获取公告数据失败", api.msg, api.code);
				GetAnnouncementSuccessOnce = true;
				GetAnnouncementSuccess = true;
			}
		} else {
			UILog.Log("获取公告数据出错", api.error);
			// Only a transport error can show a popup, and only when pop_error is set;
			// GetAnnouncementSuccess stays false.
			if (pop_error) {
				PopOK("获取公告数据出错：" + api.error);
			}
		}
	}

	/// <summary>
	/// Replaces datas with three fake entries that share one picture URL, then notifies listeners
	/// as a real fetch would.
	/// </summary>
	private void DebugCreTestAnnouncement()
    {
		datas = Enumerable.Range(0, 3).Select(i => new AnnouncementData {
			id = i,
			a_pic = "https://img.photos.example/20201022/6e56e36b-8229-4e58-a378-efa825d7ab56.jpg",
		}).ToList();
		TriggerDataChanged(new AnnouncementDataChangedParam());
	}
}
