// Stand-in for the game server: not the real server, a plain loopback program that lets the game's code run.
namespace GameServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        Console.WriteLine($"game server stand-in on 127.0.0.1:{port}");
    }
}
