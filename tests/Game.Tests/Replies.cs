// How the game reads the server's replies: the rcode branches of the standard reply check, and the session rule
// that another login to the account ends this one (903).
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Replies
{
    /// <summary>The texts of the open message boxes, which are then closed.</summary>
    static string Boxes(Game game)
    {
        popMsgBox[] boxes = Object.FindObjectsOfType<popMsgBox>();
        foreach (popMsgBox b in boxes) b.Close();
        game.Until(() => false, 1);
        return string.Join("|", boxes.Select(b => b._msg.text));
    }

    [Fact]
    public void ReplyCheckPassesDataOnSuccessAndShowsTheServerMessageOtherwise()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.Wait(() => ClientNet.webServer != null, "no web client");
            WebServer web = ClientNet.webServer;
            var seen = new List<string>();
            Action<int, JSONObject> got = (rcode, data) => seen.Add(rcode + ":" + data);
            Assert.Equal(0, web.PublicReturnHandler("{\"rcode\":0,\"data\":{\"a\":1}}", got));
            Assert.Equal(203, web.PublicReturnHandler("{\"rcode\":203,\"message\":\"taken\"}", got));
            web.PublicReturnHandler("{\"rcode\":500}", got);
            web.PublicReturnHandler("{\"rcode\":500,\"message\":\"m\"}", got, (rcode, text) => seen.Add("error " + rcode + " " + text));
            Assert.Equal("", Boxes(game));
            web.PublicReturnHandler("{\"rcode\":500,\"message\":\"m\"}", got);
            Assert.Equal("m", Boxes(game));
            Assert.Equal(new[] { "0:{\"a\":1}", "203:", "500:", "error 500 m", "500:", "500:" }, seen);

            // Staff see the code, and a duplicate login (903) logs them out to a new Login scene.
            UserAccount.Grade = 1;
            web.PublicReturnHandler("{\"rcode\":500,\"message\":\"m\"}", null);
            Assert.Equal("RCODE(500)\nm", Boxes(game));
            UserAccount.USN = "1";
            LoginScene login = Object.FindObjectOfType<LoginScene>();
            web.PublicReturnHandler("{\"rcode\":903,\"message\":\"m\"}", null);
            Object.FindObjectOfType<popMsgBox>().gameObject.SendMessage("OnOK");
            game.Wait(() => Object.FindObjectOfType<LoginScene>() is LoginScene l && l != login, "no new Login scene");
            Assert.Equal("", UserAccount.USN);
        });
    }
}
