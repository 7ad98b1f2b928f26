using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The persistent root of the game. Its Start runs the program's start: the API token, the
/// version check, the login, then the LBS game. Its statics are the popups every screen uses and
/// the questions which game mode is running.
/// </summary>
public class App : MonoSingleton<App>
{
    [Header("版本")]
    public string version = "1.1.1";
    public int android_version_code = 1;
    public string ios_build = "1.1.1.1";

    [Header("提示")]
    public GameObject tip;
    public Text tip_text;
    public GameObject net_loading;

    Coroutine cor_hide_tip;

    public DateTime Now
    {
        get
        {
            return DateTime.Now;
        }
    }

    /// <summary>
    /// Whether the privacy notice was shown once on this phone.
    /// </summary>
    public bool HadPopPrivacyOnce
    {
        get
        {
            return PlayerPrefs.GetInt("App.HadPopPrivacyOnce", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("App.HadPopPrivacyOnce", value ? 1 : 0);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    IEnumerator Start()
    {
        tip.SetActive(false);
        net_loading.SetActive(false);

        if (Application.platform == RuntimePlatform.Android)
        {
            android_version_code = NativeApp.Instance.getVersionCode();
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ios_build = NativeAppIOS.Instance.getBuildVersion();
        }

        if (!HadPopPrivacyOnce)
        {
            HadPopPrivacyOnce = true;
            UIPopPrivacy.Instance.Show(true);
        }

        // A failed token request pops the reason and tries again every 60 s.
        yield return APIToken.Instance.GetAPIToken(false, true);
        yield return new WaitUntil(() => APIToken.Instance.GetAPITokenSuccessOnce);

        yield return CheckVersion.Instance.CheckUpdateApp();

        // A refused forced update closes the app: there is no login.
        if (null != CheckVersion.Instance.data && CheckVersion.Instance.data.resultcode == 2)
        {
            yield break;
        }
        MenuController.Instance.Login();
    }

    public void CallNextFrame(Action action)
    {
        StartCoroutine(RunNextFrame(action));
    }

    IEnumerator RunNextFrame(Action action)
    {
        yield return null;
        action();
    }

    #region 弹窗

    public static void PopOK(string msg)
    {
        UIPop.Instance.ShowOK(msg, null);
    }

    /// <summary>
    /// A short text that hides itself after the given seconds.
    /// </summary>
    public static void PopTip(string msg, float seconds = 2f)
    {
        UILog.Log("PopTip", msg);
        App app = Instance;
        app.tip_text.text = msg;
        app.tip.SetActive(true);
        if (null != app.cor_hide_tip)
        {
            app.StopCoroutine(app.cor_hide_tip);
        }
        app.cor_hide_tip = app.StartCoroutine(app.HideTip(seconds));
    }

    IEnumerator HideTip(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        tip.SetActive(false);
        cor_hide_tip = null;
    }

    /// <summary>
    /// The mask that covers the screen while a request runs.
    /// </summary>
    public static void ShowHideNetLoading(bool show)
    {
        Instance.net_loading.SetActive(show);
    }

    #endregion

    #region 模式

    public static bool IsRunMenu()
    {
        return SceneManager.GetActiveScene().name == AppController.MenuScene;
    }

    public static bool IsRunLBS()
    {
        return SceneManager.GetActiveScene().name == AppController.LBSScene;
    }

    public static bool IsRunAR()
    {
        return SceneManager.GetActiveScene().name == AppController.ARScene;
    }

    #endregion

    #region 日期

    /// <summary>
    /// A task date from the server, such as "2021/04/01 09:30".
    /// </summary>
    public static DateTime str2date(string str)
    {
        return DateTime.Parse(str, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A bag item's end date, such as "2021-04-01 09:30:00"; null when it can't be read.
    /// </summary>
    public static DateTime? str2date4bagitem(string str)
    {
        DateTime d;
        if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
        {
            return d;
        }
        return null;
    }

    #endregion
}
