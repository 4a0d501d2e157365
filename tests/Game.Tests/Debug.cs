// The debug chat commands and the effect scenes: the "/dbg" commands that an operator
// account types in the lobby chat, and the effect test and effect tool scenes a developer opens by themselves.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Debug
{
    [Fact]
    public void EffectSceneRunsItsTestBattleAndTheToolSceneFetchesTheGameData()
    {
        using var device = new Device();
        device.Run(game =>
        {
            Application.LoadLevel("EffectScene");
            game.Wait(() => game.Logged("Player TURN START"), "the effect test battle never started", 900);
            var heroes = Object.FindObjectsOfType<CHero>();
            Assert.Equal(new[] { "Defender", "Gunner", "Magician" }, heroes.Select(h => h.Status.ID).OrderBy(s => s));
            Assert.All(heroes, h => Assert.NotNull(h.GetActionSkill()));      // the test weapons give each class its skill
            Assert.All(heroes, h => Assert.Equal(3, h.GetAllyMembers().Count(m => m != null)));   // tied to their group
            Assert.Equal(3, Object.FindObjectsOfType<CMonster>().Length);
            game.Tap("panelDungeon", "OnClick_Auto");
            game.Wait(() => game.Logged("Monster TURN END"), "the monsters never had their turn", 1500);
            game.Wait(() => game.Log.Count(l => l == "Player TURN START") == 2, "the second round never came", 600);
            Assert.Contains(Object.FindObjectsOfType<CMonster>(), m => m.Status.HP < 10000000);   // the hits came from the attacks' clips
        });
        device.Run(game =>
        {
            Application.LoadLevel("EffectTool");
            game.Wait(() => ResourceDB.IsLoadedAssets, "the effect tool never loaded the game data", 900);
            Assert.NotNull(WeaponData.GetData("NewbieSword"));
        });
    }

    static void Say(Game game, string text)
    {
        game.Type("mInput", text);
        game.Tap("ChatObject", "OnClick_SendBtn");
        game.Until(() => false, 2);
    }

    static int ChatRows => Object.FindObjectsOfType<ChatMessage>().Length;

    [Fact]
    public void AnOperatorAccountRunsTheDebugCommands()
    {
        using var device = new Device();
        device.Server.GameMasters.Add("gm");
        device.Run(game =>
        {
            game.NewPlayer("gm", "pw");
            Assert.Equal(1, UserAccount.Grade);
            int rows = ChatRows;
            Say(game, "/dbg");
            Assert.Equal(rows + 5, ChatRows);                  // the help: "/dbg" and its four commands
            Say(game, "/dbg hp");
            Assert.True(TELSAVAN_TestBattleRun.IsSuperPower(SuperPower.HP));
            Say(game, "/dbg speed 9");
            Assert.True(TELSAVAN_TestBattleRun.IsSuperPower(SuperPower.Speed));
            Assert.Equal(5f, TELSAVAN_TestBattleRun.superSpeed);
            Say(game, "/dbg efp");
            var pop = Object.FindObjectOfType<PopEffectTest>();
            Assert.NotNull(pop);
            Assert.Equal(new[] { "1 : Hit_01", "2 : Hit_Critical" }, pop.GetComponentsInChildren<EffectTestSlot>().Select(s => s._title.text));
            Say(game, "/dbg s1");
            game.Wait(() => Object.FindObjectOfType<PopShopItem>() != null, "the store never opened");
        });
    }

    [Fact]
    public void AnOrdinaryAccountGetsNothingFromTheDebugCommands()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("plain", "pw");
            Assert.Equal(0, UserAccount.Grade);
            int rows = ChatRows;
            Say(game, "/dbg");
            Say(game, "/dbg hp");
            Assert.Equal(rows, ChatRows);
            Assert.False(TELSAVAN_TestBattleRun.IsSuperPower(SuperPower.HP));
            Assert.Null(game.Popup);
        });
    }

    [Fact]
    public void TheAutoRunPlaysTheStageToItsEndAndEntersTheNext()
    {
        using var device = new Device();
        device.Server.GameMasters.Add("runner");
        device.Run(game =>
        {
            game.NewPlayer("runner", "pw");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby never settled");
            Say(game, "/dbg hp");       // the party's HP kept full: the boss's critical hit can kill a level-1 hero, and a lost battle stops the run
            Say(game, "/dbg runtoend 1_1_1");
            game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && DungeonPanel.IsBossAutoMove, "the run never reached the stage", 1500);
            Assert.Equal(25, PlayerHeros.CurStamina);     // entered as a player enters: stamina taken
            Assert.Equal("Forest_01", RandomeTile.ms_SceneTag);
            // The stage's battles run by themselves, its end is answered and the run enters the next stage.
            game.Wait(() => game.Reply("/stage_end") != null, "the stage never ended", 6000);
            game.Wait(() => ExtendPlayerPrefs.GetString("stage", "") == "1_2_1" && Application.loadedLevelName == "Dungeon_Forest", "the run never entered the next stage", 3000);
        });
    }

    [Fact]
    public void UnlimitedHpKeepsTheHeroAliveThroughAHitAboveItsWholeHp()
    {
        using var device = new Device();
        device.Server.GameMasters.Add("runner");
        device.Run(game =>
        {
            game.NewPlayer("runner", "pw", "Defender");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby never settled");
            Say(game, "/dbg hp");
            Say(game, "/dbg runtoend 1_1_1");
            game.Wait(() => BattleManager.IsBattle, "the run's first battle never began", 3000);
            // The monsters last a few rounds, and each of their hits is far above the hero's whole HP.
            foreach (CMonster monster in Object.FindObjectsOfType<CMonster>())
            {
                monster.Status.ATK = 100000;
                monster.Status.MaxHP = monster.Status.HP = monster.Status.HP_t = 150;
            }
            game.Wait(() => game.Logged("BattleEnd = "), "the battle never ended", 3000);
            Assert.True(game.Logged("BattleEnd = Win"));
        });
    }

    [Fact]
    public void TheLabyrinthRunSelectsStartsAndFightsTheFloor()
    {
        using var device = new Device();
        device.Server.GameMasters.Add("runner");
        device.Run(game =>
        {
            game.NewPlayer("runner", "pw", "Defender");    // a Defender: the floor's monsters can kill a level-1 Magician
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby never settled");
            Say(game, "/dbg runtol 1");
            game.Wait(() => game.Reply("/labyrinth_start") != null, "the run never started the floor", 2000);
            Assert.Contains("\"labyrinth_id\":1", game.Reply("/labyrinth_select"));     // the floor picked, then its party sent in
            // The run's party fights the floor on auto to its end.
            game.Wait(() => game.Reply("/labyrinth_end") != null, "the run never ended the floor", 6000);
        });
    }
}
