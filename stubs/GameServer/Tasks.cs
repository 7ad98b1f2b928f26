// Stand-in for the game's server: story tasks, their chapters and chapter events.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    /// <summary>The player's run of a task: _tasks[tid] = {joining, start_date, completed, failed, done: [chapter ids], event: index in the chapter}.</summary>
    JsonObject Progress(JsonObject a, JsonNode task)
    {
        var all = (a["_tasks"] ??= new JsonObject()).AsObject();
        return (all[task["id"].ToString()] ??= new JsonObject { ["joining"] = 0, ["start_date"] = "", ["completed"] = 0, ["failed"] = 0, ["done"] = new JsonArray(), ["event"] = 0 }).AsObject();
    }

    /// <summary>A task as the game reads it: the seed's task with this player's run.</summary>
    JsonObject TaskFor(JsonObject a, JsonNode task)
    {
        var p = Progress(a, task);
        var t = Public(task);
        t["joining"] = (int)p["joining"];
        t["start_date"] = p["start_date"].ToString();
        t["at_completedcounts"] = (int)p["completed"];
        t["at_failcounts"] = (int)p["failed"];
        var done = p["done"].AsArray().Select(n => (int)n).ToList();
        t["subtask"] = new JsonArray(task["subtask"].AsArray().Select(s =>
        {
            var o = Public(s);
            o["joining"] = done.Contains((int)s["id"]) ? 1 : 0;
            return (JsonNode)o;
        }).ToArray());
        return t;
    }

    [Route("api/gettasklist")]
    JsonObject GetTaskList(Request req)
    {
        var a = Account(req.UserId);
        return a == null ? Fail(1002, "用户不存在") : Ok(new JsonArray(Arr(Seed, "tasks").Select(t => (JsonNode)TaskFor(a, t)).ToArray()));
    }

    /// <summary>Starts (or starts again) a run of the task; a run left past its time limit counts as failed.</summary>
    [Route("api/jointask")]
    JsonObject JoinTask(Request req)
    {
        var a = Account(req.UserId);
        var task = Arr(Seed, "tasks").FirstOrDefault(t => (int)t["id"] == req.Int("tid"));
        if (a == null || task == null) return Fail(1027, "剧本不存在");
        var p = Progress(a, task);
        int hours = (int)task["at_hours"];
        if ((int)p["joining"] == 1 && hours > 0 && p["done"].AsArray().Count < task["subtask"].AsArray().Count
            && DateTime.Parse(p["start_date"].ToString()).AddMinutes(hours) < DateTime.Now)
            p["failed"] = (int)p["failed"] + 1;
        p["joining"] = 1;
        p["start_date"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
        p["done"] = new JsonArray();
        p["event"] = 0;
        return Ok(new JsonArray(TaskFor(a, task)));
    }

    /// <summary>The chapter with that id, its task and the player's run.</summary>
    (JsonObject task, JsonObject sub, JsonObject progress) Chapter(JsonObject a, int tsid)
    {
        var task = Arr(Seed, "tasks").FirstOrDefault(t => t["subtask"].AsArray().Any(s => (int)s["id"] == tsid))?.AsObject();
        return task == null ? default : (task, task["subtask"].AsArray().First(s => (int)s["id"] == tsid).AsObject(), Progress(a, task));
    }

    static JsonObject ChapterEvent(JsonObject sub, int index)
    {
        var e = Public(sub["_events"][index]);
        e["ae_atsid"] = (int)sub["id"];
        return e;
    }

    /// <summary>The current chapter's next event, for a player at its place.</summary>
    [Route("api/artaskevent_v2")]
    JsonObject GetChapterEvent(Request req)
    {
        var a = Account(req.UserId);
        var (task, sub, p) = a == null ? default : Chapter(a, req.Int("tsid"));
        if (sub == null || (int)p["joining"] != 1) return Fail(1028, "剧本章节不存在");
        var shop = Arr(Seed, "tenants").First(t => (int)t["tenant_Id"] == (int)sub["ats_pstoreid"]);
        if (Distance((double)shop["Latitude"], (double)shop["Longitude"], req.Num("latitude"), req.Num("longitude")) > (int)sub["ats_distance"] + req.Num("accuracy"))
            return Fail(1029, "你还没有到达剧本目标");
        return Ok(new JsonArray(ChapterEvent(sub, (int)p["event"])));
    }

    /// <summary>
    /// Judges the chapter event as a normal event is judged, then moves on: msg "1" with the next
    /// event in others, "2" when the chapter is done, "0" when the story is done (its prizes in
    /// extend2); the task in extend1.
    /// </summary>
    [Route("api/artaskeventcompleted_v2")]
    JsonObject FinishChapterEvent(Request req)
    {
        var a = Account(req.UserId);
        var (task, sub, p) = a == null ? default : Chapter(a, req.Int("tsid"));
        if (sub == null || (int)p["joining"] != 1) return Fail(1028, "剧本章节不存在");
        var def = sub["_events"].AsArray().FirstOrDefault(e => (int)e["id"] == req.Int("eid"))?.AsObject();
        if (def == null) return Fail(1024, "事件不存在");
        var (options, win) = Judge(def, req.Str("answer"));
        var reply = Ok(options);
        reply["model"] = win ? Copy(def["prize"]) : new JsonArray();
        if (win) foreach (var it in Arr(def, "_prize_items")) AddItem(a, (int)it["aboutid"], (int)it["count"]);
        int next = (int)p["event"] + 1;
        if (next < sub["_events"].AsArray().Count)
        {
            p["event"] = next;
            reply["msg"] = "1";
            reply["others"] = new JsonArray(ChapterEvent(sub, next));
            return reply;
        }
        p["event"] = 0;
        p["done"].AsArray().Add((int)sub["id"]);
        if ((bool)sub["ats_lastchapter"])
        {
            p["completed"] = (int)p["completed"] + 1;
            foreach (var it in Arr(task, "_finish_prize_items")) AddItem(a, (int)it["aboutid"], (int)it["count"]);
            reply["msg"] = "0";
            reply["extend2"] = Copy(task["_finish_prize"]);
        }
        else reply["msg"] = "2";
        reply["extend1"] = new JsonArray(TaskFor(a, task));
        return reply;
    }
}
