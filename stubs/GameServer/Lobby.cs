// Stand-in for the game server's lobby socket (gate, connector and chat in one listener), in the plain line
// protocol of the Pomelo client stand-in: one JSON object per line; requests {"id":n,"route","body"} get
// {"id":n,"body"}, notifies have id 0, pushes are {"route","body"}.
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    sealed class LobbyPeer
    {
        public StreamWriter Writer;
        public string CharId, NickName, Channel;
        public JsonArray Pos1 = new() { 0, 0, 0 }, Pos2 = new() { 0, 0, 0 };
        public void Push(string route, JsonNode body)
        {
            lock (this) { try { Writer.WriteLine(new JsonObject { ["route"] = route, ["body"] = body }.ToJsonString()); } catch (IOException) { } }
        }
    }

    readonly List<LobbyPeer> peers = new();
    readonly Dictionary<string, Func<LobbyPeer, JsonObject, JsonNode>> lobbyRoutes = new();

    void LobbyLoop()
    {
        AddLobbyRoutes();
        while (true)
        {
            TcpClient c;
            try { c = lobby.AcceptTcpClient(); } catch { return; }
            new Thread(() => LobbyServe(c)) { IsBackground = true }.Start();
        }
    }

    void LobbyServe(TcpClient client)
    {
        var stream = client.GetStream();
        var peer = new LobbyPeer { Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
        using var reader = new StreamReader(stream, Encoding.UTF8);
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var msg = JsonNode.Parse(line).AsObject();
                string route = (string)msg["route"];
                int id = msg["id"] == null ? 0 : (int)msg["id"];
                JsonNode reply;
                lock (gate)
                    reply = lobbyRoutes.TryGetValue(route, out var h) ? h(peer, msg["body"] as JsonObject ?? new JsonObject()) : Error(404, "unknown route " + route);
                Log($"[lobby] {route} -> {reply?.ToJsonString() ?? "(notify)"}");
                if (id > 0) lock (peer) peer.Writer.WriteLine(new JsonObject { ["id"] = id, ["body"] = reply ?? Ok() }.ToJsonString());
            }
        }
        catch (IOException) { }
        finally
        {
            lock (gate)
            {
                if (peers.Remove(peer))
                    Broadcast(peer, "onLeave", new JsonObject { ["char_id"] = peer.CharId });
            }
            client.Close();
        }
    }

    /// <summary>Sends a push to every other peer in the sender's channel.</summary>
    void Broadcast(LobbyPeer from, string route, JsonNode body)
    {
        foreach (var p in peers)
            if (p != from && p.Channel == from.Channel) p.Push(route, body.DeepClone());
    }

    void AddLobbyRoutes()
    {
        lobbyRoutes["gate.gateHandler.queryEntry"] = (p, b) => Ok(new JsonObject { ["host"] = "127.0.0.1", ["port"] = LobbyPort });
    }
}
