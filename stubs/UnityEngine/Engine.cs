// Stand-in for the Unity engine: the frame loop, scenes, messages, Time, Input, Screen, Application and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static string pendingLevel;
        internal static bool building;
        static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastTime;

        public static void AddScene(string name, Action build) { scenes[name] = build; }
        public static void PressKey(KeyCode key) { nextKeys.Add(key); }
        public static IEnumerable<GameObject> Objects { get { return all.ToArray(); } }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)Math.Min(now - lastTime, Time.maximumDeltaTime);
            Time.time = (float)now;
            lastTime = now;
            keys = nextKeys;
            nextKeys = new HashSet<KeyCode>();

            var stepping = coroutines.ToArray();
            var behaviours = all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
            foreach (var b in behaviours)
                if (b.running && !b.hasStarted) {
                    b.hasStarted = true;
                    Send(b, "Start");
                }
            foreach (var b in behaviours)
                if (b.running && b.hasStarted) Send(b, "Update");

            foreach (var co in stepping)
                if (!co.done) {
                    // Only destruction ends a coroutine in this stub. Unity also stops a
                    // behaviour's coroutines when its GameObject is deactivated.
                    if (co.owner.destroyed) co.done = true;
                    else Step(co);
                }
            coroutines.RemoveAll(c => c.done);

            var dead = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (var o in dead) Kill(o);

            if (pendingLevel != null) {
                var level = pendingLevel;
                pendingLevel = null;
                Load(level);
            }
            keys.Clear();
        }

        static void Load(string level)
        {
            Action build;
            if (!scenes.TryGetValue(level, out build)) {
                Debug.LogError("Level '" + level + "' couldn't be loaded");
                return;
            }
            foreach (var go in all.ToArray())
                if (!go.transform.root.gameObject.kept) Kill(go);
            Application.loadedLevelName = level;
            building = true;
            try {
                build();
            } finally {
                building = false;
            }
            foreach (var go in all.ToArray())
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) b.SyncState();
        }

        public static void Pause(bool paused)
        {
            foreach (var go in all.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray()) Send(c, "OnApplicationPause", paused);
        }

        public static void Reset()
        {
            foreach (var go in all.ToArray()) Kill(go);
            scenes.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            keys.Clear();
            nextKeys.Clear();
            pendingLevel = null;
            building = false;
            Application.loadedLevelName = "";
            Application.quitRequested = false;
        }

        // Runs Awake/OnEnable/OnDisable on the object and its children as their activity changed.
        internal static void Refresh(GameObject go)
        {
            if (building || go.destroyed) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) b.SyncState();
            foreach (var t in go.transform.children.ToArray()) Refresh(t.gameObject);
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go == null) {
                var c = o as Component;
                if (c != null) KillComponent(c);
                o.destroyed = true;
                return;
            }
            foreach (var c in go.components.ToArray()) KillComponent(c);
            foreach (var t in go.transform.children.ToArray()) Kill(t.gameObject);
            go.destroyed = true;
            var p = go.transform.parentT;
            if (!ReferenceEquals(p, null)) p.children.Remove(go.transform);
            all.Remove(go);
        }

        static void KillComponent(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null) {
                if (b.running) {
                    b.running = false;
                    Send(b, "OnDisable");
                }
                if (b.wasAwoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        internal static void Step(Coroutine co)
        {
            if (co.waitFor != null && !co.waitFor.done) return;
            co.waitFor = null;
            try {
                co.done = !co.routine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e);
                co.done = true;
            }
            if (co.done) return;
            var y = co.routine.Current;
            // Any other yielded value, null included, resumes on the next frame here, whereas
            // Unity honours waits such as WaitForSeconds.
            if (y is IEnumerator) co.waitFor = co.owner.StartCoroutine((IEnumerator)y);
            else if (y is Coroutine) co.waitFor = (Coroutine)y;
        }

        // Calls the method of that name (any access level, also on base classes); false when there is none.
        internal static bool Send(object target, string name, object arg = null)
        {
            var key = (target.GetType(), name);
            MethodInfo[] found;
            if (!methods.TryGetValue(key, out found)) {
                var l = new List<MethodInfo>();
                for (var t = target.GetType(); t != null; t = t.BaseType)
                    l.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1));
                methods[key] = found = l.ToArray();
            }
            if (found.Length == 0) return false;
            int n = arg == null ? 0 : 1;
            var method = found.FirstOrDefault(m => m.GetParameters().Length == n) ?? found[0];
            try {
                var r = method.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)r);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }

    public static class Time
    {
        internal const float maximumDeltaTime = 1 / 3f;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return Engine.keys.Contains(key); }
        /// <summary>
        /// This is the same test as GetKeyDown in this stub, so a key counts for one frame only.
        /// Unity's GetKey stays true as long as the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return Engine.keys.Contains(key); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 720 by 1280 until SetResolution is called, whereas Unity reports the real
        /// window or screen size.
        /// </summary>
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;

        /// <summary>
        /// The fullscreen argument is ignored here, unlike Unity, which switches the display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WP8Player }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get { return false; } }
        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>
        /// Only prints the address here; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL " + url); }
        // The app ends: the host stops reading commands after the one that asked.
        public static bool quitRequested { get; internal set; }
        public static void Quit() { Console.WriteLine("Application.Quit"); quitRequested = true; }

        // The load happens at the end of the current frame.
        public static void LoadLevel(string name) { Engine.pendingLevel = name; }
        /// <summary>
        /// Returns nothing and loads at the frame's end like LoadLevel, whereas Unity's version
        /// returns an AsyncOperation and loads in the background.
        /// </summary>
        public static void LoadLevelAsync(string name) { LoadLevel(name); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }
}
