/*
 * Drives the settings panel: nickname, avatar, login-type badge, invite codes, account actions and
 * head-frame choice. Player and PlayerHeadIcon change events refresh the visible panel. Head
 * frames are shown through a pool of toggle items that call back into ManualSetHeadFrame.
 * manual_preview_frame_idx records a frame picked for preview but not yet equipped, and
 * RefreshHeadFramePreview shows either that frame or the equipped one. Avatar upload picks an
 * image from the gallery per platform, downsizes it, encodes it as PNG and hands the bytes to
 * PlayerHeadIcon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置界面
/// </summary>
[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIPlayerSetting : MonoSingleton<UIPlayerSetting>
{
    //----------------------------------------------------------
    public WebPic head_pic; // 头像
    public AspectRatioFitter head_pic_aspect; // 头像
    public WebPic head_frame; // 头像框
    //----------------------------------------------------------
    public Image wx_icon; // 微信特有logo，区分玩家用哪个登陆
    public Image ali_icon; // 支付宝特有logo，区分玩家用哪个登陆
    public Image ph_icon;
    public Image ap_icon;
    //----------------------------------------------------------
    public Text nick_name; // 昵称
    //----------------------------------------------------------
    [Header("头像框")]
    public Button set_headframe_bt; // 使用按钮
    /// <summary>
    /// Pool of frame items. Index 0 is the template AddFrameItem clones, so the list needs at least
    /// one entry when frames exist beyond its size.
    /// </summary>
    public List<UIPlayerSettingFrameItem> items = new List<UIPlayerSettingFrameItem>();
    //----------------------------------------------------------
    [Header("运行时")]
    public int manual_preview_frame_idx = -1;

    //----------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        //--------------------------------------------------------
        Player.Instance.OnDataChanged += OnPlayerDataChanged;
        PlayerHeadIcon.Instance.OnDataChanged += OnPlayerHeadIconDataChanged;
        // manual_preview_frame_idx of -1 means preview the equipped frame. Any other value indexes
        // HeadFrames.Instance.datas for a frame picked in the list.
        manual_preview_frame_idx = -1;
    }

    //----------------------------------------------------------
    protected override void OnDestroy()
    {
        // Unity's object truth check skips unsubscribing from singletons that were already
        // destroyed during teardown.
        if (Player.Instance)
        {
            Player.Instance.OnDataChanged -= OnPlayerDataChanged;
        }
        if (PlayerHeadIcon.Instance)
        {
            PlayerHeadIcon.Instance.OnDataChanged -= OnPlayerHeadIconDataChanged;
        }
        base.OnDestroy();
    }

    //----------------------------------------------------------
    void Start()
    {
        // The aspect handler is attached before the panel is hidden, so it runs for any avatar
        // load.
        head_pic.OnSpriteChanged += OnHeadPicSpriteChanged;
        this.gameObject.SetActive(false);
    }

    //----------------------------------------------------------
    void OnPlayerDataChanged(PlayerDataChangedParam param)
    {
        // Events that arrive while the panel is hidden are ignored; Show does a full refresh
        // instead. The preview is re-run here because the equipped frame id is part of the player
        // data.
        if (this.gameObject.activeSelf)
        {
            Refresh();
            RefreshHeadFramePreview();
        }
    }

    //----------------------------------------------------------
    void OnPlayerHeadIconDataChanged(PlayerHeadIconDataChangedParam param)
    {
        if (this.gameObject.activeSelf)
        {
            Refresh();
        }
    }

    //----------------------------------------------------------
    void OnHeadPicSpriteChanged(WebPic pic)
    {
        // Matches the avatar's aspect ratio to the loaded sprite. For example, a 200 by 100 sprite
        // gives 2.0; no sprite gives 1.0.
        this.head_pic_aspect.aspectRatio = null == pic.sprite ? 1.0f : pic.sprite.rect.width / pic.sprite.rect.height;
    }

    //----------------------------------------------------------
    public void Show()
    {
        this.gameObject.SetActive(true);
        //----------------------------------------------------------
        Refresh();
        // The list is refreshed before the preview, because it may reset an out-of-range manual
        // index that the preview then reads.
        RefreshHeadFrameList();
        RefreshHeadFramePreview();
    }

    //----------------------------------------------------------
    void Hide()
    {
        // The manual preview is dropped on close, so the next Show starts from the equipped frame.
        this.gameObject.SetActive(false);
        //----------------------------------------------------------
        manual_preview_frame_idx = -1;
    }

    //----------------------------------------------------------
    void Refresh()
    {
        //----------------------------------------------------------
        string name = string.IsNullOrEmpty(Player.Instance.nick_name) ? $"<color=#ffffff80>未设置昵称</color>" : Player.Instance.nick_name;
        this.nick_name.text = name;
        // An uploaded avatar URL takes priority; otherwise the login account's icon URL is used.
        this.head_pic.SetPicUrl(string.IsNullOrEmpty(PlayerHeadIcon.Instance.data.ariconUrl) ? Player.Instance.icon_url : PlayerHeadIcon.Instance.data.ariconUrl);
        // Exactly one badge shows for a matching login type, and none for any other type.
        this.wx_icon.gameObject.SetActive(Player.Instance.PlayerType == PlayerType.WeiXin);
        this.ali_icon.gameObject.SetActive(Player.Instance.PlayerType == PlayerType.ALiPay);
        this.ph_icon.gameObject.SetActive(Player.Instance.PlayerType == PlayerType.Phone);
        this.ap_icon.gameObject.SetActive(Player.Instance.PlayerType == PlayerType.Apple);
    }

    //----------------------------------------------------------
    void RefreshHeadFrameList()
    {
        var i = 0;
        var li = HeadFrames.Instance.datas.Count;
        // Three passes keep the pool equal to the frame count. First, existing items are reused.
        // Next, clones are added for extra frames. Last, surplus items are hidden. For example, 3
        // items and 5 frames reuse 0 to 2 and add 3 and 4; 5 items and 3 frames reuse 0 to 2 and
        // hide 3 and 4.
        for (var count = Mathf.Min(this.items.Count, li); i < count; i++)
        {
            this.items[i].Show(i);
        }
        while (i < li)
        {
            AddFrameItem();
            this.items[i].Show(i);
            i++;
        }
        while (i < this.items.Count)
        {
            this.items[i].Hide();
            i++;
        }
        //----------------------------------------------------------
        if (this.manual_preview_frame_idx >= HeadFrames.Instance.datas.Count)
        {
            // Drops a manual pick that no longer exists after the frame list shrank.
            this.manual_preview_frame_idx = -1;
        }
        //----------------------------------------------------------
        if (this.manual_preview_frame_idx < 0)
        {
            // Each item's Show has already turned its toggle off. Only the equipped frame, or the
            // manually picked one, is switched on here.
            var idx = HeadFrames.Instance.datas.FindIndex(
                 who => 
                 {
                     return who.id == Player.Instance.Pictureframeid;
                 });
            //----------------------------------------------------------
            if (idx >= 0)
            {
                // manual is false, so the item does not call ManualSetHeadFrame back and the
                // preview index stays unchanged.
                this.items[idx].SetToggle(true, false);
            }
        }
        else
        {
            var data = HeadFrames.Instance.datas[this.manual_preview_frame_idx];
            this.items[this.manual_preview_frame_idx].SetToggle(true, false);
        }
    }

    //----------------------------------------------------------
    UIPlayerSettingFrameItem AddFrameItem()
    {
        var go = this.items[0].gameObject;
        UIPlayerSettingFrameItem item = GameObject.Instantiate<GameObject>(go).GetComponent<UIPlayerSettingFrameItem>();
        // Passing false keeps the clone's local layout values under the template's parent.
        item.transform.SetParent(go.transform.parent, false);
        this.items.Add(item);

        return item;
    }

    //----------------------------------------------------------
    void RefreshHeadFramePreview()
    {
        if(this.manual_preview_frame_idx < 0)
        {
            // With no manual pick, the preview shows the equipped frame, or an empty URL if its id
            // is not in the list. The use button is hidden because nothing new is chosen.
            var data = HeadFrames.Instance.datas.Find(who => who.id == Player.Instance.Pictureframeid);
            //----------------------------------------------------------
            this.head_frame.SetPicUrl(null == data ? string.Empty : data.apf_pic);
            this.set_headframe_bt.gameObject.SetActive(false);
        }
        else
        {
            var data = HeadFrames.Instance.datas[this.manual_preview_frame_idx];
            this.head_frame.SetPicUrl(data.apf_pic);
            // The use button appears only when the picked frame differs from the equipped one.
            // Once Player data reports the new frame id, OnPlayerDataChanged re-runs this and
            // hides it.
            this.set_headframe_bt.gameObject.SetActive(Player.Instance.Pictureframeid != data.id);
        }
    }

    //----------------------------------------------------------
    public void OnCloseBTClicked()
    {
        Hide();
    }

    //----------------------------------------------------------
    public void ManualSetHeadFrame(int idx, bool select)
    {
        // Called by frame items. Deselecting the toggle returns the preview to the equipped frame.
        this.manual_preview_frame_idx = select ? idx : -1;
        RefreshHeadFramePreview();
    }

    //----------------------------------------------------------
    // 点击绑定邀请码
    public void OnBindCodeBTClicked()
    {
        //----------------------------------------------------------
        // 已经绑定过
        if (InviteCode.Instance.pm_recommend_uid > 0)
        {
            // A positive recommender uid means a code is already bound. The popup shows that uid
            // and name, with a placeholder when the name is empty, and no input is offered.
            if(string.IsNullOrEmpty(InviteCode.Instance.pm_recommend_name))
            {
                App.PopOK($"你已绑定了好友的邀请码！\n对方ID：<color=#029BFAFF>{InviteCode.Instance.pm_recommend_uid}</color>\n对方昵称：<color=#ffffff80>未设置昵称</color>");
            }
            else
            {
                App.PopOK($"你已绑定了好友的邀请码！\n对方ID：<color=#029BFAFF>{InviteCode.Instance.pm_recommend_uid}</color>\n对方昵称：<color=#029BFAFF>{InviteCode.Instance.pm_recommend_name}</color>");
            }
            return;
        }
        //----------------------------------------------------------
        // 输入
        UIPopInput.Instance.Show("绑定好友的邀请码", string.Empty, (string invite_code) =>
        {
            // Empty input is ignored, and the player's own invitation code is rejected before any
            // bind request is made.
            if (!string.IsNullOrEmpty(invite_code))
            {
                if (invite_code == InviteCode.Instance.pm_user_invitationcode)
                {
                    App.PopTip("你不能绑定自己邀请码");
                }
                else
                {
                    InviteCode.Instance.StartBindInviteCode(invite_code);
                }
            }
        });
    }

    //----------------------------------------------------------
    public void OnShareCodeBTClicked()
    {
        UIPopCopy.Instance.ShareInviteCode("邀请好友使用，获得奖励", InviteCode.Instance.pm_user_invitationcode);
    }

    //----------------------------------------------------------
    public void OnUploadIconBTClicked()
    {
        SelectHeadIconPic();
    }

    //----------------------------------------------------------
    void SelectHeadIconPic()
    {
        //----------------------------------------------------------
        if (Application.isEditor)
        {
            // In the editor, the gallery opens with no permission step.
            var permission = NativeGallery.GetImageFromGallery(
                (string pic_file_path) =>
            {
                this.UploadHeadIconPic(pic_file_path);
            },
            string.Empty,
            "image/*"
            );
        }
        //----------------------------------------------------------
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidPermissionHelper.Instance.AskStoragePermissions();
            // Storage permission is requested, and its state is read from AndroidPermissionHelper
            // right afterwards. The gallery opens only if that state is Granted; otherwise the
            // attempt is just logged.
            var state = AndroidPermissionHelper.Instance.datas[AndroidPermissionHelper.Instance.READ_STORAGE];
            if (state.State == AndroidRuntimePermissions.Permission.Granted)
            {
                var permission = NativeGallery.GetImageFromGallery(
                    (string pic_file_path) => 
                {
                    this.UploadHeadIconPic(pic_file_path);
                }, 
                string.Empty, 
                "image/*");
            }
            else
            {
                UILog.Log("选择自定头像取消", "没有权限", state.State);
            }
        }
        //----------------------------------------------------------
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            //----------------------------------------------------------
            var permission = NativeGallery.GetImageFromGallery((string pic_file_path) =>
            {
                this.UploadHeadIconPic(pic_file_path);
            },
            string.Empty,
            "image/*"
            );
            // On iOS the gallery call itself returns the permission result, which is logged when
            // it is not Granted. Other platforms do nothing.
            if (permission != NativeGallery.Permission.Granted)
            {
                UILog.Log("选择自定头像取消", "没有权限", permission);
            }
        }
        //----------------------------------------------------------
    }

    //----------------------------------------------------------
    void UploadHeadIconPic(string pic_file_path)
    {
        //----------------------------------------------------------
        if (string.IsNullOrEmpty(pic_file_path))
        {
            // An empty path is treated as the user cancelling the picker.
            UILog.Log("选择自定头像取消", "用户取消");
            return;
        }
        UILog.Log("选择自定头像成功", pic_file_path);
        //----------------------------------------------------------
        var ext = System.IO.Path.GetExtension(pic_file_path).ToLowerInvariant();
        // The extension check is case-insensitive, so ".JPG" passes and every other format is
        // rejected with a popup.
        if (ext != ".png" && ext != ".jpg" && ext != ".jpeg")
        {
            UILog.Log("读取自定头像", "图片格式不支持", ext, pic_file_path);
            App.PopOK("图片格式不支持，请使用png、jpg图片！");
            return;
        }
        //----------------------------------------------------------
        byte[] pic_bytes = null;
        //----------------------------------------------------------
        // 针对大图片的适配
        var ip = NativeGallery.GetImageProperties(pic_file_path);
        var ns = -1;
        // Unknown dimensions fall back to a 256 size limit.
        if(ip.width <= 0 || ip.height <= 0)
        {
            ns = 256;
        }
        else
        {
            if (ip.width > 80 && ip.height > 80)
            {
                // For images larger than 80 on both sides, the size limit is set so that the
                // shorter side lands near 80, capped at 512. For example, 400 by 1000 gives
                // ceil(80/400*1000) = 200. For 100 by 4000, the result of 3200 is capped to 512.
                // Smaller images pass -1, so no such limit is applied.
                ns = ip.width < ip.height ? Mathf.CeilToInt(80.0f / ip.width * ip.height) : Mathf.CeilToInt(80.0f / ip.height * ip.width);
                ns = Mathf.Min(512, ns);
            }
            else
            {
                ns = -1;
            }
        }
        //----------------------------------------------------------
        var tex = NativeGallery.LoadImageAtPath(pic_file_path, ns, false, false, false);
        if(null != tex)
        {
            pic_bytes = tex.EncodeToPNG();
            // The texture is destroyed right after encoding, since only the PNG bytes are
            // uploaded.
            Object.Destroy(tex);
        }

        //----------------------------------------------------------
        if (null == pic_bytes || pic_bytes.LongLength == 0)
        {
            UILog.Log("读取自定头像失败", pic_file_path);
            return;
        }
        UILog.Log("读取自定头像成功", pic_file_path);
        PlayerHeadIcon.Instance.UploadPlayerHeadIcon(pic_bytes);
    }

    //----------------------------------------------------------
    public void OnModifyNickNameBTClicked()
    {
        UIPopInput.Instance.Show("请输入新昵称", string.Empty, ModifyNickName);
    }

    //----------------------------------------------------------
    void ModifyNickName(string new_nickname)
    {
        // Empty input leaves the nickname unchanged.
        if (string.IsNullOrEmpty(new_nickname))
        {
            return;
        }
        Player.Instance.StartModifyNickName(new_nickname);
    }

    //----------------------------------------------------------
    public void OnReturnLoginBTClicked()
    {
        // 手机号码登录的情况下返回登陆界面，需要重新输入手机号
        if (Player.Instance.PlayerType == PlayerType.Phone)
        {
            // Phone and Apple logins clear their saved records first, so the login screen asks for
            // them again.
            Player.Instance.ClearPhoneLoginRecord();
        }
        // 苹果账号登录的情况下返回登陆界面，需要重新获取苹果信息
        if (Player.Instance.PlayerType == PlayerType.Apple)
        {
            Player.Instance.ClearAppleLoginRecord();
        }
        //----------------------------------------------------------
        LBSGame.Instance.OnReturnToLogin();
    }

    //----------------------------------------------------------
    public void OnFeedBackBTClicked()
    {
        UIPlayerFeedBack.Instance.Show();
    }

    //----------------------------------------------------------
    public void OnUserAgreementBTClicked()
    {
        UIPopPrivacy.Instance.Show(false);
    }

    //----------------------------------------------------------
    public void OnPrivactBTClicked()
    {
        UIPopPrivacy.Instance.Show(true);
    }

    //----------------------------------------------------------
    public void OnSetHeadFrameBTClicked()
    {
        // Without a manual pick there is nothing to equip. The button is only visible when a pick
        // exists.
        if (this.manual_preview_frame_idx < 0)
        {
            return;
        }
        //----------------------------------------------------------
        var data = HeadFrames.Instance.datas[this.manual_preview_frame_idx];
        Player.Instance.StartSetHeadFrame(data.id);
    }
}
