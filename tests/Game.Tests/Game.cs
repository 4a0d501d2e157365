// Shared helpers of the tests. A Device is what lasts between starts of the game: the server stand-in it talks to
// (on a free loopback port) and its folders. Each start of the game runs in a load context of its own, so the
// game, the engine and the add-ons start with fresh statics, as a new process would. A Game is one such start,
// driven as the host drives it (messages sent to named objects, text typed into inputs) through the frame loop.
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

public sealed class Device : IDisposable
{
    public readonly GameServer.Server Server;
    public readonly string Root;
    readonly List<string> Served = new();

    public Device()
    {
        Root = Directory.CreateTempSubdirectory("game-test-").FullName;
        string patch = Path.Combine(AppContext.BaseDirectory, "patch"), res = Path.Combine(Root, "Resources");
        Assert.True(File.Exists(Path.Combine(patch, "client_game_data.json")), "patch folder missing beside the tests");
        // The tests' new characters start past the tutorial; the tutorial's own test switches it back on.
        Server = new GameServer.Server(0, patch) { Log = line => { lock (Served) Served.Add(line); }, Tutorial = false };
        Server.Start();
        Directory.CreateDirectory(res);
        string built = Path.Combine(AppContext.BaseDirectory, "Resources");
        foreach (string f in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(res, Path.GetRelativePath(built, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        File.WriteAllText(Path.Combine(res, "ConnectURL.txt"), $"[{{\"service\":\"service_zq\",\"web_url\":\"{Server.WebURL}\",\"patch_url\":\"{Server.WebURL}/patch/\",\"upload_url\":\"{Server.WebURL}/upload/\"}}]");
    }

    public void Dispose()
    {
        Server.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>Starts the game anew and runs the body (a method or a lambda that captures nothing) in that start.</summary>
    public void Run(Action<Game> body) => Start(body);
    public T Run<T>(Func<Game, T> body) => (T)Start(body);

    object Start(Delegate body)
    {
        Assert.True(body.Target == null || body.Target.GetType().Name == "<>c", "a start's body must capture nothing");
        lock (Served) Served.Clear();
        Assembly tests = new Context().LoadFromAssemblyName(typeof(Device).Assembly.GetName());
        MethodInfo m = body.Method;
        Type type = tests.GetType(m.DeclaringType.FullName, true);
        object target = m.IsStatic ? null : type.GetField("<>9", BindingFlags.Static | BindingFlags.Public).GetValue(null);
        var game = (IDisposable)Activator.CreateInstance(tests.GetType(typeof(Game).FullName), Root, Served);
        try { return type.GetMethod(m.Name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, new object[] { game }); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        finally { game.Dispose(); }
    }

    /// <summary>Loads its own copy of the game, the engine and add-on stand-ins, the host and these tests.</summary>
    sealed class Context : AssemblyLoadContext
    {
        static readonly string[] Fresh = { "Assembly-CSharp", "Plugins", "UnityEngine", "Host", "Game.Tests" };
        protected override Assembly Load(AssemblyName name) =>
            Fresh.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
}

public sealed class Game : IDisposable
{
    /// <summary>What the game logged (Debug and its own log queue), and the server's log since the start.</summary>
    public readonly List<string> Log = new(), Served;

    public Game(string root, List<string> served)
    {
        Served = served;
        EngineLoop.PersistentDataPath = Path.Combine(root, "data");
        EngineLoop.ResourcesPath = Path.Combine(root, "Resources");
        EngineLoop.LogHook = (type, text) => { lock (Log) Log.Add(text); };
        EngineLoop.ScriptHook = () => { lock (Log) Log.AddRange(TELSAVAN.GetLastLog().Split('\n', StringSplitOptions.RemoveEmptyEntries)); };
        Program.RegisterScenes();
        Application.LoadLevel("Login");
    }

    public void Dispose() => EngineLoop.Reset();

    /// <summary>Runs frames until the condition holds (false if it doesn't within the frames).</summary>
    public bool Until(Func<bool> condition, int frames = 600) => EngineLoop.RunUntil(condition, frames);

    /// <summary>Runs frames until the condition holds, else fails with what the game logged last.</summary>
    public void Wait(Func<bool> condition, string what, int frames = 600) =>
        Assert.True(Until(condition, frames), what + "; the game logged last:\n" + string.Join("\n", Log.TakeLast(25)));

    public bool Logged(string text) => Log.Any(l => l.Contains(text));
    /// <summary>The server's last reply on the route, null if it had none.</summary>
    public string Reply(string route) { lock (Served) return Served.LastOrDefault(l => l.StartsWith("[server] " + route + " -> "))?.Substring(route.Length + 13); }

    GameObject Find(string name)
    {
        GameObject g = null;
        Wait(() => (g = GameObject.Find(name)) != null, name + " never appeared", 300);
        return g;
    }
    /// <summary>A button wired to the method, pressed; one frame passes.</summary>
    public void Tap(string name, string method)
    {
        Find(name).SendMessage(method);
        Until(() => false, 1);
    }
    public void Type(string name, string text) => Find(name).GetComponent<UIInput>().value = text;
    public popMsgBox Popup => Object.FindObjectOfType<popMsgBox>();

    /// <summary>Waits for the game data of the Login scene.</summary>
    public void Ready() => Wait(() => ResourceDB.IsLoadedAssets, "game data never loaded", 900);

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

    /// <summary>A new player: new account, then the character made in the Create scene (of the class drawn, or the
    /// one given, as its class button picks it), into the lobby.</summary>
    public void NewPlayer(string id, string pw, string heroClass = null)
    {
        Join(id, pw);
        Enter("Create");
        Wait(() => Logged("Selected Class"), "no class selected");
        if (heroClass != null) Find("panelNewCreate").SendMessage("OnSelectedClass", heroClass);
        Tap("panelNewCreate", "OnClick_OK");
        Wait(() => Application.loadedLevelName == "Lobby", "Create never led to the lobby");
    }

    /// <summary>Touches the screen once the login has chosen the next scene, and waits until it is loaded.</summary>
    public void Enter(string scene)
    {
        Wait(() => Logged("Login -> " + scene), "login never chose " + scene);
        Tap("m_LoginPanel", "OnClick_TouchScreen");
        Wait(() => Application.loadedLevelName == scene, scene + " never loaded");
    }
}
