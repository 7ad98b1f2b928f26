/*
 * Drives the location-based map screen end to end: simulated position fixes, radar labels for
 * boxes and places in range, filter toggles, stall and shop banners, opening a box with a key or
 * with coins, the daily open limit, navigation from the bag, the AR camera's attitude, and debug
 * values kept in PlayerPrefs. The helpers Labels, Label and BoxLabel find shown labels by looking
 * up each label's poi_id in LBSPois. StartRadar enters play and waits until boxes have loaded once
 * and box 601 has a label, which most later tests need before they click anything.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// A label whose parent is the LBSPoiUICacher transform is held there, not displayed. Leaving
    /// it out lets Assert.Null on a hidden place pass.
    /// </summary>
    static LBSPoiUI[] Labels() { return Object.FindObjectsOfType<LBSPoiUI>().Where(u => u.transform.parent != LBSPoiUICacher.Instance.transform).ToArray(); }

    static LBSPoiUI Label(System.Func<LBSPoi, bool> which)
    {
        // Returns the first shown label whose place matches the predicate, or null when none
        // matches. The tests use null to assert that a place is out of range or filtered.
        return Labels().FirstOrDefault(u => which(LBSPois.Instance.GetPoi(u.poi_id)));
    }

    /// <summary>
    /// Matching on both box_Id and the Box class type keeps a non-box place with the same id from
    /// being picked. The explicit cast throws if the match is some other label type.
    /// </summary>
    static LBSPoiBox BoxLabel(int box_id) { return (LBSPoiBox)Label(p => p.box_Id == box_id && p.cls_type == PoiClsType.Box); }

    static void StartRadar()
    {
        StartPlay();
        // The wait needs both the first box load and box 601's label. Only then has the radar
        // labelled the start position, before the test acts.
        WaitFor(() => Boxes.Instance.GetBoxesSuccessOnce && BoxLabel(601) != null);
    }

    [Fact]
    public void TheSimulatedLocationFeedsFixesUntilTheyStop()
    {
        StartPlay();
        var loc = AMapLocationHelperMono.Instance;
        WaitFor(() => loc.LocWorkState == LocationWorkState.EverythingOK);
        // data_idx rises with each new fix, so its value before and after MoveTo shows that fixes
        // kept arriving.
        int first = loc.LatestLocation.data_idx;
        MoveTo(100, 0);
        Assert.True(loc.LatestLocation.data_idx > first);
        Assert.True(loc.total_move > 90);
        // Moving the clock one past max_no_data_time, with no new fix, makes the next tick report
        // NoNewLocLongTime. The last wait checks that fixes resume and bring the state back to
        // EverythingOK.
        EngineLoop.AdvanceClock(loc.max_no_data_time + 1);
        EngineLoop.Tick();
        Assert.Equal(LocationWorkState.NoNewLocLongTime, loc.LocWorkState);
        WaitFor(() => loc.LocWorkState == LocationWorkState.EverythingOK);
    }

    [Fact]
    public void TheRadarLabelsWhatIsInRangeAndRescansAfterAWalk()
    {
        StartPlay();
        WaitFor(() => BoxLabel(603) != null);
        // Setting detectRadius to 120 and calling OnRefrsh forces a rescan with the smaller
        // radius. That drops box 603, which was labelled just before.
        LBSPoiManager.Instance.detectRadius = 120;
        LBSPoiManager.Instance.OnRefrsh();
        WaitFor(() => BoxLabel(601) != null && Label(p => p.Name == "咖啡店") != null);
        Assert.Null(BoxLabel(603));
        Assert.Null(Label(p => p.Name == "书店"));
        // The distance text ends in "m". Trimming it leaves whole metres, which for box 601 must
        // lie between 8 and 13.
        Assert.InRange(int.Parse(BoxLabel(601).distance.text.TrimEnd('m')), 8, 13);
        Assert.NotNull(Label(p => p.Name == "地下停车场"));

        // No OnRefrsh call follows the walk of 250 east, so the movement alone must trigger the
        // rescan. Box 603 comes into range, and box 601 leaves it.
        MoveTo(250, 0);
        WaitFor(() => BoxLabel(603) != null);
        Assert.InRange(int.Parse(BoxLabel(603).distance.text.TrimEnd('m')), 45, 56);
        Assert.NotNull(Label(p => p.Name == "书店"));
        Assert.Null(BoxLabel(601));
    }

    [Fact]
    public void TheFilterTogglesHideAndShowAKindOfPlaceAtOnce()
    {
        StartRadar();
        WaitFor(() => Label(p => p.Name == "咖啡店") != null);
        // Switching box_toggle off hides box labels at once, with no frame passed, while other
        // kinds of place stay. Switching it on brings the box label back just as fast.
        UIHUD.Instance.box_toggle.isOn = false;
        Assert.Null(BoxLabel(601));
        Assert.NotNull(Label(p => p.Name == "咖啡店"));
        UIHUD.Instance.box_toggle.isOn = true;
        Assert.NotNull(BoxLabel(601));
    }

    [Fact]
    public void AStallShowsItsLabelAndExpandsWithUpToThreeStallIcons()
    {
        StartRadar();
        WaitFor(() => Label(p => p.Name == "创意市集") != null && Label(p => p.Name == "咖啡店") != null);
        // Assert.IsType fails unless the label is exactly LBSPoiStall, not a subclass, and it
        // returns the label typed for the checks that follow.
        var stall = Assert.IsType<LBSPoiStall>(Label(p => p.Name == "创意市集"));
        Assert.Equal("创意市集", stall.arStallName.text);
        Assert.IsType<LBSPoiTenant>(Label(p => p.Name == "咖啡店"));
        // onClick starts the expand animation and fills exARStallIcons. The icons are then
        // compared in order by the file name after the last slash of each pic_url.
        stall.onClick();
        Assert.True(stall.exARStallAnim.isPlaying);
        Assert.Equal(new[] { "stall1_48x48.png", "stall2_48x48.png", "stall3_48x48.png" }, stall.exARStallIcons.Select(i => i.pic.pic_url.Substring(i.pic.pic_url.LastIndexOf('/') + 1)));
    }

    [Fact]
    public void PlayingAgainAtOnceKeepsOneFixPerInterval()
    {
        // android_interval is set to 5000 and each clock step below is 6. The test expects exactly
        // one new fix per step.
        AMapLocationHelper.android_interval = 5000;
        StartPlay();
        var loc = AMapLocationHelperMono.Instance;
        WaitFor(() => loc.LatestLocation != null);
        // Leaving for the menu and starting the game again at once is the case under test. Fixes
        // must still arrive one per interval afterwards.
        LBSGame.Instance.OnBackToAR();
        WaitFor(() => App.IsRunMenu());
        AppController.Instance.PushEvent(AppEvent.EnterLBS);
        EnterLBS();
        LBSGame.Instance.StartGame();
        WaitFor(() => loc.is_locate);
        // The game reads one fix per frame: each interval gets frames enough for two.
        Frames(3);
        int first = loc.LatestLocation.data_idx;
        // Four steps with three frames each: data_idx must end exactly four above first, one fix
        // per step and no extra.
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.AdvanceClock(6);
            Frames(3);
        }
        Assert.Equal(first + 4, loc.LatestLocation.data_idx);
    }

    [Fact]
    public void TheBoxLoopShowsANewBoxWithoutARescan()
    {
        StartRadar();
        // Box 604 is added to the server seed only after the radar has started. With no rescan
        // requested, only the box update timer can bring it in, so the clock moves one past
        // updateBoxPoiinterval.
        Server.Seed["boxes"].AsArray().Add(new JsonObject { ["Id"] = 604, ["Latitude"] = 31.2303, ["Longitude"] = 121.4737, ["Level"] = 1, ["OpenDistance"] = 30, ["Usepoints"] = 10, ["key_Id"] = 1 });
        EngineLoop.AdvanceClock(Boxes.Instance.updateBoxPoiinterval + 1);
        WaitFor(() => BoxLabel(604) != null);
    }

    [Fact]
    public void ABoxTooFarAwayStaysShut()
    {
        StartRadar();
        // Box 603 is farther than its open distance from the start position. A click only shows
        // the tip and leaves the pop-up closed.
        BoxLabel(603).onClick();
        Assert.Equal("你距离宝箱太远，请到30米内再开启宝箱", App.Instance.tip_text.text);
        Assert.False(UIPop.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void ABoxOpensWithItsKeyAndPaysItsPrize()
    {
        // On a phone whose locale writes decimals with a comma, the fixes read and the location sent stay right.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma. The try/finally restores the thread's culture even
        // if an assertion throws, so later tests run under the old culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { OpenBoxWithKey(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    static void OpenBoxWithKey()
    {
        StartRadar();
        // The bag holds a key for box 601, so the pop-up offers the key on the yes button and
        // coins on the cancel button. OK takes the key.
        BoxLabel(601).onClick();
        Assert.Equal("钥匙", UIPop.Instance.yes_text.text);
        Assert.Equal("金币", UIPop.Instance.cancel_text.text);
        UIPop.Instance.OnOKButtonClicked();
        WaitFor(() => LBSEffectPlayer.Instance.open_box_effect.activeSelf);
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Null(BoxLabel(601));
        Assert.Equal("你打开了宝箱，获得以下奖励：", UIPopPrize.Instance.title.text);
        Assert.Equal("藏宝图碎片A x 1", UIPopPrize.Instance.items[0].text.text);
        // The key leaves the bag, and the client's OpenedInfo entry 1 counts one opening.
        // RewardPoints stays at 500 because no coins were spent.
        WaitFor(() => Bag.Instance.FindKeyItem(1) == null && Player.Instance.OpenedInfo[1].already_count == 1);
        Assert.Equal(500, Player.Instance.RewardPoints);
    }

    [Fact]
    public void WithoutTheKeyABoxIsOpenedForCoins()
    {
        StartRadar();
        BoxLabel(602).onClick();
        // The player lacks the level 2 key that box 602 needs, so OK pays coins. RewardPoints goes
        // from 500 to 400, a cost of 100.
        Assert.Equal("您没有打开该宝箱的2级钥匙，要用100金币打开它吗？", UIPop.Instance.msg_text.text);
        UIPop.Instance.OnOKButtonClicked();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("你打开了宝箱，可惜它是空的！", UIPopPrize.Instance.title.text);
        WaitFor(() => Player.Instance.RewardPoints == 400);
    }

    [Fact]
    public void ATappedCoverCancelsAndTheDailyLimitRefuses()
    {
        StartRadar();
        BoxLabel(601).onClick();
        // Tapping the cover cancels the choice. Three frames later no network load shows and key 1
        // is still in the bag, so nothing was sent.
        UIPop.Instance.OnCoverClicked();
        Frames(3);
        Assert.False(App.Instance.net_loading.activeSelf);
        Assert.NotNull(Bag.Instance.FindKeyItem(1));

        // The server's first OpenedInfo entry is read into the client's entry 1. Setting it to 10
        // and reloading makes the next click on box 601 hit the daily limit.
        Server.Account(Player.Instance.user_id)["OpenedInfo"][0]["already_count"] = 10;
        Player.Instance.UpdatePlayerData();
        WaitFor(() => Player.Instance.OpenedInfo[1].already_count == 10);
        BoxLabel(601).onClick();
        Assert.Equal("你今日的1级宝箱开启次数已用完", App.Instance.tip_text.text);
    }

    [Fact]
    public void SelectingAShopExpandsItsBannerWhoseMiniProgramLaunches()
    {
        StartRadar();
        LBSPoi shop = Tenants.Instance.tenants.Get(501);
        // SelectPoi moves the shop's banner under cur_poi_root, opens its exStreet part and dims
        // the label canvas to alpha 0.5. ClearSelectedPoi undoes all three.
        LBSPoiManager.Instance.SelectPoi(shop);
        var banner = (LBSPoiTenant)LBSPoiManager.Instance.current_poi_ui;
        Assert.Same(shop, LBSPoiManager.Instance.current_poi);
        Assert.Equal(LBSPoiManager.Instance.cur_poi_root, banner.transform.parent);
        Assert.True(banner.exStreet.activeSelf);
        Assert.Equal(0.5f, LBSPoiManager.Instance.poi_canvas_group.alpha);
        // The player type is switched to Phone before the launch. The launch is checked through
        // the log text it writes, not through any returned value.
        Player.Instance.PlayerType = PlayerType.Phone;
        banner.onClickCallMiniProg();
        Assert.Contains("LaunchMiniProgWX, id, wx_coffee, param, pages/shop/shop", Output.ToString());

        LBSPoiManager.Instance.ClearSelectedPoi();
        Assert.Null(LBSPoiManager.Instance.current_poi);
        Assert.False(banner.exStreet.activeSelf);
        Assert.Equal(1f, LBSPoiManager.Instance.poi_canvas_group.alpha);

        var park = (LBSPoiTenant)Label(p => p.Name == "地下停车场");
        // A parking place opens exPark instead, showing its fee and the seat label.
        park.onClick();
        Assert.True(park.exPark.activeSelf);
        Assert.Equal("停车价格：5元/小时", park.parkFee.text);
        Assert.Equal("剩余车位：", park.seatLabel.text);
    }

    [Fact]
    public void ATicketsStoreIsFoundOnTheMap()
    {
        StartRadar();
        UIBag.Instance.Show();
        // p_storeid links the ticket to tenant 501. The nav button closes the bag and makes that
        // place the map's current_poi.
        var ticket = Bag.Instance.items.First(i => i.p_storeid == 501);
        UIBag.Instance.items.First(r => r.item_id == ticket.id).OnClicked();
        UIBag.Instance.OnNavButtonClicked();
        Assert.False(UIBag.Instance.gameObject.activeSelf);
        Assert.Equal("咖啡店", LBSPoiManager.Instance.current_poi.Name);
    }

    [Fact]
    public void TodaysBoxPrizesLoadAfterLogin()
    {
        // Only player data is loaded, without starting play. The daily prize list must still
        // arrive in this order.
        LoadPlayerData();
        WaitFor(() => DailyBoxPrize.Instance.UpdateSuccessOnce);
        Assert.Equal(new[] { "藏宝图碎片A", "小程序积分卡" }, DailyBoxPrize.Instance.DailyBoxPrizeItems);
    }

    [Fact]
    public void TheARCameraOpensAndFollowsThePhonesAttitude()
    {
        StartPlay();
        var ar = EasyARManager.Instance;
        WaitFor(() => ar.camDevice.Capturing);
        // The gyro attitude is set here and reset to identity in finally, so the tilt does not
        // carry into other tests.
        Input.gyro.attitude = Quaternion.Euler(0, 0, 30);
        try
        {
            Frames(2);
            Assert.Equal(DeviceOrientationMonitor.Instance.Attitude, ar.transform.rotation);
            // The inequality shows the attitude was really applied. The width angle checked next
            // is 2·atan(tan 30°·9/16) = 2·atan(0.3248) ≈ 2 × 17.99 ≈ 35.98, compared to two
            // decimals.
            Assert.NotEqual(Quaternion.identity, ar.transform.rotation);
            // The width's angle of a 60 degree high view on a 9:16 portrait screen.
            Assert.Equal(35.98, ar.SightAngleWidth, 2);
        }
        finally { Input.gyro.attitude = Quaternion.identity; }
    }

    [Fact]
    public void TheLocationDebugValuesComeFromAndGoToPlayerPrefs()
    {
        // The PlayerPrefs keys are literal strings naming the fields. Values stored before
        // EnterLBS must be read into those fields at start.
        PlayerPrefs.SetFloat("LBSPoiManager.Instance.updateByDistance", 40);
        PlayerPrefs.SetInt("AMapLocationHelper.android_httpTimeOut", 5000);
        EnterLBS();
        Frames(2);
        Assert.Equal(40, LBSPoiManager.Instance.updateByDistance);
        Assert.Equal(5000, AMapLocationHelper.android_httpTimeOut);
        LBSPoiManager.Instance.updateByDistance = 15;
        // SendMessage runs the method named "savedata" on the debug object, which writes
        // updateByDistance back to PlayerPrefs.
        Object.FindObjectOfType<MelnoNexDebug>().SendMessage("savedata");
        Assert.Equal(15, PlayerPrefs.GetFloat("LBSPoiManager.Instance.updateByDistance"));
        // The static field keeps its value after this test ends, so it is set back here.
        AMapLocationHelper.android_httpTimeOut = 3000;
    }
}
