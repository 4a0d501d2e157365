// Part of the Unity engine stand-in: GameObject, a named holder of components in the object tree.
// A placeholder (an object standing for a missing asset, see Placeholders) makes an engine or add-on
// component asked of it on first asking; a game script it doesn't carry is null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep, assetRoot;
        internal int placeholder = -1;          // depth of a placeholder, -1 for an ordinary object
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform(this);
            this.components.Add(transform);
            EngineLoop.objects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        // A loaded prefab (template) and its children are assets: out of the scene, no life cycle.
        internal bool IsAsset => transform.root.gameObject.assetRoot;
        internal bool InScene => !destroyed && !IsAsset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.Refresh(this);
        }
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(string className)
        {
            Type t = Placeholders.Script(className);
            if (t == null) Debug.LogError("AddComponent: script '" + className + "' not found");
            return t == null ? null : AddComponent(t);
        }
        public Component AddComponent(Type type)
        {
            // Only the first type a RequireComponent names is added here, while Unity also adds
            // its second and third types.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.m_Type0.IsInstanceOfType)) AddComponent(r.m_Type0);
            Component c = AddRaw(type);
            EngineLoop.Refresh(this);
            return c;
        }
        // Adds without running the life cycle (the caller does, once the component is filled).
        internal Component AddRaw(Type type)
        {
            Component.pending = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.pending = null; }
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            return c;
        }

        public Component GetComponent(Type type) =>
            components.FirstOrDefault(type.IsInstanceOfType) ?? (placeholder >= 0 ? Placeholders.Make(this, type) : null);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) =>
            components.FirstOrDefault(c => c.GetType().Name == type) ?? (placeholder >= 0 ? Placeholders.Make(this, Placeholders.Script(type)) : null);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Found(type, includeInactive).FirstOrDefault() ?? (placeholder >= 0 && !Placeholders.GameScript(type) ? Placeholders.Child(transform, type.Name).gameObject.GetComponent(type) : null);
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Found(typeof(T), includeInactive).Cast<T>().ToArray();
        IEnumerable<Component> Found(Type type, bool includeInactive) =>
            transform.Tree().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).Where(type.IsInstanceOfType);

        // Calls the named method on every script of this object that has it, as Unity's messages do.
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
                if (EngineLoop.Method(mb.GetType(), methodName) != null) { found = true; EngineLoop.Send(mb, methodName, value); }
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null)
        {
            foreach (Transform t in transform.Tree().ToArray())
                if (t.gameObject.activeInHierarchy)
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        if (EngineLoop.Method(mb.GetType(), methodName) != null) EngineLoop.Send(mb, methodName, value);
        }

        public Renderer renderer => GetComponent<Renderer>();
        public Camera camera => GetComponent<Camera>();
        public Animation animation => GetComponent<Animation>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Collider collider => GetComponent<Collider>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        // Global look-ups find only active objects that exist in the scene; a path "a/b" matches by parents.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            return EngineLoop.Live().FirstOrDefault(g => g.activeInHierarchy && PathMatches(g.transform, parts, parts.Length - 1, rooted));
        }
        static bool PathMatches(Transform t, string[] parts, int i, bool rooted)
        {
            if (t.name != parts[i]) return false;
            if (i == 0 || (i == 1 && rooted && parts[0] == "")) return !rooted || t.parentT == null;
            return t.parentT != null && PathMatches(t.parentT, parts, i - 1, rooted);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag, unlike Unity, which throws for an undefined tag in both.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.Live().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Every primitive gets only a MeshRenderer, and a BoxCollider if it is a cube. Unity
            // also adds a MeshFilter with the shape's mesh, and a collider for every type.
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
