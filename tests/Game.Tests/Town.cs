// The lobby town (issue 10): channels, chat, whispers and notices, friends, mail and notices, NPCs. The other
// player is a second account of the same server: made by an earlier start, then in the lobby socket by hand.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Town
{
    /// <summary>Another player's device on the lobby socket: its pushes are read on a thread of its own.</summary>
    sealed class Other : IDisposable
    {
        readonly TcpClient lobby;
        readonly StreamWriter io;
        readonly List<string> pushes = new();
        int id = 1;
        public readonly string CharId;

        public Other(string web, string account, string charId, string channel = "1")
        {
            CharId = charId;
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            var auth = JsonNode.Parse(http.PostAsync(web + "/auth", new FormUrlEncodedContent(new Dictionary<string, string> { ["account"] = account, ["pwd"] = "pw" }))
                .Result.Content.ReadAsStringAsync().Result)["data"];
            lobby = new TcpClient("127.0.0.1", (int)auth["lobby_port"]);
            io = new StreamWriter(lobby.GetStream()) { AutoFlush = true };
            var reader = new StreamReader(lobby.GetStream());
            new Thread(() => { try { string l; while ((l = reader.ReadLine()) != null) lock (pushes) pushes.Add(l); } catch (IOException) { } }) { IsBackground = true }.Start();
            Send("connector.entryHandler.enter", new JsonObject { ["usn"] = (string)auth["usn"], ["auth_token"] = (string)auth["auth_token"], ["char_id"] = charId, ["nick_name"] = account, ["lobby_channel"] = channel });
        }
        public void Send(string route, JsonObject body) => io.WriteLine(new JsonObject { ["id"] = id++, ["route"] = route, ["body"] = body }.ToJsonString());
        public bool Got(string text) { lock (pushes) return pushes.Any(p => p.Contains(text)); }
        public void Dispose() => lobby.Close();
    }

    /// <summary>A player made in a start of its own; returns its char id.</summary>
    static string Player(Device device, string account)
    {
        AppContext.SetData("account", account);
        return device.Run(game =>
        {
            game.NewPlayer((string)AppContext.GetData("account"), "pw");
            return PlayerHeros.Player.Status.CHARID;
        });
    }

    static void Say(Game game, string text)
    {
        game.Type("mInput", text);
        game.Tap("ChatObject", "OnClick_SendBtn");
    }

    [Fact]
    public void ChatReachesTheChannelWhispersAndNoticesComeInAndTheChannelChanges()
    {
        using var device = new Device();
        AppContext.SetData("other", Player(device, "carol"));
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            game.NewPlayer("dave", "pw");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry, "the lobby socket's entry never completed");
            using var carol = new Other(GameSetting.ConnectWebURL, "carol", (string)AppContext.GetData("other"));
            game.Wait(() => LobbyManager.FindOtherPlayer(carol.CharId) != null, "carol never appeared");
            var chat = ChatObject._instance;

            Say(game, "hello carol");
            game.Wait(() => carol.Got("\"onChatTo\"") && carol.Got("hello carol"), "carol never saw the line");
            carol.Send("chat.chatHandler.chatTo", new JsonObject { ["message"] = "hi dave", ["type"] = "1" });
            game.Wait(() => chat._oneLineChatLable.text == "carol : hi dave", "dave never saw carol's line");

            carol.Send("chat.chatHandler.whisper", new JsonObject { ["target"] = PlayerHeros.Player.Status.CHARID, ["message"] = "psst" });
            game.Wait(() => chat._oneLineChatLable.text == "carol : psst", "dave never got carol's whisper");
            chat.OnClick_Whisper(carol.CharId, "carol");
            Assert.Equal("/w carol ", chat.mInput.value);
            Say(game, chat.mInput.value + "back at you");
            game.Wait(() => carol.Got("onChatWhisperTo") && carol.Got("back at you"), "carol never got dave's whisper");

            ((GameServer.Server)AppContext.GetData("server")).Command("notice the server restarts at noon");
            game.Wait(() => chat._oneLineChatLable.text == "GM : the server restarts at noon", "the notice never came to the chat");
            Assert.Equal("the server restarts at noon", Object.FindObjectOfType<systemNotice>().m_lblMsg.text);

            Say(game, "/s");
            Assert.False(LobbyManager.FindOtherPlayer(carol.CharId).Hero.gameObject.activeSelf);

            chat.On_BtnChannel();
            ChannelListPop pop = null;
            game.Wait(() => (pop = Object.FindObjectOfType<ChannelListPop>()) != null && pop.GetComponentsInChildren<ChannelSlot>().Length == 3, "no channel list");
            Assert.Equal(2, (int)pop.GetComponentsInChildren<ChannelSlot>().First(s => s._info["channel"].str == "1")._info["num_of_count"].n);
            pop.GetComponentsInChildren<ChannelSlot>().First(s => s._info["channel"].str == "2").onClick();
            pop.OnClickChange();
            game.Popup.OnOK();
            game.Wait(() => WebSocket.channelName == "2" && LobbyMain.instance.channelName.text == "2", "the channel never changed");
            game.Wait(() => carol.Got("\"onLeave\""), "carol was never told dave left the channel");
            Assert.Null(LobbyManager.FindOtherPlayer(carol.CharId));
        });
    }
}
