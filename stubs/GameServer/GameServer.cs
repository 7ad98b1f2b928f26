// Stand-in for the game's server: an HttpListener on 127.0.0.1 that answers each call the game makes, in the shape the game reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

/// <summary>
/// State lives in memory, seeded from seed.json ("{server}" in its texts becomes this server's
/// address, so picture URLs point here). A call that changes something changes the state, so the
/// game's next refresh shows it. No key, sign or token is checked.
/// </summary>
public partial class GameServer
{
    /// <summary>The state: the seed as the calls so far changed it.</summary>
    public JsonObject Seed { get; private set; }
    public readonly string BaseUrl;
    readonly string seed_text;
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Func<Request, JsonObject>> routes = new Dictionary<string, Func<Request, JsonObject>>();
    readonly object state_lock = new object();
    static readonly JsonSerializerOptions json_options = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        var server = new GameServer(port);
        server.Start();
        Console.WriteLine("Game server stand-in at " + server.BaseUrl + " (Ctrl-C stops it)");
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
        server.Stop();
    }

    public GameServer(int port, string seedPath = null)
    {
        BaseUrl = "http://127.0.0.1:" + port + "/";
        seedPath = seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        seed_text = File.ReadAllText(seedPath).Replace("{server}", BaseUrl);
        Reset();
        listener.Prefixes.Add(BaseUrl);
        RegisterRoutes();
    }

    /// <summary>How many times each path was asked for.</summary>
    public readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> Hits = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

    /// <summary>While true, the server can't be reached: it stops listening.</summary>
    public bool Down
    {
        get { return !listener.IsListening; }
        set { if (value) listener.Stop(); else Start(); }
    }

    /// <summary>Back to the seed, as at the start.</summary>
    public void Reset()
    {
        lock (state_lock) Seed = JsonNode.Parse(seed_text).AsObject();
        Hits.Clear();
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        try
        {
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            Hits.AddOrUpdate(path, 1, (k, n) => n + 1);
            if (path.StartsWith("pic/") && path.EndsWith(".png"))
            {
                Reply(ctx, 200, "image/png", Png.Blank(path));
                return;
            }
            if (uploads.TryGetValue(path, out byte[] uploaded))
            {
                Reply(ctx, 200, "image/png", uploaded);
                return;
            }
            if (!routes.TryGetValue(path, out var handler))
            {
                Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            var req = new Request(ctx.Request);
            JsonObject reply;
            lock (state_lock) reply = handler(req);
            Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(reply.ToJsonString(json_options)));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
        }
    }

    static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    /// <summary>The form fields of one call.</summary>
    public class Request
    {
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        public Request(HttpListenerRequest r)
        {
            string body = new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                string k = Uri.UnescapeDataString((i < 0 ? pair : pair.Substring(0, i)).Replace('+', ' '));
                fields[k] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
            }
        }
        public string Str(string key, string def = "") { return fields.TryGetValue(key, out var v) ? v : def; }
        public int Int(string key, int def = 0) { return int.TryParse(Str(key), out int v) ? v : def; }
        public double Num(string key) { return double.TryParse(Str(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0; }
        /// <summary>The player the call is for: the game names its id uid, customerId or userid.</summary>
        public int UserId { get { return Int("uid", Int("customerId", Int("userid"))); } }
    }

    /// <summary>A handler of one call: [Route("api/token")].</summary>
    [AttributeUsage(AttributeTargets.Method)]
    class RouteAttribute : Attribute
    {
        public readonly string Path;
        public RouteAttribute(string path) { Path = path; }
    }

    void RegisterRoutes()
    {
        foreach (var m in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
        {
            var r = (RouteAttribute)Attribute.GetCustomAttribute(m, typeof(RouteAttribute));
            if (r != null) routes[r.Path] = req => (JsonObject)m.Invoke(this, new object[] { req });
        }
    }

    // ------------------------------------------------------------------ replies
    static JsonObject Reply(int code, string msg, JsonNode data = null)
    {
        var o = new JsonObject { ["resultcode"] = code.ToString(), ["msg"] = msg };
        if (data != null) o["data"] = data;
        return o;
    }
    static JsonObject Ok(JsonNode data = null) { return Reply(1000, "", data ?? new JsonArray()); }
    static JsonObject Fail(int code, string msg) { return Reply(code, msg, new JsonArray()); }
    static JsonNode Copy(JsonNode n) { return n == null ? null : JsonNode.Parse(n.ToJsonString()); }
    static JsonArray Arr(JsonObject o, string key) { return (o[key] ??= new JsonArray()).AsArray(); }
    int NextId(string counter) { int v = (int)Seed["counters"][counter]; Seed["counters"][counter] = v + 1; return v; }
}
