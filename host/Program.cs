// The start: does Unity's part and no more. It points the engine stand-in at the built Resources folder,
// registers the scene list (scene name to the root components its scene holds), loads "Login" and runs the
// frame loop until the game quits or the optional frame limit passes. As Unity's input would, it reads typed
// commands from standard input, one a line, each waiting (up to 20 s) until its object is there:
//   tap <object> [method]   sends the method (default OnClick) to the object, as a button wired to it would
//   type <object> <text>    types the text into the object's UIInput
//   wait <text>             waits (up to 20 s) until the game logs a line holding the text
//   list                    lists the active objects
//   quit                    quits the game
// Usage: dotnet run --project host [-- --frames N]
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
        EngineLoop.RegisterScene("Create", Cameras, typeof(NewCreateScene));
        EngineLoop.RegisterScene("Lobby", () => { Cameras(); Root("Lobby"); Root("SceneMain"); Root("Unitparty");
            Root("NPC_Dummy", "Roadwin", "Ortar", "Toby", "Nike", "Warehousekeeper", "Raisonetranger", "Hougenwuei"); }, typeof(LobbyScene));
        EngineLoop.RegisterScene("Worldmap", Cameras, typeof(WorldmapScene));
        EngineLoop.RegisterScene("Arena", () => { Cameras(); Root("Unitparty"); }, typeof(ArenaScene));
        EngineLoop.RegisterScene("ArenaBattle", () => { Cameras(); Root("Battle"); Root("SceneMain"); Panels("BattleStart", "ResultWin", "ResultLose", "UseSkillToast"); }, typeof(ArenaBattleScene));
        EngineLoop.RegisterScene("Crusade", Cameras, typeof(CrusaderScene));
        EngineLoop.RegisterScene("CrusadeBattle", () => { Cameras(); Root("Battle"); }, typeof(CrusaderBattleScene));
        EngineLoop.RegisterScene("Labyrinth", Cameras, typeof(LabyrinthScene));
        EngineLoop.RegisterScene("LabyrinthBattle", () => { Cameras(); Root("Battle"); }, typeof(LabyrinthBattleScene));
        EngineLoop.RegisterScene("GuildRaid", Cameras, typeof(GuildRaidScene));
        EngineLoop.RegisterScene("GuildRaidBattle", () => { Cameras(); Root("BossBattle"); }, typeof(GuildRaidBattleScene));
        EngineLoop.RegisterScene("Farm", Cameras, typeof(FarmScene));
        EngineLoop.RegisterScene("GachaEffect", Cameras, typeof(GachaEffectScene));
        EngineLoop.RegisterScene("Tutorial", () => { Cameras(); Root("Field"); Root("Battle"); Root("SceneMain"); }, typeof(TutorialScene));
        // The dungeon scenes that the world map data names.
        EngineLoop.RegisterScene("Field_Forest", () => { Cameras(); Root("Field"); Root("Battle"); Root("SceneMain"); Root("Unitparty"); }, typeof(DungeonScene));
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

    /// <summary>A named scene object whose content is missing: a placeholder, as a missing prefab is, holding the
    /// named children (spawn points) the scene places in it.</summary>
    static void Root(string name, params string[] children)
    {
        var root = (GameObject)Object.Instantiate(Resources.Load(name));
        root.name = name;
        foreach (string child in children) root.transform.Find(child);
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
        var input = new ConcurrentQueue<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Enqueue(line); }) { IsBackground = true }.Start();
        Application.LoadLevel("Login");
        string pending = null, scene = "";
        int waited = 0;
        for (int n = 0; !EngineLoop.QuitRequested && (frames < 0 || n < frames); n++)
        {
            if (pending == null && input.TryDequeue(out pending)) waited = 0;
            if (pending == null) logged.Clear();
            if (pending != null && (Command(pending.Trim()) || ++waited > 600))
            {
                if (waited > 600) Console.WriteLine("[host] gave up: " + pending);
                pending = null;
            }
            EngineLoop.Run(1);
            // The game's own log queue: its lines go to the console too once the game stops printing them itself.
            foreach (string text in TELSAVAN.GetLastLog().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                logged.Enqueue(text);
                if (!TELSAVAN.isLog()) Console.WriteLine(text);
            }
            if (Application.loadedLevelName != scene) Console.WriteLine("[host] scene " + (scene = Application.loadedLevelName));
        }
    }

    /// <summary>Runs one typed command; false while its object isn't there yet.</summary>
    static bool Command(string line)
    {
        string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        GameObject target = w.Length > 1 ? GameObject.Find(w[1]) : null;
        switch (w[0])
        {
            case "tap":
                if (target == null) return false;
                target.SendMessage(w.Length > 2 ? w[2] : "OnClick");
                return true;
            case "type":
                if (target == null || target.GetComponent<UIInput>() == null) return false;
                target.GetComponent<UIInput>().value = w.Length > 2 ? w[2] : "";
                return true;
            case "wait":
                bool seen = false;
                while (logged.TryDequeue(out string text)) seen |= text.Contains(line.Substring(5));
                return seen;
            case "list":
                foreach (GameObject g in EngineLoop.AllObjects.Where(g => g.activeInHierarchy)) Console.WriteLine("[host] " + PathOf(g.transform));
                return true;
            case "quit":
                Application.Quit();
                return true;
        }
        Console.WriteLine("[host] unknown command: " + line);
        return true;
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
