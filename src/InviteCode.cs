/*
 * Manages the player's invitation-code record: their own code and, once bound, who recommended
 * them. GetInviteCode loads the record into this object's properties. CheckPopBindInviteCode asks
 * an unbound, non-guest player once for a friend's code, and StartBindInviteCode submits it, shows
 * the rewards, then reloads the record and bag. StartGetInvitePrize claims the sharing reward and
 * shows the server's notice. The record's id both marks whether it has been loaded and keys the
 * once-only prompt flag in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using LitJson;

/// <summary>
/// Maps the reward fields onto icon, name and count, so the rewards can be shown through the shared
/// prize popup.
/// </summary>
public class InvitePrize : PrizeItem
{
    public int id;                      // 物品id
    public int atp_type;                // 物品类型
    public string atp_name;             // 物品名称
    public double atp_money;            // 物品价值
    public int atp_counts;              // 物品数量
    public string atp_pic;              // 物品图标

    public string icon { get { return atp_pic; } }
    public string name { get { return atp_name; } }
    public int count { get { return atp_counts; } }
}

public class InviteCodeDataChangedParam : DataChangedParam
{
}

public class InviteCode : DataManager<InviteCode, InviteCodeDataChangedParam>
{
    /// <summary>
    /// Holds the running fetch so repeat calls share it instead of starting another request.
    /// </summary>
    private Coroutine cor_get_invite_code;


    public bool HasPopBindInviteCodeOnce
    {
        get
        {
            // The key includes the record id, so the flag is kept per record: id 57 uses
            // HasPopBindInviteCodeOnce57.
            return 1 == PlayerPrefs.GetInt("HasPopBindInviteCodeOnce" + id, 0);
        }

        set
        {
            PlayerPrefs.SetInt("HasPopBindInviteCodeOnce" + id, value ? 1 : 0);
        }
    }

    // 只要获取过一次成功过，即为true
    public bool GetInviteCodeSuccessOnce { get; private set; }
    // 是否成功获取，无论成功失败，每次重置为false
    public bool GetInviteCodeSuccess { get; private set; }

    // 推荐id-DB自动累加id
    public int id { get; set; }
    // 上传邀请码
    public string pm_user_invitationcode { get; set; }
    // 推荐人id
    public int pm_recommend_uid { get; set; }
    // 推荐人昵称
    public string pm_recommend_name { get; set; }


    protected override void Awake()
    {
        base.Awake();

        ReSet();
    }


    public void ReSet()
    {
        GetInviteCodeSuccessOnce = false;
        GetInviteCodeSuccess = false;

        id = 0;
        pm_user_invitationcode = " ";
        pm_recommend_uid = 0;
        pm_recommend_name = string.Empty;
    }


    public Coroutine GetInviteCode(bool pop_error)
    {
        // While a fetch is running, callers get that coroutine back and their pop_error is
        // ignored.
        if (cor_get_invite_code == null)
            cor_get_invite_code = StartCoroutine(RunGetInviteCode(pop_error));

        return cor_get_invite_code;
    }


    IEnumerator RunGetInviteCode(bool pop_error)
    {
        GetInviteCodeSuccess = false;

        var api = new WaitWebAPI("GetInviteCode", Constants.api_getrecommenduserid);
        api.AddField("uid", Player.Instance.user_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        // Cleared as soon as the reply arrives, before parsing, so a call made from a change
        // listener starts a new fetch.
        cor_get_invite_code = null;

        if (api.success)
        {
            if (api.code == 1000)
            {
                // Each entry overwrites the same properties, so with several entries the last one
                // wins. An empty reply leaves the old values and still raises the event.
                api.data.ForEach((childjsd) =>
                {
                    this.id = childjsd["id"].AsInt();
                    this.pm_user_invitationcode = childjsd.GetString("pm_user_invitationcode", string.Empty);
                    this.pm_recommend_uid = childjsd["pm_recommend_uid"].AsInt();
                    this.pm_recommend_name = childjsd.GetString("pm_recommend_name", string.Empty);
                });

                UILog.Log("获取邀请码数据成功", api.data.Count);
                GetInviteCodeSuccessOnce = true;
                GetInviteCodeSuccess = true;

                TriggerDataChanged(new InviteCodeDataChangedParam());
            }
            else
            {
                UILog.Log("获取邀请码数据失败", api.msg, api.code);
                GetInviteCodeSuccessOnce = true;
                GetInviteCodeSuccess = true;
            }
        }
        else
        {
            UILog.Log("获取邀请码数据出错", api.error);

            if (pop_error)
                App.PopOK("获取邀请码数据出错：" + api.error);
        }
    }


    void FillDebugData(bool binded)
    {
    }


    public void CheckPopBindInviteCode()
    {
        // Guests are never prompted.
        if (Player.Instance.CheckGuest(false))
            return;

        // An id of 0 means the record has not been loaded yet, as set by ReSet.
        if (id == 0)
            return;

        // A positive recommender uid means a code is already bound.
        if (pm_recommend_uid > 0)
            return;

        if (HasPopBindInviteCodeOnce)
            return;

        // Marked before the popup opens, so closing it or entering nothing still counts; the
        // player is not asked again for this record.
        HasPopBindInviteCodeOnce = true;

        UIPopInput.Instance.Show("绑定好友的邀请码？", string.Empty, (string invite_code) =>
        {
            if (!string.IsNullOrEmpty(invite_code))
            {
                StartBindInviteCode(invite_code);
            }
        });
    }


    public Coroutine StartBindInviteCode(string invite_code)
    {
        return StartCoroutine(RunBindInviteCode(invite_code));
    }


    IEnumerator RunBindInviteCode(string invite_code)
    {
        var api = new WaitWebAPI("BindInviteCode", Constants.api_bindrecommenduserid);
        api.AddField("uid", Player.Instance.user_id);
        api.AddField("invitationcode", invite_code);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);

        yield return api.Start();

        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (api.code == 1000)
            {
                List<InvitePrize> prize = new List<InvitePrize>();
                api.data.ForEach((childjsd) =>
                {
                    InvitePrize p = new InvitePrize();

                    p.id = childjsd["id"].AsInt();
                    p.atp_type = childjsd["atp_type"].AsInt();
                    p.atp_name = childjsd["atp_name"].AsString();
                    p.atp_money = childjsd["atp_money"].AsDouble();
                    // The count goes through AsDouble and an int cast, so a fractional value is
                    // truncated: 2.9 becomes 2.
                    p.atp_counts = (int)childjsd["atp_counts"].AsDouble();
                    p.atp_pic = childjsd["atp_pic"].AsString();

                    prize.Add(p);
                });

                UILog.Log("绑定邀请码成功");

                if (prize.Count == 0)
                {
                    App.PopOK("绑定成功");
                }   // 应该是没有这种情况
                else
                {
                    // ConvertAll only retypes the list to PrizeItem; each element is the same
                    // object.
                    UIPopPrize.Instance.ShowPrize("绑定成功，获得以下奖励：", prize.ConvertAll<PrizeItem>((p) => { return p;  }));
                }

                // Reloading the record picks up the new recommender so CheckPopBindInviteCode
                // stops prompting, and the bag refresh shows the rewards.
                GetInviteCode(false);
                Bag.Instance.RefreshBag();
            }
            else
            {
                UILog.Log("绑定邀请码失败", api.msg, api.code);
                App.PopOK(api.msg);
            }
        }
        else
        {
            UILog.Log("绑定邀请码出错", api.error);
            App.PopOK(api.error);
        }
    }


    public Coroutine StartGetInvitePrize()
    {
        return StartCoroutine(RunGetInvitePrize());
    }


    IEnumerator RunGetInvitePrize()
    {
        var api = new WaitWebAPI("GetInvitePrize", Constants.api_getinviteprize);
        api.AddField("uid", Player.Instance.user_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);

        yield return api.Start();

        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (api.code == 1000)
            {
                string msg = string.Empty;
                // Only the first data entry is read. Its notice text, empty if absent, is what the
                // popup shows.
                JsonData child = api.data[0];
                {
                    msg = child.GetString("notice", string.Empty);
                }

                UILog.Log("领取分享邀请码奖励成功");

                App.PopOK(msg);
                Player.Instance.UpdatePlayerData();
            }
            else
            {
                UILog.Log("领取分享邀请码奖励失败", api.msg, api.code);
                App.PopOK(api.msg);
            }
        }
        else
        {
            UILog.Log("领取分享邀请码奖励出错", api.error);
            App.PopOK(api.error);
        }
    }
}
