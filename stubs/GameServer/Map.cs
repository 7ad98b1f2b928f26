// Stand-in for the game's server: the places, the treasure boxes and today's box prizes.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    [Route("api/gettenants")]
    JsonObject GetTenants(Request req)
    {
        return Ok(Copy(Seed["tenants"]));
    }

    [Route("api/getchestlist")]
    JsonObject GetChestList(Request req)
    {
        return Ok(Public(Arr(Seed, "boxes")));
    }

    /// <summary>Metres between two points (haversine).</summary>
    static double Distance(double lat1, double lng1, double lat2, double lng2)
    {
        double r = Math.PI / 180, a = Math.Sin((lat2 - lat1) * r / 2), b = Math.Sin((lng2 - lng1) * r / 2);
        return 2 * 6378137 * Math.Asin(Math.Sqrt(a * a + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * b * b));
    }

    /// <summary>
    /// Opens a box for coins (type 1) or its key (type 2) within its distance and the player's
    /// daily count: the prizes go into the bag, the box is gone, and the feed tells of the win.
    /// </summary>
    [Route("api/openbox_v2")]
    JsonObject OpenBox(Request req)
    {
        var a = Account(req.UserId);
        var box = Arr(Seed, "boxes").FirstOrDefault(b => (int)b["Id"] == req.Int("id"))?.AsObject();
        if (a == null) return Fail(1002, "用户不存在");
        if (box == null) return Fail(1019, "宝箱已被打开");
        if (Distance((double)box["Latitude"], (double)box["Longitude"], req.Num("latitude"), req.Num("longitude")) > (int)box["OpenDistance"] + req.Num("accuracy"))
            return Fail(1020, "你距离宝箱太远");
        var opened = Arr(a, "OpenedInfo").First(o => (int)o["tct_value"] == (int)box["Level"]);
        if ((int)opened["already_count"] >= (int)opened["tct_limitcount"]) return Fail(1021, "你今日的" + box["Level"] + "级宝箱开启次数已用完");
        if (req.Int("type") == 2)
        {
            var key = Arr(a, "_bag").Select(n => n.AsObject()).FirstOrDefault(e => (int)e["pmk_type"] == 4 && (int)e["key_Id"] == (int)box["key_Id"]);
            if (key == null) return Fail(1022, "你没有打开该宝箱的钥匙");
            TakeItem(a, key, 1);
        }
        else
        {
            if ((int)a["RewardPoints"] < (int)box["Usepoints"]) return Fail(1023, "金币不足");
            a["RewardPoints"] = (int)a["RewardPoints"] - (int)box["Usepoints"];
        }
        opened["already_count"] = (int)opened["already_count"] + 1;
        Arr(Seed, "boxes").Remove(box);
        var prizes = new JsonArray();
        foreach (var p in Arr(box, "_prizes"))
        {
            AddItem(a, (int)p["aboutid"], (int)p["count"]);
            var def = Arr(Seed, "item_defs").First(d => (int)d["pmk_aboutid"] == (int)p["aboutid"]);
            prizes.Add(new JsonObject { ["pac_name"] = def["pmk_name"].ToString(), ["pac_amount"] = (int)p["count"], ["pac_picture"] = def["pmk_pic"].ToString() });
            Arr(Seed, "messages").Add(new JsonObject { ["id"] = NextId("message"), ["an_userid"] = (int)a["Id"], ["an_usernick"] = a["UserName"].ToString(), ["an_prizename"] = def["pmk_name"].ToString(), ["an_notice_info"] = "", ["an_prize_type"] = def["pmk_type"].ToString(), ["ar_prize_counts"] = (int)p["count"] });
        }
        return Ok(prizes);
    }

    [Route("api/dailyboxprize")]
    JsonObject DailyBoxPrize(Request req)
    {
        return Ok(Copy(Seed["daily_box_prizes"]));
    }
}
