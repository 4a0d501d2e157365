// The crusade and the labyrinth (issue 16), each reached from the lobby through the game's own screens.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class CrusadeLabyrinth
{
    /// <summary>Nike's talk button, then her dialog's crusade button.</summary>
    static void Crusade(Game game)
    {
        game.Wait(() => LobbyScene.GetNpc("Nike") != null && !AutoFade.isFading && game.Popup == null, "no Nike in the lobby");
        LobbyScene.GetNpc("Nike").TalkButton.GetComponentInChildren<UIButton>(true).onClick.ForEach(d => d.Execute());
        game.Wait(() => Object.FindObjectOfType<NPCDialogBox>() != null && !AutoFade.isFading, "Nike's dialog never opened");
        game.Tap("NPCDialogBox", "OnClick_Func1");
    }

    /// <summary>A request of the game's own, waited for: its rcode and data.</summary>
    static (int rcode, JSONObject data) Call(Game game, Action<Action<int, JSONObject>> request)
    {
        int rcode = -1;
        JSONObject data = null;
        request((r, d) => { rcode = r; data = d; });
        game.Wait(() => rcode != -1, "no reply");
        return (rcode, data);
    }

    static string Hero => "{\"data\":[{\"id\":\"" + PlayerHeros.Player.Status.CHARID + "\",\"type\":\"User\",\"re_hp\":0,\"cool_time\":0}]}";

    [Fact]
    public void NikeLeadsToTheCrusadeWhoseFirstStageShowsItsOpponent()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("cara", "pw");
            Crusade(game);
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade") != null, "the crusade never opened");
            var stages = Object.FindObjectsOfType<CrusadeStage>().OrderBy(s => s.CrusadeId).ToList();
            game.Wait(() => stages[0].stageState == CrusadeStage.StageState.Open, "the first stage never opened");
            Assert.Equal(CrusadeStage.StageState.Disable, stages[1].stageState);
            stages[0].OnClick_Stage();
            PopCrusadeStageInfo pop = null;
            game.Wait(() => (pop = Object.FindObjectOfType<PopCrusadeStageInfo>()) != null, "the stage's popup never opened");
            Assert.Equal("[ffff00]Crusader[-] Lv.12", pop._lblIdLv.text);
            Assert.Equal("1,000", pop._lblGold.text);
            Assert.Equal(3, CrusadeManager.RivalBattleTeamInfo.GetMemberCount());
        });
    }

    [Fact]
    public void CrusadeStagesOpenInTurnTheChestGivesOnceAndTheResetIsCounted()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("dora", "pw");
            // Below the crusade's level Nike's button says so and stays in the lobby.
            LevelLimitData.GetDataByTag("Crusade").Level = 99;
            Crusade(game);
            game.Wait(() => Object.FindObjectOfType<popSmallNotice>() != null || game.Popup != null, "no word of the crusade's level");
            Assert.Equal("Lobby", Application.loadedLevelName);
            LevelLimitData.GetDataByTag("Crusade").Level = 1;
            Object.FindObjectOfType<NPCDialogBox>()?.OnClick_Func1();
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade") != null && !AutoFade.isFading, "the crusade never opened");

            var web = ClientNet.webServer;
            Assert.Equal(503, Call(game, r => web.REQ_CrusadeSearch(2, r)).rcode);
            Assert.Equal(507, Call(game, r => web.REQ_CrusadeEnd(1, "True", Hero, "{}", r)).rcode);
            int gold = PlayerHeros.Gold;
            for (int id = 1; id <= 4; id++)
            {
                Assert.Equal(0, Call(game, r => web.REQ_CrusadeSearch(id, r)).rcode);
                Assert.Equal(0, Call(game, r => web.REQ_CrusadeStart(Hero, r)).rcode);
                var end = Call(game, r => web.REQ_CrusadeEnd(id, "True", Hero, "{}", r));
                Assert.Equal(gold += 1000 * id, (int)end.data["gold"].n);
            }
            // Stage 5 waits for the chest after stage 4.
            Assert.Equal(503, Call(game, r => web.REQ_CrusadeSearch(5, r)).rcode);
            // The chest after stage 4, opened on the map: its gold, and three cards to pick from.
            CrusadeMap.instance.SetOpenStage(4f, true, false);
            Object.FindObjectsOfType<CrusadeStage>().Single(s => s.CrusadeId == 4.1f).OnClick_Stage();
            game.Wait(() => game.Reply("/crusade_reward") != null && PlayerHeros.Gold == gold + 8000, "the chest gave no gold");
            Assert.Equal(3, CrusadeManager.m_CardRewards.Count);
            Assert.Contains(CrusadeManager.RewardCardId, new[] { "Reinforce_Stone", "Evolve_Stone" });
            Assert.Equal(509, Call(game, r => web.REQ_CrusadeReward(4, r)).rcode);
            Assert.Equal(0, Call(game, r => web.REQ_CrusadeSearch(5, r)).rcode);

            // One reset a day takes the crusade back to its first stage; a second is refused.
            CrusaderScene.instance.OnBtnReset();
            game.Tap("PopCrusadeReset", "OnClick_Reset");
            game.Wait(() => game.Reply("/crusade_reset") != null && VIP_Manager.crusade_count == 0, "the reset was never counted");
            Assert.Equal(1, (int)Call(game, r => web.REQ_Crusade(r)).data["crusade_id"].n);
            Assert.Equal(505, Call(game, r => web.REQ_CrusadeReset(r)).rcode);
        });
    }
}
