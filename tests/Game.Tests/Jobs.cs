// The jobs of the start (issue 7), each through the game's own code as the program runs it.
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class Jobs
{
    [Fact]
    public void NewAccountMakesACharacterAndReachesTheLobby()
    {
        using var game = new GameRun();
        game.NewPlayer("alice", "secret");
        Assert.NotEqual("", UserAccount.USN);
        Assert.NotEqual("", PlayerHeros.Player.Status.CHARID);
        Assert.True(game.WasServed("/user_char_add"));
        Assert.True(game.Until(() => false, 60) || Application.loadedLevelName == "Lobby", "left the lobby");
    }

    [Fact]
    public void SecondStartLogsInWithTheSavedAccountAndGoesStraightToTheLobby()
    {
        using var game = new GameRun();
        game.NewPlayer("bob", "pass1");
        string usn = UserAccount.USN, charId = PlayerHeros.Player.Status.CHARID, cls = PlayerHeros.Player.Status.CLASS;

        game.Start();
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        Assert.Equal("bob", GameObject.Find("inputID").GetComponent<UIInput>().value);
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
        Assert.False(game.Logged("Login -> Create"));
        Assert.Equal(usn, UserAccount.USN);
        Assert.Equal(charId, PlayerHeros.Player.Status.CHARID);
        Assert.Equal(cls, PlayerHeros.Player.Status.CLASS);
    }
}
