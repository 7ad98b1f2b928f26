/*
 * Keeps the list of launchable WeChat and Alipay mini programs. GetMiniProgs starts a coroutine
 * that asks the server for the list, rebuilds datas from the reply and raises a change event. The
 * two flags tell callers whether a fetch has ever been answered and whether the latest one was.
 * CallMiniProg hands one entry's app id and path to the native layer, and DebugTestMiniProg
 * appends sample entries.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MiniProgData
{
    public int id;
    public int psp_type; //type类型: 0微信小程序 1支付宝小程序
    public string psp_name;
    public string psp_appid;
    public string psp_wxpath;
    public string psp_logo;
}

public class MiniProgDataChangedParam : DataChangedParam
{
}

public class MiniProg : DataManager<MiniProg, MiniProgDataChangedParam>
{
    public List<MiniProgData> datas;

    /// <summary>
    /// Set by the first fetch the server answers and cleared again only by ReSet, which runs in
    /// Awake; a transport failure leaves it as it was.
    /// </summary>
    public bool GetMiniProgsSuccessOnce { get; private set; }

    /// <summary>
    /// Cleared at the start of every fetch and set again only when the server replies, so it reads
    /// false while a request is in flight.
    /// </summary>
    public bool GetMiniProgsSuccess { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    void ReSet()
    {
        GetMiniProgsSuccessOnce = false;
        GetMiniProgsSuccess = false;
        datas = new List<MiniProgData>();
    }

    public static void CallMiniProg(MiniProgData mpd)
    {
        // Type 0 goes to the WeChat launcher; every other value, not only 1, goes to the Alipay
        // launcher, and either branch refuses an empty or null app id with a tip.
        if (0 == mpd.psp_type)
        {
            if (string.IsNullOrEmpty(mpd.psp_appid))
            {
                App.PopTip("微信小程序ID为空，无法调用");
            }
            else
            {
                MonoSingleton<NativeApp>.Instance.LaunchMiniProgWX(mpd.psp_appid, mpd.psp_wxpath);
            }
        }
        else
        {
            if (string.IsNullOrEmpty(mpd.psp_appid))
            {
                App.PopTip("支付宝小程序ID为空，无法调用");
            }
            else
            {
                MonoSingleton<NativeApp>.Instance.LaunchMiniProgAL(mpd.psp_appid, mpd.psp_wxpath, string.Empty);
            }
        }
    }

    public Coroutine GetMiniProgs(bool pop_error)
    {
        return StartCoroutine(RunGetMiniProgs(pop_error));
    }

    System.Collections.IEnumerator RunGetMiniProgs(bool pop_error)
    {
        GetMiniProgsSuccess = false;

        var api = new WaitWebAPI("GetMiniProgs", Constants.api_getminprograms, true);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        if (api.success)
        {
            // Any code other than 1000 still sets both flags, but datas keeps its previous entries
            // and no change event is raised.
            if (1000 == api.code)
            {
                // The reply replaces the list.
                datas.Clear();
                api.data.ForEach(childjsd =>
                {
                    var mpd = new MiniProgData();
                    mpd.id = childjsd["id"].AsInt();
                    mpd.psp_type = childjsd["psp_type"].AsInt();
                    mpd.psp_name = childjsd["psp_name"].AsString();
                    mpd.psp_appid = childjsd["psp_appid"].AsString();
                    mpd.psp_wxpath = childjsd["psp_wxpath"].AsString();
                    mpd.psp_logo = childjsd["psp_logo"].AsString();
                    datas.Add(mpd);
                });

                UILog.Log("获取小程序列表成功", api.data.Count);

                GetMiniProgsSuccessOnce = true;

                GetMiniProgsSuccess = true;

                TriggerDataChanged(new MiniProgDataChangedParam());
            }
            else
            {
                UILog.Log("获取小程序列表失败", api.msg, api.code);

                GetMiniProgsSuccessOnce = true;

                GetMiniProgsSuccess = true;
            }
        }
        else
        {
            UILog.Log("获取小程序列表出错", api.error);

            // A transport error leaves datas untouched and GetMiniProgsSuccess false; the popup
            // appears only when the caller passed pop_error.
            if (pop_error)
            {
                App.PopOK("获取小程序列表出错：" + api.error);
            }
        }
    }

    public void DebugTestMiniProg()
    {
        // Four sample entries with negative ids are parsed from inline JSON and appended without
        // clearing datas, so a second call adds them again.
        var jsd = JsonMapper.ToObject("[{\"id\":-1,\"psp_type\":0,\"psp_name\":\"[测试]小程序示例（微信）\",\"psp_appid\":\"YOUR_WX_MINIPROG_ID\",\"psp_wxpath\":\"\",\"psp_logo\":\"\"},{\"id\":-2,\"psp_type\":1,\"psp_name\":\"[测试]随申办（支付宝）\",\"psp_appid\":\"YOUR_ALIPAY_APP_ID\",\"psp_wxpath\":\"\",\"psp_logo\":\"\"},{\"id\":-3,\"psp_type\":0,\"psp_name\":\"YOUR_WX_MINIPROG_ID_2(带参数)\",\"psp_appid\":\"YOUR_WX_MINIPROG_ID_2\",\"psp_wxpath\":\"pages/home/home\",\"psp_logo\":\"\"},{\"id\":-4,\"psp_type\":0,\"psp_name\":\"YOUR_WX_MINIPROG_ID_2\",\"psp_appid\":\"YOUR_WX_MINIPROG_ID_2\",\"psp_wxpath\":\"\",\"psp_logo\":\"\"}]");

        jsd.ForEach(childjsd =>
        {
            var mpd = new MiniProgData();
            mpd.id = childjsd["id"].AsInt();
            mpd.psp_type = childjsd["psp_type"].AsInt();
            mpd.psp_name = childjsd["psp_name"].AsString();
            mpd.psp_appid = childjsd["psp_appid"].AsString();
            mpd.psp_wxpath = childjsd["psp_wxpath"].AsString();
            mpd.psp_logo = childjsd["psp_logo"].AsString();

            // The integer overload of UnityEngine's Random.Range excludes its upper bound, so each
            // logo URL gets an id from 1 to 13.
            mpd.psp_logo = string.Format("http://app.example/image/get?entityType=TenantCategory&property=ARIcon&id={0}&rowVersion=AAAAAADgIp0=", Random.Range(1, 14));
            
            datas.Add(mpd);
        });

        TriggerDataChanged(new MiniProgDataChangedParam());
    }
}
