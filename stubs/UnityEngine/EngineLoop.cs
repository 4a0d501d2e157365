// Part of the Unity engine stand-in: EngineLoop, the stand-in's own entry (not a Unity member). The
// host and the tests register scenes and run frames with it. It calls the scripts' messages by
// reflection, resumes coroutines and invokes, destroys at the end of the frame and loads levels. An
// exception thrown by a script is logged with its stack and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) is string home && home != "" ? home : Path.GetTempPath(), "UnityStandIn");
        public static Action<LogType, string> LogHook { get; set; }
        // Called after each script message and coroutine step, so the host can read what the game keeps in its own log.
        public static Action ScriptHook { get; set; }
        public static bool QuitRequested { get; internal set; }
        public static int Frame { get; private set; }
        // Every object in the scene, active or not.
        public static IEnumerable<GameObject> AllObjects => Live().ToArray();

        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(string name, Type[] roots, Action build)> scenes = new List<(string, Type[], Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int tick, pendingLevel = -1;
        static AsyncOperation pendingOp;
        static double lastFrame = -1;
        const double FrameSeconds = 1.0 / 30, MaxDelta = 1.0 / 3;
        enum Phase { Fixed, Update, EndOfFrame }

        internal class Invocation { internal MonoBehaviour owner; internal string method; internal float at, rate; }

        internal static IEnumerable<GameObject> Live() => objects.Where(g => g.InScene);
        // Whether the object's active scripts have had their Start.
        public static bool Started(GameObject g) => g.components.OfType<MonoBehaviour>().All(mb => !mb.live || mb.started);
        // Game objects and components of the type: in the scene on active objects, or (all) everywhere.
        internal static IEnumerable<Object> SceneObjects(Type type, bool all) =>
            objects.Where(g => all ? !g.destroyed : g.InScene && g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).Where(type.IsInstanceOfType);

        public static void RegisterScene(string name, params Type[] rootComponents) => scenes.Add((name, rootComponents, null));
        // A scene whose other objects (cameras, named roots) the build action makes before its root components.
        public static void RegisterScene(string name, Action build, params Type[] rootComponents) => scenes.Add((name, rootComponents, build));
        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);
        internal static void RequestLevel(int index, string name, AsyncOperation op)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Level '" + name + "' (" + index + ") couldn't be loaded because it has not been added to the build settings."); return; }
            pendingLevel = index;
            pendingOp = op;
        }

        // One frame: Start, FixedUpdate, Update, invokes and coroutines, LateUpdate, end of frame,
        // destruction, then a requested level load. Sleeps out the rest of the frame's 1/30 s first.
        public static void Step()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (lastFrame >= 0 && now - lastFrame < FrameSeconds) { Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds - (now - lastFrame))); now = clock.Elapsed.TotalSeconds; }
            Time.Advance((float)Math.Min(lastFrame < 0 ? FrameSeconds : now - lastFrame, MaxDelta));
            lastFrame = now;
            Frame++;
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live && !mb.started) { mb.started = true; Send(mb, "Start"); }
            Time.inFixedUpdate = true;
            while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Each("FixedUpdate");
                Resume(Phase.Fixed);
            }
            Time.inFixedUpdate = false;
            Each("Update");
            foreach (Invocation i in invokes.ToArray())
                if (Time.time >= i.at && invokes.Contains(i))
                {
                    if (i.rate > 0f) i.at += i.rate; else invokes.Remove(i);
                    if (Method(i.owner.GetType(), i.method) == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                    else Send(i.owner, i.method);
                }
            Resume(Phase.Update);
            AnimationState.Tick();
            Each("LateUpdate");
            Resume(Phase.EndOfFrame);
            foreach (var d in destroyQueue.Where(d => Time.time >= d.at).ToArray()) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            LoadPending();
            routines.RemoveAll(c => c.done);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int n = 0; n < maxFrames && !QuitRequested; n++) { if (condition()) return true; Step(); }
            return condition();
        }

        public static void Run(int maxFrames = -1)
        {
            for (int n = 0; !QuitRequested && (maxFrames < 0 || n < maxFrames); n++) Step();
            if (QuitRequested) foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live) Send(mb, "OnApplicationQuit");
        }

        // The user types the text on the device keyboard opened last and closes it; false if none is open.
        public static bool TypeOnKeyboard(string text)
        {
            if (TouchScreenKeyboard.last == null || TouchScreenKeyboard.last.done) return false;
            TouchScreenKeyboard.last.text = text;
            TouchScreenKeyboard.last.done = true;
            return true;
        }

        // The application goes to the background (true) or comes back (false): every live script is told.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live) Send(mb, "OnApplicationPause", paused);
        }

        // Destroys every object and forgets scenes, time, invokes and the quit request.
        public static void Reset()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parentT == null).ToArray()) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); destroyQueue.Clear(); scenes.Clear(); Resources.cache.Clear(); AnimationState.Reset();
            QuitRequested = false;
            TouchScreenKeyboard.last = null;
            Frame = tick = 0;
            pendingLevel = -1;
            pendingOp = null;
            lastFrame = -1;
            Application.loadedLevel = -1;
            Application.loadedLevelName = "";
            Time.Reset();
            clock.Restart();
        }

        // Unloads every root not kept by DontDestroyOnLoad, builds the scene's roots, wakes them and
        // sends OnLevelWasLoaded to every active script.
        static void LoadPending()
        {
            if (pendingLevel < 0) return;
            int index = pendingLevel;
            AsyncOperation op = pendingOp;
            pendingLevel = -1;
            pendingOp = null;
            foreach (GameObject g in Live().Where(g => g.transform.parentT == null && !g.keep).ToArray()) DestroyNow(g);
            Application.loadedLevel = index;
            Application.loadedLevelName = scenes[index].name;
            scenes[index].build?.Invoke();
            foreach (GameObject root in scenes[index].roots.Select(Placeholders.SceneRoot).ToArray()) Refresh(root);
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live) Send(mb, "OnLevelWasLoaded", index);
            if (op != null) { op.progress = 1f; op.isDone = true; }
        }

        // Life cycle: Awake once the object is active in the scene, OnEnable/OnDisable as the script
        // becomes active and enabled or stops being so; coroutines end when the object goes inactive.
        internal static void Refresh(GameObject root)
        {
            if (!root.InScene) return;
            foreach (Transform t in root.transform.Tree().ToArray())
            {
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) Sync(mb);
                foreach (Animation a in t.gameObject.components.OfType<Animation>().ToArray()) a.Sync();
            }
        }
        internal static void Sync(MonoBehaviour mb)
        {
            GameObject g = mb.gameObject;
            if (mb.destroyed || mb.retired || g == null || !g.InScene) return;
            if (g.activeInHierarchy && !mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            bool live = !mb.destroyed && !mb.retired && mb.enabled && g.activeInHierarchy;
            if (live != mb.live) { mb.live = live; Send(mb, live ? "OnEnable" : "OnDisable"); }
            if (!g.activeInHierarchy) foreach (Coroutine c in Routines(mb)) c.Stop();
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                Transform[] tree = go.transform.Tree().ToArray();
                // The scripts are told first, while the tree's transforms and other components are still there.
                foreach (Transform t in tree) foreach (Component c in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) Retire(c);
                foreach (Transform t in tree) foreach (Component c in t.gameObject.components.ToArray()) Retire(c);
                foreach (Transform t in tree) t.gameObject.destroyed = true;
                objects.RemoveAll(g => g.destroyed);
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c) { Retire(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }
        static void Retire(Component c)
        {
            if (c.retired) return;
            c.retired = true;
            if (c is MonoBehaviour mb)
            {
                if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                foreach (Coroutine r in Routines(mb)) r.Stop();
                invokes.RemoveAll(i => i.owner == (object)mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.live && mb.started) Send(mb, message);
        }

        // A script's method of that name (any access, 0 or 1 parameter), found up to MonoBehaviour.
        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
                methods[(type, name)] = m;
            }
            return m;
        }
        // Calls it; one that returns IEnumerator runs as a coroutine (as Start may).
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Method(mb.GetType(), name);
            if (m == null) return;
            try { if (m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }) is IEnumerator e) StartRoutine(mb, e, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            ScriptHook?.Invoke();
        }

        internal static Coroutine[] Routines(MonoBehaviour mb) => routines.Where(c => c.owner == (object)mb && !c.done).ToArray();
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            GameObject g = owner.gameObject;
            if (g == null || !g.InScene || !g.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine, owner = owner, name = name };
            routines.Add(c);
            Advance(c);
            return c;
        }

        // Runs a coroutine to its next yield and notes what it waits for.
        static void Advance(Coroutine c)
        {
            if (c.done) return;
            object y;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
                y = c.routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); c.done = true; return; }
            finally { ScriptHook?.Invoke(); }
            c.frame = Frame;
            c.tick = tick;
            // As in Unity, the coroutines ready in a frame resume in the order they yielded (not the one they started in).
            routines.Remove(c);
            routines.Add(c);
            if (y is IEnumerator nested) { Coroutine n = StartRoutine(c.owner, nested, null); if (n != null) n.nestedIn = c; y = n; }
            if (y is Coroutine sub) { if (sub.done) y = null; else sub.waiter = c; }
            else if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
            c.wait = y;
        }
        // A coroutine that runs to its end resumes the one waiting on it at once.
        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.waiter != null && c.waiter.wait == c) Advance(c.waiter);
        }

        static void Resume(Phase phase)
        {
            tick++;
            foreach (Coroutine c in routines.ToArray()) if (!c.done && Ready(c, phase)) Advance(c);
        }
        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && tick > c.tick;
                case WaitForFixedUpdate _: return phase == Phase.Fixed && tick > c.tick;
                case Coroutine _: return false;
            }
            if (phase != Phase.Update || Frame <= c.frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }
    }
}
