// Stand-in for the game's server: the API token, the version check, the login and the player's details.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    [Route("api/token")]
    JsonObject Token(Request req)
    {
        var o = Reply(1000, "");
        o["token"] = Guid.NewGuid().ToString("N");
        o["expires_in"] = (int)Seed["token_expires_in"];
        return o;
    }

    /// <summary>0: up to date; 1: a newer version exists; 2: older than the oldest allowed.</summary>
    [Route("api/checkversion")]
    JsonObject CheckVersion(Request req)
    {
        var v = Seed["version"];
        var sent = Version.Parse(req.Str("versionnumber", "0.0"));
        int code = sent < Version.Parse((string)v["oldest"]) ? 2 : sent < Version.Parse((string)v["newest"]) ? 1 : 0;
        return Ok(new JsonArray(new JsonObject { ["resultcode"] = code, ["notice"] = (string)v["notice"] }));
    }

    /// <summary>Each new code gets a new account, made from the seed's new_account.</summary>
    [Route("api/login")]
    JsonObject Login(Request req)
    {
        string code = req.Str("code");
        if (code.Length == 0) return Fail(1001, "登录授权码为空");
        var logins = (Seed["logins"] ??= new JsonObject()).AsObject();
        return Ok(PlayerData(logins[code] is JsonNode id ? Account((int)id) : NewAccount(code)));
    }

    public JsonObject NewAccount(string code)
    {
        var account = Copy(Seed["new_account"]).AsObject();
        account["Id"] = NextId("account");
        account["UserName"] = "玩家" + account["Id"];
        account["_invitation_code"] = "INV" + account["Id"];
        foreach (var item in Arr(account, "_start_items").ToList()) AddItem(account, (int)item["aboutid"], (int)item["count"]);
        Arr(Seed, "accounts").Add(account);
        Seed["logins"][code] = (int)account["Id"];
        return account;
    }

    [Route("api/getmemberdetails")]
    JsonObject GetMemberDetails(Request req)
    {
        var a = Account(req.UserId);
        return a == null ? Fail(1002, "用户不存在") : Ok(PlayerData(a));
    }

    public JsonObject Account(int id)
    {
        return Arr(Seed, "accounts").Select(a => a.AsObject()).FirstOrDefault(a => (int)a["Id"] == id);
    }

    static JsonObject PlayerData(JsonObject account) { return Public(account); }
}
