// Stand-in for the game's server: the exchange activity, invite codes and the mini-program list.
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    /// <summary>The activities, each recipe with how often this player has used it.</summary>
    [Route("api/getexchangeactivitydata")]
    JsonObject GetExchangeActivityData(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        var used = (a["_exchange_used"] ??= new JsonObject()).AsObject();
        var data = Copy(Seed["exchange_activities"]).AsArray();
        foreach (var r in data.SelectMany(act => act["exchange"].AsArray())) r["already_count"] = (int?)used[r["id"].ToString()] ?? 0;
        return Ok(data);
    }

    /// <summary>Pays the recipe's cost from the bag and adds its reward, within its limit.</summary>
    [Route("api/doexchangeactivity")]
    JsonObject DoExchangeActivity(Request req)
    {
        var a = Account(req.UserId);
        var r = Arr(Seed, "exchange_activities").SelectMany(act => act["exchange"].AsArray()).FirstOrDefault(n => (int)n["id"] == req.Int("peid"));
        if (a == null || r == null) return Fail(1008, "兑换活动不存在");
        var used = (a["_exchange_used"] ??= new JsonObject()).AsObject();
        int done = (int?)used[r["id"].ToString()] ?? 0;
        if (done >= (int)r["afc_groupcount"]) return Fail(1009, "你已用光可兑换次数");
        var cost = Arr(a, "_bag").Select(n => n.AsObject()).FirstOrDefault(e => (int)e["pmk_aboutid"] == (int)r["af_id"] && (int)e["pmk_type"] == (int)r["af_type"]);
        if (cost == null || !TakeItem(a, cost, (int)r["af_count"])) return Fail(1006, "消耗道具数量不足");
        AddItem(a, (int)r["gaf_id"], (int)r["gaf_count"]);
        used[r["id"].ToString()] = done + 1;
        return Ok();
    }

    static JsonObject InviteRecord(JsonObject a)
    {
        return new JsonObject
        {
            ["id"] = a["Id"].GetValue<int>(),
            ["pm_user_invitationcode"] = a["_invitation_code"]?.ToString() ?? "",
            ["pm_recommend_uid"] = (int?)a["_recommend_uid"] ?? 0,
            ["pm_recommend_name"] = a["_recommend_name"]?.ToString() ?? "",
        };
    }

    [Route("api/getrecommenduserid")]
    JsonObject GetRecommendUserId(Request req)
    {
        var a = Account(req.UserId);
        return a == null ? Fail(1002, "用户不存在") : Ok(new JsonArray(InviteRecord(a)));
    }

    /// <summary>Binds the friend whose code this is; the new player gets the invite prizes.</summary>
    [Route("api/bindrecommenduserid")]
    JsonObject BindRecommendUserId(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        string code = req.Str("invitationcode");
        if (code == a["_invitation_code"]?.ToString()) return Fail(1010, "你不能绑定自己邀请码");
        if (a["_recommend_uid"] != null) return Fail(1011, "你已绑定过好友的邀请码");
        var friend = Arr(Seed, "accounts").Select(n => n.AsObject()).FirstOrDefault(f => f["_invitation_code"]?.ToString() == code);
        if (friend == null) return Fail(1012, "邀请码不存在");
        a["_recommend_uid"] = (int)friend["Id"];
        a["_recommend_name"] = friend["UserName"].ToString();
        friend["_invites_unclaimed"] = ((int?)friend["_invites_unclaimed"] ?? 0) + 1;
        var prizes = Arr(Seed, "invite_prizes");
        foreach (var p in prizes) AddItem(a, (int)p["_aboutid"], (int)p["atp_counts"]);
        return Ok(Public(prizes));
    }

    /// <summary>The inviter's points for each friend who bound their code since the last claim.</summary>
    [Route("api/getinviteprize")]
    JsonObject GetInvitePrize(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        int n = (int?)a["_invites_unclaimed"] ?? 0;
        if (n == 0) return Ok(new JsonArray(new JsonObject { ["notice"] = "暂无可领取的邀请奖励" }));
        int points = n * (int)Seed["invite_prize_points"];
        a["RewardPoints"] = (int)a["RewardPoints"] + points;
        a["_invites_unclaimed"] = 0;
        return Ok(new JsonArray(new JsonObject { ["notice"] = "你邀请了" + n + "位好友，获得" + points + "金币" }));
    }

    [Route("api/getminprograms")]
    JsonObject GetMinPrograms(Request req)
    {
        return Ok(Copy(Seed["mini_programs"]));
    }
}
