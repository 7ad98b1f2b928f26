using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh: the stand-in server back at its seed, a new data folder,
/// every object of the last test ended, and the first scene loaded through the host. The server
/// runs in-process on a free loopback port for the whole run, and GAME_API_SERVER points at it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly GameServer Server = StartServer();
    protected readonly string DataDir;
    /// <summary>What the game wrote to standard output during this test.</summary>
    protected readonly StringWriter Output = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    static GameServer StartServer()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var server = new GameServer(port);
        server.Start();
        Environment.SetEnvironmentVariable("GAME_API_SERVER", server.BaseUrl);
        return server;
    }

    protected GameTest()
    {
        EngineLoop.Reset();
        Server.Reset();
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        EngineLoop.Reset();
        // Simulated fixes come every 0.2 s instead of 2 s, so walking tests don't wait long.
        AMapLocationHelper.android_interval = 200;
        Console.SetOut(Output);
        Program.LoadFirstScene();
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineLoop.Tick();
    }

    protected static void WaitFor(Func<bool> condition, float seconds = 10)
    {
        Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out");
    }

    /// <summary>
    /// Runs the start (token, version, login) until the LBS game waits for its start and the
    /// scene's screens have run their Start (a player's first tap comes after that).
    /// </summary>
    protected static void EnterLBS()
    {
        WaitFor(() => App.IsRunLBS() && LBSGame.Instance != null);
        Frames(2);
    }

    /// <summary>The treasure-box tap that starts play, on a later run (no tutorial).</summary>
    protected static void StartPlay()
    {
        LoadPlayerData();
        TeachData.Instance.FirstTimeRunLBS = false;
        LBSGame.Instance.StartGame();
        Frames(2);
    }

    /// <summary>Logs out from the settings page and waits until the account of that test code is in the LBS game.</summary>
    protected static void LogOutThenLogInAs(string login_code)
    {
        PlayerPrefs.SetString(Constants.login_test_code_save_key, login_code);
        UIPlayerSetting.Instance.Show();
        UIPlayerSetting.Instance.OnReturnLoginBTClicked();
        WaitFor(() => App.IsRunMenu());
        EnterLBS();
    }

    /// <summary>Plays and closes the announcements that pop when play starts (they block events).</summary>
    protected static void Play()
    {
        StartPlay();
        while (UIAnnouncement.Instance.gameObject.activeSelf) UIAnnouncement.Instance.OnCloseBTClicked();
        WaitFor(() => AMapLocationHelperMono.Instance.LocWorkState == LocationWorkState.EverythingOK && Events.Instance.GetEventIntervalSuccessOnce);
    }

    /// <summary>How often the game has made that server call in this test.</summary>
    protected static int Hits(string call) { return Server.Hits.TryGetValue("api/" + call, out int n) ? n : 0; }

    /// <summary>Lets that much time pass, 5 s at a time, with frames between (fixes keep coming).</summary>
    protected static void PassTime(float seconds)
    {
        for (float t = 0; t < seconds; t += 5)
        {
            EngineLoop.AdvanceClock(System.Math.Min(5, seconds - t));
            Frames(3);
        }
    }

    /// <summary>
    /// Walks the simulated player to that many metres north and east of the street's centre and
    /// waits for a fix there.
    /// </summary>
    protected static void MoveTo(double north, double east)
    {
        var p = AMapLocationHelperMono.Instance.point_dic["street"];
        p.latitude_z = 31.2304 + north / 111000.0;
        p.longitude_x = 121.4737 + east / (111000.0 * Math.Cos(31.2304 * Math.PI / 180));
        WaitFor(() => AMapLocationHelperMono.Instance.LatestLocation != null
            && AMapLocationHelper.CalcLatLngDistance(p.latitude_z, p.longitude_x, AMapLocationHelperMono.Instance.LatestLocation.latitude, AMapLocationHelperMono.Instance.LatestLocation.longitude) < 5);
    }

    /// <summary>Waits until the data the game loads after login is in.</summary>
    protected static void LoadPlayerData()
    {
        EnterLBS();
        WaitFor(() => Bag.Instance.RefreshSuccessOnce && Exchange.Instance.RefreshSuccessOnce && InviteCode.Instance.GetInviteCodeSuccessOnce
            && MiniProg.Instance.GetMiniProgsSuccessOnce && HeadFrames.Instance.GetHeadFramesSuccessOnce && Tenants.Instance.GetTenantsSuccessOnce);
    }

    public virtual void Dispose()
    {
        Console.SetOut(stdout);
        Assert.Empty(EngineLoop.Exceptions);
        EngineLoop.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
