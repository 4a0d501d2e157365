// The crusade and the labyrinth, each reached from the lobby through the game's own screens.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

/// <summary>
/// Each test makes its own Device, and every Run on it first makes a new player with game.NewPlayer
/// before anything else is done. The helpers reach each screen by tapping the same buttons a player
/// would, and they wait for both the scene and the server's reply before going on.
/// </summary>
public class CrusadeLabyrinth
{
    /// <summary>Nike's talk button, then her dialog's crusade button.</summary>
    static void Crusade(Game game)
    {
        // The tap is held back until the NPC exists, no fade is running and no popup is open, so
        // that it lands on a lobby that has settled.
        game.Wait(() => LobbyScene.GetNpc("Nike") != null && !AutoFade.isFading && game.Popup == null, "no Nike in the lobby");
        // Instead of a tap, every onClick delegate on the talk button's UIButton is executed
        // directly. The true argument lets GetComponentInChildren find the button even while its
        // object is inactive.
        LobbyScene.GetNpc("Nike").TalkButton.GetComponentInChildren<UIButton>(true).onClick.ForEach(d => d.Execute());
        // The dialog's crusade button can only be tapped by name once the dialog exists and its
        // fade has finished.
        game.Wait(() => Object.FindObjectOfType<NPCDialogBox>() != null && !AutoFade.isFading, "Nike's dialog never opened");
        game.Tap("NPCDialogBox", "OnClick_Func1");
    }

    /// <summary>A request of the game's own, waited for: its rcode and data.</summary>
    static (int rcode, JSONObject data) Call(Game game, Action<Action<int, JSONObject>> request)
    {
        // The value -1 means no reply has come yet. The wait below polls until the callback
        // replaces it.
        int rcode = -1;
        JSONObject data = null;
        // The callback can run after request has returned, so rcode and data are read only once
        // the wait has seen a reply.
        request((r, d) => { rcode = r; data = d; });
        game.Wait(() => rcode != -1, "no reply");
        return (rcode, data);
    }

    /// <summary>
    /// This is a one-entry party list naming the current player's character as a User with re_hp 0
    /// and cool_time 0. It is rebuilt on every read, so it always follows the player who is logged
    /// in.
    /// </summary>
    static string Hero => "{\"data\":[{\"id\":\"" + PlayerHeros.Player.Status.CHARID + "\",\"type\":\"User\",\"re_hp\":0,\"cool_time\":0}]}";

