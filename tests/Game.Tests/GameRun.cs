// Shared helper of the tests: a game start against the server stand-in on a free loopback port, driven as the
// host drives it (messages sent to named objects, text typed into inputs) through the engine's frame loop.
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game keeps its state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

public sealed class GameRun : IDisposable
{
    public readonly GameServer.Server Server;
    public readonly string Root, Data;
    /// <summary>What the game logged (Debug and its own log queue) and what the server answered, this start.</summary>
    public readonly List<string> Log = new(), Served = new();

    public GameRun()
    {
        Root = Directory.CreateTempSubdirectory("game-test-").FullName;
        Data = Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
        string patch = Path.Combine(AppContext.BaseDirectory, "patch");
        Assert.True(File.Exists(Path.Combine(patch, "client_game_data.json")), "patch folder missing beside the tests");
        Server = new GameServer.Server(0, patch) { Log = line => { lock (Served) Served.Add(line); } };
        Server.Start();
        string res = Path.Combine(Root, "Resources");
        Directory.CreateDirectory(res);
        foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"))) File.Copy(f, Path.Combine(res, Path.GetFileName(f)));
        File.WriteAllText(Path.Combine(res, "ConnectURL.txt"), $"[{{\"service\":\"service_zq\",\"web_url\":\"{Server.WebURL}\",\"patch_url\":\"{Server.WebURL}/patch/\",\"upload_url\":\"{Server.WebURL}/upload/\"}}]");
        Start();
    }

    /// <summary>Starts the game anew, as a new process on the same device would: the engine emptied, the game's
    /// and add-ons' statics back to their first values, the same saved data and server.</summary>
    public void Start()
    {
        EngineLoop.Reset();
        foreach (Type t in new[] { typeof(LoginScene), typeof(UIInput) }.SelectMany(t => t.Assembly.GetTypes()))
        {
            if (t.IsGenericTypeDefinition || t.Name.Contains('<')) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            t.TypeInitializer?.Invoke(null, null);
        }
        EngineLoop.PersistentDataPath = Data;
        EngineLoop.ResourcesPath = Path.Combine(Root, "Resources");
        EngineLoop.LogHook = (type, text) => Log.Add(text);
        lock (Served) Served.Clear();
        Log.Clear();
        Program.RegisterScenes();
        Application.LoadLevel("Login");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.LogHook = null;
        Server.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>Runs frames until the condition holds (false if it doesn't within the frames).</summary>
    public bool Until(Func<bool> condition, int frames = 600) => EngineLoop.RunUntil(() =>
    {
        Log.AddRange(TELSAVAN.GetLastLog().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        return condition();
    }, frames);

    public bool Logged(string text) => Log.Any(l => l.Contains(text));
    public bool WasServed(string route) { lock (Served) return Served.Any(l => l.StartsWith("[server] " + route)); }

    GameObject Find(string name)
    {
        GameObject g = null;
        Assert.True(Until(() => (g = GameObject.Find(name)) != null, 300), name + " never appeared");
        return g;
    }
    /// <summary>A button wired to the method, pressed.</summary>
    public void Tap(string name, string method)
    {
        Find(name).SendMessage(method);
        Until(() => false, 1);
    }
    public void Type(string name, string text) => Find(name).GetComponent<UIInput>().value = text;
    public popMsgBox Popup => Object.FindObjectOfType<popMsgBox>();

    /// <summary>Waits for the game data and login buttons of the Login scene.</summary>
    public void Ready() => Assert.True(Until(() => ResourceDB.IsLoadedAssets, 900), "game data never loaded");

    /// <summary>A new account through the login popups, as a player makes one.</summary>
    public void Join(string id, string pw, string again = null)
    {
        Ready();
        Tap("LoginScene", "OnBtnLogin");
        Tap("PopIDAndPW", "OnBtnJoin");
        Type("inputID", id);
        Type("inputPW", pw);
        Type("inputAgainPW", again ?? pw);
        Tap("PopCreateAccount", "OnBtnJoin");
    }

    /// <summary>A new player: new account, then the character made in the Create scene, into the lobby.</summary>
    public void NewPlayer(string id, string pw)
    {
        Join(id, pw);
        Enter("Create");
        Assert.True(Until(() => Logged("Selected Class")), "no class selected");
        Tap("panelNewCreate", "OnClick_OK");
        Assert.True(Until(() => Application.loadedLevelName == "Lobby"), "Create never led to the lobby");
    }

    /// <summary>Touches the screen once the login has chosen the next scene, and waits until it is loaded.</summary>
    public void Enter(string scene)
    {
        Assert.True(Until(() => Logged("Login -> " + scene)), "login never chose " + scene);
        Tap("m_LoginPanel", "OnClick_TouchScreen");
        Assert.True(Until(() => Application.loadedLevelName == scene), scene + " never loaded");
    }
}
