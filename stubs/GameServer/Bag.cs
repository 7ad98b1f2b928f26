// Stand-in for the game's server: the bag, its groups and the crafting formulas.
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    /// <summary>What the game reads of an object: every field but the server's own (named "_...").</summary>
    static JsonObject Public(JsonNode n)
    {
        var o = new JsonObject();
        foreach (var kv in n.AsObject().Where(kv => !kv.Key.StartsWith("_"))) o[kv.Key] = Copy(kv.Value);
        return o;
    }

    static JsonArray Public(JsonArray a) { return new JsonArray(a.Select(n => (JsonNode)Public(n)).ToArray()); }

    /// <summary>Adds count of the item with that aboutid (seed item_defs) to the account's bag.</summary>
    public void AddItem(JsonObject account, int aboutid, int count)
    {
        var bag = Arr(account, "_bag");
        var entry = bag.Select(n => n.AsObject()).FirstOrDefault(e => (int)e["pmk_aboutid"] == aboutid);
        if (entry != null)
        {
            entry["pmk_counts"] = (int)entry["pmk_counts"] + count;
            return;
        }
        var def = Arr(Seed, "item_defs").First(d => (int)d["pmk_aboutid"] == aboutid);
        entry = Copy(def).AsObject();
        entry["id"] = NextId("bagitem");
        entry["pmk_counts"] = count;
        bag.Add(entry);
    }

    /// <summary>Takes count of a bag entry away; false when there are fewer.</summary>
    static bool TakeItem(JsonObject account, JsonObject entry, int count)
    {
        int have = (int)entry["pmk_counts"];
        if (count <= 0 || count > have) return false;
        if (have == count) Arr(account, "_bag").Remove(entry);
        else entry["pmk_counts"] = have - count;
        return true;
    }

    static JsonObject BagEntry(JsonObject account, int id)
    {
        return Arr(account, "_bag").Select(n => n.AsObject()).FirstOrDefault(e => (int)e["id"] == id);
    }

    [Route("api/getbagitems")]
    JsonObject GetBagItems(Request req)
    {
        var a = Account(req.UserId);
        return a == null ? Fail(1002, "用户不存在") : Ok(Public(Arr(a, "_bag")));
    }

    /// <summary>A ticket used at its merchant (the code the merchant gives): one fewer, and an order number.</summary>
    [Route("api/usebagitem")]
    JsonObject UseBagItem(Request req)
    {
        var a = Account(req.UserId);
        var e = a == null ? null : BagEntry(a, req.Int("Id"));
        if (e == null) return Fail(1003, "道具不存在");
        if ((int)e["pmk_type"] != 2) return Fail(1004, "该道具不能使用");
        if (req.Str("num").Length == 0) return Fail(1005, "请输入商家验证码");
        TakeItem(a, e, 1);
        return Ok(new JsonArray(new JsonObject { ["ordernum"] = "NO" + NextId("order") }));
    }

    [Route("api/usebagminiprogitem")]
    JsonObject UseBagMiniProgItem(Request req)
    {
        var a = Account(req.UserId);
        var e = a == null ? null : BagEntry(a, req.Int("pmkid"));
        if (e == null || (int)e["pmk_type"] != 5) return Fail(1003, "道具不存在");
        int count = req.Int("count");
        if (!TakeItem(a, e, count)) return Fail(1006, "道具数量不足");
        return Reply(1000, "兑换成功，已兑换" + count + "个" + e["pmk_name"] + "到小程序", new JsonArray());
    }

    [Route("api/sellbagitem")]
    JsonObject SellBagItem(Request req)
    {
        var a = Account(req.UserId);
        var e = a == null ? null : BagEntry(a, req.Int("Id"));
        if (e == null) return Fail(1003, "道具不存在");
        int count = req.Int("Count");
        if (!TakeItem(a, e, count)) return Fail(1006, "道具数量不足");
        int gold = count * (int)e["pmk_integral"];
        a["RewardPoints"] = (int)a["RewardPoints"] + gold;
        return Reply(1000, "出售成功，获得" + gold + "金币", new JsonArray());
    }

    [Route("api/getbagitemtypegroups")]
    JsonObject GetBagItemTypeGroups(Request req)
    {
        return Ok(Copy(Seed["bag_groups"]));
    }

    [Route("api/getbagformula")]
    JsonObject GetBagFormula(Request req)
    {
        return Ok(Public(Arr(Seed, "formulas")));
    }

    /// <summary>Spends every material of the formula and adds what it makes.</summary>
    [Route("api/usebagformula")]
    JsonObject UseBagFormula(Request req)
    {
        var a = Account(req.UserId);
        var f = Arr(Seed, "formulas").FirstOrDefault(n => (int)n["id"] == req.Int("gid"));
        if (a == null || f == null) return Fail(1007, "合成公式不存在");
        var bag = Arr(a, "_bag").Select(n => n.AsObject()).ToList();
        var needs = Arr(f.AsObject(), "sondata").Select(s => (s, e: bag.FirstOrDefault(e => (int)e["pmk_aboutid"] == (int)s["id"] && (int)e["pmk_type"] == (int)s["af_type"]))).ToList();
        if (needs.Any(n => n.e == null || (int)n.e["pmk_counts"] < (int)n.s["afcm_counts"])) return Fail(1006, "合成材料不足");
        needs.ForEach(n => TakeItem(a, n.e, (int)n.s["afcm_counts"]));
        AddItem(a, (int)f["_aboutid"], (int)f["afc_counts"]);
        return Ok();
    }
}
