// Stand-in for UnityEngine.SceneManagement: scenes are build functions the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string scene_name;
        internal Scene(string name) { scene_name = name; }
        public string name { get { return scene_name; } }
        public bool IsValid() { return !string.IsNullOrEmpty(scene_name); }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static string pending;
        static AsyncOperation pending_op;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>The host tells what a scene holds: the function builds its objects.</summary>
        public static void Register(string name, Action build)
        {
            scenes.RemoveAll(s => s.Key == name);
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int IndexOf(string name) { return scenes.FindIndex(s => s.Key == name); }
        public static Scene GetActiveScene() { return new Scene(Runtime.ActiveSceneName); }

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException here; Unity logs an error
        /// instead.
        /// </summary>
        public static void LoadScene(int index) { LoadScene(scenes[index].Key); }
        public static void LoadScene(string name)
        {
            // Unity logs an error for a scene not in the build and loads nothing; here the call
            // throws.
            if (IndexOf(name) < 0) throw new ArgumentException("Scene '" + name + "' is not in the build");
            // As in Unity, a load asked for during a frame happens at the start of the next one.
            if (Runtime.InFrame) pending = name; else Load(name);
        }

        internal static void ProcessPending(bool load = true)
        {
            if (pending == null) return;
            string name = pending;
            var op = pending_op;
            pending = null;
            pending_op = null;
            if (!load) return;
            Load(name);
            op?.Finish();
        }

        static void Load(string name)
        {
            var old = GetActiveScene();
            foreach (var g in Runtime.Roots().Where(g => g.scene_name != Runtime.DontDestroyScene).ToList())
                Runtime.DestroyNow(g);
            if (old.IsValid()) sceneUnloaded?.Invoke(old);
            Runtime.ActiveSceneName = name;
            scenes[IndexOf(name)].Value();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
