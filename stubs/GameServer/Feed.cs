// Stand-in for the game's server: feedback chat, announcements, advertisements (the photo frames), the message feed and gift codes.
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    /// <summary>The player's conversation after maxid, newest first, as the game reads it.</summary>
    JsonObject FeedBackAfter(JsonObject a, int maxid)
    {
        return Ok(new JsonArray(Arr(a, "_feedback").Where(f => (int)f["id"] > maxid).Reverse().Select(Copy).ToArray()));
    }

    [Route("api/getfeedback")]
    JsonObject GetFeedBack(Request req)
    {
        var a = Account(req.UserId);
        return a == null ? Fail(1002, "用户不存在") : FeedBackAfter(a, req.Int("maxid"));
    }

    /// <summary>Keeps the player's message; support answers it at once.</summary>
    [Route("api/addfeedback")]
    JsonObject AddFeedBack(Request req)
    {
        var a = Account(req.UserId);
        string info = req.Str("info").Trim();
        if (a == null) return Fail(1002, "用户不存在");
        if (info.Length == 0) return Fail(1016, "反馈内容为空");
        var fb = Arr(a, "_feedback");
        fb.Add(new JsonObject { ["id"] = NextId("feedback"), ["pf_info"] = info, ["pf_type"] = 0 });
        fb.Add(new JsonObject { ["id"] = NextId("feedback"), ["pf_info"] = (string)Seed["feedback_reply"], ["pf_type"] = 1 });
        return FeedBackAfter(a, req.Int("maxid"));
    }

    [Route("api/getannouncement")]
    JsonObject GetAnnouncement(Request req)
    {
        return Ok(Copy(Seed["announcements"]));
    }

    /// <summary>The advertisements shown at one place of the game (loc), such as the photo frames.</summary>
    [Route("api/getadvertisement")]
    JsonObject GetAdvertisement(Request req)
    {
        return Ok(new JsonArray(Arr(Seed, "advertisements").Where(a => (string)a["loc"] == req.Str("loc")).Select(Copy).ToArray()));
    }

    /// <summary>The feed's messages after maxid, newest first.</summary>
    [Route("api/updatemsg")]
    JsonObject UpdateMsg(Request req)
    {
        long maxid = long.TryParse(req.Str("maxid"), out long m) ? m : 0;
        return Ok(new JsonArray(Arr(Seed, "messages").Where(n => (int)n["id"] > maxid).OrderByDescending(n => (int)n["id"]).Select(Copy).ToArray()));
    }

    /// <summary>A gift code gives its prizes into the bag, once per player.</summary>
    [Route("api/giftpackageexchange")]
    JsonObject GiftPackageExchange(Request req)
    {
        var a = Account(req.UserId);
        string code = req.Str("code").Trim();
        if (a == null) return Fail(1002, "用户不存在");
        if (!(Seed["gift_codes"][code] is JsonArray items)) return Fail(1017, "兑换码无效");
        var used = Arr(a, "_gift_codes");
        if (used.Any(c => c.ToString() == code)) return Fail(1018, "该兑换码已使用");
        used.Add(code);
        var prizes = new JsonArray();
        foreach (var it in items)
        {
            AddItem(a, (int)it["aboutid"], (int)it["count"]);
            var def = Arr(Seed, "item_defs").First(d => (int)d["pmk_aboutid"] == (int)it["aboutid"]);
            prizes.Add(new JsonObject { ["pac_name"] = def["pmk_name"].ToString(), ["pac_amount"] = (int)it["count"], ["pac_picture"] = def["pmk_pic"].ToString() });
        }
        return Ok(prizes);
    }
}
