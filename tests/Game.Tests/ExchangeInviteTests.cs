/*
 * Checks the exchange screen, invite-code binding, the invite prize notice and the mini-program
 * list against the server's seeded data. Each test first waits for the data the game loads after
 * login. Count adds up every stack of an item in the bag, and Rows keeps only the active rows of
 * the exchange screen, so the assertions see what the player sees.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ExchangeInviteTests : GameTest
{
    static int Count(string name) { return Bag.Instance.items.Where(i => i.pmk_name == name).Sum(i => i.pmk_counts); }

    static UIExchangeItem[] Rows() { return UIExchange.Instance.items.Where(r => r.gameObject.activeSelf).ToArray(); }

    [Fact]
    public void TheExchangeScreenShowsTheActivityAndItsRecipes()
    {
        LoadPlayerData();
        UIExchange.Instance.Show();
        Assert.True(UIExchange.Instance.gameObject.activeSelf);
        Assert.EndsWith("exchange_title_400x80.png", UIExchange.Instance.title_pic.pic_url);
        // The seed has two recipes. count0 shows the amount held over the amount needed, blue when
        // there is enough and grey when not: 3 held against 1 needed, and 10 against 20.
        Assert.Equal(2, Rows().Length);
        Assert.Equal("兑换次数限制 0/2", Rows()[0].times.text);
        Assert.Equal("<color=#0082FFFF>3</color> / 1", Rows()[0].count0.text);
        Assert.Equal("<color=#999999FF>10</color> / 20", Rows()[1].count0.text);
        UIExchange.Instance.OnIntroButtonClicked();
        Assert.Equal("活动规则：用道具兑换奖励，每个兑换有次数限制。", UIPopText.Instance.text.text);
    }

    [Fact]
    public void WithoutAnActivityTheScreenHides()
    {
        // With the server's exchange activities cleared, Show has nothing to show and the screen
        // stays inactive.
        Server.Seed["exchange_activities"].AsArray().Clear();
        LoadPlayerData();
        UIExchange.Instance.Show();
        Assert.False(UIExchange.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void AnExchangePaysTheCostAndGivesTheRewardUpToItsLimit()
    {
        LoadPlayerData();
        UIExchange.Instance.Show();
        // Row 1 needs 20 and the player holds 10, so it is refused at once with a tip.
        Rows()[1].OnExchangeBTClick();
        Assert.Equal("消耗道具数量不足", App.Instance.tip_text.text);

        Rows()[0].OnExchangeBTClick();
        WaitFor(() => App.Instance.tip_text.text == "兑换成功");
        // Each exchange on row 0 takes one fragment A (3 held becomes 2) and adds one key (up to
        // 2). The limit counter then reads 1/2.
        WaitFor(() => Rows()[0].times.text == "兑换次数限制 1/2" && Count("一级钥匙") == 2 && Count("藏宝图碎片A") == 2);
        Rows()[0].OnExchangeBTClick();
        WaitFor(() => Rows()[0].times.text == "兑换次数限制 2/2" && Count("一级钥匙") == 3);
        // A third exchange is refused because the limit of 2 is used up.
        Rows()[0].OnExchangeBTClick();
        Assert.Equal("你已用光可兑换次数", App.Instance.tip_text.text);
    }

    [Fact]
    public void TheBindPromptComesOnceAndAFriendsCodeBindsWithPrizes()
    {
        var friend = Server.NewAccount("FRIEND");
        LoadPlayerData();
        // The bind prompt pops on the first check. After Cancel, a second check no longer pops it.
        InviteCode.Instance.CheckPopBindInviteCode();
        Assert.Equal("绑定好友的邀请码？", UIPopInput.Instance.title.text);
        UIPopInput.Instance.OnCancelButtonClicked();
        InviteCode.Instance.CheckPopBindInviteCode();
        Assert.False(UIPopInput.Instance.gameObject.activeSelf);

        UIPlayerSetting.Instance.OnBindCodeBTClicked();
        // An invite code is "INV" followed by the account id, as
        // TheSettingsRefuseThePlayersOwnCode asserts.
        UIPopInput.Instance.input.text = "INV" + friend["Id"];
        UIPopInput.Instance.OnOKButtonClicked();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("绑定成功，获得以下奖励：", UIPopPrize.Instance.title.text);
        Assert.Equal("一级钥匙 x 1", UIPopPrize.Instance.items[0].text.text);
        // Binding records the friend's id and adds one key, which lifts the count to 2.
        WaitFor(() => InviteCode.Instance.pm_recommend_uid == (int)friend["Id"] && Count("一级钥匙") == 2);

        // Once a code is bound, the settings button shows a notice naming the bound friend instead
        // of the input.
        UIPlayerSetting.Instance.OnBindCodeBTClicked();
        Assert.Contains("你已绑定了好友的邀请码！", UIPop.Instance.msg_text.text);
        Assert.Contains(friend["UserName"].ToString(), UIPop.Instance.msg_text.text);
    }

    [Fact]
    public void TheSettingsRefuseThePlayersOwnCode()
    {
        LoadPlayerData();
        string own = InviteCode.Instance.pm_user_invitationcode;
        Assert.Equal("INV" + Player.Instance.user_id, own);
        UIPlayerSetting.Instance.OnBindCodeBTClicked();
        UIPopInput.Instance.input.text = own;
        // Entering the player's own code is refused with a tip, and the popup's OK does not bind
        // it.
        UIPopInput.Instance.OnOKButtonClicked();
        Assert.Equal("你不能绑定自己邀请码", App.Instance.tip_text.text);

        UIPlayerSetting.Instance.OnShareCodeBTClicked();
        Assert.Equal(own, UIPopCopy.Instance.text.text);
    }

    [Fact]
    public void TheInvitePrizePopsTheNoticeAndReloadsThePoints()
    {
        LoadPlayerData();
        // Two unclaimed invites on the server produce a notice of 100 gold, and the reloaded
        // points rise from 500 to 600.
        Server.Account(Player.Instance.user_id)["_invites_unclaimed"] = 2;
        InviteCode.Instance.StartGetInvitePrize();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("你邀请了2位好友，获得100金币", UIPop.Instance.msg_text.text);
        WaitFor(() => Player.Instance.RewardPoints == 600);
    }

    [Fact]
    public void TheMiniProgramsListAndLaunchByTheirKind()
    {
        LoadPlayerData();
        MiniProg.Instance.GetMiniProgs(false);
        WaitFor(() => MiniProg.Instance.GetMiniProgsSuccess);
        // The seed has three mini-programs: one launched by the WX call, one by the AL call, and
        // one with an empty WX id.
        Assert.Equal(3, MiniProg.Instance.datas.Count);
        UIMiniProg.Instance.Init();
        var rows = UIMiniProg.Instance.items.Where(r => r.gameObject.activeSelf).ToArray();
        Assert.Equal("示例商业街（微信）", rows[0].name_txt.text);
        rows[0].OnClick();
        // Launch calls write a line to standard output, which the fixture captures in Output.
        Assert.Contains("LaunchMiniProgWX, id, wx_demo_street, param, pages/home/home", Output.ToString());
        rows[1].OnClick();
        Assert.Contains("LaunchMiniProgAL, id, ali_demo_street", Output.ToString());
        rows[2].OnClick();
        Assert.Equal("微信小程序ID为空，无法调用", App.Instance.tip_text.text);
    }
}
