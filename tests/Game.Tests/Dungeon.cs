// The world map, its stages and the dungeon run, each through the game's own screens from the lobby.
using System.Net;
using System.Text.Json.Nodes;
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
    public void ABossThatFindsThePlayerAsItSetsOffOnAStrollPlaysItsIntroIntoTheBattle()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("ivan", "pw", "Defender");
            WorldMap(game);
            Enter(game, 1);
            CMonster boss = Object.FindObjectsOfType<CMonster>().Single(m => m.Status.IsBOSS);
            // The player stands by the boss as the boss sets off again (as the field's monsters do after each won
            // battle): its stroll's first step finds the player and the intro starts as that step ends.
            PlayerHeros.Player.transform.position = boss.transform.position + new Vector3(0f, 0f, 2f);
            boss.StrollAndFind();
            game.Wait(() => game.Logged("boss effect created!!!!"), "the boss never found the player");
            game.Wait(() => game.Logged("booss battle"), "the boss's intro never led into its battle", 300);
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

    /// <summary>An account whose character has cleared the three normal stages and then hero stage 1-1 as many times
    /// as a day allows, sent to the server's routes as the game sends them.</summary>
    static void HeroStageUsedUp(string web, string account)
    {
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        JsonNode Post(string route, Dictionary<string, string> form) =>
            JsonNode.Parse(http.PostAsync(web + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result)["data"];
        Post("/create", new() { ["account"] = account, ["pwd"] = "pw" });
        var auth = Post("/auth", new() { ["account"] = account, ["pwd"] = "pw" });
        Dictionary<string, string> Form(params string[] kv)
        {
            var form = new Dictionary<string, string> { ["usn"] = (string)auth["usn"], ["auth_token"] = (string)auth["auth_token"] };
            for (int i = 0; i < kv.Length; i += 2) form[kv[i]] = kv[i + 1];
            return form;
        }
        string id = (string)Post("/user_char_add", Form("char_class", "Defender", "class", "Defence", "gender", "Man", "face_type", "Face_01", "hair_style", "Hair_01", "hair_color", "Black"))["char_id"];
        foreach (string stage in new[] { "1_1_1", "1_2_1", "1_3_1", "1_1_2", "1_1_2", "1_1_2" })
        {
            string[] n = stage.Split('_');
            var run = Post("/stage_start", Form("char_id", id, "type", "World", "map_group", n[0], "map_sub", n[1], "grade_num", n[2]));
            Post("/stage_end", Form("char_id", id, "random_str", (string)run["random_str"], "drop_data", "", "score", "3"));
        }
    }

    [Fact]
    public void TheWorldMapsChaptersAndModesAndAHeroStageUsedUpIsResetForCrystalsAndEnteredAgain()
    {
        using var device = new Device();
        HeroStageUsedUp(device.Server.WebURL, "kate");
        device.Server.AddVipExp("kate", 500);   // the VIP level that the reset asks for, with its two resets a day
        device.Run(game =>
        {
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Type("inputID", "kate");
            game.Type("inputPW", "pw");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            game.Tap("PopAttendance", "OnBtnClose");
            game.Wait(() => VIP_Manager.vip_lv == 2, "the VIP level never came");
            WorldMap(game);
            game.Tap("WorldmapScene", "OnBtnPrevConcept");  // the first chapter: nothing before it
            game.Tap("WorldmapScene", "OnBtnNextConcept");  // the game asks the chapter's tenth stage cleared
            Assert.Equal(LocalizeManager.Translate("{0}챕터를 완료해야 합니다.", 1), Object.FindObjectOfType<popSmallNotice>()?._msg.text);
            game.Tap("m_ToggleHeroMode", "OnClick");
            game.Tap("m_ToggleNormalMode", "OnClick");
            Assert.False(GameObject.Find("m_sprDifficultyBG")?.activeSelf == true);
            game.Tap("m_ToggleHeroMode", "OnClick");
            game.Until(() => false, 30);    // the map's move to the hero grade's chapter
            game.Tap("Concepts/1/1", "OnClick");
            game.Wait(() => game.Reply("/stage_check") != null && Object.FindObjectOfType<DungeonInfoDialog>() != null, "the hero stage's dialog never opened");
            Assert.Equal(2, DungeonScene.ms_DungeonGradeID);
            Assert.Equal(0, DungeonInfoDialog._curCount);

            game.Tap("DungeonPopup", "OnClickInitLimit");
            game.Popup.OnOK();
            game.Wait(() => DungeonInfoDialog._curCount == 3, "the stage's entries never came back");
            Assert.Equal(1, VIP_Manager.dungeon_reset_count);   // one of the day's two resets used
            Assert.Equal(0, PlayerHeros.Crystal);
            game.Tap("DungeonPopup", "OnEnter");
            game.Wait(() => Object.FindObjectOfType<PopDungeonParty>() != null && !AutoFade.isFading, "the party popup never opened");
            game.Tap("PopDungeonParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "Dungeon_Forest", "the reset stage was never entered again");
            Assert.Contains("\"rcode\":0", game.Reply("/stage_start"));
        });
    }

    [Fact]
    public void InBattleTheSpeedAnAllysSkillOnAChosenAllyAndThePausesExitAndALostStageLeadsToTheCrystalShop()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("lena", "pw", "Defender");
            WorldMap(game);
            Party(game, 1);
            Object.FindObjectOfType<PopDungeonParty>()._partyPanels.First(p => p._actor == null).OnShortClick();
            game.Wait(() => PopAllyParty.InitMonsterData, "the monsters were never listed");
            Object.FindObjectOfType<AllyList>().GetItem("Golem_Earth").onClick();   // its skill raises an ally's defence
            game.Tap("PopAllyParty", "OnClickClose");
            game.Tap("PopDungeonParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && !AutoFade.isFading, "the stage's dungeon never loaded");
            game.Tap("panelDungeon", "OnClick_AutoMove");
            game.Wait(() => BattleManager.IsBattle && BattleManager.IsPlayerTurn, "no battle began", 3000);

            game.Tap("panelDungeon", "OnClick_Speed");
            Assert.Equal("x2", Object.FindObjectOfType<DungeonPanel>().speedLabel.text);
            PartySlot[] slots = Object.FindObjectsOfType<PartySlot>().Where(s => s.pActor != null).ToArray();
            PartySlot golem = slots.Single(s => s.pActor is CMonster), hero = slots.Single(s => s.pActor == PlayerHeros.Player);
            golem.OnClick_UseSkill();
            game.Wait(() => PlayerGroup.ReadyTargetAlly, "the skill never asked for an ally");
            hero.OnClick_Face();
            game.Wait(() => PlayerHeros.Player.StateEffectList.Any(e => e.Id == "DefenceUp"), "the chosen ally never got the skill's defence", 900);

            game.Tap("panelDungeon", "OnClick_Pause");
            Assert.Equal(0f, Time.timeScale);
            game.Tap("PopBattlePause", "OnClickExitDungeon");  // leaving the battle leaves the stage
            MapShown(game);

            // A stage lost: the event popup's OK leads to the lobby's crystal shop.
            Enter(game, 1);
            game.Tap("panelDungeon", "OnClick_AutoMove");
            game.Wait(() => BattleManager.IsBattle && BattleManager.IsPlayerTurn, "no battle began", 3000);
            game.Tap("panelDungeon", "OnClick_Auto");
            // The party's HP kept at 1 and its attack at 0 until the monsters have beaten it (the boss's talk touched through).
            game.Until(() =>
            {
                Object.FindObjectOfType<ScenarioDlg>()?.OnTouch();
                foreach (PartySlot s in Object.FindObjectsOfType<PartySlot>().Where(s => s.pActor != null && !s.pActor.Status.IsDie)) (s.pActor.Status.HP, s.pActor.Status.ATK) = (1, 0);
                return Object.FindObjectOfType<LoseRewardPanel>()?.gameObject.activeSelf == true;
            }, 4000);
            Assert.True(Object.FindObjectOfType<LoseRewardPanel>()?.gameObject.activeSelf == true, "DBG " + string.Join("|", game.Log.Where(l => !l.Contains("tamina") && !l.Contains("Atlas") && !l.Contains("skill_point")).TakeLast(60)));
            game.Tap("panelRewardLose", "OnEnd");
            game.Tap("EventPopup", "OnBtnOK");
            game.Wait(() => Application.loadedLevelName == "Lobby" && game.Reply("/crystal_data_load") != null, "the crystal shop never opened", 900);
        });
    }

    [Fact]
    public void AnItemsDropPlacesListItsStagesAndAnOpenOneLeadsToItsStageOnTheWorldMap()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("mia", "pw");
            game.Wait(() => game.Reply("/month_reward") != null, "the day's reward never came");
            game.Tap("LobbyMain", "OnClick_Item");
            var bag = Object.FindObjectOfType<PopMyBag>();
            bag.SetData("CheckEtc");
            game.Wait(() => bag._InvenItemUIList.Count == 1, "the stones were never listed");
            bag._InvenItemUIList[0].onClick();
            game.Tap("_itemInfo", "OnClickGoPlace");
            // The stones drop in stage 1-1 and its hero grade; the hero one is not open yet.
            PlaceSlot[] places = Object.FindObjectsOfType<PlaceSlot>();
            Assert.Equal(2, places.Length);
            PlaceSlot hero = places.Single(p => p._title.text.StartsWith(LocalizeManager.Translate("영웅")));
            hero.on_Click();
            Assert.Contains(Object.FindObjectsOfType<popMsgBox>(), p => p._msg.text == LocalizeManager.Translate("해당던전은 아직 클리어하지 않은 던전입니다."));
            places.Single(p => p != hero).on_Click();
            MapShown(game);
            game.Until(() => false, 30);    // the map's move to the stage's chapter
            game.Tap("Concepts/1/1", "OnClick");
            game.Wait(() => Object.FindObjectOfType<DungeonInfoDialog>() != null, "the stage's dialog never opened");
            Assert.Equal((1, 1), (DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID));
        });
    }
}
