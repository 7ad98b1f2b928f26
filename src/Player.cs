/*
 * Holds the signed-in player's profile in memory and a few login records in persistent storage.
 * FillDataFromJson copies a server JSON object into the profile fields; UpdatePlayerData later
 * refreshes most of them through GetUserInfo. The nickname and head frame requests change one
 * field locally once the server accepts them. The refresh and both change requests raise a
 * PlayerDataChangedParam event on success. CheckGuest gates requests that need a real account, and
 * ReSet clears the in-memory fields but not the stored login records.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class LoginParamSource
{
    public static int None = -1;
    public static int WeiXin = 0;
    public static int ALiPay = 1;
    public static int Guest = 2;
    public static int Test = 3;
    public static int Apple = 4; //苹果登录
}

public class OpenBoxData
{
    //已开箱信息
    public int tct_value;           //开箱数量，储存key
    public string tct_name;
    public int tct_limitcount;
    public int already_count;       //已开启数量
    public string tct_icon;         //开箱时显示的图标
    public string tct_icon_hud;     //开箱后获取物品时的图标（HUD层显示）
}

public class PlayerDataChangedParam : DataChangedParam
{
}

public class Player : DataManager<Player, PlayerDataChangedParam>
{
    //其他数据

    public MiniProgData Minprogram;

    //缓存的登录信息 手机号登录

    public string PhoneLoginRecord_Num
    {
        // No backing field: each get reads PlayerPrefs and each set writes to it, so ReSet does
        // not affect this value.
        get { return PlayerPrefs.GetString("PhoneLoginRecord_Num", string.Empty); }
        set { PlayerPrefs.SetString("PhoneLoginRecord_Num", value); }
    }

    public string PhoneLoginRecord_Token
    {
        // Unlike the phone number, the token goes through SaveGameHelper rather than PlayerPrefs.
        get { return SaveGameHelper.Load<string>("PhoneLoginRecord_Token", string.Empty); }
        set { SaveGameHelper.Save<string>("PhoneLoginRecord_Token", value); }
    }

    //缓存的登录信息 苹果登录
    public string AppleLoginRecord_AppleUserID
    {
        get { return PlayerPrefs.GetString("AppleLoginRecord_AppleUserID", string.Empty); }
        set { PlayerPrefs.SetString("AppleLoginRecord_AppleUserID", value); }
    }

    //登录记录苹果Email
    public string CacheAppleUserEmail(string AppleUserID, string AppleUserEmail)
    {
        // Records are keyed by the hash of the Apple user id, so a null id throws a
        // NullReferenceException here.
        var key = AppleUserID.GetHashCode();

        // With no email given, the value stored earlier for this user is returned, or an empty
        // string if none was stored; a given email is stored and returned as is. Example: a first
        // call with an address stores it, and a later call with an empty string returns that
        // address.
        if (string.IsNullOrEmpty(AppleUserEmail))
        {
            AppleUserEmail = PlayerPrefs.GetString("AppleLoginRecord_AppleUserEmail" + key, string.Empty);
        }
        else
        {
            PlayerPrefs.SetString("AppleLoginRecord_AppleUserEmail" + key, AppleUserEmail);
        }

        return AppleUserEmail;
    }

    //登录记录苹果Name
    public string CacheAppleUserName(string AppleUserID, string AppleUserName)
    {
        // Same store-or-recall rule as CacheAppleUserEmail, under its own key prefix.
        var key = AppleUserID.GetHashCode();

        if (string.IsNullOrEmpty(AppleUserName))
        {
            AppleUserName = PlayerPrefs.GetString("AppleLoginRecord_AppleUserName" + key, string.Empty);
        }
        else
        {
            PlayerPrefs.SetString("AppleLoginRecord_AppleUserName" + key, AppleUserName);
        }

        return AppleUserName;
    }

    //存储缓存的用户数据

    public PlayerType PlayerType { get; set; }

    public int user_id { get; set; }

    public string phone { get; set; }

    public string icon_url { get; set; }

    public string nick_name { get; set; }

    public int RewardPoints { get; set; }

    public int DiamondPoints { get; set; }

    /// <summary>
    /// Keyed by tct_value and replaced by a new dictionary on every FillDataFromJson.
    /// </summary>
    public Dictionary<int, OpenBoxData> OpenedInfo { get; set; }

    public int SealAccount { get; set; }

    public int Pictureframeid { get; set; }

    //添加苹果登录和手机登录获取的openid和token
    public string openid { get; set; }
    public string phonetoken { get; set; }
    
    protected override void Awake()
    {
        base.Awake();

        ReSet();
    }

    public void ClearPhoneLoginRecord()
    {
        // Writes empty strings over the stored values instead of deleting the keys.
        PhoneLoginRecord_Num = string.Empty;

        PhoneLoginRecord_Token = string.Empty;
    }

    public void ClearAppleLoginRecord()
    {
        AppleLoginRecord_AppleUserID = string.Empty;
    }

    public void ReSet()
    {
        // Clears only the in-memory profile; the phone and Apple login records stay in storage
        // until ClearPhoneLoginRecord or ClearAppleLoginRecord runs.
        PlayerType = PlayerType.None;
        user_id = 0;
        phone = string.Empty;
        icon_url = string.Empty;
        nick_name = string.Empty;
        RewardPoints = 0;
        DiamondPoints = 0;
        OpenedInfo = new Dictionary<int, OpenBoxData>();
        SealAccount = 0;
        Minprogram = null;
        // -1 means no frame chosen. FillDataFromJson falls back to the same value when the field
        // is absent.
        Pictureframeid = -1;
        openid = string.Empty;
        phonetoken = string.Empty;
    }

    public void FillDataFromJson(JsonData data, bool Id_UserPhone, bool SealAccount)
    {
        // GetUserInfo passes false for both flags, so a refresh keeps user_id, phone, SealAccount
        // and Minprogram from the previous fill.
        if (Id_UserPhone)
        {
            user_id = data["Id"].AsInt();
            phone = data["UserPhone"].AsString();
        }

        nick_name = data["UserName"].AsString();
        icon_url = data["IconUrl"].AsString();
        RewardPoints = data["RewardPoints"].AsInt();
        DiamondPoints = data["DiamondBalance"].AsInt();

        var openedinfoarr = data.TryChildStr2Array("OpenedInfo");

        OpenedInfo = new Dictionary<int, OpenBoxData>();

        // Entries sharing a tct_value overwrite each other, so the last one in the array wins.
        openedinfoarr.ForEach(childjsd =>
        {
            var obd = new OpenBoxData();
            obd.tct_value = childjsd["tct_value"].AsInt();
            obd.tct_name = childjsd["tct_name"].AsString();
            obd.tct_limitcount = childjsd["tct_limitcount"].AsInt();
            obd.already_count = childjsd["already_count"].AsInt();
            obd.tct_icon = childjsd.GetString("tct_icon", string.Empty);
            obd.tct_icon_hud = childjsd.GetString("tct_icon_hud", string.Empty);
            OpenedInfo[obd.tct_value] = obd;
        });

        if (SealAccount)
        {
            this.SealAccount = data.TryInt("SealAccount");

            // Minprogram is read only when SealAccount is 1; any other value leaves the previous
            // Minprogram in place instead of clearing it.
            if (1 == this.SealAccount)
            {
                LitJson.JsonData minprogramjsd = data.TryChildStr2Object("Minprogram");

                if (null == minprogramjsd)
                {
                    Minprogram = null;
                }
                else
                {
                    var mpd = new MiniProgData();
                    mpd.id = minprogramjsd["id"].AsInt();
                    mpd.psp_type = minprogramjsd["psp_type"].AsInt();
                    mpd.psp_name = minprogramjsd["psp_name"].AsString();
                    mpd.psp_appid = minprogramjsd["psp_appid"].AsString();
                    mpd.psp_wxpath = minprogramjsd["psp_wxpath"].AsString();
                    mpd.psp_logo = minprogramjsd["psp_logo"].AsString();
                    Minprogram = mpd;
                }
            }
        }

        Pictureframeid = data.GetInt("Pictureframeid", -1);
    }

    //DEBUG 修改宝箱图标用的
    void DebugSetBoxIcon()
    {
    }

    /// <summary>
    /// 判断是不是游客，一般在调用需要权限的接口前判断是不是游客，是游客的话提示游客再调用引导输入手机号绑定
    /// </summary>
    public bool CheckGuest(bool show_tips = false)
    {
        // Only PlayerType.Guest counts as a guest; with show_tips set, the return-to-login panel
        // opens only when the LBS mode is running.
        if (PlayerType.Guest == PlayerType)
        {
            if (show_tips)
            {
                if (App.IsRunLBS())
                {
                    MonoSingleton<UIReturnLogin>.Instance.Show();
                }
                else if (App.IsRunAR())
                {
                }
            }
            return true;
        }
        return false;
    }

    Coroutine cor_update_player_data;

    public Coroutine UpdatePlayerData()
    {
        // A refresh already in flight is returned instead of starting another, so overlapping
        // callers share one request; a guest with nothing running gets null and no request.
        if (null == cor_update_player_data && !CheckGuest(false))
        {
            cor_update_player_data = StartCoroutine(GetUserInfo());
        }
        return cor_update_player_data;
    }

    System.Collections.IEnumerator GetUserInfo()
    {
        if (CheckGuest(false))
        {
            cor_update_player_data = null;
            yield break;
        }

        var api = new WaitWebAPI("GetUserInfo2020", Constants.api_getmemberdetails, true);
        api.AddField("customerId", user_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        // Cleared as soon as the reply arrives, whatever the outcome. Because this comes after the
        // first yield, it always runs after UpdatePlayerData has stored the coroutine, and the
        // next call can start a new request.
        cor_update_player_data = null;

        if (api.success)
        {
            if (1000 == api.code)
            {
                // The refresh updates the name, icon, balances, opened boxes and frame id.
                FillDataFromJson(api.data, false, false);
                UILog.Log("更新用户数据成功");

                TriggerDataChanged(new PlayerDataChangedParam());
            }
            else
            {
                UILog.Log("更新用户数据失败", api.msg, api.code);

                Message.DebugMessage("更新用户数据失败", api.msg, api.code);
            }
        }
        else
        {
            UILog.Log("更新用户数据出错", api.error);

            Message.DebugMessage("更新用户数据出错", api.error);
        }
    }

    public Coroutine StartModifyNickName(string new_nickname)
    {
        return StartCoroutine(RunModifyNickName(new_nickname));
    }

    System.Collections.IEnumerator RunModifyNickName(string new_nickname)
    {
        var api = new WaitWebAPI("UpdateNickName", Constants.api_updatename, true);
        api.AddField("uid", user_id);
        api.AddField("nickname", new_nickname);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        // The loading indicator covers only the request and is hidden before any popup.
        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (1000 == api.code)
            {
                // The local nickname is taken from the argument, not read back from the reply.
                nick_name = new_nickname;

                TriggerDataChanged(new PlayerDataChangedParam());
                UILog.Log("修改昵称成功");
                App.PopOK("修改成功");
            }
            else
            {
                UILog.Log("修改昵称失败", api.msg, api.code);
                App.PopOK(api.msg);
            }
        }
        else
        {
            UILog.Log("修改昵称出错", api.error);
            App.PopOK(api.error);
        }
    }

    public Coroutine StartSetHeadFrame(int new_head_frame_id)
    {
        return StartCoroutine(RunSetHeadFrame(new_head_frame_id));
    }

    System.Collections.IEnumerator RunSetHeadFrame(int new_head_frame_id)
    {
        var api = new WaitWebAPI("SetHeadFrame", Constants.api_choiceheadframe, true);
        api.AddField("userid", user_id);
        api.AddField("apfid", new_head_frame_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (1000 == api.code)
            {
                // Stores the requested id locally, and listeners see it through the change event
                // below.
                Pictureframeid = new_head_frame_id;

                TriggerDataChanged(new PlayerDataChangedParam());
                UILog.Log("修改头像框成功");
                App.PopTip("修改成功");
            }
            else
            {
                UILog.Log("修改头像框失败", api.msg, api.code);
                App.PopOK(api.msg);
            }
        }
        else
        {
            UILog.Log("修改头像框出错", api.error);

            App.PopOK(api.error);
        }
    }

    //DEBUG 加钱

    public Coroutine DebugAddGold()
    {
        return StartCoroutine(RunDebugAddGold());
    }

    System.Collections.IEnumerator RunDebugAddGold()
    {
        // Guests get no request and no message.
        if (CheckGuest(false))
        {
            yield break;
        }

        var api = new WaitWebAPI("DebugAddGold", Constants.api_debug_addgold, true);
        api.AddField("userid", user_id);

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);
        

        if (api.success)
        {
            // On success the balances are refreshed through UpdatePlayerData, which is started but
            // not awaited, so this coroutine ends before the new totals arrive.
            if (1000 == api.code)
            {
                UILog.Log("加钱成功");
                App.PopTip("加钱成功");

                //更新用户数据

                MonoSingleton<Player>.Instance.UpdatePlayerData();
            }
            else
            {
                UILog.Log("加钱失败", api.msg, api.code);
                App.PopTip(api.msg);
            }
        }
        else
        {
            UILog.Log("加钱出错", api.error);
            App.PopTip(api.error);
        }
    }
}
