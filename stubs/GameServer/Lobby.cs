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
                    Broadcast(peer, "onLeave", new JsonObject { ["data"] = new JsonObject { ["char_id"] = peer.CharId } });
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

    JsonObject Record(LobbyPeer p) => new() { ["char_id"] = p.CharId, ["nick_name"] = p.NickName, ["location"] = new JsonObject { ["pos1"] = p.Pos1.DeepClone(), ["pos2"] = p.Pos2.DeepClone() } };
    JsonArray Others(LobbyPeer p) => new(peers.Where(o => o != p && o.Channel == p.Channel).Select(o => (JsonNode)Record(o)).ToArray());

    /// <summary>Puts the peer in a channel: the others there are told of it, and it gets their records.</summary>
    JsonArray Join(LobbyPeer p, string channel)
    {
        if (peers.Contains(p)) Broadcast(p, "onLeave", new JsonObject { ["data"] = new JsonObject { ["char_id"] = p.CharId } });
        else peers.Add(p);
        p.Channel = string.IsNullOrEmpty(channel) ? "1" : channel;
        Broadcast(p, "onAdd", new JsonObject { ["data"] = Record(p) });
        return Others(p);
    }

    /// <summary>Keeps the mover's position and tells the others in its channel (charMove only keeps it).</summary>
    JsonNode Move(LobbyPeer p, JsonObject b, string push)
    {
        var loc = b["location"] as JsonObject ?? new JsonObject();
        if (loc["pos1"] is JsonArray p1) p.Pos1 = (JsonArray)p1.DeepClone();
        if ((loc["pos2"] ?? loc["pos"]) is JsonArray p2) p.Pos2 = (JsonArray)p2.DeepClone();
        if (push != null)
            Broadcast(p, push, new JsonObject { ["data"] = new JsonObject { ["userData"] = new JsonObject { ["char_id"] = p.CharId }, ["location"] = loc.DeepClone() } });
        return Ok();
    }

    void AddLobbyRoutes()
    {
        lobbyRoutes["gate.gateHandler.queryEntry"] = (p, b) => Ok(new JsonObject { ["host"] = "127.0.0.1", ["port"] = LobbyPort });
        lobbyRoutes["connector.entryHandler.enter"] = (p, b) =>
        {
            var account = accounts.Values.FirstOrDefault(a => a.Usn == (string)b["usn"] && a.AuthToken == (string)b["auth_token"]);
            if (account == null || Char(account, (string)b["char_id"]) == null) return Error(903, "not logged in");
            p.CharId = (string)b["char_id"];
            p.NickName = (string)b["nick_name"];
            if (b["location"]?["pos1"] is JsonArray pos) { p.Pos1 = (JsonArray)pos.DeepClone(); p.Pos2 = (JsonArray)pos.DeepClone(); }
            var users = Join(p, (string)b["lobby_channel"]);
            return Ok(new JsonObject { ["user"] = users, ["channel"] = p.Channel });
        };
        lobbyRoutes["chat.moveToHandler.moveToTarget"] = (p, b) => Move(p, b, "onMoveToTarget");
        lobbyRoutes["chat.moveToHandler.moveByJoystick"] = (p, b) => Move(p, b, "onMoveByJoystick");
        lobbyRoutes["chat.moveToHandler.charMove"] = (p, b) => Move(p, b, null);
        lobbyRoutes["chat.chatHandler.chatTo"] = (p, b) =>
        {
            var data = new JsonObject { ["msg"] = (string)b["message"], ["char_id"] = p.CharId, ["nick_name"] = p.NickName, ["type"] = (string)b["type"] ?? "1" };
            foreach (var o in peers.Where(o => o.Channel == p.Channel)) o.Push("onChatTo", new JsonObject { ["data"] = data.DeepClone() });
            return Ok();
        };
        lobbyRoutes["chat.chatHandler.whisper"] = (p, b) =>
        {
            // The game names the target by its char id (CharMenu, PopUserSelect); "3" is the game's whisper type.
            var target = peers.FirstOrDefault(o => o.CharId == (string)b["target"]);
            if (target == null) return Error(301, "no such player online");
            target.Push("onChatWhisperTo", new JsonObject { ["data"] = new JsonObject { ["msg"] = (string)b["message"], ["char_id"] = p.CharId, ["nick_name"] = p.NickName, ["type"] = "3" } });
            return Ok();
        };
        lobbyRoutes["chat.chatHandler.getChannelList"] = (p, b) => Ok(new JsonObject
        {
            ["channels"] = new JsonArray(Enumerable.Range(1, 3).Select(n => (JsonNode)new JsonObject
            { ["channel"] = n.ToString(), ["max_count"] = 50, ["num_of_count"] = peers.Count(o => o.Channel == n.ToString()) }).ToArray()),
        });
        lobbyRoutes["chat.chatHandler.channelChange"] = (p, b) => Ok(new JsonObject { ["plrs"] = Join(p, (string)b["channel"]), ["channel"] = p.Channel });
        lobbyRoutes["chat.playerHandler.dungeon_enter"] = (p, b) => Ok();
        lobbyRoutes["chat.playerHandler.dungeon_leave"] = (p, b) => Ok(new JsonObject { ["plrs"] = Others(p) });
        AddTownLobbyRoutes();
        AddHeroLobbyRoutes();
        AddGuildLobbyRoutes();
    }

    // Each area's lobby socket routes are registered in that area's file.
    partial void AddTownLobbyRoutes();
    partial void AddHeroLobbyRoutes();
    partial void AddGuildLobbyRoutes();
}
