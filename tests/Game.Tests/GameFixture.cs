using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh: a new data folder, every object of the last test ended,
/// and the first scene loaded through the host.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir;

    protected GameTest()
    {
        EngineLoop.Reset();
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        EngineLoop.Reset();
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

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