    [Fact]
    public void NikeLeadsToTheCrusadeWhoseFirstStageShowsItsOpponent()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("cara", "pw");
            Crusade(game);
            // The wait needs both the loaded scene and a recorded /crusade reply before the stages
            // are read.
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade") != null, "the crusade never opened");
            // Sorting by CrusadeId makes index 0 the first stage. The list is captured once here
            // and reused by the waits and asserts that follow.
            var stages = Object.FindObjectsOfType<CrusadeStage>().OrderBy(s => s.CrusadeId).ToList();
            // The first stage's state is waited for rather than asserted, because it only reaches
            // Open some time after the scene loads.
            game.Wait(() => stages[0].stageState == CrusadeStage.StageState.Open, "the first stage never opened");
            Assert.Equal(CrusadeStage.StageState.Disable, stages[1].stageState);
            stages[0].OnClick_Stage();
            PopCrusadeStageInfo pop = null;
            game.Wait(() => (pop = Object.FindObjectOfType<PopCrusadeStageInfo>()) != null, "the stage's popup never opened");
            // The compared text includes the label's colour markup, [ffff00] up to [-], exactly as
            // it is shown.
            Assert.Equal("[ffff00]Crusader[-] Lv.12", pop._lblIdLv.text);
            Assert.Equal("1,000", pop._lblGold.text);
            // The rival team is read from CrusadeManager's static state, which is already filled
            // by the time the stage popup shows.
            Assert.Equal(3, CrusadeManager.RivalBattleTeamInfo.GetMemberCount());
        });
    }

    /// <summary>The first stage's fight from the crusade map with the party, run on auto until its end is sent.</summary>
    static void FirstStageFight(Game game, IEnumerable<CActor> party)
    {
        Crusade(game);
        game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade") != null && !AutoFade.isFading, "the crusade never opened");
        // Single throws unless exactly one stage has CrusadeId 1f. CrusadeId is a float, so it is
        // compared with 1f.
        CrusadeStage first = Object.FindObjectsOfType<CrusadeStage>().Single(s => s.CrusadeId == 1f);
        game.Wait(() => first.stageState == CrusadeStage.StageState.Open, "the first stage never opened");
        first.OnClick_Stage();
        game.Wait(() => Object.FindObjectOfType<PopCrusadeStageInfo>() != null, "the stage's popup never opened");
        game.Tap("PopCrusadeStageInfo", "OnClick_Enter");
        game.Wait(() => Object.FindObjectOfType<PopCrusadeParty>() != null && !AutoFade.isFading, "the party popup never opened");
        // ToList evaluates the party sequence once, before any member is passed to
        // PopParty.CheckAndAddRemove. The callback is a no-op because the outcome is checked later
        // through the fight itself.
        foreach (CActor member in party.ToList()) PopParty.CheckAndAddRemove(member, (added, index) => { });
        game.Tap("PopCrusadeParty", "OnClickEnter");
        // The limit of 900 is longer than the default. The fight starts only when the battle
        // scene, its DungeonPanel and the player's turn are all present.
        game.Wait(() => Application.loadedLevelName == "CrusadeBattle" && UI_Utill.GetComponentFromRoot<DungeonPanel>(false) != null && BattleManager.IsPlayerTurn, "the fight never started", 900);
        // Auto mode lets the fight run to its end without any further input from the test.
        UI_Utill.GetComponentFromRoot<DungeonPanel>(false).OnClick_Auto();
        // The limit of 3000 covers the whole fight playing out. The /crusade_end reply recorded
        // here is what the callers then read.
        game.Wait(() => game.Reply("/crusade_end") != null, "the fight never ended", 3000);
    }

    [Fact]
    public void TheCrusadeFightRunsByItselfAndKeepsThePartysLostHp()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("nora", "pw");
            // The party has a single member, the hero.
            FirstStageFight(game, new[] { PlayerHeros.Player });
            // The level 1 hero falls to the stage's level 12 monsters; the crusade keeps it fallen.
            Assert.Contains("\"re_hp\":-1", game.Reply("/crusade_end"));
            // The crusade scene's fresh /crusade reply must carry the same fallen re_hp of -1 that
            // the end sent.
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade").Contains("\"re_hp\":-1"), "the crusade never came back", 900);
        });
    }

    [Fact]
    public void ACrusadeFightWonByItsBlowsClearsTheStageAndOpensTheNext()
    {
        using var device = new Device();
        // A first Run creates the Magician account before the second Run creates the Gunner that
        // makes the fight.
        device.Run(game => game.NewPlayer("otto", "pw", "Magician"));
        device.Run(game =>
        {
            game.NewPlayer("vera", "pw", "Gunner");
            // The opponent is the other account's hero, of the hero's level, with two of its monsters; the hero goes
            // in with two of its own and wins the fight by its blows (a Defender's stun could turn it, so neither is one).
            FirstStageFight(game, PlayerAllyMonList.AllyMonList.Take(2).Select(m => m.Actor).Prepend(PlayerHeros.Player));
            // BattleTimeOut tells a fight that was won apart from one that simply ran out of time.
            Assert.False(BattleGroup.BattleTimeOut, "the fight ran out of time");
            Assert.Contains("\"gold\"", game.Reply("/crusade_end"));
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade").Contains("\"crusade_clear\":true") && !AutoFade.isFading, "the crusade never came back", 900);
            var stages = Object.FindObjectsOfType<CrusadeStage>().OrderBy(s => s.CrusadeId).ToList();
            // The stages are ordered by CrusadeId, so index 1, the second stage, opens once index
            // 0 is cleared.
            game.Wait(() => stages[1].stageState == CrusadeStage.StageState.Open, "the next stage never opened");
            Assert.Equal(CrusadeStage.StageState.Clear, stages[0].stageState);
        });
    }

    [Fact]
    public void CrusadeStagesOpenInTurnTheChestGivesAPickedCardAndTheResetIsCounted()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("dora", "pw");
            // Below the crusade's level Nike's button says so and stays in the lobby.
            LevelLimitData.GetDataByTag("Crusade").Level = 99;
            Crusade(game);
            // Either a small notice or any popup counts as the game saying the level is too low.
            game.Wait(() => Object.FindObjectOfType<popSmallNotice>() != null || game.Popup != null, "no word of the crusade's level");
            Assert.Equal("Lobby", Application.loadedLevelName);
            LevelLimitData.GetDataByTag("Crusade").Level = 1;
            // With the level restored, the dialog's crusade button is pressed again directly. The
            // ?. skips the call if the dialog has already closed.
            Object.FindObjectOfType<NPCDialogBox>()?.OnClick_Func1();
            game.Wait(() => Application.loadedLevelName == "Crusade" && game.Reply("/crusade") != null && !AutoFade.isFading, "the crusade never opened");

            // From here the stages are played through direct server requests rather than the
            // screens.
            var web = ClientNet.webServer;
            int gold = PlayerHeros.Gold;
            for (int id = 1; id <= 4; id++)
            {
                // The lambdas capture the loop variable id. Each one reads the right stage because
                // Call waits for its reply before the loop moves on.
                Assert.Equal(0, Call(game, r => web.REQ_CrusadeSearch(id, r)).rcode);
                Assert.Equal(0, Call(game, r => web.REQ_CrusadeStart(Hero, r)).rcode);
                var end = Call(game, r => web.REQ_CrusadeEnd(id, "True", Hero, "{}", r));
                // The assignment adds the stage's gold before the comparison, so the end reply's
                // gold must match the running total. For example, stages 1 to 4 add 1000, 2000,
                // 3000 and 4000, which is 10000 in all.
                Assert.Equal(gold += 1000 * id, (int)end.data["gold"].n);
            }
            // The chest after stage 4, opened on the map: its gold, and once it has opened three cards, which take a pick
            // 3.5 s after they show; the card picked shows the drawn reward and the map the chest taken.
            CrusadeMap.instance.SetOpenStage(4f, true, false);
            game.Tap("stage 4", "OnClick_Stage");
            // The chest's 8000 comes on top of the running total, which is already the starting
            // gold plus 10000.
            game.Wait(() => game.Reply("/crusade_reward") != null && PlayerHeros.Gold == gold + 8000, "the chest gave no gold");
            Assert.Equal(3, CrusadeManager.m_CardRewards.Count);
            // The drawn card is one of the two stones named here.
            Assert.Contains(CrusadeManager.RewardCardId, new[] { "Reinforce_Stone", "Evolve_Stone" });
            game.Wait(() => Object.FindObjectOfType<CrusadeGachaCard>() != null, "the cards never showed");
            // The condition is never true, so Until just lets 120 of its units pass.
            game.Until(() => false, 120);
            game.Tap("Crusade_GachaCard", "OnClick_Card01");
            game.Wait(() => Object.FindObjectOfType<popItemGetList>() != null, "the drawn reward never showed");
            // The reward picked equals the drawn card, whichever card slot was tapped.
            Assert.Equal(CrusadeManager.RewardCardId, CrusadeManager.SelectedChestId);
            var map = Object.FindObjectsOfType<CrusadeStage>().OrderBy(s => s.CrusadeId).ToList();
            // Indexes follow CrusadeId order: index 4 must be Clear and index 5 Open.
            Assert.Equal(CrusadeStage.StageState.Clear, map[4].stageState);
            Assert.Equal(CrusadeStage.StageState.Open, map[5].stageState);
            // The last stage cleared opens nothing further.
            CrusadeMap.instance.SetOpenStage(13f, true, false);
            // Indexing 15 requires the map to hold at least sixteen stage objects.
            Assert.Equal(CrusadeStage.StageState.Clear, map[15].stageState);

            // A reset is counted for the day.
            CrusaderScene.instance.OnBtnReset();
            game.Tap("PopCrusadeReset", "OnClick_Reset");
            // The reset popup's confirm sends /crusade_reset. The count is then read from
            // VIP_Manager, where it has become 0.
            game.Wait(() => game.Reply("/crusade_reset") != null && VIP_Manager.crusade_count == 0, "the reset was never counted");
        });
    }

    /// <summary>The lobby's labyrinth button, then the floor's node on the labyrinth map: its popup opens.</summary>
    static PopLabyrinthInfo Floor(Game game, int id)
    {
        // Floor starts only from a lobby with no fade running and no popup open.
        game.Wait(() => !AutoFade.isFading && game.Popup == null, "the lobby never settled");
        game.Tap("LobbyMain", "OnClick_Labyrinth");
        PopLabyrinth node = null;
        // node is assigned inside the predicate, so the floor matched by Info.Id is kept for the
        // tap that follows.
        game.Wait(() => Application.loadedLevelName == "Labyrinth" && (node = Object.FindObjectsOfType<PopLabyrinth>().FirstOrDefault(p => p.Info.Id == id)) != null && !AutoFade.isFading,
            "the labyrinth map never opened");
        node.OnClick_Selected();
        PopLabyrinthInfo pop = null;
        // The /labyrinth_select reply is waited for as well, because callers read it straight
        // away.
        game.Wait(() => (pop = Object.FindObjectOfType<PopLabyrinthInfo>()) != null && game.Reply("/labyrinth_select") != null, "the floor's popup never opened");
        return pop;
    }

    [Fact]
    public void TheLobbysLabyrinthButtonLeadsToAFloorAndItsParty()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("lena", "pw");
            var pop = Floor(game, 1);
            Assert.Contains("\"labyrinth_clear\":false", game.Reply("/labyrinth_select"));
            // A floor that has not been cleared shows no reward marker.
            Assert.False(pop._canReward.activeSelf);
            pop.OnClick_Enter();
            game.Wait(() => Object.FindObjectOfType<PopLabyrinthParty>() != null, "the party popup never opened");
            // Pressing enter sets LabyrinthScene's static current floor to the one chosen.
            Assert.Equal(1, LabyrinthScene.CurLabyrinthInfo.Id);
        });
    }

    [Fact]
    public void TheLabyrinthFightRunsByItselfToItsEndAndTheClearedFloorGivesItsReward()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("tara", "pw", "Defender");      // a Defender: the floor's monsters can kill a level-1 Magician
            Floor(game, 1).OnClick_Enter();
            game.Wait(() => Object.FindObjectOfType<PopLabyrinthParty>() != null && !AutoFade.isFading, "the party popup never opened");
            // The hero is added as the only member of the party, and the callback's result is
            // ignored.
            PopParty.AddParty(PlayerHeros.Player, (added, index) => { });
            game.Tap("PopLabyrinthParty", "OnClickEnter");
            game.Wait(() => Application.loadedLevelName == "LabyrinthBattle" && BattleManager.IsPlayerTurn, "the fight never started", 900);
            UI_Utill.GetComponentFromRoot<DungeonPanel>(false).OnClick_Auto();
            // The first wave, then the boss's: the battle scene itself ends the floor with its token.
            game.Wait(() => game.Reply("/labyrinth_end") != null, "the fight never ended", 6000);
            // A first clear is reported as a new score.
            Assert.Contains("\"new_score\":true", game.Reply("/labyrinth_end"));
            LabyrinthReward reward = null;
            // The reward panel has to be active in the hierarchy, and the scene's static new-score
            // flag set, before it is closed.
            game.Wait(() => (reward = UI_Utill.GetComponentFromRoot<LabyrinthReward>(false)) != null && reward.gameObject.activeInHierarchy && LabyrinthBattleScene.Labyrinth_NewScore, "the floor's score never showed");
            // 300 units pass before the panel's close button is pressed.
            game.Until(() => false, 300);
            reward.OnClick_Close();
            game.Wait(() => Application.loadedLevelName == "Labyrinth" && PlayerHeros.LabyrinthClear == 1, "the floor was never cleared", 900);
            Assert.True(PlayerHeros.IsLabyrinthClear("1"));

            // The cleared floor's own reward, from its popup.
            PopLabyrinth node = null;
            game.Wait(() => (node = Object.FindObjectsOfType<PopLabyrinth>().FirstOrDefault(p => p.Info.Id == 1)) != null && !AutoFade.isFading, "the labyrinth map never came back");
            node.OnClick_Selected();
            PopLabyrinthInfo pop = null;
            // Of any PopLabyrinthInfo objects present, only the one whose reward marker is active
            // is taken.
            game.Wait(() => (pop = Object.FindObjectsOfType<PopLabyrinthInfo>().FirstOrDefault(p => p._canReward.activeSelf)) != null, "the cleared floor offers no reward");
            int gold = PlayerHeros.Gold;
            pop.OnClick_Reward();
            // Floor 1's reward adds 1000 gold to the amount read just before the tap.
            game.Wait(() => PlayerHeros.Gold == gold + 1000, "the floor's gold never came");
        });
    }
}
