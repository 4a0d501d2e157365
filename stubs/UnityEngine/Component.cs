// Part of the Unity engine stand-in: Component, Behaviour and MonoBehaviour. A script's messages
// (Awake, Start, Update, ...) are called by EngineLoop; coroutines and Invoke run in its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject pending;      // the owner while AddComponent constructs
        internal bool retired;                                  // its OnDisable/OnDestroy have run
        internal bool made;                                     // made by a placeholder on first asking
        public Component() { gameObject = pending; }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null) => gameObject.BroadcastMessage(methodName, value);

        public Renderer renderer => gameObject.renderer;
        public Camera camera => gameObject.camera;
        public Animation animation => gameObject.animation;
        public AudioSource audio => gameObject.audio;
        public Collider collider => gameObject.collider;
        public Rigidbody rigidbody => gameObject.rigidbody;
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour mb) EngineLoop.Sync(mb); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;     // Awake called; OnEnable called (and no OnDisable since); Start called

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = EngineLoop.Method(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) is IEnumerator e ? EngineLoop.StartRoutine(this, e, methodName) : null;
        }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in EngineLoop.Routines(this).Where(c => c.name == methodName)) c.Stop(); }
        public void StopCoroutine(Coroutine routine) => routine.Stop();
        public void StopAllCoroutines() { foreach (Coroutine c in EngineLoop.Routines(this)) c.Stop(); }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.owner == (object)this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Any(i => i.owner == (object)this && i.method == methodName);
    }
}
