// Stand-in's own host API (not part of Unity): lets the start register how each scene is built and run frames.
// Frame order (RunFrame): wait (up to 10 s) for the web requests made so far; Time advances by FrameStep; Start for
// behaviours not started yet; Update; coroutines; scene loads asked for by Application.LoadLevelAsync (objects given
// to Destroy so far are destroyed (OnDestroy), as the frame's end comes before an asynchronous load completes in Unity;
// destroy the roots not kept by DontDestroyOnLoad, build the scene, send OnLevelWasLoaded(level) to every live
// behaviour, old and new, as Unity does); LateUpdate; WaitForEndOfFrame coroutines; objects given to Destroy are
// destroyed (OnDestroy).
// Log lines: Debug.Log as is, LogWarning "Warning: ...", LogError "Error: ...".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneNames = new List<string>();
        static readonly List<KeyValuePair<string, AsyncOperation>> loads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly List<Task> requests = new List<Task>();
        static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> OpenedURLs = new List<string>();
        public static readonly List<KeyValuePair<string, object[]>> ExternalCalls = new List<KeyValuePair<string, object[]>>();

        // Seconds per frame.
        public static float FrameStep { get; } = 1f / 30f;

        // Application.persistentDataPath; Application.temporaryCachePath is its "tmp" subfolder.
        public static string PersistentDataPath
        {
            get { return persistentDataPath; }
            set { persistentDataPath = value; PlayerPrefs.Reload(); }
        }

        // The scene's level index is its registration order.
        public static void RegisterScene(string name, Action build)
        {
            if (!sceneNames.Contains(name)) sceneNames.Add(name);
            scenes[name] = build;
        }

        // Sets loadedLevelName and builds the scene; no OnLevelWasLoaded for the first scene.
        public static void LoadFirstScene(string name) { LoadScene(name, true); }

        public static void RunFrame()
        {
            Task[] pending;
            lock (requests) { pending = requests.ToArray(); requests.Clear(); }
            try { Task.WaitAll(pending, 10000); } catch (AggregateException) { }
            lock (requests) requests.AddRange(pending.Where(t => !t.IsCompleted));

            Time.Advance(FrameStep);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!Runs(b) || b.started) continue;
                b.started = true;
                if (b.Call("Start", null, out object result) && result is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
            }
            Send("Update");
            MonoBehaviour.RunCoroutines();
            while (loads.Count > 0)
            {
                DestroyPending();
                KeyValuePair<string, AsyncOperation> load = loads[0];
                loads.RemoveAt(0);
                LoadScene(load.Key, false);
                load.Value.isDone = true;
            }
            Send("LateUpdate");
            MonoBehaviour.RunEndOfFrame();
            DestroyPending();
        }

        static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (o) o.DestroyNow();
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Runs frames until done() holds; false if it still does not after maxFrames.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) RunFrame();
            return done();
        }

        public static void PauseApplication(bool paused)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.gameObject.IsLive) b.Call("OnApplicationPause", paused);
        }

        // App quit: everything destroyed (OnDestroy sent); scenes, coroutines, time, requests, logs, resources and the
        // opened keyboard forgotten; PlayerPrefs read again from their file.
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null) g.DestroyNow();
            objects.Clear();
            behaviours.Clear();
            toDestroy.Clear();
            MonoBehaviour.running.Clear();
            scenes.Clear();
            sceneNames.Clear();
            loads.Clear();
            lock (requests) requests.Clear();
            Time.Reset();
            Application.loadedLevelName = "";
            Resources.Clear();
            PlayerPrefs.Reload();
            TouchScreenKeyboard.lastOpened = null;
            Random.Reset();
            lock (Log) Log.Clear();
            OpenedURLs.Clear();
            ExternalCalls.Clear();
        }

        // A web request running on a task; the next RunFrame waits for it.
        internal static void TrackRequest(Task task)
        {
            lock (requests) requests.Add(task);
        }

        internal static AsyncOperation RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        static void LoadScene(string name, bool first)
        {
            if (!first)
                foreach (GameObject g in objects.ToArray())
                    if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) g.DestroyNow();
            Application.loadedLevelName = name;
            Time.LevelLoaded();
            scenes[name]();
            if (!first)
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.awoken && !b.destroyed && b.gameObject.IsLive) b.Call("OnLevelWasLoaded", sceneNames.IndexOf(name));
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.gameObject.IsLive; }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.started && Runs(b)) b.Call(message);
        }
    }
}
