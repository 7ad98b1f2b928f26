// Stand-in for the Unity player's frame loop, driven by the host and the tests.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Exceptions the game threw in messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested;
        public static int FrameMilliseconds = 10;

        /// <summary>Runs one frame: pending Starts, Update, coroutines, LateUpdate, OnGUI, end of frame, destroys.</summary>
        public static void Tick()
        {
            Runtime.Frame();
            Input.KeysDown.Clear();
            Input.MouseButtonsDown.Clear();
        }

        /// <summary>Runs frames until the condition holds; false when the time ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup > end) return false;
                Tick();
                Thread.Sleep(FrameMilliseconds);
            }
            return true;
        }

        public static void RunFor(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            RunUntil(() => Time.realtimeSinceStartup >= end, seconds + 1);
        }

        /// <summary>Moves the clock on at once, as when the phone sleeps for that long.</summary>
        public static void AdvanceClock(float seconds)
        {
            Time.skipped += seconds;
        }

        /// <summary>
        /// Ends every object and forgets the scenes: a fresh start for the next run. Requests the
        /// last run sent are let land first, so none reaches the server in the next.
        /// </summary>
        public static void Reset()
        {
            Runtime.DestroyAll();
            System.Threading.SpinWait.SpinUntil(() => Networking.UnityWebRequest.in_flight == 0, 30000);
            SceneManagement.SceneManager.ProcessPending(false);
            PlayerPrefs.Reload();
            Exceptions.Clear();
            QuitRequested = false;
        }
    }

    internal static partial class Runtime
    {
        internal static void DestroyAll()
        {
            foreach (var g in Roots()) DestroyNow(g);
            destroy_queue.Clear();
            coroutines.Clear();
            invokes.Clear();
        }
    }
}
