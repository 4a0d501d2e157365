// Part of the Unity engine stand-in: Resources, TextAsset and the placeholders that stand for missing
// assets. A TextAsset is read from EngineLoop.ResourcesPath; a prefab is a placeholder object named
// after the path, carrying the script of that name where one exists; other assets are blank.
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] textExtensions = { "", ".txt", ".json", ".bytes", ".xml", ".csv" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out Object o) && o) return o;
            string file = textExtensions.Select(e => Path.Combine(EngineLoop.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset))) o = ReadText(file);
            else if (type == typeof(TextAsset)) return null;
            else if (type == typeof(GameObject))
            {
                o = Placeholders.Prefab(path.Substring(path.LastIndexOf('/') + 1));
                if (file != null) Placeholders.Describe((GameObject)o, file);
            }
            else if (type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = (GameObject)Load(path, typeof(GameObject));
                return type == typeof(Object) ? prefab : prefab.GetComponent(type);
            }
            else o = Blank(type, path.Substring(path.LastIndexOf('/') + 1));
            if (o) cache[(path, type)] = o;
            return o;
        }
        static TextAsset ReadText(string file) => new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };

        // Only text files can be listed from a folder, and the missing prefabs that a text file each describes there;
        // other assets of a folder are not known.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(EngineLoop.ResourcesPath, path);
            // A folder of missing prefabs, each described by a text file (see Load).
            if (typeof(T) == typeof(GameObject) && Directory.Exists(dir))
                return Directory.GetFiles(dir, "*.txt").OrderBy(f => f).Select(f => (T)Load(path + "/" + Path.GetFileNameWithoutExtension(f), typeof(GameObject))).ToArray();
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => textExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f).Select(f => (T)(Object)ReadText(f)).ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => EngineLoop.SceneObjects(type, true).Concat(cache.Values.Where(type.IsInstanceOfType)).Distinct().ToArray();
        // An editor-only call: in a player it finds nothing.
        public static Object LoadAssetAtPath(string assetPath, Type type) => null;
        public static void UnloadAsset(Object assetToUnload) { foreach (var k in cache.Where(p => p.Value == (object)assetToUnload).Select(p => p.Key).ToList()) cache.Remove(k); }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };

        // A blank asset of the type: made with the first constructor that takes default arguments.
        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract) return null;
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
            {
                try
                {
                    var o = (Object)c.Invoke(c.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                    o.name = name;
                    return o;
                }
                catch (TargetInvocationException) { }
            }
            return null;
        }
    }

    // Placeholders stand for prefabs and scene objects that are not here. A placeholder's serialized
    // fields are filled as the missing asset would fill them: a public or [SerializeField] field of a
    // component, GameObject or Transform type gets a child object carrying it (named after the field,
    // to MaxDepth levels, and always for a script asked of it); arrays empty unless Resources/PrefabSlots.txt names
    // what they hold (it also names the script of an object named otherwise, the prefab a GameObject field holds, and
    // where a field's object is: "Script.field a/field" puts it under the host's child a, "MyGuild._guildInfo
    // ../_guildInfo" beside the script's object, "/Concepts" is the scene's object of that name), lists empty,
    // strings empty, other assets blank. What the code asks of
    // a placeholder it has: GetComponent makes a missing engine or add-on component, Transform.Find a missing child; a
    // game script is there only where the asset carries it.
    // A "wire Script child[:Component...] Widget.event method [item...]" line of PrefabSlots.txt is an event of a
    // widget that the asset wires to a method of its script (or of a script derived from it; Script may be the prefab's
    // name instead, for that prefab only): the child at that path ("." the script's own object) gets the components
    // named, then the widget, whose event list (onClick, onChange, onFinished) gets the call, and a popup list the
    // items; a tween so wired is left disabled until the script plays it, or with the item "enabled" plays as its
    // object is shown, as a tween enabled in the asset does.
    internal static class Placeholders
    {
        const int MaxDepth = 5;
        static Dictionary<string, Type> scripts;
        static int assemblyCount;

        // The MonoBehaviour class of that name in the loaded assemblies that use the engine, or null.
        internal static Type Script(string name)
        {
            Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
            if (scripts == null || all.Length != assemblyCount)
            {
                assemblyCount = all.Length;
                scripts = all.Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => typeof(MonoBehaviour).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition)
                    .GroupBy(x => x.Name).ToDictionary(g => g.Key, g => g.First());
            }
            return name != null && scripts.TryGetValue(name, out Type t) ? t : null;
        }

        // A loaded prefab: a template outside the scene that Instantiate copies.
        internal static GameObject Prefab(string name)
        {
            // A prefab named otherwise than its script: a "prefab script" line of PrefabSlots.txt names the script.
            return Build(name, Carried(name), null, 0, out _, true);
        }
        // The script an object of that name carries: the script of that name, or the one its "prefab script" line names.
        static Type Carried(string name) => Script(name) ?? Script(SlotNames(name)?[0]);
        // A scene root: built whole (a text file of its script's name describes it as one of a prefab does), then its life cycle runs.
        internal static GameObject SceneRoot(Type type)
        {
            GameObject go = Build(type.Name, type, null, 0, out _);
            string file = Path.Combine(EngineLoop.ResourcesPath, type.Name + ".txt");
            if (File.Exists(file)) Describe(go, file);
            return go;
        }

        // A text file of the prefab's path describes the missing prefab: each line a child path it holds ("." the prefab
        // itself), with an engine component or a game script ("A_Dummy/B_Camera:Camera") and a local position ("1 -4 0 2")
        // where it has them; a line "~clip length [time function parameter]..." is the prefab's default animation clip,
        // with its events.
        internal static void Describe(GameObject go, string file)
        {
            foreach (string[] w in File.ReadAllLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0))
            {
                if (w[0].StartsWith("~"))
                {
                    AnimationClip clip = AnimationClip.Parse(string.Join(" ", w).Substring(1));
                    go.GetComponent<Animation>().AddClip(go.GetComponent<Animation>().clip = clip, clip.name);
                    continue;
                }
                string[] part = w[0].Split(':');
                Transform child = part[0] == "." ? go.transform : go.transform.Find(part[0]);
                if (part.Length > 1 && child.GetComponent(part[1]) == null)
                {
                    if (Script(part[1]) is Type script) Add(child.gameObject, script);
                    else child.gameObject.AddComponent(Type.GetType("UnityEngine." + part[1]));
                }
                if (w.Length == 4) child.localPosition = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture));
            }
        }

        // A child found by name carries the script of its name, as a prefab does; its fields are set before its Awake, at
        // any depth, as a script's asked of a placeholder are (see Add).
        internal static Transform Child(Transform parent, string name)
        {
            GameObject go = Build(name, Carried(name), parent, Math.Min(parent.gameObject.placeholder + 1, MaxDepth - 1), out _);
            EngineLoop.Refresh(go);
            return go.transform;
        }
        // A game script (a MonoBehaviour of the game's own assembly) is there only where the asset carries it: asked of a
        // placeholder that doesn't, it is null, as in Unity. Engine and add-on components are made on asking.
        internal static bool GameScript(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly.GetName().Name == "Assembly-CSharp";
        internal static Component Make(GameObject go, Type type) => GameScript(type) ? null : Add(go, type);
        static Component Add(GameObject go, Type type)
        {
            if (!Makeable(type)) return null;
            // The missing asset holds one script: one made earlier when a base class of it was asked for stood for it.
            foreach (Component old in go.components.Where(o => o.made && type.IsSubclassOf(o.GetType())).ToList()) EngineLoop.DestroyNow(old);
            Component c = go.AddRaw(type);
            c.made = true;
            // A script the code asks for is the missing prefab's own: its fields are set before its Awake, at any depth.
            Fill(c, go.transform, Math.Min(go.placeholder, MaxDepth - 1));
            EngineLoop.Refresh(go);
            return c;
        }
        static bool Makeable(Type t) => t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform)
            && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        // A prefab (asset) is outside the scene from the start: what it is filled with doesn't run.
        static GameObject Build(string name, Type type, Transform parent, int depth, out Component made, bool asset = false)
        {
            var go = new GameObject(name) { placeholder = depth, assetRoot = asset };
            if (parent) go.transform.SetParentRaw(parent);
            made = Makeable(type) ? go.AddRaw(type) : null;
            if (made) Fill(made, go.transform, depth);
            return go;
        }

        static void Fill(object target, Transform host, int depth)
        {
            // An object-reference slot of the asset: a child object carrying it, named after the slot; a name "../name"
            // puts it under the script's parent object instead (a panel the prefab holds beside the script's own), a
            // path "a/b" under the host's child a (an earlier slot's object, as the prefab groups a panel's part under it).
            object Slot(Type t, string name)
            {
                // A name "/name" is an object the scene made before the script's, which the scene file's slot refers to (also
                // one the scene holds hidden).
                if (name[0] == '/' && EngineLoop.Live().FirstOrDefault(g => g.name == name.Substring(1)) is GameObject found)
                    return t == typeof(GameObject) ? found : t == typeof(Transform) ? found.transform : found.GetComponent(t);
                Transform under = host;
                for (; name.StartsWith("../"); name = name.Substring(3)) under = under.parent ? under.parent : under;
                for (int cut; (cut = name.IndexOf('/')) >= 0; name = name.Substring(cut + 1)) under = under.Find(name.Substring(0, cut));
                // The script's own object placed beside it by an earlier slot of the prefab (one panel two scripts hold).
                if (under != host && under.children.FirstOrDefault(c => c.name == name)?.gameObject.components.FirstOrDefault(t.IsInstanceOfType) is Component had) return had;
                GameObject child = Build(name, t == typeof(GameObject) || t == typeof(Transform) ? Carried(name) ?? t : t, under, depth + 1, out Component made);
                return t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : made;
            }
            bool IsSlot(Type t) => t == typeof(GameObject) || t == typeof(Transform) || Makeable(t);
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                // An array the script gives a length to has that many slots in the editor, each filled; PrefabSlots.txt
                // names what a missing asset's array holds.
                string[] names = SlotNames(target.GetType().Name + "." + f.Name);
                if (f.GetValue(target) == null && t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), names?.Length ?? 0));
                if (f.GetValue(target) is Array slots && IsSlot(t.GetElementType()) && depth < MaxDepth)
                    for (int i = 0; i < slots.Length && (names == null || i < names.Length); i++)
                        if (slots.GetValue(i) == null) slots.SetValue(Slot(t.GetElementType(), names?[i] ?? f.Name + i), i);
                if (f.GetValue(target) != null) continue;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (IsSlot(t))
                {
                    if (depth >= MaxDepth) continue;
                    // A GameObject field that PrefabSlots.txt names by a plain name holds the prefab of that name, an asset
                    // outside the scene; other names are the place of the field's object.
                    // A component's place named as an earlier slot's object: the prefab's one object holds both.
                    GameObject same = names == null || !Makeable(t) ? null : Enumerable.Range(0, host.childCount).Select(i => host.GetChild(i).gameObject)
                        .FirstOrDefault(g => g.name == names[0] && g.placeholder >= 0);
                    v = same != null ? Add(same, t) : names != null && t == typeof(GameObject) && !names[0].Contains('/') ? Prefab(names[0]) : Slot(t, names?[0] ?? f.Name);
                }
                else if (typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)) v = Resources.Blank(t, f.Name);
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.") && t.GetConstructor(Type.EmptyTypes) != null && depth < MaxDepth)
                    Fill(v = Activator.CreateInstance(t), host, depth + 1);
                if (v != null) f.SetValue(target, v);
            }
            if (target is MonoBehaviour script) Wire(script, host);
            // "animator <object> <state> <length> [<time> <function>]..." lines: the states of a missing controller.
            if (target is Animator animator)
            {
                string file = Path.Combine(EngineLoop.ResourcesPath, "PrefabSlots.txt");
                foreach (string[] w in File.Exists(file) ? File.ReadLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)) : Enumerable.Empty<string[]>())
                {
                    if (w.Length < 4 || w[0] != "animator" || w[1] != host.name) continue;
                    var clip = new AnimationClip { name = w[2], length = float.Parse(w[3], CultureInfo.InvariantCulture) };
                    for (int i = 4; i + 1 < w.Length; i += 2) clip.AddEvent(new AnimationEvent { time = float.Parse(w[i], CultureInfo.InvariantCulture), functionName = w[i + 1] });
                    animator.states.Add(clip);
                }
                if (animator.states.Count > 0) animator.Play(animator.states[0]);
            }
        }

        // The "wire" lines of Resources/PrefabSlots.txt for the script (see above).
        static void Wire(MonoBehaviour script, Transform host)
        {
            string file = Path.Combine(EngineLoop.ResourcesPath, "PrefabSlots.txt");
            if (!File.Exists(file)) return;
            foreach (string[] w in File.ReadLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                if (w.Length < 5 || w[0] != "wire") continue;
                Type t = script.GetType();
                while (t != null && t.Name != w[1]) t = t.BaseType;
                if (t == null && (host.name != w[1] || Carried(w[1]) != script.GetType())) continue;
                string[] path = w[2].Split(':'), ev = w[3].Split('.');
                GameObject widget = path[0] == "." ? host.gameObject : host.Find(path[0]).gameObject;
                foreach (string c in path.Skip(1)) widget.GetComponent(c);
                Component comp = widget.GetComponent(ev[0]);
                var calls = (System.Collections.IList)comp.GetType().GetField(ev[1]).GetValue(comp);
                calls.Add(Activator.CreateInstance(calls.GetType().GetGenericArguments()[0], script, w[4]));
                if (ev[1] == "onFinished") ((Behaviour)comp).enabled = w.Length > 5 && w[5] == "enabled";
                else if (w.Length > 5) comp.GetType().GetField("items").SetValue(comp, w.Skip(5).ToList());
            }
        }

        // The objects a missing asset's field holds ("Script.field name name ..." lines of Resources/PrefabSlots.txt), else null.
        static string[] SlotNames(string field)
        {
            string file = Path.Combine(EngineLoop.ResourcesPath, "PrefabSlots.txt");
            string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(field + " ")) : null;
            return line?.Substring(field.Length + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        // The fields the editor would show: instance fields, public or [SerializeField], not hidden.
        static IEnumerable<FieldInfo> Fields(Type type) => Cloner.Declared(type).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField)))
            && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsDefined(typeof(HideInInspector)));
    }
}
