// The farm: entered from the lobby, seeds planted, grown at once for crystals, harvested, farm skills,
// more plots, and the friends' side on a second account's farm.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

/// <summary>
/// Plots are read from the static yard list in FarmData, and bubbles are found in the scene, both
/// by field number. Every test makes a new player and enters the farm from the lobby.
/// </summary>
public class Farm
{
    /// <summary>From the settled lobby, the lobby's farm button into the "Farm" scene with the farm's reply shown.</summary>
    static void EnterFarm(Game game)
    {
        game.Wait(() => Application.loadedLevelName == "Lobby" && !AutoFade.isFading, "the lobby never settled");
        game.Tap("LobbyMain", "OnClick_Farm");
        // The Skill0 object is taken as the sign that the farm's UI has been built.
        game.Wait(() => Application.loadedLevelName == "Farm" && GameObject.Find("Skill0") != null, "the farm never opened");
    }

    /// <summary>
    /// Returns null when no yard has that field number.
    /// </summary>
    static MyYardData Plot(int n) => FarmData.ms_MyYardData.Find(y => y.field_num == n);
    /// <summary>
    /// Returns null when no bubble in the scene belongs to that plot.
    /// </summary>
    static FarmBubble Bubble(int n) => Object.FindObjectsOfType<FarmBubble>().FirstOrDefault(b => b.GetFieldNumber() == n);

    /// <summary>Taps an empty plot, then the seed.</summary>
    static void Plant(Game game, int n, string seed)
    {
        game.Tap("Yard" + n, "OnClick");
        game.Tap("Seed_" + seed, "OnClick");
        // Planting counts as done only when the plot's seed_id matches, not merely once the taps
        // have happened.
        game.Wait(() => Plot(n).seed_id == seed, "the seed was never planted");
    }

    /// <summary>The time bubble's finish button, then the popup's OK.</summary>
    static void FinishAtOnce(Game game, int n)
    {
        game.Wait(() => Bubble(n) != null, "the plot has no bubble");
        Bubble(n).OnClick_Complete();
        game.Wait(() => game.Popup != null, "the price was never asked");
        // The popup's OK confirms the crystal price of finishing at once.
        game.Popup.OnOK();
    }

    static void Ripe(Game game, int n, string seed)
    {
        Plant(game, n, seed);
        FinishAtOnce(game, n);
        // GetType here is FarmBubble's own method, which returns its BUBBLE_TYPE, not the one on
        // System.Object. A plot counts as ripe when it has no time left and shows the icon bubble.
        game.Wait(() => Plot(n).left_time <= 0 && Bubble(n)?.GetType() == FarmBubble.BUBBLE_TYPE.BT_ICON_BUBBLE, "the plot never ripened");
    }

