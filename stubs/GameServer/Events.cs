// Stand-in for the game's server: random and activity events and their outcome.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    readonly Random dice = new Random();

    [Route("api/geteventinterval")]
    JsonObject GetEventInterval(Request req)
    {
        return Ok(new JsonObject { ["value"] = (int)Seed["event_interval"] });
    }

    /// <summary>An event as the game reads it, with the player's joining.</summary>
    JsonObject EventFor(JsonObject a, JsonNode def)
    {
        var e = Public(def);
        e["joining"] = (int?)a["_events"]?[def["id"].ToString()] ?? 0;
        return e;
    }

    [Route("api/geteventlist")]
    JsonObject GetEventList(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        var mine = (a["_events"] ??= new JsonObject()).AsObject();
        return Ok(new JsonArray(Arr(Seed, "events").Where(d => mine.ContainsKey(d["id"].ToString())).Select(d => (JsonNode)EventFor(a, d)).ToArray()));
    }

    /// <summary>The events whose place is within reach of the point sent that this player has not met yet.</summary>
    [Route("api/checktriggerevent_v2")]
    JsonObject CheckTriggerEvent(Request req)
    {
        var a = Account(req.UserId);
        if (a == null) return Fail(1002, "用户不存在");
        var mine = (a["_events"] ??= new JsonObject()).AsObject();
        var met = Arr(Seed, "events").Where(d => !mine.ContainsKey(d["id"].ToString())
            && Distance((double)d["_lat"], (double)d["_lng"], req.Num("latitude"), req.Num("longitude")) <= (int)d["_radius"]).ToList();
        met.ForEach(d => mine[d["id"].ToString()] = 0);
        return Ok(new JsonArray(met.Select(d => (JsonNode)EventFor(a, d)).ToArray()));
    }

    /// <summary>Judges the player's answer; the prizes are given only to a winner.</summary>
    [Route("api/finishevent_v2")]
    JsonObject FinishEvent(Request req)
    {
        var a = Account(req.UserId);
        var def = Arr(Seed, "events").FirstOrDefault(d => (int)d["id"] == req.Int("eid"))?.AsObject();
        if (a == null || def == null) return Fail(1024, "事件不存在");
        var mine = (a["_events"] ??= new JsonObject()).AsObject();
        if (((int?)mine[def["id"].ToString()] ?? 0) == 1) return Fail(1025, "你已完成该事件");
        var (options, win) = Judge(def, req.Str("answer"), req);
        if (options == null) return Fail(1026, "你还没有到达活动地点");
        mine[def["id"].ToString()] = 1;
        var prizes = new JsonArray();
        if (win)
        {
            foreach (var p in Arr(def, "_prize_items")) AddItem(a, (int)p["aboutid"], (int)p["count"]);
            prizes = Copy(def["prize"]).AsArray();
        }
        var reply = Ok(options);
        reply["model"] = prizes;
        return reply;
    }

    /// <summary>
    /// The server's side of an event's game: _sys in the seed fixes it, else it is thrown. Choice
    /// compares the answer with _right ("-1": no wrong answer); the dice, rock-paper-scissors and
    /// big-or-small games are won against the system's throw; an activity is done at its place
    /// (no options when the player is not there).
    /// </summary>
    (JsonObject options, bool win) Judge(JsonObject def, string answer, Request at = null)
    {
        int[] sys = def["_sys"] is JsonArray fixedSys ? fixedSys.Select(n => (int)n).ToArray() : new[] { dice.Next(1, 7), dice.Next(1, 7), dice.Next(1, 7) };
        int you = answer.Length > 0 ? int.Parse(answer) : -1;
        var options = new JsonObject { ["aeq_option1"] = "", ["aeq_option2"] = "", ["aeq_option3"] = "" };
        switch ((int)def["ae_type"])
        {
            case 0:
                var target = Arr(Seed, "tenants").First(t => (int)t["tenant_Id"] == (int)def["question"][0]["aeq_sid"]);
                bool there = Distance((double)target["Latitude"], (double)target["Longitude"], at.Num("latitude"), at.Num("longitude")) <= (int)def["ae_distance"] + at.Num("accuracy");
                return (there ? options : null, there);
            case 2:
                options["aeq_option1"] = (sys[0] % 3).ToString();
                return (options, (you + 1) % 3 == sys[0] % 3);
            case 3:
                options["aeq_option1"] = sys[0].ToString();
                options["aeq_option2"] = sys[1].ToString();
                options["aeq_option3"] = sys[2].ToString();
                return (options, (sys.Take(3).Sum() > 9 ? 1 : 0) == you);
            case 4:
                options["aeq_option1"] = sys[0].ToString();
                return (options, you > sys[0]);
            default:
                options["aeq_option1"] = def["_right"].ToString();
                return (options, def["_right"].ToString() == "-1" || def["_right"].ToString() == answer);
        }
    }
}
