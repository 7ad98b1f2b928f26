/*
 * Covers app start and login: the first scene waking its singletons, and the order token, version
 * check, login and LBS wait as seen in the log. It also covers refreshing the token at three
 * quarters of expires_in, the retry when the server is down, version prompts, login answers from
 * native SDK messages, reloading player data, guest prompts, and the AR game's return to login.
 * Tests steer the app through Server.Seed, SendMessage on NativeApp and the engine clock, then
 * reach the game with EnterLBS.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheFirstSceneWakesItsObjectsThenStartsThem()
    {
        Assert.NotNull(UILog.Instance);
        Assert.NotNull(App.Instance);
        Assert.NotNull(Player.Instance);
        Assert.NotNull(MenuController.Instance);
        Assert.True(App.IsRunMenu());
        // Sound's sceneLoaded handler saw the menu and plays the local music.
        Assert.True(Sound.Instance.def_loc_bg_music_source.isPlaying);
        // UILog woke first: it made its log texts then; its Start (shown unless no_me) ran after
        // every object had woken.
        Assert.Equal(UILog.Instance.create_log_txt_count, UILog.Instance.log_txt_list.Count);
        // UIPop exists but starts hidden. Two frames later UILog is shown and the tip is hidden.
        Assert.True(UIPop.Instance != null && !UIPop.Instance.gameObject.activeSelf);
        Frames(2);
        Assert.True(UILog.Instance.gameObject.activeSelf);
        Assert.False(App.Instance.tip.activeSelf);
    }

    [Fact]
    public void TheStartGetsTheTokenChecksTheVersionLogsInAndWaitsInTheLBSGame()
    {
        EnterLBS();
        string log = Output.ToString();
        int token = log.IndexOf("获取APIToken成功"), version = log.IndexOf("版本检查成功"), login = log.IndexOf("登录成功"), wait = log.IndexOf("LBSGame.Enter_WaitStart");
        // IndexOf returns -1 for a missing line, so token >= 0 plus the strict chain proves that
        // all four lines appear, in this order. The whole log is the failure message.
        Assert.True(token >= 0 && token < version && version < login && login < wait, log);
        Assert.Equal(Server.Account(Player.Instance.user_id)["UserName"].ToString(), Player.Instance.nick_name);
        Assert.Equal(500, Player.Instance.RewardPoints);
        Assert.Equal(PlayerType.WeiXin, Player.Instance.PlayerType);
    }

    [Fact]
    public void TheTokenIsFetchedAgainAtThreeQuartersOfItsLife()
    {
        WaitFor(() => APIToken.Instance.GetAPITokenSuccessOnce);
        string first = APIToken.token;
        Assert.False(string.IsNullOrEmpty(first));
        Assert.Equal(7200, APIToken.expires_in);
        // 7200 × 0.75 = 5400. Moving the clock to 5340 keeps the old token, and 61 more reaches
        // 5401, past the refresh point.
        EngineLoop.AdvanceClock(7200 * 0.75f - 60);
        Frames(3);
        Assert.Equal(first, APIToken.token);
        EngineLoop.AdvanceClock(61);
        WaitFor(() => APIToken.token != first);
    }

    [Fact]
    public void WithTheServerDownTheTokenErrorPopsAndTheRequestIsTriedAgainAfterAMinute()
    {
        Server.Down = true;
        try
        {
            WaitFor(() => UIPop.Instance.gameObject.activeSelf);
            Assert.True(UIPop.Instance.msg_text.text.StartsWith("连接服务器出错"), UIPop.Instance.msg_text.text);
            UIPop.Instance.OnOKButtonClicked();
            Server.Down = false;
            // At 30 no token has been fetched yet. 31 more makes 61, past the minute, so the retry
            // runs and EnterLBS can finish.
            EngineLoop.AdvanceClock(30);
            Frames(5);
            Assert.False(APIToken.Instance.GetAPITokenSuccessOnce);
            EngineLoop.AdvanceClock(31);
            EnterLBS();
        }
        finally { Server.Down = false; }
    }

    [Fact]
    public void ANewerVersionOffersTheStoreOrIgnoreThenTheLoginGoesOn()
    {
        // Raising "newest" gives resultcode 1 and an optional prompt. Ignore lets the login go on.
        Server.Seed["version"]["newest"] = "1.2.0.0";
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal((string)Server.Seed["version"]["notice"], UIPop.Instance.msg_text.text);
        Assert.Equal("打开应用商店", UIPop.Instance.yes_text.text);
        Assert.Equal("忽略", UIPop.Instance.cancel_text.text);
        Assert.Equal(1, CheckVersion.Instance.data.resultcode);
        UIPop.Instance.OnCancelButtonClicked();
        EnterLBS();
    }

    [Fact]
    public void AForcedUpdateComesBackUntilTheAppIsClosedAndNeverLogsIn()
    {
        // With "oldest" raised as well, the update is forced. The store button brings the prompt
        // back, and the cancel side reads Exit.
        Server.Seed["version"]["oldest"] = "1.2.0.0";
        Server.Seed["version"]["newest"] = "1.2.0.0";
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("退出应用", UIPop.Instance.cancel_text.text);
        UIPop.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        // A tap on the cover counts as Exit.
        UIPop.Instance.OnCoverClicked();
        EngineLoop.RunFor(1);
        Assert.False(UIPop.Instance.gameObject.activeSelf);
        // user_id 0 shows no login happened, and the app is still in the menu.
        Assert.Equal(0, Player.Instance.user_id);
        Assert.True(App.IsRunMenu());
    }

    static void BackToMenu()
    {
        EnterLBS();
        AppController.Instance.PushEvent(AppEvent.ReturnMenu);
        WaitFor(() => App.IsRunMenu() && MenuController.Instance != null);
    }

    [Fact]
    public void TheWeChatSdkAnswerLogsInANewAccount()
    {
        BackToMenu();
        int first = Player.Instance.user_id;
        // SendMessage calls the handler by name on NativeApp's object, as a native callback would,
        // with the code as its one string argument. The new code yields a new account named after
        // its id.
        NativeApp.Instance.gameObject.SendMessage("onWXLoginSuccess", "WX_CODE");
        EnterLBS();
        Assert.NotEqual(first, Player.Instance.user_id);
        Assert.Equal("玩家" + Player.Instance.user_id, Player.Instance.nick_name);
        Assert.Equal(PlayerType.WeiXin, Player.Instance.PlayerType);
    }

    [Fact]
    public void TheAlipayAnswerLogsInThroughItsAuthCode()
    {
        BackToMenu();
        // The answer is a comma-separated list of key,value pairs. The auth_code value is the key
        // the server seed maps to the logged-in user.
        NativeApp.Instance.gameObject.SendMessage("onAlipayLoginSuccess", "app_id,APP,auth_code,ALI_CODE");
        EnterLBS();
        Assert.Equal(PlayerType.ALiPay, Player.Instance.PlayerType);
        Assert.Equal(Player.Instance.user_id, (int)Server.Seed["logins"]["ALI_CODE"]);
    }

    [Fact]
    public void AFailedLoginPopsTheReasonAndStaysInTheMenu()
    {
        BackToMenu();
        NativeApp.Instance.gameObject.SendMessage("onWXLoginFail", "用户取消");
        Assert.True(UIPop.Instance.gameObject.activeSelf);
        Assert.Contains("用户取消", UIPop.Instance.msg_text.text);
        // After the failure pop-up, 0.3 seconds on, the app is still in the menu.
        EngineLoop.RunFor(0.3f);
        Assert.True(App.IsRunMenu());
    }

    [Fact]
    public void TheLoginUsesTheTestCodeTheDebugPanelSaved()
    {
        // The saved second test code replaces the default in the next login.
        UILog_Debug.Instance.SetDefaultLoginTestCode2();
        EnterLBS();
        Assert.Equal(Player.Instance.user_id, (int)Server.Seed["logins"]["LOGIN_TEST_CODE_2"]);
    }

    [Fact]
    public void UpdatePlayerDataReloadsThePlayerFromTheServer()
    {
        EnterLBS();
        JsonObject account = Server.Account(Player.Instance.user_id);
        account["UserName"] = "新名字";
        account["RewardPoints"] = 777;
        account["DiamondBalance"] = 3;
        account["Pictureframeid"] = 2;
        // The server's first OpenedInfo entry becomes the client's entry 1. OnDataChanged firing
        // once marks the end of the reload.
        account["OpenedInfo"][0]["already_count"] = 4;
        int changed = 0;
        Player.Instance.OnDataChanged += p => changed++;
        Player.Instance.UpdatePlayerData();
        WaitFor(() => changed == 1);
        Assert.Equal("新名字", Player.Instance.nick_name);
        Assert.Equal(777, Player.Instance.RewardPoints);
        Assert.Equal(3, Player.Instance.DiamondPoints);
        Assert.Equal(2, Player.Instance.Pictureframeid);
        Assert.Equal(4, Player.Instance.OpenedInfo[1].already_count);
    }

    [Fact]
    public void AGuestInTheLBSGameIsAskedToLogIn()
    {
        EnterLBS();
        Frames(2);
        Player.Instance.PlayerType = PlayerType.Guest;
        // CheckGuest returns true for a guest, and passing true also opens the return-login
        // dialog, which both No and Close then shut.
        Assert.True(Player.Instance.CheckGuest(true));
        Assert.True(UIReturnLogin.Instance.gameObject.activeSelf);
        UIReturnLogin.Instance.onNoButtonClick();
        Assert.False(UIReturnLogin.Instance.gameObject.activeSelf);
        Player.Instance.CheckGuest(true);
        UIReturnLogin.Instance.onCloseButtonClick();
        Assert.False(UIReturnLogin.Instance.gameObject.activeSelf);
        // Without show_tips the check is silent.
        Assert.True(Player.Instance.CheckGuest());
        Assert.False(UIReturnLogin.Instance.gameObject.activeSelf);
        // Yes, while the game still waits for its start, logs in again.
        Player.Instance.CheckGuest(true);
        UIReturnLogin.Instance.onYesButtonClick();
        Assert.False(UIReturnLogin.Instance.gameObject.activeSelf);
        WaitFor(() => App.IsRunMenu());
        EnterLBS();
        Assert.Equal(PlayerType.WeiXin, Player.Instance.PlayerType);
    }

    [Fact]
    public void TheMenuOpensTheARGameWhichReturnsToANewLogin()
    {
        BackToMenu();
        int id = Player.Instance.user_id;
        UIMenu.Instance.LoadAR();
        WaitFor(() => App.IsRunAR());
        Assert.NotNull(ARGameController.Instance);
        // OnReturnToLogin brings the menu back with user_id at 0. The next EnterLBS logs in again
        // and gets the earlier id back.
        ARGameController.Instance.OnReturnToLogin();
        WaitFor(() => App.IsRunMenu());
        Assert.Equal(0, Player.Instance.user_id);
        EnterLBS();
        Assert.Equal(id, Player.Instance.user_id);
    }
}
