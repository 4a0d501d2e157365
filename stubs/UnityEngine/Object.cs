// Part of the Unity engine stand-in: Object, the base of everything the engine keeps. A destroyed
// object compares equal to null, as in Unity; Instantiate copies an object tree with its components
// and field values (see Cloner).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1 }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object Copy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) EngineLoop.destroyQueue.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the game object wherever it sits in its tree, whereas Unity accepts only a
            // root game object and warns for a child.
            if (go) go.keep = true;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Cloner.Clone(original);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        // Only objects in the scene, on active game objects, as Unity does.
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.SceneObjects(type, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.SceneObjects(typeof(T), false).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => EngineLoop.SceneObjects(type, false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    // Instantiate copies a game object's tree (or a component's object) with its components. Fields are
    // copied as Unity serializes them: of the game's scripts (assembly Assembly-CSharp) the public and
    // [SerializeField] ones; of the engine's and add-ons' stand-ins every field, their state standing for
    // serialized state. References into the copied tree point to the copies; arrays, lists and
    // [Serializable] classes are copied; other objects (dictionaries, delegates) keep the copy's own.
    internal static class Cloner
    {
        static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(object) };
        static readonly Dictionary<Type, FieldInfo[]> declared = new Dictionary<Type, FieldInfo[]>();
        static readonly object Keep = new object();

        // Instance fields declared below the stand-in's own object types.
        internal static FieldInfo[] Declared(Type type)
        {
            if (!declared.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && !core.Contains(t); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                declared[type] = fields = list.ToArray();
            }
            return fields;
        }
        static bool Copied(FieldInfo f) => !f.IsDefined(typeof(NonSerializedAttribute))
            && (f.DeclaringType.Assembly.GetName().Name != "Assembly-CSharp" || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly);

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a game object nor a component is copied here only one level
            // deep, so the arrays, lists and objects it holds are shared with the original,
            // whereas Unity gives the copy its own serialized data.
            if (src == null) { Object a = original.Copy(); a.name = original.name + "(Clone)"; return a; }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(src.transform, null, map);
            foreach (var p in map) if (p.Key is Component c && !(c is Transform)) CopyFields(c, p.Value, map, 0);
            copy.name = src.name + "(Clone)";
            copy.transform.position = src.transform.position;
            copy.transform.rotation = src.transform.rotation;
            EngineLoop.Refresh(copy);
            return map[original];
        }

        static GameObject CopyTree(Transform s, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = s.gameObject;
            var n = new GameObject(g.name) { tag = g.tag, layer = g.layer, isStatic = g.isStatic, active = g.active, placeholder = g.placeholder, hideFlags = g.hideFlags };
            if (parent) n.transform.SetParentRaw(parent);
            n.transform.localPosition = s.localPosition;
            n.transform.localRotation = s.localRotation;
            n.transform.localScale = s.localScale;
            map[g] = n;
            map[s] = n.transform;
            foreach (Component c in g.components.ToArray())
                if (!(c is Transform))
                {
                    Component nc = n.AddRaw(c.GetType());
                    map[c] = nc;
                    if (c is Behaviour b) ((Behaviour)nc).on = b.on;
                }
            foreach (Transform child in s.children.ToArray()) CopyTree(child, n.transform, map);
            return n;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Declared(from.GetType()))
                if (Copied(f)) { object v = Value(f.GetValue(from), map, depth); if (v != Keep) f.SetValue(to, v); }
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            Type t = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = Value(a.GetValue(i), map, depth); r.SetValue(e == Keep ? a.GetValue(i) : e, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (object x in (System.Collections.IList)v) { object e = Value(x, map, depth); r.Add(e == Keep ? x : e); }
                return r;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.") && depth < 7 && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object r = Activator.CreateInstance(t, true);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return Keep;
        }
    }
}
