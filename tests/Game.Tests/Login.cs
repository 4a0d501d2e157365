// The login's error paths: what the player sees when the server or the popup's own checks refuse, and that the
// login goes on once the input is right; the character's looks chosen at its creation.
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Login
{
    /// <summary>
    /// Makes the account that later runs on the same device log in with. The wait ends once the
    /// login that follows the join has set USN.
    /// </summary>
    static void Account(Game game)
    {
        game.Join("carol", "right");
        game.Wait(() => UserAccount.USN != "", "the new account was never logged in");
    }

    /// <summary>The open message box shows the server's message from its last reply on the route.</summary>
    static void ShowsServerMessage(Game game, string route)
    {
        game.Wait(() => game.Popup != null, "no message box");
        // The box must show the message field of the route's last reply exactly, so a text of the
        // game's own would fail here. OnOK closes the box so later taps do not land on it.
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
            // After the server refuses the password, USN stays empty and /user_char_info was never
            // answered, so the game did not go past the login.
            Assert.Equal("", UserAccount.USN);
            Assert.Null(game.Reply("/user_char_info"));

            // The login popup is still open after the refusal, so only the password is typed again
            // and the same button pressed.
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
            // The two passwords differ, so the popup's own check refuses before any request: the
            // box shows the translated text and /create has no reply.
            game.Join("carol", "one", "two");
            game.Wait(() => game.Popup != null, "no message box");
            Assert.Equal(LocalizeManager.Translate("PW불일치"), game.Popup._msg.text);
            Assert.Null(game.Reply("/create"));
            game.Popup.gameObject.SendMessage("OnOK");

            // Only the repeated password is changed. The id, already taken in the first run, is
            // now refused by the server, and its message is shown.
            game.Type("inputAgainPW", "one");
            game.Tap("PopCreateAccount", "OnBtnJoin");
            ShowsServerMessage(game, "/create");
            // After 30 more counts the create popup is still open, and /auth was never answered,
            // so a refused join does not log in.
            game.Until(() => false, 30);
            Assert.NotNull(GameObject.Find("PopCreateAccount"));
            Assert.Null(game.Reply("/auth"));
            Assert.Equal("", UserAccount.USN);
        });
    }

    [Fact]
    public void TheLooksChosenInTheStyleStepReachTheServerAndTheHero()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.Join("dora", "pw");
            game.Enter("Create");
            game.Wait(() => game.Logged("Selected Class"), "no class selected");
            // Next moves from the class step to the style step. The style step is recognised by
            // its btnOK.
            game.Tap("panelNewCreate", "OnClick_Next");
            game.Wait(() => GameObject.Find("btnOK") != null, "the style step never showed");
            // Each pick opens a tab and lets it build its items for two counts. It then clicks the
            // single item with that id. Single fails if the tab shows none or several.
            void Pick(string tab, string id)
            {
                game.Tap("heroStyleOn", tab);
                game.Until(() => false, 2);
                Object.FindObjectsOfType<StyleItemInfo>().Single(i => i._styleItem.Id == id).onClick();
            }
            Pick("OnClick_HairStyle", "hair_02_m");
            Pick("OnClick_HairColor", "haircolor_03");
            Pick("OnClick_Face", "face_02_m");
            // Back to the class step and on again: the looks stay.
            game.Tap("panelNewCreate", "OnClick_Back");
            game.Wait(() => GameObject.Find("btnNext") != null && GameObject.Find("btnOK") == null, "Back never led to the class step");
            game.Tap("panelNewCreate", "OnClick_Next");
            game.Wait(() => GameObject.Find("btnOK") != null, "the style step never showed again");
            game.Tap("panelNewCreate", "OnClick_OK");
            game.Wait(() => Application.loadedLevelName == "Lobby", "Create never led to the lobby");
            CFeature f = PlayerHeros.Player.Feature;
            // The lobby's hero is made from the character the server sent back.
            Assert.Equal(("Face_02", "Hair_02", "haircolor_03"), (f.FaceType, f.HairStyle, f.HairColor));
        });
    }
}
