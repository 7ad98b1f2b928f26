/*
 * Keeps the list of treasure boxes near the player, keyed by box id, and opens boxes through the
 * server. GetBoxes downloads the list, reuses existing box objects so their poi ids stay stable,
 * and tells listeners which boxes were added and removed. A loop started with StartUpdateBoxesLoop
 * calls GetBoxes every updateBoxPoiinterval seconds while the app is in LBS mode. RunOpenBox
 * checks location, distance, the daily limit and the player's key or coins, asks how to pay, calls
 * the server, plays the open effect, removes the box and reloads player and bag data. CreRandomBox
 * adds local fake boxes around the latest location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LitJson;
using UnityEngine;

[Api("GetBoxes")]
[ApiField("LongitudeX, Float"), ApiField("LatitudeY, Float"), ApiField("timestamp, Int"), ApiField("sign, String")]
[UserHandle(false)]
[Comment("获取宝箱信息")]
[Data(">")]
[ApiResponseField("resultcode, String", "返回码, 1000:OK")]
[ApiResponseField("msg,", "错误提示")]
[ApiResponseField("data, Object[]")]
[ApiResponseField("data[*][].Id, Int", "宝箱ID，开箱子时需要回传")]
[ApiResponseField("data[*][].Latitude, Float", "纬度")]
[ApiResponseField("data[*][].Longitude, Float", "经度")]
[ApiResponseField("data[][].Level, Int", "宝箱等级，绿:1, 蓝:2, 金:3")]
[ApiResponseField("data[][].OpenDistance, Int", "开箱距离")]
[ApiResponseField("data[][].Usepoints, Int", "开箱消耗积分")]
[ApiResponseField("data[][].key_Id, Int", "开箱钥匙")]
public class BoxesDataChangedParam : PoisDataChangedParam
{

}

public class Boxes : DataManager<Boxes, BoxesDataChangedParam>
{
    /// <summary>
    /// Same meaning as in the other managers: Once becomes true after any server reply, while
    /// GetBoxesSuccess is cleared on each request and set again on any reply.
    /// </summary>
    public bool GetBoxesSuccessOnce { get; private set; }
    public bool GetBoxesSuccess { get; private set; }

    /// <summary>
    /// Minimum number of seconds between automatic refreshes, measured against
    /// last_getbox_realtime.
    /// </summary>
    [Header("定时更新宝箱数据")]
    public int updateBoxPoiinterval = 30;
    private float last_getbox_realtime = 0;

    /// <summary>
    /// Replaced as a whole after each successful download, so a reference held across a refresh
    /// keeps the old list.
    /// </summary>
    public ListDict<int, LBSPoi> boxes { get; private set; }
    static int box_id_counter = 2000000000;

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
    {
        GetBoxesSuccessOnce = false;
        GetBoxesSuccess = false;
        boxes = new ListDict<int, LBSPoi>();
        last_getbox_realtime = 0;
    }

    /// <summary>
    /// Handle of the refresh loop. Being non-null is what stops StartUpdateBoxesLoop from starting
    /// a second loop.
    /// </summary>
    Coroutine cor_loop;
    public void StartUpdateBoxesLoop()
    {
        UILog.Log("StartUpdateBoxesLoop");
        if(null == cor_loop)
            cor_loop = StartCoroutine(RunUpdateBoxPoiLoop());
    }

    public void StopUpdateBoxesLoop()
    {
        UILog.Log("StopUpdateBoxesLoop");
        if(null != cor_loop)
        {
            StopCoroutine(cor_loop);
            cor_loop = null;
        }
    }

    /// <summary>
    /// Checks once per second. It skips while the app is not in LBS mode or while the interval
    /// since the last request has not passed.
    /// </summary>
    IEnumerator RunUpdateBoxPoiLoop()
    {
        while (true) 
        {
            yield return new WaitForSeconds(1.0f);
            if (!App.IsRunLBS())
                continue;

            // Example: with an interval of 30 and a last request that finished at 100 s, the next
            // request starts at the first one-second check at or after 130 s.
            if ((Time.realtimeSinceStartup - last_getbox_realtime) < updateBoxPoiinterval)
                continue;

            // Waits for the whole request, so the loop never overlaps its own refreshes.
            yield return MonoSingleton<Boxes>.Instance.GetBoxes(false);
            if (MonoSingleton<Boxes>.Instance.GetBoxesSuccess)
            {
            }
        }
    }

    /// <summary>
    /// Non-null while a download is running. GetBoxes hands that same Coroutine to any caller that
    /// arrives meanwhile.
    /// </summary>
    Coroutine cor_get_boxes;
    /// <summary>
    /// While a download is running a second call starts nothing, and its pop_error is ignored.
    /// </summary>
    public Coroutine GetBoxes(bool pop_error)
    {
        if (null == cor_get_boxes)
            cor_get_boxes = StartCoroutine(RunGetBoxes(pop_error));
        return cor_get_boxes;
    }
    IEnumerator RunGetBoxes(bool pop_error)
    {
        GetBoxesSuccess = false;
        // The time is set both before and after the request, so the interval is counted from when
        // the reply arrived.
        last_getbox_realtime = Time.realtimeSinceStartup;
        WaitWebAPI api = new WaitWebAPI("GetBoxes", Constants.api_getchestlist, true);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();
        // Cleared as soon as the reply arrives, so the next GetBoxes call starts a fresh request.
        cor_get_boxes = null;
        last_getbox_realtime = Time.realtimeSinceStartup;

        if (api.success)
        {
            if (api.code == 1000)
            {
                var new_boxes = new ListDict<int, LBSPoi>();
                api.data.ForEach(childjsd =>
                {
                    int box_Id = childjsd["Id"].AsInt();
                    // Looking up the existing box keeps its poi_id and object, so views tied to it
                    // survive a refresh. Only ids not seen before get a newly allocated BoxPoi.
                    LBSPoi box = boxes.Get(box_Id);
                    if(null == box)
                    {
                        box = new BoxPoi();
                        box.poi_id = MonoSingleton<LBSPois>.Instance.alloc_poi_id();
                    }
                    box.uni_type = PoiUniType.Box;
                    box.box_Id = box_Id;
                    box.Latitude = childjsd["Latitude"].AsDouble();
                    box.Longitude = childjsd["Longitude"].AsDouble();
                    box.OpenDistance = childjsd["OpenDistance"].AsInt();
                    box.Level = childjsd["Level"].AsInt();
                    box.Usepoints = childjsd["Usepoints"].AsInt();
                    box.key_Id = childjsd["key_Id"].AsInt();
                    // A repeated Id in one reply overwrites the same box object, so later fields
                    // win.
                    new_boxes.Add(box, box.box_Id);
                });

                var param = new BoxesDataChangedParam();
                param.act = PoisDataChangAct.UpdateList;
                // The removed and added sets are worked out against the old dictionary before it
                // is replaced. Example: old ids {1,2} and new ids {2,3} give removed [1] and added
                // [3].
                param.old_removed = boxes.List.Where(who => !new_boxes.ContainsKey(who.box_Id )).ToList(); 
                param.new_added = new_boxes.List.Where(who => !boxes.ContainsKey(who.box_Id)).ToList();
                // Local fake boxes from CreRandomBox are not in the server reply, so this step
                // reports them as removed.
                boxes = new_boxes;

                UILog.Log("获取宝箱数据成功", $"删除{param.old_removed.Count}个, 新增{param.new_added.Count}个, 总计{boxes.Count}个");
                GetBoxesSuccessOnce = true;
                GetBoxesSuccess = true;
                TriggerDataChanged(param);
            }
            else
            {
                // A refused request keeps the current boxes and raises no event.
                UILog.Log("获取宝箱数据失败", api.msg, api.code);
                GetBoxesSuccessOnce = true;
                GetBoxesSuccess = true;
            }
        }
        else
        {
            UILog.Log("获取宝箱数据出错", api.error);
            if(pop_error)
                App.PopOK("获取宝箱数据出错："+api.error);
        }
    }

    /// <summary>
    /// Only starts RunOpenBox. Checks, payment choice and the server call all happen inside it.
    /// </summary>
    [Api("OpenBox")]
    [ApiField("id, Int"), ApiField("customerId, Int"), ApiField("type, Int", "0:钥匙, 1:金币, 2:使用道具钥匙"), ApiField("gid, Int", "使用2时, 需要这个参数为道具钥匙的id, 否则无需送这个参数")]
    [ApiField("longitude, Int"), ApiField("latitude, Int")]
    [ApiField("accuracy, Int")]
    [ApiField("timestamp, Int"), ApiField("sign, String")]
    [UserHandle]
    [Comment("打开宝箱")]
    [Data(">")]
    [ApiResponseField("resultcode, String", "返回码, 1000:OK")]
    [ApiResponseField("msg,", "错误提示")]
    [ApiResponseField("data, Object[]")]
    [ApiResponseField("data[*][].pac_name, String", "道具名")]
    [ApiResponseField("data[*][].pac_amount, Int", "道具数量")]
    [ApiResponseField("data[*][].pac_picture, String", "道具图标")]
    public void OpenBox(BoxPoi box)
    {
        StartCoroutine(RunOpenBox(box));
    }

    IEnumerator RunOpenBox(BoxPoi box)
    {
        // Fake boxes from CreRandomBox are never sent to the server.
        if(box.test)
        {
            App.PopTip("这是本地测试假宝箱！");
            yield break;
        }

        // Opening needs a working location fix, since the request carries the latest coordinates.
        if (MonoSingleton<AMapLocationHelperMono>.Instance.LocWorkState != LocationWorkState.EverythingOK)
        {
            App.PopTip($"无法确定你的最新位置，请检查屏幕顶部显示的定位信息");
            yield break;
        }

        // Compares box.dis with the OpenDistance the server sent, in the same units the message
        // calls meters.
        if(box.dis > box.OpenDistance)
        {
            App.PopTip($"你距离宝箱太远，请到{box.OpenDistance}米内再开启宝箱");
            yield break;
        }

        // OpenedInfo is keyed by box level. A level with no entry is not limited here.
        if (MonoSingleton<Player>.Instance.OpenedInfo.ContainsKey(box.Level)
            && MonoSingleton<Player>.Instance.OpenedInfo[box.Level].already_count >= MonoSingleton<Player>.Instance.OpenedInfo[box.Level].tct_limitcount)
        {
            App.PopTip($"你今日的{box.Level}级宝箱开启次数已用完");
            yield break;
        }

        // -1 means not chosen yet, 0 means cancelled, 1 means pay with coins and 2 means use the
        // key. The value is sent as the request's type field.
        int use_what = -1;
        if (null == MonoSingleton<Bag>.Instance.FindKeyItem(box.key_Id))
        {
            // Without a matching key the only choices are coins (OK) or cancel.
            var pop = new WaitPopOkCancel($"您没有打开该宝箱的{box.key_Id}级钥匙，要用{box.Usepoints}金币打开它吗？");
            yield return pop;
            use_what = pop.sel_ok ? 1 : 0;
        }
        else
        {
            // With a key, the yes button picks the key, the cancel button picks coins, and tapping
            // the cover counts as cancel.
            MonoSingleton<UIPop>.Instance.ShowOKCancel($"要用{box.key_Id}级钥匙打开该宝箱，还是用{box.Usepoints}金币打开它？\n（点击空白处取消）",         
              () =>{
                use_what = 2;
              },
              () => {
                use_what = 1;
              });
            MonoSingleton<UIPop>.Instance.SetYesCanceText("钥匙", "金币");
            MonoSingleton<UIPop>.Instance.SetClickCoverBehavior(UIClickCoverBehavior.Yes, () => { use_what = 0; });
            // The popup callbacks set use_what, and this wait resumes once any of them has done
            // so.
            yield return new WaitWhile(() => { return use_what == -1; } );
        }
        if(use_what > 0)
        {
            // The coin balance is checked only when paying with coins. A key choice goes straight
            // to the request.
            if(use_what == 1 && MonoSingleton<Player>.Instance.RewardPoints < box.Usepoints)
            {
                App.PopTip($"你金币不足{box.Usepoints}，无法打开宝箱");
                yield break;
            }
        }
        else
        {
            yield break;
        }
        
        App.ShowHideNetLoading(true);
        // Read after the popup, so the coordinates sent are the newest ones available.
        var loc = MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation;
        var api = new WaitWebAPI("OpenBoxV2", Constants.api_openbox_v2, true);
        api.AddField("id", box.box_Id);
        api.AddField("customerId", MonoSingleton<Player>.Instance.user_id);
        api.AddField("type", use_what);
        // Coordinates and accuracy of the latest location are sent as strings, with a decimal point
        // whatever the phone's locale.
        api.AddField("longitude", loc.longitude.ToString(CultureInfo.InvariantCulture));
        api.AddField("latitude", loc.latitude.ToString(CultureInfo.InvariantCulture));
        api.AddField("accuracy", loc.accuracy.ToString(CultureInfo.InvariantCulture));
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (api.code == 1000)
            {
                var prize = new List<BoxPrize>();
                api.data.ForEach(childjsd =>
                {
                    var p = new BoxPrize();
                    p.pac_name = childjsd["pac_name"].AsString();
                    p.pac_amount = childjsd["pac_amount"].AsInt();
                    p.pac_picture = childjsd["pac_picture"].AsString();
                    prize.Add(p);
                });
                UILog.Log("打开宝箱成功", $"奖励道具{api.data.Count}个");

                MonoSingleton<Sound>.Instance.PlaySound_OpenBox();
                var dur = MonoSingleton<LBSEffectPlayer>.Instance.PlayOpenBoxEffect();
                // The effect length is split in two halves, and the box is removed from the map at
                // the midpoint of the effect.
                yield return new WaitForSeconds(0.5f * dur);
                DelOpenedBox(box);
                yield return new WaitForSeconds(0.5f * dur);

                // An empty prize list still counts as a successful open and shows an empty-box
                // message.
                if (prize.Count == 0)
                {
                    MonoSingleton<UIPopPrize>.Instance.ShowPrize($"你打开了宝箱，可惜它是空的！", null, null);
                }
                else
                {
                    MonoSingleton<UIPopPrize>.Instance.ShowPrize($"你打开了宝箱，获得以下奖励：", prize.ConvertAll<PrizeItem>(p => p), null);
                }
                // With prizes both player data and bag are reloaded. With no prize, only the side
                // the payment touched is reloaded: the bag for a key, player data for coins.
                if (0 < prize.Count)
                {
                    MonoSingleton<Player>.Instance.UpdatePlayerData();
                    MonoSingleton<Bag>.Instance.RefreshBag(false);
                }
                else 
                {
                    if(use_what == 2)
                    {
                        MonoSingleton<Bag>.Instance.RefreshBag(false);
                    }
                    else
                    {
                        MonoSingleton<Player>.Instance.UpdatePlayerData();
                    }
                }
            }
            else
            {
                // After a refusal, player data, bag and the box list are all reloaded, so that a
                // box that is gone or a spent balance shows up.
                UILog.Log("打开宝箱失败", api.msg, api.code);
                App.PopOK(api.msg);
                MonoSingleton<Player>.Instance.UpdatePlayerData();
                MonoSingleton<Bag>.Instance.RefreshBag(false);
                MonoSingleton<Boxes>.Instance.GetBoxes(false);
            }
        }
        else
        {
            UILog.Log("打开宝箱出错", api.error);
            App.PopOK(api.error);
        }
    }

    /// <summary>
    /// Raises an OpenedBoxRemoved event for the box even when it was not in the dictionary, so
    /// listeners can still drop its marker.
    /// </summary>
    void DelOpenedBox(LBSPoi box)
    {
        if(boxes.ContainsKey(box.box_Id))
        {
            UILog.Log("DelOpenedBox", "Level", box.Level, "box_id", box.box_Id, "poi_id", box.poi_id);
            boxes.Remove(box.box_Id);
        }
        else
        {
            UILog.Log("DelOpenedBox", "Box Not Exist");
        }

        var param = new BoxesDataChangedParam();
        param.act = PoisDataChangAct.OpenedBoxRemoved;
        param.old_removed = new List<LBSPoi>() { box };
        param.new_added = new List<LBSPoi>();
        TriggerDataChanged(param);
    }

    /// <summary>
    /// Does nothing without a location. Each fake box is added to boxes straight away and reported
    /// as newly added.
    /// </summary>
    public void CreRandomBox(int count, float radius)
    {
        if (null == MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation)
            return;

        double longitude_x = MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation.longitude;
        double latitude_z = MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation.latitude;
        UILog.Log($"在附近{radius}米内随机生成{count}个假宝箱");

        // dz and dx are the distances spanned by one degree of latitude and of longitude at the
        // current spot. Dividing an offset by them turns it into degrees.
        double dz = AMapLocationHelper.CalcLatLngDistance(latitude_z, longitude_x, latitude_z + 1, longitude_x);
        double dx = AMapLocationHelper.CalcLatLngDistance(latitude_z, longitude_x, latitude_z, longitude_x + 1);

        var param = new BoxesDataChangedParam();
        param.act = PoisDataChangAct.UpdateList;
        param.old_removed = new List<LBSPoi>();
        param.new_added = Enumerable.Range(0, count).Select(idx =>
        {
            LBSPoi box = new BoxPoi() { test = true };
            box.poi_id = MonoSingleton<LBSPois>.Instance.alloc_poi_id();
            box.uni_type = PoiUniType.Box;
            // A random point within radius of the player. Example: an offset of 50 with dx of
            // 100000 moves the box 0.0005 degrees of longitude.
            var v2 = UnityEngine.Random.insideUnitCircle * radius;
            box.Longitude = longitude_x + v2.x / dx;
            box.Latitude = latitude_z + v2.y / dz;
            box.box_Id = box_id_counter++;
            // Int Range excludes its maximum: Level is 1 to 3, OpenDistance is 15 to 30 and
            // Usepoints is 1 to 9.
            box.Level = UnityEngine.Random.Range(1, 4);
            box.OpenDistance = UnityEngine.Random.Range(15, 31);
            box.Usepoints = UnityEngine.Random.Range(1, 10);
            box.key_Id = 0;
            boxes.Add(box, box.box_Id);
            return box;
        }).ToList();
        TriggerDataChanged(param);
    }
}

/// <summary>
/// Maps the server's pac_ fields onto the PrizeItem properties, which is what lets RunOpenBox pass
/// the list to ShowPrize.
/// </summary>
[Serializable]
public class BoxPrize : PrizeItem
{
    public string pac_name;
    public int pac_amount;
    public string pac_picture;

    public string icon { get { return pac_picture; } }
    public string name { get { return pac_name; } }
    public int count { get { return pac_amount; } }
}
