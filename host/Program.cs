// The start: does Unity's part and no more. It points the engine stand-in at the built Resources folder,
// registers the scene list (scene name to the root components its scene holds), loads "Login" and runs the
// frame loop until the game quits or the optional frame limit passes. As Unity's input would, it reads typed
// commands from standard input, one a line, each waiting (up to 20 s) until its object is there:
//   tap <object> [method]   sends the method (default OnClick) to the object, as a button wired to it would
//                           (<object> may be name#n, the n-th object of that name, e.g. a list's rows)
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
            Root("NPC_Dummy", "Roadwin", "Ortar", "Toby", "Nike", "Warehousekeeper", "Raisonetranger");
            Root("ChatObject").transform.parent = GameObject.Find("UI Root").transform; }, typeof(LobbyScene)); // the chat panel
        EngineLoop.RegisterScene("Worldmap", Cameras, typeof(WorldmapScene));
        EngineLoop.RegisterScene("Arena", Cameras, typeof(ArenaScene));
        EngineLoop.RegisterScene("ArenaBattle", () => { Cameras(); Root("Battle"); }, typeof(ArenaBattleScene));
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
    static GameObject Root(string name, params string[] children)
    {
        var root = (GameObject)Object.Instantiate(Resources.Load(name));
        root.name = name;
        foreach (string child in children) root.transform.Find(child);
        return root;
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
        // "name#n" is the n-th active object of that name, for rows of a list that share one name.
        string[] nth = w.Length > 1 ? w[1].Split('#') : null;
        GameObject target = nth == null ? null : nth.Length == 2 && int.TryParse(nth[1], out int n)
            ? EngineLoop.AllObjects.Where(g => g.activeInHierarchy && g.name == nth[0]).Skip(n - 1).FirstOrDefault() : GameObject.Find(w[1]);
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
