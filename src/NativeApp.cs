/*
 * Bridges Unity gameplay code to native Android plugins and, through NativeAppIOS, to iOS, as a
 * singleton that persists across scenes. Each public wrapper checks Application.platform and
 * forwards to either this class's Android methods or the matching NativeAppIOS method, and desktop
 * or editor builds get a local fallback or a fixed return value. Awake looks up the Java plugin
 * instances, Start begins network status reporting, and OnDestroy stops it. The string handlers
 * named on... parse comma- or '$'-separated payloads into fields and forward the results to
 * MenuController, the network properties or onXMLAEvent subscribers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NativeApp : MonoSingleton<NativeApp>
{
    /// <summary>
    /// Invoked from Update on the frame Escape goes down; on Android the hardware back button
    /// arrives as KeyCode.Escape.
    /// </summary>
    public System.Action onBackPressed;
    /// <summary>
    /// Receives the event name, error code and error message split out in OnXimalayaResult;
    /// NativeAppIOS also raises it on this instance, so one subscription covers both platforms.
    /// </summary>
    public XMLAEvent onXMLAEvent;
    public delegate void XMLAEvent(string ev, string error_code, string error_msg);

    //Android
    private AndroidJavaObject utility_plugin = null;
    private AndroidJavaObject alipay_plugin = null;
    private AndroidJavaObject ximalaya_plugin = null;
    /// <summary>
    /// Stays 0 off Android, and also when any earlier plugin lookup in Awake_Android throws,
    /// because it is read last inside the same try block.
    /// </summary>
    public int Android_OS_SDK_INT = 0;
    private AndroidJavaObject wx_plugin = null;
    /// <summary>
    /// Set once by RegisterWX; SendMsg, ShareImage and SendFile test this cached value, so the
    /// install state is not re-queried when sharing.
    /// </summary>
    private bool m_is_wx_install = false;

    /// <summary>
    /// Filled by onAlipayLoginSuccess and cleared at the start of each call, so it only ever holds
    /// the latest result.
    /// </summary>
    private Dictionary<string, string> AlipayLoginResultMap = new Dictionary<string, string>();

    protected override void Awake()
    {
        base.Awake();
        // Keeps the plugin handles and callback targets alive across scene loads.
        DontDestroyOnLoad(gameObject);

        if (Application.platform == RuntimePlatform.Android)
        {
            Awake_Android();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
    }

    protected override void OnDestroy()
    {
        OnDestroy_Android();

    }



    private void Start()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Start_Android();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (onBackPressed != null)
            {
                onBackPressed();
            }
        }
    }

    //UI 退出app
    public void CloseApp()
    {
        UILog.Log("CloseApp");
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
           Application.platform == RuntimePlatform.WindowsEditor ||
           Application.platform == RuntimePlatform.OSXEditor)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            // The current Android activity is read from the UnityPlayer class's static
            // currentActivity field.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

            bool is_LBSARPlayerActivity = jo.Call<string>("getLocalClassName").EndsWith("LBSARPlayerActivity");
            AndroidJavaObject jo_LBSARPlayerActivity = is_LBSARPlayerActivity ? jo : null;

            // Finishing the activity is how the app closes on Android.
            jo.Call("finish");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.closeApp();
        }
    }

    public void CopyText2Clipboard(string text)
    {
        UILog.Log("CopyText2Clipboard", "text", text);
        if (Application.platform == RuntimePlatform.Android)
        {
            // The Android clipboard call needs a label, so a fixed "Label" is supplied.
            MonoSingleton<NativeApp>.Instance.copyTextToClipboard("Label", text);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.copyTextToClipboard(text);
        }
        else
        {
            // Editor and desktop builds write straight to Unity's system copy buffer.
            GUIUtility.systemCopyBuffer = text;
        }
    }

    public void JumpAppMarket()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string app_pkg_name = Application.identifier;
            string market_pkg_name = null;
            UILog.Log("JumpAppMarket", app_pkg_name, market_pkg_name);
            // The null market package name is passed through to the plugin unchanged.
            MonoSingleton<NativeApp>.Instance.JumpAppMarket(app_pkg_name, market_pkg_name);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string apple_id = "APPLE_APP_ID";
            UILog.Log("JumpAppMarket", apple_id);
            MonoSingleton<NativeAppIOS>.Instance.jumpAppMarket(apple_id);
        }
    }

    public bool IsAliPayInstalled()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return MonoSingleton<NativeApp>.Instance.checkAliPayInstalled();
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return MonoSingleton<NativeAppIOS>.Instance.checkAliPayInstalled();
        }
        // Editor and desktop builds report true so callers can go on as if the app were installed.
        return true;
    }

    public bool IsWXInstalled()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return MonoSingleton<NativeApp>.Instance.checkWXInstalled();
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return MonoSingleton<NativeAppIOS>.Instance.checkWXInstalled();
        }
        return true;
    }

    /// <summary>
    /// Unlike IsWXInstalled, this asks the WX plugin's is_wx_installed on Android, and on iOS it
    /// calls _isWxInstalled instead of the URL-scheme check.
    /// </summary>
    public bool IsWXInstalled2()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return MonoSingleton<NativeApp>.Instance.is_wx_install();
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return MonoSingleton<NativeAppIOS>.Instance.is_wx_install();
        }
        return true;
    }

    public void SendMsgWX(string msg, bool friend_circle)
    {
        UILog.Log("SendMsgWX", "msg", msg);
        if (Application.platform == RuntimePlatform.Android)
        {
            // The Android SendMsg returns early unless m_is_wx_install was set true during
            // RegisterWX.
            MonoSingleton<NativeApp>.Instance.SendMsg(msg, friend_circle);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.SendMsg(msg, friend_circle);
        }
    }

    public void SendFileWX(string file_path, bool friend_circle)
    {
        UILog.Log("SendFileWX", "file_path", file_path);
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.SendFile(file_path, friend_circle);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.SendFile(file_path, friend_circle);
        }
    }

    public void LaunchMiniProgWX(string id, string param = null)
    {
        UILog.Log("LaunchMiniProgWX", "id", id, "param", param);
        // WeChat receives null for a missing param, while LaunchMiniProgAL passes an empty string
        // instead.
        if (string.IsNullOrEmpty(param))
        {
            param = null;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.WXLaunchMiniProgram(id, param);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.WXLaunchMiniProgram(id, param);
        }
    }

    public void LaunchMiniProgAL(string id, string page = "", string param = "")
    {
        UILog.Log("LaunchMiniProgAL", "id", id, "page", page, "param", param);
        // Null or empty page and param both become string.Empty, so LaunchMiniProgAL("id", null,
        // null) forwards ("id", "", "").
        if (string.IsNullOrEmpty(page))
        {
            page = string.Empty;
        }
        if (string.IsNullOrEmpty(param))
        {
            param = string.Empty;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.AlipayLaunchMiniProgram(id, page, param);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.AlipayLaunchMiniProgram(id, page, param);
        }
    }

    public void XMLY_Play(string BatchList)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.XM_Play(BatchList);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.XM_Play(BatchList);
        }
    }

    public void XMLY_Stop()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.XM_Stop();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.XM_Stop();
        }
    }

    public void XMLY_Pause()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.XM_Pause();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.XM_Pause();
        }
    }

    public void XMLY_Resume()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.XM_Resume();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MonoSingleton<NativeAppIOS>.Instance.XM_Resume();
        }
    }

    /// <summary>
    /// Only the Android branch acts; the iOS branch is empty.
    /// </summary>
    public void XMLY_Destroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            MonoSingleton<NativeApp>.Instance.XM_Destroy();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
    }

    //Android
    void Awake_Android()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // All lookups share one try block: an exception at any step leaves that plugin and
            // every later one null, and the methods that use them then fall back to their
            // null-plugin returns.
            try
            {
                using (AndroidJavaClass jclass = new AndroidJavaClass("com.syrabex.common.utility.UtilityPlugin"))
                {
                    if (jclass != null)
                    {
                        utility_plugin = jclass.CallStatic<AndroidJavaObject>("instance");
                    }
                }
                using (AndroidJavaClass jclass_AlipayPlugin = new AndroidJavaClass("com.syrabex.alipay.AlipayPlugin"))
                {
                    if (jclass_AlipayPlugin != null)
                    {
                        alipay_plugin = jclass_AlipayPlugin.CallStatic<AndroidJavaObject>("instance");
                    }
                }
                using (AndroidJavaClass jclass_WXPlugin = new AndroidJavaClass("com.syrabex.wx.WXPlugin"))
                {
                    if (jclass_WXPlugin != null)
                    {
                        wx_plugin = jclass_WXPlugin.CallStatic<AndroidJavaObject>("instance");
                    }
                    // Runs right after wx_plugin is assigned, since RegisterWX needs it; if the
                    // lookup left it null, RegisterWX returns without registering.
                    RegisterWX();
                }
                using (AndroidJavaClass jclass_XimalayaPlugin = new AndroidJavaClass("com.syrabex.ximalaya.XimalayaPlugin"))
                {
                    if (jclass_XimalayaPlugin != null)
                    {
                        ximalaya_plugin = jclass_XimalayaPlugin.CallStatic<AndroidJavaObject>("instance");
                        if (ximalaya_plugin != null)
                        {
                            // The plugin is initialised as soon as its instance is found, before
                            // any XM_ call can reach it.
                            ximalaya_plugin.Call("init");
                        }
                        else { Debug.Log("ximalaya_plugin is null"); }
                    }
                }
                // The '$' names the nested Java class Build.VERSION in JNI form.
                using (AndroidJavaClass jclass_SDK_INT = new AndroidJavaClass("android.os.Build$VERSION"))
                {
                    Android_OS_SDK_INT = jclass_SDK_INT.GetStatic<int>("SDK_INT");
                }
            }
            catch (Exception ex)
            {
                UILog.Log("Android插件初始化出现Exception: " + ex.Message + ", " + ex.GetType());
            }
        }
    }

    void OnDestroy_Android()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            stopNetworkStatus();
        }
    }

    /// <summary>
    /// Start runs after Awake, so utility_plugin has been looked up by the time the network calls
    /// below are made.
    /// </summary>
    void Start_Android()
    {
        if (Application.platform == RuntimePlatform.Android) 
        {
            UILog.Log("Android_SDK_INT",Android_OS_SDK_INT);


            // initNetworkStatus is called before startNetworkStatus; OnDestroy_Android later calls
            // stopNetworkStatus.
            initNetworkStatus();
            startNetworkStatus();
        }
    }

    /// <summary>
    /// These three properties are set only by onNetworkStatusChanged and keep their defaults (null,
    /// null, 0) until the first report.
    /// </summary>
    public string net_con_type { get; private set; }
    public string isp_name { get; private set; }
    public int net_signal_level { get; private set; }

    /// <summary>
    /// 调用Android弹出Toast
    /// </summary>
    public void ShowToast(string text, bool bUseShortDuration = true)
    {
        if (utility_plugin != null)
        {
            utility_plugin.Call("ShowToast", text, bUseShortDuration);
        }
    }
    /// <summary>
    /// 调用Android方法获取电池电量
    /// </summary>
    /// <returns></returns>
    public int getBatteryLevel()
    {
        if (utility_plugin != null)
        {
            return utility_plugin.Call<int>("getBatteryLevel");
        }
        else
        {
            // Returns 0 when the utility plugin is missing, the same value a real reading of zero
            // would give.
            return 0;
        }
    }

    public void initNetworkStatus()
    {
        if (utility_plugin == null)
            return;

        utility_plugin.Call("initNetworkStatus");
    }

    public void startNetworkStatus()
    {
        if (utility_plugin == null)
            return;

        utility_plugin.Call("startNetworkStatus");
    }

    public void stopNetworkStatus()
    {
        if (utility_plugin == null)
            return;

        utility_plugin.Call("stopNetworkStatus");
    }

    public void onNetworkStatusChanged(string param)
    {
        // Expects "type,isp,level"; for example "WIFI,abc,3" gives net_con_type "WIFI", isp_name
        // "abc" and net_signal_level 3.
        string[] tmp = param.Split(',');
        net_con_type = (0 < tmp.Length) ? tmp[0] : "NETWORK_NONE";
        isp_name = (1 < tmp.Length) ? tmp[1] : string.Empty;
        // The level is forced to 0 when the type is "NETWORK_NONE"; if the third field is not an
        // integer, int.Parse throws after the type and ISP have already been updated.
        net_signal_level = ("NETWORK_NONE" == net_con_type) ? 0 : ((2 < tmp.Length) ? int.Parse(tmp[2]) : 0);

        UILog.Info("onNetworkStatusChanged", Time.realtimeSinceStartup, param);
    }




    /// <summary>
    /// 调用Android方法保存图片到相册
    /// </summary>
    /// <param name="filePath">图片路径名</param>
    /// <returns>返回是否保存成功标识符</returns>
    public bool saveImageToPhotoAlbum(string filePath)
    {
        if (utility_plugin == null)
        {
            // Without the utility plugin this reports success without saving anything.
            return true;
        }

        return utility_plugin.Call<bool>("insertToPhotoAlbum", filePath);
    }
    /// <summary>
    /// 调用Android方法复制内容到系统剪贴板
    /// </summary>
    /// <param name="text"></param>
    public void copyTextToClipboard(string label, string text)
    {
        if (utility_plugin == null)
        {
            return;
        }

        utility_plugin.Call("copyTextToClipboard", label, text);
    }
    /// <summary>
    /// 调用Android方法检查手机是否安装了支付宝
    /// </summary>
    /// <returns></returns>
    public bool checkAliPayInstalled()
    {
        if (utility_plugin == null)
        {
            return false;
        }

        return utility_plugin.Call<bool>("checkAliPayInstalled");
    }
    /// <summary>
    /// 调用Android方法检查手机是否安装了微信
    /// </summary>
    /// <returns></returns>
    public bool checkWXInstalled()
    {
        if (utility_plugin == null)
        {
            return false;
        }

        return utility_plugin.Call<bool>("checkWXInstalled");
    }
    /// <summary>
    /// 调用Android方法获取App的VersionCode
    /// </summary>
    /// <returns></returns>
    public int getVersionCode()
    {
        if (utility_plugin == null)
        {
            return 0;
        }

        return utility_plugin.Call<int>("getVersionCode");
    }
    /// <summary>
    /// 调用Android方法跳转到应用市场
    /// </summary>
    /// <param name="market_pkg_name">市场包名</param>
    /// <returns></returns>
    public bool JumpAppMarket(string app_pkg_name, string market_pkg_name)
    {
        if (utility_plugin == null)
        {
            return false;
        }

        return utility_plugin.Call<bool>("JumpAppMarket", app_pkg_name, market_pkg_name);
    }

    //Alipay
    #region Alipay
    // 启动支付宝账户授权
    public void AlipayLogin()
    {
        if (alipay_plugin == null)
        {
            return;
        }

        // The outcome arrives later through onAlipayLoginSuccess or onAlipayLoginFail.
        alipay_plugin.Call("openAuth");
    }

    public void onAlipayLoginSuccess(string result)
    {
        UILog.Log("onAlipayLoginSuccess:" + result);
        AlipayLoginResultMap.Clear();
        // The result is a flat list of alternating keys and values: "app_id,7,auth_code,xyz"
        // yields {app_id: 7, auth_code: xyz}. Dictionary.Add throws if a key repeats.
        string[] ls = result.Split(',');
        for (int i = 0; i < ls.Length; i = i + 2)
        {
            AlipayLoginResultMap.Add(ls[i], ls[i + 1]);
        }

        // Only auth_code is forwarded, so a result without that key makes the indexer throw.
        MonoSingleton<MenuController>.Instance.OnAliPayLoginAuthSuccess(AlipayLoginResultMap["auth_code"]);
    }

    public void onAlipayLoginFail(string reason)
    {
        // Sample output of param :
        //result:{
        //    memo=用户取消
        //    result_code=
        //    result_status=6001
        //    auth_code=
        //    alipay_user_id=
        //    app_id=
        //}
        UILog.Log("onAlipayLoginFail:" + reason);
        // A reason containing this substring is dropped: no toast is shown and MenuController is
        // not told.
        if (reason.Contains("内重复支付"))//"订单信息与商户APK不一致, 该笔订单原始信息为...在此次授权中重复支付"
        {
            return;
        }

        ShowToast("登录授权失败：" + reason, true);

        MonoSingleton<MenuController>.Instance.OnAliPayLoginAuthFail(reason);

    }
    #endregion


    // 支付宝支付
    public void AlipayLaunchMiniProgram(string miniprogramAppID, string pagePath, string parameter)
    {
        if (alipay_plugin == null)
        {
            return;
        }
        alipay_plugin.Call("LaunchMiniProgram", miniprogramAppID, pagePath, parameter);
    }


    //WX
    #region WX
    public void RegisterWX()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        if (wx_plugin != null)
        {
            // The install state is queried once here and cached; Register is called only when the
            // app is installed.
            m_is_wx_install = is_wx_install();
            if (m_is_wx_install)
            {
                wx_plugin.Call("Register");
            }
        }
    }

    // 微信是否已安装
    public bool is_wx_install()
    {
        if (wx_plugin == null)
        {
            return false;
        }
        return wx_plugin.Call<bool>("is_wx_installed");
    }

    public string wxGetAppID()
    {
        if (wx_plugin == null)
        {
            // Returns an empty string without the WX plugin; onWXLoginSuccess uses this value only
            // for logging.
            return String.Empty;
        }
        return wx_plugin.Call<string>("getAppID");
    }

    //微信登录
    public void wxLogin()
    {
        if (wx_plugin != null)
        {
            wx_plugin.Call("wxLogin");
        }

    }

    public void onWXLoginSuccess(string auth_code)
    {
        UILog.Log("onWXLoginSuccess", "app_id", wxGetAppID(), "auth_code", auth_code);

        MonoSingleton<MenuController>.Instance.OnWeiXinLoginAuthSuccess(auth_code);
    }

    public void onWXLoginFail(string reason)
    {
        ShowToast("登录授权失败:" + reason, true);
        MonoSingleton<MenuController>.Instance.OnWeiXinLoginAuthFail(reason);
    }

    // 微信分享文本
    public void SendMsg(string text, bool is_friend_circle)
    {
        // The checks run in order: platform, then the cached install flag, then the plugin
        // reference; the first one that fails ends the call quietly.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        if (!m_is_wx_install)
        {
            UILog.Log("wx not installed!");
            return;
        }

        if (wx_plugin != null)
        {
            wx_plugin.Call("SendText", text, is_friend_circle);
        }
    }
    // 微信分享图片
    public void ShareImage(string png_file, bool is_friend_circle)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        if (!m_is_wx_install)
        {
            UILog.Log("wx not installed!");
            return;
        }

        if (wx_plugin != null)
        {
            wx_plugin.Call("SendImage", png_file, is_friend_circle);
        }
    }

    // 微信分享文件
    public void SendFile(string file_path, bool is_friend_circle)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        if (!m_is_wx_install)
        {
            UILog.Log("wx not installed!");
            return;
        }

        if (wx_plugin != null)
        {
            wx_plugin.Call("SendFile", file_path, is_friend_circle);
        }
    }

    #region 小程序
    public void WXLaunchMiniProgram(string miniprogramAppID, string parameter)
    {
        // Unlike the share methods, this does not check m_is_wx_install.
        if (wx_plugin != null)
        {
            wx_plugin.Call("LaunchMiniProgram", miniprogramAppID, parameter);
        }
    }
    #endregion

    #endregion

    #region Ximalaya
    public void XM_Play(string BatchList)
    {
        UILog.Log("XM_Play", BatchList);

        if (ximalaya_plugin != null)
        {
            // The BatchList string is handed to the plugin's playFromStart unchanged.
            ximalaya_plugin.Call("playFromStart", BatchList);
        }
        else { Debug.Log("ximalaya_plugin is null"); }
        

    }

    public void XM_Stop()
    {
        UILog.Log("XM_Stop");

        if (ximalaya_plugin != null)
        {
            ximalaya_plugin.Call("stop");
        }
        else { Debug.Log("ximalaya_plugin is null"); }
    }

    public void XM_Pause()
    {
        UILog.Log("XM_Pause");


        // Unlike XM_Play and XM_Stop, a missing plugin is not logged here.
        if (ximalaya_plugin != null)
        {
            ximalaya_plugin.Call("pause");
        }
    }

    public void XM_Resume()
    {
        UILog.Log("XM_Resume");


        if (ximalaya_plugin != null)
        {
            ximalaya_plugin.Call("resume");
        }
    }

    public void XM_Destroy()
    {
        UILog.Log("XM_Destroy");
        if (ximalaya_plugin != null)
        {
            ximalaya_plugin.Call("destroy");
        }
    }



    /// <summary>
    /// Only logs the message; nothing else acts on it.
    /// </summary>
    public void OnXimalayaMessage(string result)
    {
        UILog.Log("OnXimalayaMessage", result);

    }

    // onXimalayaResult 
    public void OnXimalayaResult(string message)
    {
        UILog.Info("OnXimalayaResult", message);
        // Message format : event$error_code$error_msg
        string[] words = message.Split('$');

        string ev = words.Length > 0 ? words[0] : string.Empty;
        string error_code = words.Length > 1 ? words[1] : "0";
        string error_msg = words.Length > 2 ? words[2] : string.Empty;

        // Every case is empty, so all events, listed or not, reach onXMLAEvent unchanged.
        switch (ev)
        {
            case "Init": { if ("0" == error_code) { } } break;  //init
            case "FetchList": { } break;
            case "SoundSwitch": { } break;
            case "SoundPrepared": { } break;
            case "PlayStart": { } break;
            case "SoundPlayComplete": { } break;
            case "PlayStop": { } break;
            case "PlayPause": { } break;
            case "PlayerError": { } break;
        }

        // callback to player controller
        if (MonoSingleton<NativeApp>.Instance.onXMLAEvent != null)
        {
            // Raised through the singleton instance, the same delegate NativeAppIOS invokes.
            MonoSingleton<NativeApp>.Instance.onXMLAEvent(ev, error_code, error_msg);
        }
    }
    #endregion
}
