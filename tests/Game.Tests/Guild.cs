// The guild and the guild raid from the lobby: two or three accounts on one server are the guild's members, each
// start of the game one of them.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Guild
{
    static void NewPlayer(Game game, string id)
    {
        game.NewPlayer(id, "pw");
        game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && game.Reply("/guild_info") != null, "the lobby never settled");
    }

    /// <summary>A later start of an account, into the lobby with its socket entered and its guild known.</summary>
    static void Login(Game game, string id)
    {
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        game.Type("inputID", id);
        game.Type("inputPW", "pw");
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
        game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && game.Reply("/guild_info") != null, "the lobby never settled");
    }

    /// <summary>The guild popup from the lobby's button.</summary>
    static void Open(Game game)
    {
        game.Tap("LobbyMain", "OnClick_Guild");
        game.Wait(() => Object.FindObjectOfType<GuildPop>() != null, "the guild popup never opened");
        game.Until(() => false, 5);
    }

    /// <summary>A tab's toggle under the object pressed and handed to its method, as the host's "tap object method button".</summary>
    static void Press(Game game, string name, string method, string button)
    {
        game.Wait(() => GameObject.Find(name) != null, name + " never appeared");
        var target = GameObject.Find(name);
        var b = target.transform.Find(button).gameObject;
        b.GetComponent<UIToggle>().SendMessage("OnClick");
        target.SendMessage(method, b);
        game.Until(() => false, 5);
    }

    /// <summary>The newest message box's OK; the route's answer is awaited.</summary>
    static void Ok(Game game, string route)
    {
        game.Wait(() => game.Popup != null, "no message box");
        Object.FindObjectsOfType<popMsgBox>().OrderBy(p => p.name.Length).ThenBy(p => p.name).Last().OnOK();
        game.Wait(() => game.Reply(route) != null, route + " never answered");
        game.Until(() => false, 5);
    }

    static string Message(Game game) => Object.FindObjectsOfType<popMsgBox>().OrderBy(p => p.name.Length).ThenBy(p => p.name).LastOrDefault()?._msg.text;

    static void Create(Game game, string name)
    {
        Open(game);
        game.Tap("GuildPop", "OnClickGuildCreate");
        game.Type("_uiInput", name);
        game.Tap("popInputBox", "OnOK");
        Ok(game, "/guild_created");
    }

    /// <summary>One of my guild's menu slots, by its title.</summary>
    static void Slot(Game game, string title)
    {
        Object.FindObjectsOfType<MyGuildSlot>().First(s => s._title.text == LocalizeManager.Translate(title)).onClick();
        game.Until(() => false, 5);
    }

    /// <summary>alice makes the guild "Wolves", bob finds it by a part of its name and asks to join, alice accepts.</summary>
    static void Found(Device device)
    {
        device.Run(game => { NewPlayer(game, "alice"); Create(game, "Wolves"); });
        device.Run(game =>
        {
            NewPlayer(game, "bob");
            Open(game);
            Press(game, "GuildPop", "OnClickGuildSearch", "checkGuildSearch");
            game.Type("_uiInput", "wol");
            game.Tap("_guildSearch", "OnClickGuildSearchWithKeword");
            game.Wait(() => game.Reply("/guild_search") != null, "the search never answered");
            game.Until(() => false, 5);
            UI_Utill.GetComponentFromRoot<GuildInfo>().OnClickJoin();
            Ok(game, "/guild_request");
        });
        device.Run(game =>
        {
            Login(game, "alice");
            Open(game);
            Slot(game, "길드원");
            Press(game, "_guildMember", "OnClickIncruitList", "checkGuildIncruit");
            game.Wait(() => Object.FindObjectsOfType<MemberSlot>().Any(m => m._requestUserInfo != null), "no request listed");
            Object.FindObjectsOfType<MemberSlot>().First(m => m._requestUserInfo != null).onClickAccept();
            Ok(game, "/guild_request_ok");
        });
    }

    static string Id(Game game) => PlayerHeros.Player.Status.CHARID;

    [Fact]
    public void AGuildFoundByTheSearchAcceptsTheRequestAndTheNewMemberIsInIt()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "bob");
            Assert.Equal("Wolves", GuildManager._myGuildInfo.guild_name);
            Assert.Equal(2, GuildManager._myGuildInfo.people);
            Open(game);
            Assert.Equal(new[] { "Master", "Normal" }, GuildManager.guild_people_list.Select(m => m.grade).OrderBy(g => g));
            Assert.Equal("Normal", GuildManager.GetGuildMemberInfo(Id(game)).grade);
        });
    }
}
