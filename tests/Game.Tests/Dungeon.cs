// The world map, its stages and the dungeon run (issue 13), each through the game's own screens from the lobby.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Dungeon
{
    /// <summary>From the lobby to the world map, as the lobby's dungeon button does.</summary>
    static void WorldMap(Game game)
    {
        game.Wait(() => !AutoFade.isFading, "the lobby never finished fading in");
        game.Tap("LobbyMain", "OnClick_Dungeon");
        MapShown(game);
    }

    /// <summary>The world map loaded, faded in and started.</summary>
    static void MapShown(Game game)
    {
        game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the world map never opened", 900);
        game.Until(() => false, 15);
    }

    /// <summary>The stage's button on the world map, then its dialog's enter button: the party popup opens.</summary>
    static void Party(Game game, int stage)
    {
        game.Tap("Concepts/1/" + stage, "OnClick");
        game.Tap("DungeonPopup", "OnEnter");
        game.Wait(() => Object.FindObjectOfType<PopDungeonParty>() != null && !AutoFade.isFading, "the party popup never opened");
    }

    /// <summary>Enters the stage from the world map; the dungeon scene is loaded.</summary>
    static void Enter(Game game, int stage)
    {
        Party(game, stage);
        game.Tap("PopDungeonParty", "OnClickEnter");
        game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && game.Logged("DUNGEON ENTER!!!") && !AutoFade.isFading, "the stage's dungeon never loaded");
    }

    /// <summary>The field's auto move and the battles' auto battle, the boss's talk touched through, until the run's
    /// end is answered.</summary>
    static void Play(Game game)
    {
        game.Tap("panelDungeon", "OnClick_AutoMove");
        _ = game.Until(() =>
        {
            if (Object.FindObjectOfType<ScenarioDlg>() != null) Object.FindObjectOfType<ScenarioDlg>().OnTouch();
            if (BattleManager.IsBattle && !GameSetting.Battle_Auto && BattleManager.IsPlayerTurn) game.Tap("panelDungeon", "OnClick_Auto");
            return game.Reply("/stage_end") != null;
        }, 6000) || Fail(game);
    }

    static bool Fail(Game game) => throw new Exception("the stage never ended:\n" + string.Join("\n", game.Log.Where(l => !l.Contains("tamina") && !l.Contains("Atlas")).TakeLast(60)));

    [Fact]
    public void AStageOfTheWorldMapIsEnteredForItsStaminaWhichComesBackOverTime()
    {
        using var device = new Device();
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            game.NewPlayer("erin", "pw");
            WorldMap(game);
            Assert.Equal("Forest of Beginnings", WorldMapData.GetData(1).Name);
            Party(game, 1);
            Assert.Equal(5, PopParty.needStamina);
            game.Tap("PopDungeonParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && game.Logged("DUNGEON ENTER!!!"), "the stage's dungeon never loaded");
            Assert.Equal(25, PlayerHeros.CurStamina);
            // The next point's clock counts from six minutes; six minutes on (in one tick, as after a pause) the game
            // asks again, and the point is back.
            Assert.InRange(PlayerHeros.NextStaminaTime, 300, 360);
            ((GameServer.Server)AppContext.GetData("server")).ClockAhead = 360;
            EventManager.dispatchEvent("SecTimer", new ZEvent(360));
            game.Wait(() => PlayerHeros.CurStamina == 26 && PlayerHeros.NextStaminaTime > 300, "no stamina came back");
            Assert.Equal("1_1_1", ExtendPlayerPrefs.GetString("stage", ""));
            Assert.NotEmpty(RandomeTile.DungeonMonsterList);
        });
    }

    [Fact]
    public void TheStagesBattlesRunByThemselvesAndItsEndGivesGoldExpAndDropsAndOpensTheNextStage()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("gina", "pw", "Defender");      // a Defender: the boss's critical hit can kill another class at level 1
            WorldMap(game);
            Enter(game, 1);
            Play(game);
            game.Wait(() => PlayerHeros.IsStageClear("1_1_1"), "the stage was never marked cleared");
            Assert.Equal(60, PlayerHeros.EXP);
            Assert.Equal(1000 + 100 + 50, PlayerHeros.Gold); // the first day's attendance, then the boss's and the battle's gold
            Assert.NotNull(PlayerInventory.GetItemByID("Reinforce_Stone"));
            Assert.NotNull(PlayerInventory.GetItemByID("Sword_Newbie"));
            game.Wait(() => Object.FindObjectOfType<RewardPanel>()?.gameObject.activeSelf == true, "no reward screen", 900);
            // The panel's tweens go on: the gold and stars, the exp, the drops (the sword), then the button row.
            var reward = Object.FindObjectOfType<RewardPanel>();
            game.Wait(() => reward.btnRoot.activeSelf, "the reward panel's buttons never came", 900);
            Assert.Equal("50", reward.accGold.text);
            Assert.Equal(1, reward.gridSlot.transform.childCount);
            game.Tap("panelReward", "OnEnd");
            game.Wait(() => Application.loadedLevelName == "Worldmap", "the run's end never led back to the world map", 900);
            Assert.Equal("opened", WorldmapScene.GetOpenType(1, 2, 1));
        });
    }

    [Fact]
    public void AClearedStageIsSweptForATicketAndItsStaminaAndAStageNotClearedShowsNoSweep()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("hugo", "pw", "Defender");      // a Defender, as above
            WorldMap(game);
            Enter(game, 1);
            Play(game);
            game.Wait(() => Object.FindObjectOfType<RewardPanel>()?.gameObject.activeSelf == true, "no reward screen", 900);
            game.Tap("panelReward", "OnEnd");
            MapShown(game);
            Assert.Equal(1, ((MaterialItem)PlayerInventory.GetItemByID("Clear_Dungeon")).Count);
            int gold = PlayerHeros.Gold, stones = (PlayerInventory.GetItemByID("Reinforce_Stone") as MaterialItem)?.Count ?? 0;

            // Stage 1-2 is open but not cleared: its dialog shows no sweep area.
            game.Tap("Concepts/1/2", "OnClick");
            game.Wait(() => Object.FindObjectOfType<DungeonInfoDialog>() != null, "the stage's dialog never opened");
            Assert.Null(GameObject.Find("m_btnOneSweep"));
            game.Tap("DungeonPopup", "Close");
            game.Tap("Concepts/1/1", "OnClick");
            game.Wait(() => GameObject.Find("DungeonPopup/m_sweepRoot/m_btnOneSweep") != null, "the sweep area never showed");
            game.Tap("DungeonPopup", "OnClickSweep");
            game.Wait(() => Object.FindObjectOfType<PopSweepField>() != null, "the sweep never opened");
            game.Wait(() => PlayerInventory.GetItemByID("Clear_Dungeon") == null, "the ticket was never used", 300);
            // 60 exp of the run and 60 of the sweep pass the 100 of level 1.
            Assert.Contains("\"level\":2", game.Reply("/stage_ticket"));
            Assert.True(PlayerHeros.Gold > gold);
            Assert.Equal(stones + 1, ((MaterialItem)PlayerInventory.GetItemByID("Reinforce_Stone")).Count);
        });
    }

    [Fact]
    public void TheDaysSpecialDungeonOpensAtLevel8AndIsEnteredLikeAStage()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("jack", "pw");
            WorldMap(game);
            game.Tap("WorldmapScene", "OnBtnWeekDungeon");
            game.Until(() => false, 10);
            Assert.Null(game.Reply("/special_stage"));

            PlayerHeros.Player.Status.LV = 8; // as the character of level 8 that the game's LevelLimitInfoList asks for
            game.Tap("WorldmapScene", "OnBtnWeekDungeon");
            game.Tap("WeekDungeonPopup", "OnEnter");
            Assert.Equal("Daily", WorldmapScene.ms_strDungeonType);
            Assert.Equal(3, WeekDungeonDlg.daily_gold_stage);
            game.Wait(() => Object.FindObjectOfType<PopDungeonParty>() != null && !AutoFade.isFading, "the party popup never opened");
            game.Tap("PopDungeonParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && game.Logged("DUNGEON ENTER!!!"), "the special dungeon never loaded");
            Assert.Equal(26, PlayerHeros.CurStamina);
            Assert.NotEmpty(RandomeTile.DungeonMonsterList);
        });
    }

    [Fact]
    public void APotionIsUsedUpInTheDungeonAndRevivalIsRefusedWithoutCrystals()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("iris", "pw");
            WorldMap(game);
            Enter(game, 1);
            game.Tap("panelDungeon", "OnClick_Potion");
            game.Wait(() => PlayerHeros.CurPotion == 2, "the potion was never used");
            Assert.Contains("\"potion\":2", game.Reply("/potion_use"));

            int crystal = PlayerHeros.Crystal;
            Resources.FindObjectsOfTypeAll(typeof(LoseRewardPanel)).Cast<LoseRewardPanel>().First(p => p.On_Retry != null).OnClick_retry();
            game.Wait(() => Object.FindObjectsOfType<popMsgBox>().Any(p => p._msg.text == "not enough crystals"), "revival without crystals was not refused");
            Assert.Equal(crystal, PlayerHeros.Crystal);
        });
    }

    [Fact]
    public void AClosedStageAndTooLittleStaminaKeepThePlayerOnTheWorldMap()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("fred", "pw");
            WorldMap(game);
            Assert.Equal("closed", WorldmapScene.GetOpenType(1, 2, 1));
            game.Tap("Concepts/1/2", "OnClick");
            game.Until(() => false, 10);
            Assert.Null(Object.FindObjectOfType<DungeonInfoDialog>());

            Party(game, 1);
            PlayerHeros.CurStamina = 4;
            game.Tap("PopDungeonParty", "OnClickEnter");
            string lack = LocalizeManager.Translate("스태미너가 부족해 던전에 입장할 수 없습니다.");
            game.Wait(() => Object.FindObjectsOfType<popMsgBox>().Any(p => p._msg.text == lack), "no message about the stamina");
            Assert.Null(game.Reply("/stage_start"));
            Assert.Equal("Worldmap", Application.loadedLevelName);
        });
    }
}
