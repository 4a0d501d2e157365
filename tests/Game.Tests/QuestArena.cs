// Quests and the arena from the lobby: a quest taken from its NPC, its progress as the game reports it and its
// reward; the rules the server keeps for them.
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class QuestArena
{
    /// <summary>A new player in the lobby once the quest list has come.</summary>
    static void Lobby(Game game, string id, string heroClass = null)
    {
        game.NewPlayer(id, "pw", heroClass);
        game.Wait(() => game.Logged("CurrQuestData"), "the quest list never came");
    }

    /// <summary>Talks to the first NPC's talk button (Roadwin's) and presses the dialog's quest button once it shows.</summary>
    static void TalkAndPress(Game game, string route)
    {
        game.Wait(() => !AutoFade.isFading, "the fade never ended");
        game.Tap("NpcTalkBtn/UIButton", "OnClick");
        // The screen takes no touch while it fades.
        game.Wait(() => Object.FindObjectOfType<NPCDialogBox>() != null && !AutoFade.isFading, "the NPC's dialog never opened");
        game.Tap("NPCDialogBox", "OnClick_Func1");
        game.Wait(() => game.Reply(route) != null, route + " was never asked");
    }

    /// <summary>The route's refusal shows its message in a message box, which is closed.</summary>
    static void ShowsServerMessage(Game game, string route)
    {
        popMsgBox box = null;
        game.Wait(() => game.Reply(route)?.Contains("message") == true && (box = Object.FindObjectsOfType<popMsgBox>()
            .FirstOrDefault(b => b._msg.text == JsonNode.Parse(game.Reply(route))["message"].ToString())) != null, "no message box for " + route);
        box.gameObject.SendMessage("OnOK");
        game.Wait(() => box == null, "the message box stayed");
    }

    [Fact]
    public void QuestTakenFromItsNpcIsRewardedOnceTheGameReportsItsGoal()
    {
        using var device = new Device();
        device.Run(game =>
        {
            Lobby(game, "quester");
            game.Tap("LobbyMain", "OnClick_Quest");
            game.Wait(() => Object.FindObjectOfType<QuestSlot>() != null, "the quest list never showed");
            var slot = Object.FindObjectsOfType<QuestSlot>().Single(s => s._questInfo?.Id == "Quest_001" && s._questIGoingInfo == null);
            slot.onClickRecvQuest();
            TalkAndPress(game, "/quest_start");
            game.Wait(() => QuestManager.getQuest("Quest_001")?.state == "Progress", "the quest was never taken");
            Assert.False(QuestManager.getQuest("Quest_001").isComplete());

            // The dungeon reports a cleared stage so.
            QuestManager.updateQuestEvent("Stage", 1, "1_1_1");
            game.Wait(() => QuestManager.getQuest("Quest_001")?.isComplete() == true, "the progress never came back");
            Assert.Equal((int)eNPCQuestState.Exclamation, QuestManager.CheckNPC_Quest("Roadwin"));

            int gold = PlayerHeros.Gold;
            TalkAndPress(game, "/quest_end");
            game.Wait(() => QuestManager.getQuest("Quest_001").state == "Complete", "the quest never ended");
            Assert.Equal(gold + 500, PlayerHeros.Gold);
            // The chain's next quest is now offered.
            Assert.Equal("Quest_002", QuestManager.GetNpcAcceptableQuest("Roadwin")?.Id);
        });
    }

    /// <summary>Into the arena from the lobby, until the opponents are searched and the panel shows.</summary>
    static void Arena(Game game)
    {
        game.Wait(() => !AutoFade.isFading, "the fade never ended");
        game.Tap("LobbyMain", "OnClick_Arena");
        game.Wait(() => ArenaScene.instance != null && ArenaScene.instance.m_ArenaPanel.gameObject.activeSelf, "the arena never showed", 900);
    }

    [Fact]
    public void ArenaFightAgainstAnotherAccountsCharacterMovesBothSidesAndKeepsTheDefendersHistory()
    {
        using var device = new Device();
        AppContext.SetData("defender", device.Run(game =>
        {
            Lobby(game, "defender", "Magician");     // no Defender, whose stun could turn the fight
            return PlayerHeros.Player.Status.CHARID;
        }));
        device.Run(game =>
        {
            Lobby(game, "attacker");
            QuestManager.StartQuest("Quest_003");
            game.Wait(() => QuestManager.getQuest("Quest_003") != null, "the arena quest was never taken");
            Arena(game);
            var arena = MonoSingleton<ArenaManager>.instance;
            Assert.Equal((string)AppContext.GetData("defender"), Assert.Single(arena.RivalTeamInfos).targetInfo.CharId);
            // The day's rank reward shows on entering, and is taken when the popup closes.
            int crystal = PlayerHeros.Crystal;
            game.Tap("PopArenaRankReward", "OnBtnClose");
            game.Wait(() => PlayerHeros.Crystal > crystal, "the rank reward was never given");

            game.Tap("battleList0", "OnBtnAttack");
            game.Wait(() => Object.FindObjectOfType<PopArenaParty>() != null && !AutoFade.isFading, "the attack team never showed");
            // Two of the hero's monsters join the attack team, which the formation's toggle has the server keep.
            foreach (var m in PlayerAllyMonList.AllyMonList.Take(2)) PopParty.AddParty(m.Actor, (added, index) => { });
            game.Tap("3btnToggleBalance", "OnClick");
            game.Wait(() => game.Reply("/arena_group") != null, "the attack team was never kept");
            Assert.Equal(FormationType.Balance, arena.MyAttackTeamInfo.formation);
            game.Tap("PopArenaParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "ArenaBattle", "the fight never started");
            // The fight runs by itself until a side falls or its time is up: the attacker, three against the defence's hero
            // alone, wins by its blows.
            game.Wait(() => game.Reply("/arena_end") != null, "the fight never ended", 6000);
            game.Wait(() => Application.loadedLevelName == "Arena" && game.Reply("/arena_search") != null, "the arena never came back", 900);
            // A ticket taken, and the points of the result.
            game.Wait(() => arena.arena_limit == 4, "the arena record never came back");
            Assert.False(BattleGroup.BattleTimeOut, "the fight ran out of time");
            Assert.Equal(1020, arena.arena_point);
            // The fight counts for the arena quest and the daily arena quest.
            game.Wait(() => QuestManager.getQuest("Quest_003").isComplete() && QuestManager.getQuest("Daily_002").isComplete(), "the quests never counted the fight");
            int stones = (PlayerInventory.GetItemByID("Reinforce_Stone") as MaterialItem)?.Count ?? 0;
            QuestManager.RecvReward("Quest_003");
            game.Wait(() => QuestManager.getQuest("Quest_003").state == "Complete", "the arena quest never ended");
            Assert.Equal(stones + 2, ((MaterialItem)PlayerInventory.GetItemByID("Reinforce_Stone")).Count);
            int gold = PlayerHeros.Gold;
            QuestManager.RecvReward("Daily_002");
            game.Wait(() => QuestManager.getQuest("Daily_002").state == "Complete", "the daily quest never ended");
            Assert.True(PlayerHeros.Gold >= gold + 300);

            game.Tap("ArenaScene", "OnBtnRanking");
            game.Wait(() => game.Reply("/arena_rank") != null, "the rank list never came");
            var ranks = PopArenaRank.ArenaRankData["arena_rank"].list;
            Assert.Equal(2, ranks.Count);
            Assert.Equal(PlayerHeros.Player.Status.CHARID, ranks[0]["char"]["char_id"].str);
        });
        device.Run(game =>
        {
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Type("inputID", "defender");
            game.Type("inputPW", "pw");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            game.Wait(() => game.Logged("CurrQuestData"), "the quest list never came");
            Arena(game);
            Assert.Equal(990, MonoSingleton<ArenaManager>.instance.arena_point);
            game.Tap("ArenaScene", "OnBtnRecord");
            game.Wait(() => Object.FindObjectOfType<ArenaHistoryUnit>() != null, "the history never showed");
            var history = Assert.Single(PopArenaHistory.ArenaHistroyData["history"].list);
            // The defence fell, so its record holds no defence reward.
            Assert.False(history["battle_result"].b);
            Object.FindObjectOfType<ArenaHistoryUnit>().OnBtnReward();
            ShowsServerMessage(game, "/arena_defence_reward");
        });
    }

    static int Replies(Game game, string route) { lock (game.Served) return game.Served.Count(l => l.StartsWith("[server] " + route + " -> ")); }

    [Fact]
    public void TheDefenceTeamIsKeptANewRivalSearchedAndTheDaysTriesUsedUpAreGivenBackForCrystals()
    {
        using var device = new Device();
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            Lobby(game, "champion", "Magician");     // in the arena first, so ranked first
            Arena(game);
        });
        device.Run(game =>
        {
            Lobby(game, "challenger");
            // The reset is a VIP level 2 right: VIP exp as bought crystals give it (the test's own call), read at the day's VIP login.
            ((GameServer.Server)AppContext.GetData("server")).AddVipExp("challenger", 500);
            game.Tap("PopAttendance", "OnBtnClose");
            game.Wait(() => VIP_Manager.vip_lv == 2, "the VIP level never came");
            Arena(game);
            var arena = MonoSingleton<ArenaManager>.instance;
            game.Tap("ArenaScene", "OnBtnDefenceFormation");
            game.Wait(() => Object.FindObjectOfType<PopArenaParty>() != null && !AutoFade.isFading, "the defence team never showed");
            game.Tap("PartyPanel(Clone)", "OnShortClick");
            game.Tap("invenCharacter(Clone)", "onClick");
            game.Tap("PopAllyParty", "OnClickClose");
            game.Wait(() => game.Reply("/arena_group") != null, "the defence team was never kept");
            Assert.Equal(2, arena.MyDefenceTeamInfo.GetMemberCount());
            game.Tap("PopArenaParty", "OnClickBackBtn");
            game.Wait(() => ArenaScene.instance.m_ArenaPanel.gameObject.activeSelf && !AutoFade.isFading, "the arena never came back");
            int searched = Replies(game, "/arena_search");
            game.Tap("m_ArenaPanel", "OnBtnRefresh");
            game.Wait(() => Replies(game, "/arena_search") > searched, "no new rival was searched");

            // Five fights use up the day's tries; the reset gives them back for 20 crystals, and a sixth fight starts.
            for (int fight = 1; fight <= 6; fight++)
            {
                if (fight == 6)
                {
                    Assert.Equal(0, arena.arena_limit);
                    int crystal = PlayerHeros.Crystal;
                    game.Tap("m_ArenaPanel", "OnBtnInitLimit");
                    game.Popup.OnOK();
                    game.Wait(() => PlayerHeros.Crystal == crystal - 20, "the reset's price was not taken");
                    Assert.Contains("\"arena_limit\":5", game.Reply("/product_buy"));
                }
                game.Tap("battleList0", "OnBtnAttack");
                game.Wait(() => Object.FindObjectOfType<PopArenaParty>() != null && !AutoFade.isFading, "the attack team never showed");
                game.Tap("PopArenaParty", "OnClickEnter");
                game.Wait(() => game.Reply("/arena_start")?.Contains("\"arena_limit\":" + (fight == 6 ? 4 : 5 - fight) + ",") == true, "fight " + fight + " never started");
                game.Wait(() => Application.loadedLevelName == "Arena" && Replies(game, "/arena_search") > searched + fight && !AutoFade.isFading, "the arena never came back", 6000);
            }
        });
    }

    [Fact]
    public void AloneInTheArenaTheGameSaysSoAndTheRankRewardIsAskedForOnClosing()
    {
        using var device = new Device();
        device.Run(game =>
        {
            Lobby(game, "loner");
            Arena(game);
            Assert.Empty(MonoSingleton<ArenaManager>.instance.RivalTeamInfos);
            Assert.True(ArenaScene.instance.m_ArenaPanel.m_lblChampionMessage.gameObject.activeSelf);
            game.Tap("PopArenaRankReward", "OnBtnClose");
            game.Wait(() => game.Reply("/arena_reward") != null, "the rank reward was never asked for");
        });
    }
}
