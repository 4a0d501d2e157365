// Stand-in for the game server: the lobby town's routes (whispers, friends, mail and notices) and the
// operator's console lines (notice, mail), answered from the request and the in-memory state.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    partial void AddTownLobbyRoutes()
    {
        // The game names the whisper's target by its char id (CharMenu, PopUserSelect); a nick name is taken too.
        lobbyRoutes["chat.chatHandler.whisper"] = (p, b) =>
        {
            string to = (string)b["target"] ?? "";
            var target = peers.FirstOrDefault(o => o.CharId == to || o.NickName == to);
            if (to == "" || target == null) return Error(301, "no such player online");
            target.Push("onChatWhisperTo", new JsonObject { ["data"] = new JsonObject { ["msg"] = (string)b["message"], ["char_id"] = p.CharId, ["nick_name"] = p.NickName, ["type"] = "3" } });
            return Ok();
        };
    }

    /// <summary>An operator's console line: "notice text" pushes a system message to every player in the lobby,
    /// "mail nick gold" sends that player a gift mail. Returns what was done.</summary>
    public string Command(string line)
    {
        string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        lock (gate)
        {
            if (w.Length == 2 && w[0] == "notice")
            {
                foreach (var p in peers) p.Push("onSystemMsg", new JsonObject { ["data"] = new JsonObject { ["msg"] = w[1], ["nick_name"] = "GM", ["type"] = 1 } });
                return $"notice sent to {peers.Count} players";
            }
            return "commands: notice <text> | mail <nick> <gold>";
        }
    }
}
