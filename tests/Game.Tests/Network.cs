// When the server doesn't answer: the start offers to retry the server select, a request is retried on its own
// before it offers to, and either goes on once the server answers again.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Network
{
    /// <summary>The server stand-in again, on the port the game was pointed at.</summary>
    static GameServer.Server Restart()
    {
        var server = new GameServer.Server(new Uri(GameSetting.ConnectWebURL).Port, Path.Combine(AppContext.BaseDirectory, "patch")) { Log = _ => { } };
        server.Start();
        return server;
    }

    static popMsgBox Box(string text) => Object.FindObjectsOfType<popMsgBox>().FirstOrDefault(b => b._msg.text.StartsWith(LocalizeManager.Translate(text)));

    [Fact]
    public void ServerOutagesOfferARetryThatGoesOnOnceTheServerAnswers()
    {
        using var device = new Device();
        device.Server.Dispose();
        device.Run(game =>
        {
            game.Wait(() => Box("웹서버에 접속할 수 없습니다.\n") != null, "no retry box at the start");
            Assert.False(ResourceDB.IsLoadedAssets);
            using (Restart())
            {
                Box("웹서버에 접속할 수 없습니다.\n").gameObject.SendMessage("OnOK");
                game.Ready();
            }

            string reply = null;
            ClientNet.webServer.PostRqeust("/client_Log", new Dictionary<string, object>(), text => reply = text);
            Assert.False(game.Until(() => Box("retry_connect") != null, 90), "the box came before the request was retried");
            game.Wait(() => Box("retry_connect") != null, "no retry box for the request");
            Assert.Null(reply);
            using (Restart())
            {
                Box("retry_connect").gameObject.SendMessage("OnOK");
                game.Wait(() => reply != null, "the request was not sent again");
            }
            Assert.StartsWith("{\"rcode\":0", reply);
        });
    }
}
