using System;
using AOT;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;

public class NativeAppIOS : MonoSingleton<NativeAppIOS>
{
    // for save image to album callback
    static Action<bool> _saveAlbumCallBack;
    #region public fields
    static public string net_con_type { get; private set; }
    static public string isp_name { get; private set; }
    static public int net_signal_level { get; private set; }
    #endregion

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            RegisterWX();

            XimalayaInit();
        }
    }
    protected override void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            stopNetworkStatus();
        }
    }
    private void Start()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            startNetworkStatus();
        }
    }

    #region UI
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _showToast(string text, float duration);
#else
    private static void _showToast(string text, float duration) { }
#endif

    public void showToast(string text, float duration)
    {
        _showToast(text, duration);
    }

    public delegate void SaveAlbumCallBack(bool success);

    [MonoPInvokeCallback(typeof(SaveAlbumCallBack))]
    static void onSaveAlbumCallBack(bool success)
    {
        Action<bool> toInvoke = _saveAlbumCallBack;
        _saveAlbumCallBack = null;
        if (toInvoke != null)
        {
            toInvoke(success);
        }
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _saveImageToPhotoAlbum(string filePath, SaveAlbumCallBack callback);
#else
    private static void _saveImageToPhotoAlbum(string filePath, SaveAlbumCallBack callback)
    {
        onSaveAlbumCallBack(true);
    }
#endif

    /// <summary>
    /// 保存图片到相册
    /// </summary>
    /// <param name="filePath">图片路径名</param>
    /// <param name="callback">执行结束之后的回调</param>
    public void saveImageToPhotoAlbum(string filePath, Action<bool> callback = null)
    {
        if (_saveAlbumCallBack != null)
        {
            UILog.Log("重复调用saveImageToPhotoAlbum");
            if (callback != null)
            {
                callback(false);
            }
            return;
        }

        _saveAlbumCallBack = callback;
        _saveImageToPhotoAlbum(filePath, onSaveAlbumCallBack);
    }
    #endregion
    #region battery level
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern float _getAndMonitorBatteryLevel();
#else
    private static float _getAndMonitorBatteryLevel() { return 0f; }
#endif
    public float getAndMonitorBatteryLevel()
    {
        return _getAndMonitorBatteryLevel();
    }
    #endregion

    #region Network Status Notify
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _startNetworkStatus();
#else
    private static void _startNetworkStatus() { }
#endif
    public void startNetworkStatus()
    {
        _startNetworkStatus();
    }
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _stopNetworkStatus();
#else
    private static void _stopNetworkStatus() { }
#endif
    public void stopNetworkStatus()
    {
        _stopNetworkStatus();
    }

    public void onNetworkStatusChanged(string status)
    {
        UILog.Info("onNetworkStatusChanged", Time.realtimeSinceStartup, status);
        net_con_type = status;
        isp_name = string.Empty;
        net_signal_level = ("NotConnect" == net_con_type || "None" == net_con_type) ? 0 : 1;
    }
    #endregion

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _closeApp();
#else
    private static void _closeApp() { }
#endif
    public void closeApp()
    {
        _closeApp();
    }

    #region copyTextToClipboard
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _copyTextToClipboard(string _text);
#else
    private static void _copyTextToClipboard(string _text) { }
#endif

    public void copyTextToClipboard(string text)
    {
        _copyTextToClipboard(text);
    }
    #endregion

    #region checkAppInstalled
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern bool _checkAppInstalled(string _scheme);
#else
    private static bool _checkAppInstalled(string _scheme) { return false; }
#endif

    public bool checkAliPayInstalled()
    {
        return _checkAppInstalled("alipays://");
    }
    public bool checkWXInstalled()
    {
        return _checkAppInstalled("weixin://");
    }
    #endregion

    #region checkAppleLoginSupport
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern bool _checkAppleLoginSupport();
#else
    private static bool _checkAppleLoginSupport() { return false; }
#endif

    /// <summary>
    /// 检查苹果登录 iOS 13后支持，
    /// </summary>
    /// <returns></returns>
    public bool checkAppleLoginSupport()
    {
        return _checkAppleLoginSupport();
    }
    #endregion

    #region getBuildVersion
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern string _getBuildVersion();
#else
    private static string _getBuildVersion() { return string.Empty; }
#endif

    /// <summary>
    /// 读取编译版本号
    /// </summary>
    /// <returns></returns>
    public string getBuildVersion()
    {
        return _getBuildVersion();
    }
    #endregion

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _jumpAppMarket(string _apple_id);
#else
    private static void _jumpAppMarket(string _apple_id) { }
#endif
    public void jumpAppMarket(string apple_id)
    {
        _jumpAppMarket(apple_id);
    }

    #region alipay login
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _alipayLogin();
#else
    private static void _alipayLogin() { }
#endif

    // 启动支付宝账户授权
    public void AlipayLogin()
    {
        _alipayLogin();
    }

    public void onAlipayLoginSuccess(string result)
    {
        // result format: [app_id],[auth_code]
        UILog.Log("onAlipayLoginSuccess", result);
        string[] ls = result.Split(',');
        var AlipayLoginResultMap = new Dictionary<string, string>();
        AlipayLoginResultMap.Clear();
        AlipayLoginResultMap.Add("app_id", ls[0]);
        AlipayLoginResultMap.Add("auth_code", ls[1]);
        MonoSingleton<MenuController>.Instance.OnAliPayLoginAuthSuccess(AlipayLoginResultMap["auth_code"]);
    }

    public void onAlipayLoginFail(string reason)
    {
        UILog.Log("onAlipayLoginFail", reason);
        showToast("登录授权失败：" + reason, 1.5f);

        MonoSingleton<MenuController>.Instance.OnAliPayLoginAuthFail(reason);
    }
    #endregion

    #region Alipay LaunchminProgram
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _alipayLaunchMiniProgram(string _miniprogramAppID, string _pagePath, string _parameter);
#else
    private static void _alipayLaunchMiniProgram(string _miniprogramAppID, string _pagePath, string _parameter) { }
#endif

    public void AlipayLaunchMiniProgram(string miniprogramAppID, string pagePath, string parameter)
    {
        _alipayLaunchMiniProgram(miniprogramAppID, pagePath, parameter);
    }
    #endregion


    #region wx login
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern bool _isWxInstalled();
#else
    private static bool _isWxInstalled() { return false; }
#endif
    public bool is_wx_install()
    {
        return _isWxInstalled();
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _wxRegisterApp();
#else
    private static void _wxRegisterApp() { }
#endif
    public void RegisterWX() { _wxRegisterApp(); }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _wxLogin();
#else
    private static void _wxLogin() { }
#endif
    public void wxLogin()
    {
        _wxLogin();
    }

    /// <summary>
    /// 微信登录成功 回调
    /// </summary>
    /// <param name="auth_code"></param>
    public void onWXLoginSuccess(string auth_code)
    {
        UILog.Log("onWXLoginSuccess", auth_code);

        MonoSingleton<MenuController>.Instance.OnWeiXinLoginAuthSuccess(auth_code);
    }
    /// <summary>
    /// 微信登录失败 回调
    /// </summary>
    /// <param name="reason"></param>
    public void onWXLoginFail(string reason)
    {
        UILog.Log("onWXLoginFail", reason);
        showToast("登录授权失败: " + reason, 1.5f);
        MonoSingleton<MenuController>.Instance.OnWeiXinLoginAuthFail(reason);
    }
    #endregion

    #region WX Laughmini Prog
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _wxLaunchMiniProgram(string _miniprogramAppID, string _pagePath);
#else
    private static void _wxLaunchMiniProgram(string _miniprogramAppID, string _pagePath) { }
#endif
    public void WXLaunchMiniProgram(string miniprogramAppID, string pagePath)
    {
        _wxLaunchMiniProgram(miniprogramAppID, pagePath);
    }
    #endregion

    #region Share to wx
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _wxShareImage(string _file_path, bool _isFriendCircle);
#else
    private static void _wxShareImage(string _file_path, bool _isFriendCircle) { }
#endif
    /// <summary>
    /// 微信分享图片
    /// </summary>
    /// <param name="png_file">图片路径</param>
    /// <param name="friend_circle">为true微信朋友圈，false为微信好友</param>
    public void ShareImage(string png_file, bool is_friend_circle)
    {
        if (!is_wx_install())
        {
            return;
        }

        _wxShareImage(png_file, is_friend_circle);
    }
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _wxSendFile(string _file_path, bool _isFriendCircle);
#else
    private static void _wxSendFile(string _file_path, bool _isFriendCircle) { }
#endif

    /// <summary>
    /// 微信分享文件
    /// </summary>
    /// <param name="file_path"></param>
    /// <param name="is_friend_circle"></param>
    public void SendFile(string file_path, bool is_friend_circle)
    {
        if (!is_wx_install())
        {
            return;
        }
        _wxSendFile(file_path, is_friend_circle);

    }
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    static extern void _wxSendMsg(string _text, bool _isFriendCircle);
#else
    static void _wxSendMsg(string _text, bool _isFriendCircle) { }
#endif
    /// <summary>
    /// 微信发送消息
    /// </summary>
    /// <param name="text"></param>
    /// <param name="is_friend_circle"></param>
    public void SendMsg(string text, bool is_friend_circle)
    {
        if (!is_wx_install())
        {
            return;

        }
        _wxSendMsg(text, is_friend_circle);

    }
    #endregion

    #region Ximalaya
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _ximalayaAppInit();
#else
    private static void _ximalayaAppInit() { }
#endif

    // 上层游戏程序调用，初始化喜马拉雅SDK
    public void XimalayaInit()
    {
        _ximalayaAppInit();
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _playFromStart(string BatchList);
#else
    private static void _playFromStart(string BatchList) { }
#endif

    // 播放音频
    public void XM_Play(string BatchList)
    {
        _playFromStart(BatchList);
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _stop();
#else
    private static void _stop() { }
#endif

    // 停止播放
    public void XM_Stop()
    {
        _pause();
        _stop();
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _pause();
#else
    private static void _pause() { }
#endif

    // 暂停播放
    public void XM_Pause()
    {
        _pause();
    }

#if UNITY_IOS && !UNITY_EDITOR
    [DllImport("__Internal")]
    private static extern void _resume();
#else
    private static void _resume() { }
#endif

    // 恢复播放
    public void XM_Resume()
    {
        _resume();
    }


    public void OnXimalayaResult(string message)
    {
        UILog.Info("OnXimalayaResult", message);
        // Message format : event$error_code$error_msg
        string[] words = message.Split('$');

        string ev = words.Length > 0 ? words[0] : string.Empty;
        string error_code = words.Length > 1 ? words[1] : "0";
        string error_msg = words.Length > 2 ? words[2] : string.Empty;

        switch (ev)
        {
            case "Init": { if ("0" == error_code) { } } break;  //init
            case "FetchList": { } break;
            case "SoundSwitch": { } break;
            case "SoundPrepared": { } break;
            case "PlayStart": { } break;
            case "SoundPlayComplete": { } break;
            case "ListEnd": { } break;
            case "PlayStop": { } break;
            case "PlayPause": { } break;
            case "PlayerError": { } break;
        }

        // callback to player controller
        if (MonoSingleton<NativeApp>.Instance.onXMLAEvent != null)
        {
            MonoSingleton<NativeApp>.Instance.onXMLAEvent(ev, error_code, error_msg);
        }

    }
    #endregion
}
