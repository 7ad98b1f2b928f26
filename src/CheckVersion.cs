/*
 * Asks the server whether a newer app build exists and acts on the answer. RunCheckVersion sends
 * the platform type and the running version, and stores the first entry of the reply in data.
 * RunCheckUpdateApp reuses that stored answer, fetching it only if data is still null. It does
 * nothing for code 0, offers an optional store visit for 1, and for 2 repeats the prompt until the
 * user goes to the store or closes the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

[Api("CheckVersion")]
[ApiField("type, Int", "0:无效 1:Android 2:iOS"), ApiField("versionnumber, String", "Android格式:\\d+.\\d+.\\d+.\\d+, iOS格式2.2.2")]
[UserHandle(false)]
[Comment("版本检查")]
[Data(">")]
[ApiResponseField("resultcode, String", "返回码, 1000:OK")]
[ApiResponseField("msg,", "错误提示")]
[ApiResponseField("data, Object[]")]
[ApiResponseField("data[0].resultcode, Int", "版本更新返回码 0 无新版本,1 有新版本(更新,不更新) 2 有新版本不更新不让玩了")]
[ApiResponseField("data[0].notice, String", "提示文字")]
public class CheckVersionData
{
    /// <summary>
    /// 0 means no update, 1 means an optional update, and 2 means an update is required. Other
    /// values lead to no prompt.
    /// </summary>
    public int resultcode;
    public string notice;
}
public class CheckVersion : DataManager<CheckVersion, DataChangedParam>
{
    /// <summary>
    /// Null until a code 1000 reply with a non-empty array arrives. RunCheckUpdateApp uses null to
    /// decide whether a check is still needed.
    /// </summary>
    public CheckVersionData data;

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
    {
        data = null;
    }

    public Coroutine StartCheckVersion()
    {
        return StartCoroutine(RunCheckVersion());
    }
    IEnumerator RunCheckVersion()
    {
        WaitWebAPI api = new WaitWebAPI("CheckVersion", Constants.api_checkversion, false);

        if (Application.platform == RuntimePlatform.Android)
        {
            api.AddField("type", 1); //  0:无效 1:Android 2:IOS
            api.AddField("versionnumber", $"{MonoSingleton<App>.Instance.version}.{MonoSingleton<App>.Instance.android_version_code}");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            api.AddField("type", 2); //  0:无效 1:Android 2:IOS
            api.AddField("versionnumber", MonoSingleton<App>.Instance.ios_build);
        }
        else
        {
            api.AddField("type", 0); //  0:无效 1:Android 2:IOS
            // Editor and other platforms send type 0 with a fixed version string.
            api.AddField("versionnumber", "1.1.1.1");
        }

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (api.code == 1000)
            {
                // A code 1000 reply with a missing or empty data array leaves data unchanged,
                // which stays null on a first check.
                if(api.data != null && api.data.IsArray && api.data.Count > 0)
                {
                    var jsonChild = api.data[0];
                    data = new CheckVersionData();
                    data.resultcode = jsonChild["resultcode"].AsInt();
                    data.notice = jsonChild.GetString("notice", string.Empty);
                }

                UILog.Log("版本检查成功");
            }
            else
            {
                UILog.Log("版本检查失败", api.msg, api.code);
            }
        }
        else
        {
            UILog.Log("版本检查出错", api.error);
        }
    }

    public Coroutine CheckUpdateApp()
    {
        return StartCoroutine(RunCheckUpdateApp());
    }
    IEnumerator RunCheckUpdateApp()
    {
        // A previously stored answer is reused, so repeated calls do not query the server again.
        if (null == MonoSingleton<CheckVersion>.Instance.data)
            yield return MonoSingleton<CheckVersion>.Instance.StartCheckVersion();

        // If the check failed or returned nothing, no prompt is shown.
        if (null == MonoSingleton<CheckVersion>.Instance.data)
            yield break;

        if (MonoSingleton<CheckVersion>.Instance.data.resultcode == 0)
        {
            UILog.Log("App无需最新");
            yield break;
        }

        string ok_text = Application.platform == RuntimePlatform.IPhonePlayer ? "打开App Store" : "打开应用商店";

        // Optional update: the cancel button or a tap on the cover dismisses the prompt, and the
        // app carries on.
        if (MonoSingleton<CheckVersion>.Instance.data.resultcode == 1)
        {
            UILog.Log("App可以更新");
            var pop = new WaitPopOkCancel(MonoSingleton<CheckVersion>.Instance.data.notice);
            MonoSingleton<UIPop>.Instance.SetYesCanceText(ok_text, "忽略");
            MonoSingleton<UIPop>.Instance.SetClickCoverBehavior(UIClickCoverBehavior.Cancel, null);
            yield return pop;
            if (pop.sel_ok)
                MonoSingleton<NativeApp>.Instance.JumpAppMarket();
        }
        else if (MonoSingleton<CheckVersion>.Instance.data.resultcode == 2)
        {
            UILog.Log("App必须更新");
            // Required update: after the store is opened the prompt comes back each time it
            // closes, so the app cannot be used until the user quits through the second button.
            while (true)
            {
                var pop = new WaitPopOkCancel(MonoSingleton<CheckVersion>.Instance.data.notice);
                MonoSingleton<UIPop>.Instance.SetYesCanceText(ok_text, "退出应用");
                MonoSingleton<UIPop>.Instance.SetClickCoverBehavior(UIClickCoverBehavior.Cancel, null);
                yield return pop;
                if (pop.sel_ok)
                    MonoSingleton<NativeApp>.Instance.JumpAppMarket();
                else
                {
                    MonoSingleton<NativeApp>.Instance.CloseApp();
                    yield break;
                }
            }
        }
    }
}
