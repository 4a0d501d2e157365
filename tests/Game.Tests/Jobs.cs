// The jobs of the start, each through the game's own code as the program runs it.
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class Jobs
{
    [Fact]
    public void NewAccountMakesTheChosenCharacterAndReachesTheLobby()
    {
        using var device = new Device();
        // Both asserts after NewPlayer read the game's static state inside this run: a non-empty
        // USN means the account was logged in, and a reply on /user_char_add means the character
        // was sent to the server.
        device.Run(game =>
        {
            game.NewPlayer("alice", "secret");
            Assert.NotEqual("", UserAccount.USN);
            Assert.NotNull(game.Reply("/user_char_add"));
            Assert.Contains("Selected Class = " + PlayerHeros.Player.Status.ID, game.Log);
            Assert.NotEqual("", PlayerHeros.Player.Status.CHARID);
            // The condition never holds, so the call runs its full count of 60 before the level
            // name is checked.
            game.Until(() => false, 60);
            Assert.Equal("Lobby", Application.loadedLevelName);
        });
    }

    [Fact]
    public void SecondStartLogsInWithTheSavedAccountAndGoesStraightToTheLobby()
    {
        using var device = new Device();
        // Both runs use one device, so the second start finds what the first stored. Each run
        // returns USN, CHARID and class ID joined by spaces, so the final Equal fails if any of
        // the three changed.
        string first = device.Run(game =>
        {
            game.NewPlayer("bob", "pass1");
            return UserAccount.USN + " " + PlayerHeros.Player.Status.CHARID + " " + PlayerHeros.Player.Status.ID;
        });
        string second = device.Run(game =>
        {
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            Assert.Equal("bob", GameObject.Find("inputID").GetComponent<UIInput>().value);
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            // No "Login -> Create" line and no /user_char_add reply show that the saved character
            // was reused and no new one was made.
            Assert.False(game.Logged("Login -> Create"));
            Assert.Null(game.Reply("/user_char_add"));
            return UserAccount.USN + " " + PlayerHeros.Player.Status.CHARID + " " + PlayerHeros.Player.Status.ID;
        });
        Assert.Equal(first, second);
    }
}
