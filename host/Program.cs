using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The program's start. Unity would load the game's scenes and call its components; this does
/// that part: it tells the SceneManager what each scene holds, loads the first scene and runs
/// the frame loop until the process is stopped.
/// </summary>
public static class Program
{
    public const string MenuScene = "Menu";

    public static void Main(string[] args)
    {
        bool stop = false;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        LoadFirstScene();
        while (!stop && !EngineLoop.QuitRequested)
        {
            EngineLoop.Tick();
            Thread.Sleep(1000 / Application.targetFrameRate);
        }
    }

    /// <summary>Registers the scenes and loads the first one (the tests start the game here).</summary>
    public static void LoadFirstScene()
    {
        SceneManager.Register(MenuScene, BuildMenuScene);
        SceneManager.LoadScene(MenuScene);
    }

    static T Add<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // The persistent objects come first; they stay when a later scene replaces this one.
    static void BuildMenuScene()
    {
        Add<UIAnimationMgr>();
        Add<UIDebug>();
        Add<UIDiceAnimator>();
    }
}
