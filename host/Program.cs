// The start: does Unity's part and no more. It points the engine stand-in at the built Resources folder,
// registers the scene list (scene name to the root components its scene holds), loads "Login" and runs the
// frame loop until the game quits or the optional frame limit passes. As Unity's input would, it reads typed
// commands from standard input, one a line, each waiting (up to 20 s) until its object is there (a tap, also until its
// scripts have started and the game takes UI input again, which a fade turns off):
//   tap <object> [method [arg]]  sends the method (default OnClick) to the object, as a button wired to it would
//                           (<object> may be name#n, the n-th object of that name, e.g. a list's rows); a
//                           method that takes a GameObject gets the object's child of that name (a tab's toggle,
//                           pressed first; one that takes nothing, the toggle pressed; "/a/b", the object at that path
//                           from the scene's root), any other the text
//   type <object> <text>    types the text into the object's UIInput ("type keyboard <text>": on the device keyboard the game opened)
//   slide <object> <value>  drags the object's UISlider to the value (0 to 1)
//   wait <text>             waits (up to 20 s) until the game logs a line holding the text (since the last other command)
//   list                    lists the active objects, each label's or input's text (a bar's or slider's value) beside it
//   pause / resume          the application goes to the background / comes back (OnApplicationPause)
//   quit                    quits the game
// Usage: dotnet run --project host [-- --frames N] [--scene <first scene>]
using System.Collections.Concurrent;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>The scene list: each scene with the objects its missing scene file would hold (the cameras, the
    /// NGUI root and the named roots the scripts look for) and its root components.</summary>
    public static void RegisterScenes()
    {
        EngineLoop.RegisterScene("Login", Cameras, typeof(LoginScene));
        EngineLoop.RegisterScene("Loading", Cameras, typeof(LoadingScene));
        // The creation scene's camera moves between the class step and the style step with its "camera_step" clip.
        EngineLoop.RegisterScene("Create", () => { Cameras(); Camera.main.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { length = 1f }, "camera_step"); },
            typeof(NewCreateScene));
        EngineLoop.RegisterScene("Lobby", () => { Cameras(); Root("Lobby"); Root("SceneMain"); Root("Unitparty");
            // The NPCs stand where the hero starts, the shop's (CraftWorker) a walk away, on the ground.
            Root("NPC_Dummy", "Roadwin", "Ortar", "Toby", "Nike", "Warehousekeeper", "Raisonetranger", "Hougenwuei", "CraftWorker").transform.Find("CraftWorker").localPosition = new Vector3(0f, 0f, 8f);
            Ground(null);
            Root("ChatObject", "allChatView/ChatList", "guildChatView/ChatList").transform.parent = GameObject.Find("UI Root").transform; }, typeof(LobbyScene));
        EngineLoop.RegisterScene("Worldmap", () => { Cameras(); StageSlots(); ModeToggles(); Root("Unitparty"); }, typeof(WorldmapScene));
        EngineLoop.RegisterScene("Arena", () => { Cameras(); Root("Unitparty"); }, typeof(ArenaScene));
        EngineLoop.RegisterScene("ArenaBattle", () => { Cameras(); Root("Battle"); Root("SceneMain"); Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); }, typeof(ArenaBattleScene));
        EngineLoop.RegisterScene("Crusade", () => { Cameras(); Root("Unitparty"); }, typeof(CrusaderScene));
        EngineLoop.RegisterScene("CrusadeBattle", () => { Cameras(); Root("Battle"); Root("SceneMain"); Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); }, typeof(CrusaderBattleScene));
        EngineLoop.RegisterScene("Labyrinth", () => { Cameras(); Root("Unitparty");
            Root("LabyrinthMap").transform.parent = GameObject.Find("UI Root").transform; }, typeof(LabyrinthScene));
        EngineLoop.RegisterScene("LabyrinthBattle", () => { Cameras(); Root("Battle", "Battle"); Root("SceneMain"); Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); }, typeof(LabyrinthBattleScene));
        EngineLoop.RegisterScene("GuildRaid", () => { Cameras(); Root("Unitparty"); }, typeof(GuildRaidScene));
        EngineLoop.RegisterScene("GuildRaidBattle", () => { Cameras(); Root("BossBattle", "BossBattle"); Root("SceneMain");
            Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); }, typeof(GuildRaidBattleScene));
        EngineLoop.RegisterScene("Farm", Cameras, typeof(FarmScene));
        EngineLoop.RegisterScene("GachaEffect", Cameras, typeof(GachaEffectScene));
        EngineLoop.RegisterScene("Tutorial", () => { Cameras(); Root("Field", "F_Camera"); Root("Battle", "Battle"); Root("SceneMain"); }, typeof(TutorialScene));
        // The effect test and effect tool scenes, which a developer opens by themselves (--scene).
        EngineLoop.RegisterScene("EffectScene", () => { Cameras(); Root("F_Camera"); Root("P_Dummy", "A_Dummy/B_Camera");
            Root("Battle", Enumerable.Range(1, 5).SelectMany(n => new[] { "Battle/pos/lpos_0" + n, "Battle/pos/rpos_0" + n }).ToArray());
            Panels("BattleStart", "ResultWin", "ResultLose"); }, typeof(EffectTestScene));
        EngineLoop.RegisterScene("EffectTool", Cameras, typeof(EffectToolScene));
        // The dungeon scenes that the world map data names.
        EngineLoop.RegisterScene("Dungeon_Forest", () => { Cameras(); Root("Field", "F_Camera"); Fields("Dungeon_Forest"); Root("Battle", "Battle", "P_Dummy/A_Dummy/B_Camera"); Root("SceneMain"); Root("Unitparty");
            Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); GainItems(); }, typeof(DungeonScene));
    }

    /// <summary>The main camera and the NGUI root with its camera, which every scene holds.</summary>
    static void Cameras()
    {
        var camera = new GameObject("Camera") { layer = LayerMask.NameToLayer("NGUI") };
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().cullingMask = ~(1 << camera.layer);
        camera.transform.parent = new GameObject("UI Root").transform;
        camera.AddComponent<Camera>().cullingMask = 1 << camera.layer;
        camera.AddComponent<UICamera>();
    }

    /// <summary>The world map's chapters (UI Root/Concepts/group) with a button per stage named by its number, as
    /// the world map data lists them, each pressing WorldmapScene.TouchDungeon.</summary>
    static void StageSlots()
    {
        var concepts = new GameObject("Concepts").transform;
        concepts.parent = GameObject.Find("UI Root").transform;
        foreach (WorldMapInfo group in WorldMapData.WorldMapInfoList)
        {
            var g = new GameObject(group.Group.ToString()).transform;
            g.parent = concepts;
            foreach (DungeonInfo field in group.SubFields)
            {
                var slot = new GameObject(field.Id.ToString());
                slot.transform.parent = g;
                // The slot's own button is the one the stage's handler reads, also when the tutorial's focus passes the touch on.
                var button = slot.AddComponent<UIButton>();
                EventDelegate.Add(button.onClick, () =>
                {
                    UIButton touched = UIButton.current;
                    UIButton.current = button;
                    try { WorldmapScene.instance.TouchDungeon(); } finally { UIButton.current = touched; }
                });
            }
        }
    }

    /// <summary>The world map's normal and hero mode toggles (UI Root/m_ToggleNormalMode, m_ToggleHeroMode): one group,
    /// each with its sprite and its mode's name on its label, a change calling the world map's handler of the toggle;
    /// and the hero background (UI Root/m_sprDifficultyBG).</summary>
    static void ModeToggles()
    {
        foreach (var (name, mode) in new[] { ("m_ToggleNormalMode", "일반모드"), ("m_ToggleHeroMode", "영웅모드") })
        {
            var toggle = new GameObject(name).AddComponent<UIToggle>();
            toggle.transform.parent = GameObject.Find("UI Root").transform;
            toggle.gameObject.AddComponent<UISprite>();
            toggle.group = 1;
            var label = new GameObject("UILabel").AddComponent<UILabel>();
            label.transform.parent = toggle.transform;
            label.text = LocalizeManager.Translate(mode);
            EventDelegate.Add(toggle.onChange, () => WorldmapScene.instance.SendMessage(name.Replace("m_Toggle", "OnToggle")));
        }
        // The hero grade's background, hidden until a hero grade shows it.
        var background = new GameObject("m_sprDifficultyBG").AddComponent<UISprite>();
        background.transform.parent = GameObject.Find("UI Root").transform;
        background.gameObject.SetActive(false);
    }

    /// <summary>A dungeon scene's fields under "Field": the scene's own field and one per stage tag that the world map
    /// data sends to it, each with the start, the boss's spot and the monsters' spots along a line, on a flat ground.</summary>
    static void Fields(string scene)
    {
        Transform root = GameObject.Find("Field").transform.Find(scene);
        foreach (Transform field in WorldMapData.WorldMapInfoList.SelectMany(g => g.SubFields).Where(d => d.SceneName == scene)
                     .Select(d => root.Find(d.Tag)).Append(root))
        {
            field.Find("Start_Position").localPosition = Vector3.zero;
            for (int i = 1; i <= 4; i++) field.Find("Monster_Dummy/Mob_" + i).localPosition = new Vector3(0f, 0f, 20f * i);
            field.Find("Boss_Dummy").localPosition = new Vector3(0f, 0f, 100f);
        }
        Ground(root);
    }

    /// <summary>A flat ground (the C_Ground layer the heroes stand on) under the parent.</summary>
    static void Ground(Transform parent)
    {
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("C_Ground") }.AddComponent<BoxCollider>();
        ground.transform.parent = parent;
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(1000f, 1f, 1000f);
    }

    /// <summary>The dungeon's counters of what the field gives (GainItemList), one GainItem for each kind.</summary>
    static void GainItems()
    {
        var list = new GameObject("GainItemList");
        list.transform.parent = GameObject.Find("UI Root").transform;
        foreach (GainItemType type in Enum.GetValues(typeof(GainItemType)))
            if (type != GainItemType.None)
            {
                var item = (GameObject)Object.Instantiate(Resources.Load("GainItem"));
                item.transform.parent = list.transform;
                item.GetComponent<GainItem>().type = type;
            }
        list.AddComponent<GainItemList>();
    }

    /// <summary>A named scene object whose content is missing: a placeholder, as a missing prefab is, holding the
    /// named children (spawn points) the scene places in it.</summary>
    static GameObject Root(string name, params string[] children)
    {
        var prefab = (GameObject)Resources.Load(name);
        foreach (string child in children) prefab.transform.Find(child);
        var root = (GameObject)Object.Instantiate(prefab);
        root.name = name;
        return root;
    }

    /// <summary>The scene's panels under its NGUI root whose content is missing: placeholders carrying the panel of each name.</summary>
    static void Panels(params string[] names)
    {
        foreach (string name in names)
        {
            var panel = (GameObject)Object.Instantiate(Resources.Load(name));
            panel.name = name;
            panel.transform.parent = GameObject.Find("UI Root").transform;
        }
    }

    static readonly ConcurrentQueue<string> logged = new ConcurrentQueue<string>();

    public static void Main(string[] args)
    {
        int frames = Array.IndexOf(args, "--frames") is int i && i >= 0 ? int.Parse(args[i + 1]) : -1;
        EngineLoop.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        RegisterScenes();
        EngineLoop.LogHook = (type, text) => logged.Enqueue(text);
        // The game's own log queue keeps seven lines: it is read after each script's step, and its lines go to the
        // console too once the game stops printing them itself.
        EngineLoop.ScriptHook = () =>
        {
            foreach (string text in TELSAVAN.GetLastLog().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                logged.Enqueue(text);
                if (!TELSAVAN.isLog()) Console.WriteLine(text);
            }
        };
        var input = new ConcurrentQueue<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Enqueue(line); }) { IsBackground = true }.Start();
        Application.LoadLevel(Array.IndexOf(args, "--scene") is int k && k >= 0 ? args[k + 1] : "Login");
        string pending = null, scene = "";
        int waited = 0;
        for (int n = 0; !EngineLoop.QuitRequested && (frames < 0 || n < frames); n++)
        {
            if (pending == null && input.TryDequeue(out pending))
            {
                waited = 0;
                // A wait looks at the lines logged since the last other command was taken, up to the line it waits for.
                if (!pending.TrimStart().StartsWith("wait ")) logged.Clear();
            }
            if (pending != null && (Command(pending.Trim()) || ++waited > 600))
            {
                if (waited > 600) Console.WriteLine("[host] gave up: " + pending);
                pending = null;
            }
            EngineLoop.Run(1);
            if (Application.loadedLevelName != scene) Console.WriteLine("[host] scene " + (scene = Application.loadedLevelName));
        }
    }

    /// <summary>Runs one typed command; false while its object isn't there yet.</summary>
    static bool Command(string line)
    {
        string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // A name with spaces is quoted: tap "stage 0" OnClick_Stage
        if (w.Length > 1 && w[1].StartsWith('"') && line.IndexOf('"', line.IndexOf('"') + 1) is int q and > 0)
            w = new[] { w[0], line[(line.IndexOf('"') + 1)..q] }.Concat(line[(q + 1)..].Trim() is string rest && rest != "" ? new[] { rest } : Array.Empty<string>()).ToArray();
        if (w.Length == 0) return true;
        // "name#n" is the n-th active object of that name, for rows of a list that share one name.
        string[] nth = w.Length > 1 ? w[1].Split('#') : null;
        GameObject target = nth == null ? null : nth.Length == 2 && int.TryParse(nth[1], out int n)
            ? EngineLoop.AllObjects.Where(g => g.activeInHierarchy && g.name == nth[0]).Skip(n - 1).FirstOrDefault() : GameObject.Find(w[1]);
        switch (w[0])
        {
            case "tap":
                // A finger's tap lands only while the game takes UI input (a fade turns it off: the UI camera's eventType World_3D).
                // As in Unity, where a touch is handled in a frame's Update, it reaches the object's scripts after their Start.
                if (target == null || !EngineLoop.Started(target) || Object.FindObjectsOfType<UICamera>().Any(c => c.eventType == UICamera.EventType.World_3D)) return false;
                string[] m = (w.Length > 2 ? w[2] : "OnClick").Split(' ', 2);
                object arg = m.Length > 1 ? m[1] : null;
                if (m.Length > 1 && target.GetComponents<MonoBehaviour>().Select(c => c.GetType().GetMethod(m[0])).FirstOrDefault(x => x != null)
                    ?.GetParameters() is { } p && (p.Length == 0 || p[0].ParameterType == typeof(GameObject)))
                {
                    // "/a/b" is an object anywhere, by its path from the scene's root (another player's hero), not a toggle.
                    bool rooted = m[1].StartsWith('/');
                    GameObject button = rooted ? GameObject.Find(m[1]) : target.transform.Find(m[1])?.gameObject;
                    if (!rooted) button?.GetComponent<UIToggle>()?.SendMessage("OnClick");
                    arg = button;
                }
                target.SendMessage(m[0], arg);
                return true;
            case "type":
                if (w.Length > 1 && w[1] == "keyboard") return EngineLoop.TypeOnKeyboard(w.Length > 2 ? w[2] : "");
                if (target == null || target.GetComponent<UIInput>() == null) return false;
                target.GetComponent<UIInput>().value = w.Length > 2 ? w[2] : "";
                return true;
            case "slide":
                if (target == null || target.GetComponent<UISlider>() == null || w.Length < 3) return false;
                target.GetComponent<UISlider>().value = float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture);
                return true;
            case "wait":
                while (logged.TryDequeue(out string text)) if (text.Contains(line.Substring(5))) return true;
                return false;
            case "list":
                foreach (GameObject g in EngineLoop.AllObjects.Where(g => g.activeInHierarchy)) Console.WriteLine("[host] " + PathOf(g.transform) + Text(g));
                return true;
            case "pause":
            case "resume":
                EngineLoop.Pause(w[0] == "pause");
                return true;
            case "quit":
                Application.Quit();
                return true;
        }
        Console.WriteLine("[host] unknown command: " + line);
        return true;
    }

    /// <summary>What the object's input or label shows, quoted, or a bar's value (a slider, a scroll bar), or nothing
    /// (GetComponents makes no placeholder's component).</summary>
    static string Text(GameObject g) =>
        g.GetComponents<UIInput>().FirstOrDefault() is UIInput input ? $"  \"{input.value}\""
        : g.GetComponents<UILabel>().FirstOrDefault() is UILabel label ? $"  \"{label.text}\""
        : g.GetComponents<UIProgressBar>().FirstOrDefault() is UIProgressBar bar ? $"  {bar.value}" : "";

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
