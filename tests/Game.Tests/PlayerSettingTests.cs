/*
 * Exercises the player settings page: profile display, nickname changes through the server,
 * previewing and equipping a head frame, avatar upload and scaling, refusing a picture format,
 * logging out, and the other buttons. FrameRows counts only active rows. The avatar tests write a
 * blank PNG of a chosen size into DataDir, pass its path through NativeGallery.PickedImagePath,
 * and wait for the head icon's ariconUrl to be filled.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerSettingTests : GameTest
{
    static UIPlayerSetting Page { get { return UIPlayerSetting.Instance; } }

    static UIPlayerSettingFrameItem[] FrameRows() { return Page.items.Where(r => r.gameObject.activeSelf).ToArray(); }

    [Fact]
    public void TheProfileShowsNameAvatarBadgeAndTheEquippedFrame()
    {
        // Seeding Pictureframeid 2 before login equips the second frame. Its toggle is then the
        // only one on, and the use button stays hidden because no other frame is chosen.
        Server.Seed["new_account"]["Pictureframeid"] = 2;
        LoadPlayerData();
        Page.Show();
        Assert.Equal(Player.Instance.nick_name, Page.nick_name.text);
        Assert.Equal(Player.Instance.icon_url, Page.head_pic.pic_url);
        Assert.True(Page.wx_icon.gameObject.activeSelf);
        Assert.False(Page.ali_icon.gameObject.activeSelf);
        Assert.Equal(3, FrameRows().Length);
        Assert.Equal(new[] { false, true, false }, FrameRows().Select(r => r.toggle.isOn));
        Assert.EndsWith("frame_silver_128x128.png", Page.head_frame.pic_url);
        Assert.False(Page.set_headframe_bt.gameObject.activeSelf);

        // A second load of the frames replaces the list.
        HeadFrames.Instance.GetHeadFrames(false);
        WaitFor(() => HeadFrames.Instance.GetHeadFramesSuccess);
        // Three again, matching the three rows shown above.
        Assert.Equal(3, HeadFrames.Instance.datas.Count);

        // An empty nick_name shows a placeholder in half-transparent white instead of the name.
        Player.Instance.nick_name = "";
        Page.Show();
        Assert.Equal("<color=#ffffff80>未设置昵称</color>", Page.nick_name.text);
    }

    [Fact]
    public void TheNicknameChangesThroughTheServer()
    {
        LoadPlayerData();
        Page.Show();
        Page.OnModifyNickNameBTClicked();
        Assert.Equal("请输入新昵称", UIPopInput.Instance.title.text);
        // OK with an empty input sends nothing and opens no pop-up.
        UIPopInput.Instance.OnOKButtonClicked();
        Frames(3);
        Assert.False(UIPop.Instance.gameObject.activeSelf);

        Page.OnModifyNickNameBTClicked();
        UIPopInput.Instance.input.text = "寻宝达人";
        UIPopInput.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("修改成功", UIPop.Instance.msg_text.text);
        Assert.Equal("寻宝达人", Page.nick_name.text);
        Assert.Equal("寻宝达人", Server.Account(Player.Instance.user_id)["UserName"].ToString());

        Page.OnModifyNickNameBTClicked();
        // The long name is refused with the 1-to-12 message, and nick_name keeps the last accepted
        // value.
        UIPopInput.Instance.input.text = "一个非常非常非常长的昵称名字";
        UIPopInput.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.msg_text.text == "昵称需为1到12个字");
        Assert.Equal("寻宝达人", Player.Instance.nick_name);
    }

    [Fact]
    public void AFrameRowPreviewsAndTheUseButtonEquipsIt()
    {
        LoadPlayerData();
        Page.Show();
        // Row index 2 is the third frame. A click only previews it and shows the use button; the
        // server's Pictureframeid becomes 3 only after OnSetHeadFrameBTClicked.
        FrameRows()[2].OnClick();
        Assert.EndsWith("frame_flower_128x128.png", Page.head_frame.pic_url);
        Assert.True(Page.set_headframe_bt.gameObject.activeSelf);
        Page.OnSetHeadFrameBTClicked();
        WaitFor(() => Player.Instance.Pictureframeid == 3);
        Assert.Equal("修改成功", App.Instance.tip_text.text);
        Assert.False(Page.set_headframe_bt.gameObject.activeSelf);
        Assert.Equal(3, (int)Server.Account(Player.Instance.user_id)["Pictureframeid"]);
    }

    string WritePicture(string name, int width, int height)
    {
        string path = Path.Combine(DataDir, name);
        // new Texture2D gives a blank picture of that size, and EncodeToPNG writes PNG bytes
        // whatever extension the name has. The .gif file in AGifIsRefused therefore holds PNG
        // data.
        File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        return path;
    }

    /// <summary>Picks a picture of that size on the settings page and waits until it is uploaded.</summary>
    void UploadAvatar(int width, int height)
    {
        LoadPlayerData();
        Page.Show();
        NativeGallery.PickedImagePath = WritePicture("photo.png", width, height);
        Page.OnUploadIconBTClicked();
        WaitFor(() => !string.IsNullOrEmpty(PlayerHeadIcon.Instance.data.ariconUrl));
    }

    [Fact]
    public void TheAvatarIsScaledUploadedAndShown()
    {
        UploadAvatar(300, 200);
        Assert.Equal("上传成功", App.Instance.tip_text.text);
        Assert.Equal(PlayerHeadIcon.Instance.data.ariconUrl, Page.head_pic.pic_url);
        // The shorter side comes to 80 pixels: 300x200 is loaded at most 120 wide.
        WaitFor(() => Page.head_pic.sprite != null);
        // The 120×80 rect and the aspect ratio of 1.5 both follow from 300/200.
        Assert.Equal(new Rect(0, 0, 120, 80), Page.head_pic.sprite.rect);
        Assert.Equal(1.5f, Page.head_pic_aspect.aspectRatio);
    }

    [Fact]
    public void AnUploadedAvatarStaysWithItsAccount()
    {
        UploadAvatar(100, 100);
        string avatar = PlayerHeadIcon.Instance.data.ariconUrl;

        // Logged in as the second test account, the page and the HUD must show that account's
        // avatar, not the one just uploaded.
        LogOutThenLogInAs("LOGIN_TEST_CODE_2");
        StartPlay();
        Page.Show();
        Assert.EndsWith("avatar_96x96.png", Page.head_pic.pic_url);
        Assert.EndsWith("avatar_96x96.png", UIHudUserInfo.Instance.head_pic.pic_url);

        // After a restart too, A's page and HUD show the upload.
        EngineLoop.Reset();
        // Storing the default login code makes the restarted app log back in as the account that
        // uploaded.
        PlayerPrefs.SetString(Constants.login_test_code_save_key, MenuController.DefaultLoginTestCode);
        Program.LoadFirstScene();
        StartPlay();
        Page.Show();
        Assert.Equal(avatar, Page.head_pic.pic_url);
        Assert.Equal(avatar, UIHudUserInfo.Instance.head_pic.pic_url);
    }

    [Fact]
    public void AGifIsRefused()
    {
        LoadPlayerData();
        Page.Show();
        NativeGallery.PickedImagePath = WritePicture("moving.gif", 10, 10);
        Page.OnUploadIconBTClicked();
        Assert.Equal("图片格式不支持，请使用png、jpg图片！", UIPop.Instance.msg_text.text);
        // The refusal comes before any upload, so ariconUrl stays empty.
        Assert.True(string.IsNullOrEmpty(PlayerHeadIcon.Instance.data.ariconUrl));
    }

    [Fact]
    public void LoggingOutClearsThePhoneRecordAndLogsInAgain()
    {
        StartPlay();
        // The phone login record is filled first so the logout can be seen clearing it. The next
        // login then comes back as WeiXin.
        Player.Instance.PhoneLoginRecord_Num = "13800000000";
        Player.Instance.PhoneLoginRecord_Token = "TOKEN";
        Player.Instance.PlayerType = PlayerType.Phone;
        Page.Show();
        Page.OnReturnLoginBTClicked();
        Assert.Equal("", Player.Instance.PhoneLoginRecord_Num);
        Assert.Equal("", Player.Instance.PhoneLoginRecord_Token);
        WaitFor(() => App.IsRunMenu());
        EnterLBS();
        Assert.Equal(PlayerType.WeiXin, Player.Instance.PlayerType);
    }

    [Fact]
    public void TheOtherButtonsOpenFeedbackAgreementAndPrivacyAndClose()
    {
        LoadPlayerData();
        Page.Show();
        Page.OnFeedBackBTClicked();
        Assert.True(UIPlayerFeedBack.Instance.gameObject.activeSelf);
        Page.OnUserAgreementBTClicked();
        Assert.True(UIPopPrivacy.Instance.agreement.activeSelf);
        Assert.False(UIPopPrivacy.Instance.privacy.activeSelf);
        Page.OnPrivactBTClicked();
        Assert.True(UIPopPrivacy.Instance.privacy.activeSelf);
        Page.OnCloseBTClicked();
        Assert.False(Page.gameObject.activeSelf);
    }

    [Fact]
    public void DebugGoldIsAddedOnTheServer()
    {
        LoadPlayerData();
        Player.Instance.DebugAddGold();
        // 500 starting points plus the debug gold must reach 1500 on the server, along with the
        // success tip.
        WaitFor(() => Player.Instance.RewardPoints == 1500);
        Assert.Equal("加钱成功", App.Instance.tip_text.text);
    }
}
