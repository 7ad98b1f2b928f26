// Stand-in for the game's server: the player's nickname, head frame, avatar and the debug gold.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    /// <summary>Uploaded pictures, by their path under this server.</summary>
    readonly ConcurrentDictionary<string, byte[]> uploads = new ConcurrentDictionary<string, byte[]>();

    [Route("api/updatename")]
    JsonObject UpdateName(Request req)
    {
        var a = Account(req.UserId);
        string name = req.Str("nickname").Trim();
        if (a == null) return Fail(1002, "用户不存在");
        if (name.Length == 0 || name.Length > 12) return Fail(1013, "昵称需为1到12个字");
        a["UserName"] = name;
        return Ok();
    }

    [Route("api/getheadframes")]
    JsonObject GetHeadFrames(Request req)
    {
        return Ok(Copy(Seed["head_frames"]));
    }

    [Route("api/choiceheadframe")]
    JsonObject ChoiceHeadFrame(Request req)
    {
        var a = Account(req.UserId);
        int id = req.Int("apfid");
        if (a == null) return Fail(1002, "用户不存在");
        if (!Arr(Seed, "head_frames").Any(f => (int)f["id"] == id)) return Fail(1014, "头像框不存在");
        a["Pictureframeid"] = id;
        return Ok();
    }

    [Route("api/debug/addgold")]
    JsonObject DebugAddGold(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        a["RewardPoints"] = (int)a["RewardPoints"] + 1000;
        return Ok();
    }

    /// <summary>Keeps the PNG (sent in base64) as the account's icon and answers its address on this server.</summary>
    [Route("api/uploadheadicon")]
    JsonObject UploadHeadIcon(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        byte[] png;
        try { png = Convert.FromBase64String(req.Str("pic")); }
        catch (FormatException) { return Fail(1015, "图片数据错误"); }
        if (png.Length < 8 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') return Fail(1015, "图片数据错误");
        string path = "upload/avatar_" + a["Id"] + "_" + NextId("upload") + ".png";
        uploads[path] = png;
        a["IconUrl"] = BaseUrl + path;
        return Ok(new JsonObject { ["ariconUrl"] = BaseUrl + path });
    }
}
