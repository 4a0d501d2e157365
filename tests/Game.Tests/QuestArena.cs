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
    static void Lobby(Game game, string id)
    {
        game.NewPlayer(id, "pw");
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

    static void ShowsServerMessage(Game game, string route)
    {
        game.Wait(() => game.Reply(route)?.Contains("message") == true && game.Popup != null, "no message box");
        Assert.Equal(JsonNode.Parse(game.Reply(route))["message"].ToString(), game.Popup._msg.text);
        game.Popup.gameObject.SendMessage("OnOK");
        game.Wait(() => game.Popup == null, "the message box stayed");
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

    [Fact]
    public void ServerRefusesAQuestOutOfTurnAndItsRewardBeforeTheGoal()
    {
        using var device = new Device();
        device.Run(game =>
        {
            Lobby(game, "hasty");
            // Quest_002 asks for Quest_001 first; the NPC doesn't offer it, a stale client might.
            QuestManager.StartQuest("Quest_002");
            ShowsServerMessage(game, "/quest_start");
            Assert.Null(QuestManager.getQuest("Quest_002"));

            QuestManager.StartQuest("Quest_001");
            game.Wait(() => QuestManager.getQuest("Quest_001") != null, "the quest was never taken");
            QuestManager.StartQuest("Quest_001");
            ShowsServerMessage(game, "/quest_start");

            int gold = PlayerHeros.Gold;
            QuestManager.RecvReward("Quest_001");
            ShowsServerMessage(game, "/quest_end");
            Assert.Equal("Progress", QuestManager.getQuest("Quest_001").state);
            Assert.Equal(gold, PlayerHeros.Gold);

            // A goal the quest doesn't have is refused, and counts stop at the goal's count.
            ClientNet.webServer.REQ_QuestUpdate("{\"data\":[{\"quest_id\":\"Quest_001\",\"update_id\":\"9_9_9\",\"update_type\":\"Stage\",\"count\":1}]}");
            ShowsServerMessage(game, "/quest_update");
            QuestManager.updateQuestEvent("Stage", 5, "1_1_1");
            game.Wait(() => QuestManager.getQuest("Quest_001")?.quest[0].count > 0, "the progress never came back");
            Assert.Equal(1, QuestManager.getQuest("Quest_001").quest[0].count);
        });
    }
}
