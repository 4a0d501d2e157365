// The lobby socket: another player entering the lobby's channel appears in the game, and goes when it leaves.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests;

public class Lobby
{
    [Fact]
    public void AnotherPlayerInTheChannelAppearsWithItsLooksAndGoesWhenItLeaves()
    {
        using var device = new Device();
        AppContext.SetData("other", device.Run(game =>
        {
            game.NewPlayer("carol", "pw");
            return PlayerHeros.Player.Status.CHARID;
        }));
        device.Run(game =>
        {
            game.NewPlayer("dave", "pw");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry, "the lobby socket's entry never completed");
            string other = (string)AppContext.GetData("other");
            using (Enter(GameSetting.ConnectWebURL, "carol", "pw", other))
            {
                game.Wait(() => LobbyManager.FindOtherPlayer(other) != null, "the other player never appeared");
                game.Wait(() => game.Reply("/other_char_info")?.Contains(other) == true, "the other player's looks were never asked for");
            }
            game.Wait(() => LobbyManager.FindOtherPlayer(other) == null, "the other player never went");
        });
    }

    /// <summary>Another device: logs in over the web API and enters the lobby's first channel by the socket.</summary>
    internal static TcpClient Enter(string web, string account, string pwd, string charId)
    {
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        var auth = JsonNode.Parse(http.PostAsync(web + "/auth", new FormUrlEncodedContent(new Dictionary<string, string> { ["account"] = account, ["pwd"] = pwd }))
            .Result.Content.ReadAsStringAsync().Result)["data"];
        var lobby = new TcpClient("127.0.0.1", (int)auth["lobby_port"]);
        var io = new StreamWriter(lobby.GetStream()) { AutoFlush = true };
        io.WriteLine(new JsonObject
        {
            ["id"] = 1, ["route"] = "connector.entryHandler.enter",
            ["body"] = new JsonObject { ["usn"] = (string)auth["usn"], ["auth_token"] = (string)auth["auth_token"], ["char_id"] = charId, ["nick_name"] = account, ["lobby_channel"] = "1" },
        }.ToJsonString());
        Assert.Contains("\"rcode\":0", new StreamReader(lobby.GetStream()).ReadLine());
        return lobby;
    }
}
