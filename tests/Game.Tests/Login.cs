// The login's error paths: what the player sees when the server or the popup's own checks refuse, and that the
// login goes on once the input is right.
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class Login
{
    static void Account(Game game)
    {
        game.Join("carol", "right");
        game.Wait(() => UserAccount.USN != "", "the new account was never logged in");
    }

    /// <summary>The open message box shows the server's message from its last reply on the route.</summary>
    static void ShowsServerMessage(Game game, string route)
    {
        game.Wait(() => game.Popup != null, "no message box");
        Assert.Equal(JsonNode.Parse(game.Reply(route))["message"].ToString(), game.Popup._msg.text);
        game.Popup.gameObject.SendMessage("OnOK");
    }

    [Fact]
    public void WrongPasswordShowsTheServerMessageAndTheLoginPopupAgain()
    {
        using var device = new Device();
        device.Run(Account);
        device.Run(game =>
        {
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Type("inputPW", "wrong");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            ShowsServerMessage(game, "/auth");
            Assert.Equal("", UserAccount.USN);
            Assert.Null(game.Reply("/user_char_info"));

            game.Type("inputPW", "right");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Wait(() => game.Logged("Login -> Create"), "the right password never logged in");
            Assert.NotEqual("", UserAccount.USN);
        });
    }

    [Fact]
    public void NewAccountIsRefusedForUnequalPasswordsAndForATakenId()
    {
        using var device = new Device();
        device.Run(Account);
        device.Run(game =>
        {
            game.Join("carol", "one", "two");
            game.Wait(() => game.Popup != null, "no message box");
            Assert.Equal(LocalizeManager.Translate("PW불일치"), game.Popup._msg.text);
            Assert.Null(game.Reply("/create"));
            game.Popup.gameObject.SendMessage("OnOK");

            game.Type("inputAgainPW", "one");
            game.Tap("PopCreateAccount", "OnBtnJoin");
            ShowsServerMessage(game, "/create");
            game.Until(() => false, 30);
            Assert.NotNull(GameObject.Find("PopCreateAccount"));
            Assert.Null(game.Reply("/auth"));
            Assert.Equal("", UserAccount.USN);
        });
    }
}