    [Fact]
    public void TheLobbysFarmButtonOpensTheFarmWithItsPlotsAndSkills()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            // A new farm has four empty plots, farm level 1, and the first skill's up marker
            // hidden.
            Assert.Equal(4, FarmData.ms_MyYardData.Count);
            Assert.All(FarmData.ms_MyYardData, y => Assert.Equal("", y.seed_id));
            Assert.Equal(1, FarmData.ms_FarmLv);
            Assert.False(GameObject.Find("Skill0").transform.Find("up").gameObject.activeSelf);
        });
    }

    [Fact]
    public void BelowTheFarmsLevelTheGameSaysSoOnceAndStaysInTheLobby()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            game.Wait(() => !AutoFade.isFading, "the lobby never settled");
            // The farm's required level is set one above the hero's own level.
            LevelLimitData.GetDataByTag("Farm").Level = PlayerHeros.Player.Status.LV + 1;
            // The notice closes itself at once here (the placeholder prefab holds a DelayedCallStub), so it is read as it pops.
            GameObject.Find("LobbyMain").SendMessage("OnClick_Farm");
            Assert.True(popSmallNotice.isShow());
            Assert.Equal("Reach level 1 first.", Object.FindObjectOfType<popSmallNotice>()._msg.text);
            // After 30 units the game must still be in the lobby, with no /farm_start request ever
            // sent.
            game.Until(() => false, 30);
            Assert.Equal("Lobby", Application.loadedLevelName);
            Assert.Null(game.Reply("/farm_start"));
        });
    }

    [Fact]
    public void ASeedPlantedOnAnEmptyPlotTakesItsPriceAndCountsDownOnItsBubble()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            int gold = PlayerHeros.Gold;
            Plant(game, 1, "Wolf_Water");
            // Planting Wolf_Water costs 200 gold, and its total time is 120 * 60, which is 7200.
            Assert.Equal(gold - 200, PlayerHeros.Gold);
            Assert.Equal(120 * 60, Plot(1).total_time);
            string shown = null;
            // The pattern waits for a label that is neither null nor empty, and records it so a
            // later change can be seen.
            game.Wait(() => (shown = Bubble(1)?.m_TimeLabel.text) is string s && s != "", "the bubble shows no time");
            game.Wait(() => Bubble(1)?.m_TimeLabel.text != shown, "the bubble's time never went down");
            Assert.True(Plot(1).left_time < 120 * 60);
        });
    }

    [Fact]
    public void APlotWhoseTimeRunsOutOnTheFrameLoopRaisesTheHarvestNoticeOnce()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            Plant(game, 0, "Slime_Fire");
            Plant(game, 1, "Slime_Fire");
            // The chained assignment leaves both plots 0.3 of time, so both run out through the
            // frame loop within a short wait.
            Plot(0).left_time = Plot(1).left_time = 0.3f;
            game.Wait(() => Plot(0).left_time <= 0 && Plot(1).left_time <= 0, "the time never ran out");
            var notices = PecoNotifySystem.GetNotify(PecoNotifyInfo.NotifyType.Farm);
            // The two ripe plots of the same seed raise exactly one matching Harvest notice.
            Assert.Single(notices, n => n.value1 == "Harvest" && n.value2 == "Slime_Fire");
        });
    }

    [Fact]
    public void FinishingAtOnceTakesItsCrystalsAndIsRefusedWhenTheyAreShort()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            Ripe(game, 0, "Wolf_Water");
            // A new player has 20 crystals, and finishing Wolf_Water at once takes 12, leaving 8.
            Assert.Equal(20 - 12, PlayerHeros.Crystal);

            Plant(game, 1, "Wolf_Water");
            FinishAtOnce(game, 1);
            // The refusal is recognised by 303 in the /farm_immediate reply.
            game.Wait(() => game.Reply("/farm_immediate")?.Contains("303") == true, "the refusal never came");
            // Ten units pass so that anything the refusal changes has had time to show.
            game.Until(() => false, 10);
            Assert.True(Plot(1).left_time > 0);
            Assert.Equal(8, PlayerHeros.Crystal);
            Assert.Contains("not enough crystal", game.Popup._msg.text);
        });
    }

    [Fact]
    public void HarvestingARipePlotGivesTheMonsterAndFarmExpAndEmptiesIt()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            int monsters = PlayerAllyMonList.AllyMonList.Count;
            Ripe(game, 2, "Wolf_Water");
            // Plot 2's object is named just "2".
            game.Tap("2", "OnClick");
            game.Wait(() => Plot(2).seed_id == "", "the plot was never harvested");
            Assert.Equal(monsters + 1, PlayerAllyMonList.AllyMonList.Count);
            Assert.Equal("Wolf_Water", PlayerAllyMonList.AllyMonList.Last().Id);
            // A single harvest raises the farm to level 2 and gives 10 farm points.
            Assert.Equal(2, FarmData.ms_FarmLv);
            Assert.Equal(10, FarmData.FarmPoint);
        });
    }

    [Fact]
    public void TheExpandButtonOpensTheNextPlotsForTheirPriceAndIsRefusedWhenItIsShort()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            int gold = PlayerHeros.Gold;
            game.Tap("m_btnExpand", "OnClick");
            game.Popup.OnOK();
            game.Wait(() => FarmData.ms_MyYardData.Count == 6, "the farm never grew");
            // Opening plots 4 and 5 costs 500 gold. Planting plot 5 then proves the new plot can
            // be used.
            Assert.Equal(gold - 500, PlayerHeros.Gold);
            Plant(game, 5, "Slime_Fire");

            // The next rows cost 100 crystals, which a new character hasn't.
            game.Tap("m_btnExpand", "OnClick");
            game.Wait(() => game.Popup != null, "the price was never asked");
            game.Popup.OnOK();
            // The second expansion is refused with 303, and neither the plot count nor the 20
            // crystals change.
            game.Wait(() => game.Reply("/farm_expansion")?.Contains("303") == true, "the refusal never came");
            Assert.Equal(6, FarmData.ms_MyYardData.Count);
            Assert.Equal(20, PlayerHeros.Crystal);
        });
    }

    [Fact]
    public void FarmPointsRaiseASkillAndTooFewShowItsStatusInstead()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            // With no points the slot shows the skill's status and asks nothing.
            game.Tap("Skill0", "OnClickLvUp");
            // With no points, the popup shows the skill's status at Lv.0.
            Assert.Contains("Lv.0", game.Popup._msg.text);
            game.Popup.OnOK();
            Ripe(game, 0, "Wolf_Water");
            game.Tap("0", "OnClick");
            game.Wait(() => FarmData.FarmPoint == 10, "no farm points came");
            game.Tap("Skill0", "OnClickLvUp");
            game.Popup.OnOK();
            game.Wait(() => FarmData.FarmPoint == 0, "the points were never spent");
            // The 10 points are all spent, and the slot's label then shows level 1.
            Assert.Equal("1", GameObject.Find("Skill0").transform.Find("label").GetComponent<UILabel>().text);
        });
    }

    /// <summary>The saved account's login is another's: logs in with the given one, into the lobby.</summary>
    static void LogIn(Game game, string id, string pw)
    {
        // Ready runs first, before the login screen's button is tapped with the given account's id
        // and password.
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        game.Type("inputID", id);
        game.Type("inputPW", pw);
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
    }

    [Fact]
    public void OnAnotherPlayersFarmARipePlotIsStolenFromAndAGrowingOneHelpedAndTheOwnerSendsTheThiefAwayAndTrapsHimAndTheMyFarmButtonGoesBack()
    {
        using var device = new Device();
        // This Run returns the first account's character id, which is stored in AppContext under a
        // key.
        AppContext.SetData("bob", device.Run(game =>
        {
            game.NewPlayer("bob", "pw");
            EnterFarm(game);
            // Plot 0 is left ripe and plot 1 still growing, for the visitor to steal from and
            // help.
            Ripe(game, 0, "Slime_Fire");
            Plant(game, 1, "Wolf_Water");
            return PlayerHeros.Player.Status.CHARID;
        }));
        device.Run(game =>
        {
            game.NewPlayer("alice", "pw");
            EnterFarm(game);
            game.Tap("FarmScene", "OnBtnRandom");
            // The visited farm shows an icon bubble on the ripe plot and a help bubble on the
            // growing one.
            game.Wait(() => Bubble(0)?.GetType() == FarmBubble.BUBBLE_TYPE.BT_ICON_BUBBLE && Bubble(1)?.GetType() == FarmBubble.BUBBLE_TYPE.BT_HELP_BUBBLE, "the other farm was never shown");
            // Helping is the OnClick on the help bubble's child named "1", and it gives one farm
            // point.
            Bubble(1).transform.Find("1").SendMessage("OnClick");
            game.Wait(() => FarmData.FarmPoint == 1, "helping gave no farm point");

            int gold = PlayerHeros.Gold;
            Bubble(0).SendMessage("OnClick");
            // Stealing adds 50 gold and turns the plot's bubble into BT_OTHER_THIEF.
            game.Wait(() => PlayerHeros.Gold == gold + 50 && Bubble(0)?.GetType() == FarmBubble.BUBBLE_TYPE.BT_OTHER_THIEF, "nothing was stolen");
            game.Wait(() => game.Reply("/farm_gold")?.Contains("\"gold\":50") == true, "the stolen gold was never counted");
            // Stealing gives no farm point, so the count stays at the 1 earned by helping.
            Assert.Equal(1, FarmData.FarmPoint);
        });
        device.Run(game =>
        {
            LogIn(game, "bob", "pw");
            EnterFarm(game);
            game.Wait(() => Bubble(0)?.GetType() == FarmBubble.BUBBLE_TYPE.BT_THIEF_BUBBLE, "the thief was never shown");
            // Helping must have taken time off the growing plot: 7200 * 0.9 + 5 gives a bound of
            // 6485.
            Assert.True(Plot(1).left_time < 120 * 60 * 0.9f + 5, "the help never took time off");
            // The thief bubble's child named "0" sends the thief away, which clears the plot's
            // thief_id.
            Bubble(0).transform.Find("0").SendMessage("OnClick");
            game.Wait(() => game.Popup != null && Plot(0).thief_id == "", "the thief was never sent away");
            game.Popup.OnOK();
            // The popup's OK sets a booby trap, which is seen as a /farm_special reply.
            game.Wait(() => game.Reply("/farm_special") != null, "no booby trap was set");
            Assert.Equal(BUBBLE_ICON, Bubble(0).GetType());
        });
        device.Run(game =>
        {
            LogIn(game, "alice", "pw");
            EnterFarm(game);
            game.Wait(() => Plot(0) != null, "her plots were never shown");
            game.Tap("Yard0", "OnClick");   // an empty plot of her own chosen before the visit
            game.Tap("FarmScene", "OnBtnRandom");
            game.Wait(() => Bubble(0)?.GetType() == BUBBLE_ICON, "the other farm was never shown");
            int gold = PlayerHeros.Gold;
            Bubble(0).SendMessage("OnClick");
            game.Wait(() => game.Popup != null, "the trap's refusal was never shown");
            // The trap answers the second theft with 514, and no gold is added.
            Assert.Contains("514", game.Reply("/farm_thief"));
            Assert.Equal(gold, PlayerHeros.Gold);
            game.Tap("Seed_Wolf_Water", "OnClick");     // on his farm a seed plants nothing
            // The logged calls must hold no REQ_SeedPlant.
            Assert.False(game.Logged("REQ_SeedPlant"));
            game.Tap("FarmScene", "OnBtnMyFarm");
            // Going back is confirmed by a /farm_start reply carrying her own character id, and by
            // no bubble on plot 0.
            game.Wait(() => game.Reply("/farm_start").Contains($"\"char_id\":\"{PlayerHeros.Player.Status.CHARID}\"") && Bubble(0) == null, "never back on her own farm");
        });
    }

    /// <summary>
    /// A shorter name for the icon bubble type, used in the comparisons above.
    /// </summary>
    const FarmBubble.BUBBLE_TYPE BUBBLE_ICON = FarmBubble.BUBBLE_TYPE.BT_ICON_BUBBLE;
}
