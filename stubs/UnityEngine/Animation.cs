// Part of the Unity engine stand-in: legacy Animation with its clips and states, and Animator. Plain: nothing
// is sampled; a playing state's time runs with Time.time at its speed, and a clip that plays once stops
// (and rewinds) when its time passes the clip's length, having sent its events whose time it passed to its object
// (each frame, after Update). The default clip plays automatically whenever the object is shown.
// An Animator's states only time their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class AnimationEvent
    {
        public float time;
        public string functionName, stringParameter;
    }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent e) { events = events.Append(e).OrderBy(x => x.time).ToArray(); }

        // A missing asset's clip as its stand-in data gives it: "name length [time function parameter]...".
        internal static AnimationClip Parse(string line)
        {
            string[] w = line.Split(' ');
            var clip = new AnimationClip { name = w[0], length = float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) };
            for (int i = 2; i + 2 < w.Length; i += 3)
                clip.AddEvent(new AnimationEvent { time = float.Parse(w[i], System.Globalization.CultureInfo.InvariantCulture), functionName = w[i + 1], stringParameter = w[i + 2] });
            return clip;
        }
    }

    [Serializable]
    public class AnimationState
    {
        static readonly HashSet<AnimationState> running = new HashSet<AnimationState>();
        float t0, clock0;
        int fired;                                  // the clip's events sent since it started
        bool run;
        internal GameObject owner;
        public AnimationClip clip;
        public string name;
        public WrapMode wrapMode;
        public float speed = 1f;
        public int layer;
        public bool enabled;
        AnimationState() { }
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; wrapMode = clip != null ? clip.wrapMode : WrapMode.Default; }
        public float length => clip != null ? clip.length : 0f;
        float Now => run ? t0 + speed * (Time.time - clock0) : t0;
        public float time { get { Settle(); return Now; } set { t0 = value; clock0 = Time.time; } }
        internal bool playing { get { Settle(); return run; } }
        internal void Start() { if (!run) { clock0 = Time.time; run = enabled = true; fired = 0; running.Add(this); } }
        internal void Stop() { run = enabled = false; t0 = 0f; running.Remove(this); }
        // Each frame the playing clips go on, whether or not a script asks about them.
        internal static void Tick() { foreach (AnimationState s in running.ToArray()) if (s.owner) s.Settle(); else running.Remove(s); }
        internal static void Reset() => running.Clear();
        // A clip that plays once ends at its end (or at its start when played backwards).
        void Settle()
        {
            if (!run || (wrapMode != WrapMode.Once && wrapMode != WrapMode.Default)) return;
            float t = Now;
            while (clip != null && owner != null && fired < clip.events.Length && clip.events[fired].time <= Math.Min(t, length))
            {
                AnimationEvent e = clip.events[fired++];
                owner.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
            }
            if (speed >= 0f ? t >= length : t <= 0f) Stop();
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        readonly Queue<string> queued = new Queue<string>();
        public AnimationClip clip { get; set; }
        public AnimationCullingType cullingType;
        public bool playAutomatically = true;
        [NonSerialized] bool shown;

        // The default clip plays from its start each time the object is shown.
        internal void Sync()
        {
            bool now = enabled && gameObject.activeInHierarchy;
            if (now && !shown && playAutomatically && clip != null) { this[clip.name]?.Stop(); Play(clip.name); }
            shown = now;
        }

        // On a placeholder (an object standing for a missing asset) a state asked for by name is
        // there: it is made on first asking, with a blank clip.
        AnimationState Find(string name)
        {
            AnimationState s = states.Find(x => x.name == name);
            if (s == null && gameObject != null && gameObject.placeholder >= 0) states.Add(s = new AnimationState(new AnimationClip { name = name }, name) { owner = gameObject });
            return s;
        }
        public AnimationState this[string name] => Find(name);
        public int GetClipCount() => states.Count;
        public AnimationClip GetClip(string name) => Find(name)?.clip;
        public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); states.Add(new AnimationState(clip, newName) { owner = gameObject }); }
        public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
        public bool isPlaying { get { Tick(); return states.Exists(s => s.playing); } }
        public bool IsPlaying(string name) { Tick(); AnimationState s = states.Find(x => x.name == name); return s != null && s.playing; }

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[name];
            if (s == null) { Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState o in states)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.Stop();
            s.Start();
            return true;
        }
        public void CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(name, mode);
        // Queued clips start once the playing ones have ended.
        public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[name];
            if (s == null) return null;
            if (queue == QueueMode.PlayNow || !isPlaying) Play(name, mode); else queued.Enqueue(name);
            return s;
        }
        void Tick()
        {
            while (queued.Count > 0 && !states.Exists(s => s.playing)) Play(queued.Dequeue());
        }
        public void Stop() { queued.Clear(); foreach (AnimationState s in states) s.Stop(); }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
    }

    // An Animator plays its controller's states, each once, sending their events to the scripts of its object: the first
    // state as the object is made, then the state a trigger names (a missing controller's states: Resources.cs).
    public class Animator : Behaviour
    {
        internal readonly List<AnimationClip> states = new List<AnimationClip>();
        public void SetTrigger(string name) => Play(states.Find(s => s.name == name));
        internal void Play(AnimationClip state)
        {
            if (state == null) return;
            foreach (AnimationEvent e in state.events)
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>().Where(mb => EngineLoop.Method(mb.GetType(), e.functionName) != null))
                    EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = mb, method = e.functionName, at = Time.time + e.time });
        }
    }
}
