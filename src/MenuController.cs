using System.Collections;
using UnityEngine;

/// <summary>
/// The login of the menu scene. The WeChat and Alipay SDKs answer through NativeApp with an
/// auth code, which the server's login call turns into the player's account; then the player's
/// data loads and the LBS game starts. In the editor no SDK answers: the login uses the test code
/// the debug panel saved.
/// </summary>
public class MenuController : MonoSingleton<MenuController>
{
    public const string DefaultLoginTestCode = "LOGIN_TEST_CODE_1";

    public void Login()
    {
        if (Application.isEditor)
        {
            OnWeiXinLoginAuthSuccess(PlayerPrefs.GetString(Constants.login_test_code_save_key, DefaultLoginTestCode));
        }
        else
        {
            NativeApp.Instance.wxLogin();
        }
    }

    public void OnWeiXinLoginAuthSuccess(string auth_code)
    {
        StartCoroutine(RunLogin(auth_code, LoginParamSource.WeiXin, PlayerType.WeiXin));
    }

    public void OnWeiXinLoginAuthFail(string reason)
    {
        App.PopOK("微信登录失败：" + reason);
    }

    public void OnAliPayLoginAuthSuccess(string auth_code)
    {
        StartCoroutine(RunLogin(auth_code, LoginParamSource.ALiPay, PlayerType.ALiPay));
    }

    public void OnAliPayLoginAuthFail(string reason)
    {
        App.PopOK("支付宝登录失败：" + reason);
    }

    IEnumerator RunLogin(string auth_code, int login_type, PlayerType player_type)
    {
        if (!UILog.Instance.no_sendcode_datalog)
        {
            UILog.Log("登录", login_type, auth_code);
        }

        var api = new WaitWebAPI("Login", Constants.api_login);
        api.AddField("code", auth_code);
        api.AddField("type", login_type);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (!api.success)
        {
            App.PopOK("连接服务器出错，请检查网络或稍后重试。\n" + api.error);
        }
        else if (api.code != 1000)
        {
            App.PopOK("登录失败：" + api.msg + "(" + api.code + ")");
        }
        else
        {
            Player.Instance.FillDataFromJson(api.data, true, true);
            Player.Instance.PlayerType = player_type;
            UILog.Log("登录成功", Player.Instance.user_id, Player.Instance.nick_name);

            LoadPlayerData();
            AppController.Instance.PushEvent(AppEvent.EnterLBS);
        }
    }

    /// <summary>
    /// Loads what the game shows of the player once logged in.
    /// </summary>
    void LoadPlayerData()
    {
        Bag.Instance.RefreshBag();
        BagItemTypeGrouping.Instance.GetBagItemTypeGroupData(false);
        BagFormula.Instance.RefreshBagItemFormula(false);
        Exchange.Instance.RefreshExchangeData(false);
        InviteCode.Instance.GetInviteCode(false);
        MiniProg.Instance.GetMiniProgs(false);
        HeadFrames.Instance.GetHeadFrames(false);
        Announcement.Instance.GetAnnouncement(false);
        Tenants.Instance.GetTenants(false);
        Boxes.Instance.GetBoxes(false);
        DailyBoxPrize.Instance.GetDailyBoxPrize(false);
        Events.Instance.GetEventInterval(false);
        Events.Instance.UpdateEventList(false);
        Tasks.Instance.UpdateTaskList(false);
        PhotoFrame.Instance.GetPhotoFrame(false);
    }
}
