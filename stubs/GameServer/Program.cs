// Stand-in for the game server: not the real server, a plain loopback program that lets the game's code run.
// Usage: dotnet run --project stubs/GameServer [port] [--gm account]... [--no-tutorial]   (web API and patch files on 127.0.0.1:port, lobby
// socket on a free port; each --gm account is an operator account, answered with grade 1 at /auth;
// --no-tutorial: new characters are made with the tutorial done)
// Typed lines are the operator's commands: notice <text>, channel <n> <text>, mail <nick> <gold>, vip <nick> <exp>.
namespace GameServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 18080;
        string patch = Path.Combine(AppContext.BaseDirectory, "patch");
        using var server = new Server(port, patch);
        // The game data's version follows its content, so a copy that the game downloaded before a change is fetched anew.
        server.ClientDataNumber = (File.ReadAllBytes(Path.Combine(patch, "client_game_data.json")).Aggregate(17, (h, b) => unchecked(h * 31 + b)) & 0x7fffffff) % 100000 + 1;
        for (int i = 0; i < args.Length - 1; i++) if (args[i] == "--gm") server.GameMasters.Add(args[i + 1]);
        server.Tutorial = !args.Contains("--no-tutorial");
        server.Start();
        Console.WriteLine($"game server stand-in: web http://127.0.0.1:{server.Port}/  lobby 127.0.0.1:{server.LobbyPort}  (Ctrl+C quits)");
        var quit = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) Console.WriteLine(server.Command(line)); }) { IsBackground = true }.Start();
        quit.Wait();
    }
}
