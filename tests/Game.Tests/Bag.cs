// The bag, the party manager and the ally monsters, each through the game's own screens from the lobby.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Bag
{
    [Fact]
    public void PartyManagerListsTheAllyMonstersAndGrowsOneWithAReinforceStone()
    {
        // The device outlives the single run here and is disposed only when the test method ends.
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("erin", "pw");
            // A new player starts with three ally monsters, which is why the wait below looks for
            // the third list slot, named 000000002.
            Assert.Equal(3, PlayerAllyMonList.AllyMonList.Count);
            game.Tap("LobbyMain", "OnClick_MyBag");
            game.Wait(() => GameObject.Find("_myAllyList/_scrollView/000000002") != null, "the ally monsters were never listed");
            // Slots are named by their index, zero-padded to nine digits, so 000000000 is the
            // first monster in the list.
            var slot = GameObject.Find("_myAllyList/_scrollView/000000000").GetComponent<InvenCharacter>();
            slot.onClick();
            AllyMonster mon = slot._allyActor;
            // Tapping the slot must point the party manager at this same actor object, not a copy
            // of it.
            Assert.Same(mon.Actor, PopPartyManager.g_Inst._actor);
            game.Tap("PopPartyManager", "OnClick_Reinforce");
            var pop = Object.FindObjectOfType<PopAllyMonReinforce>();
            // The wait expects one row in the list: the stack of reinforce stones shown as a
            // single item.
            game.Wait(() => pop._InvenItemUIList.Count == 1, "the reinforce stones were never listed");
            pop.AddItem(pop._InvenItemUIList[0]);
            game.Tap("PopAllyMonReinforce", "OnClickReinforce");
            // The monster is looked up again by UID so the check reads the list's current entry;
            // four stones left means the reinforce used exactly one.
            game.Wait(() => PlayerAllyMonList.GetMon(mon.UID).EXP == 50, "the monster never grew");
            Assert.Equal(4, PlayerInventory.GetItemByID("Reinforce_Stone").Count);
        });
    }

    [Fact]
    public void BagListsTheItemsByCategoryAndSellsOneAndTheRestTogether()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("fred", "pw");
            // The lobby's reward request must be answered before the bag is read, so the counts
            // below are taken after it.
            game.Wait(() => game.Reply("/month_reward") != null, "the day's reward never came");
            game.Tap("LobbyMain", "OnClick_Item");
            var bag = Object.FindObjectOfType<PopMyBag>();
            bag.SetData("CheckEquip");
            // Four equipment rows are expected: two weapons, one armor and one accessory.
            game.Wait(() => bag._InvenItemUIList.Count == 4, "the two weapons, the armor and the accessory were never listed");
            bag.SetData("CheckEtc");
            game.Wait(() => bag._InvenItemUIList.Count == 1 && bag._InvenItemUIList[0]._invenItem.Id == "Reinforce_Stone", "the stones were never listed");
            // Gold is read before the first sale, so both gold checks below are relative to it.
            int gold = PlayerHeros.Gold;
            bag._InvenItemUIList[0].onClick();
            game.Tap("_itemInfo", "OnClickSell");
            game.Popup.OnOK();
            // One stone sells for 10 gold, and four remain afterwards, so the stack held five.
            game.Wait(() => PlayerHeros.Gold == gold + 10, "the stone was never sold");
            Assert.Equal(4, PlayerInventory.GetItemByID("Reinforce_Stone").Count);

            // The batch sale sells the rest of the stack at once.
            game.Tap("PopMyBag", "OnClickBatchSell");
            bag._InvenItemUIList[0].onClick();
            game.Tap("PopBatchSell", "OnClickSell");
            game.Popup.OnOK();
            game.Wait(() => PlayerInventory.GetItemByID("Reinforce_Stone") == null, "the stones were never sold together");
            // The batch sale is worth 40 gold for the four remaining stones; together with the
            // first sale, 10 + 40 gives gold + 50.
            Assert.Equal(gold + 50, PlayerHeros.Gold);
            game.Tap("PopBatchSell", "OnClickClose");

            // The hero's only armor can't be sold: there is nothing to put in its place, and nothing is asked.
            bag.SetData("CheckEquip");
            game.Wait(() => bag._InvenItemUIList.Count == 4, "the equipment was never listed again");
            var armor = bag._InvenItemUIList.First(i => i._invenItem is ArmorItem);
            armor.onClick();
            game.Tap("_itemInfo", "OnClickSell");
            game.Popup.OnOK();
            // The condition never holds, so the game runs for the whole allowance and any sell
            // request the tap could send has time to reach the server.
            game.Until(() => false, 30);
            // Exactly two sell requests are expected, the single sale and the batch sale, so the
            // armor tap sent none.
            Assert.Equal(2, game.Served.Count(l => l.StartsWith("[server] /user_sell")));
            Assert.NotNull(PlayerInventory.GetItem(armor._invenItem));
        });
    }

    [Fact]
    public void WeaponIsReinforcedWithGoldAndAStoneButNotBelowTheLevelLimitNorWithoutCrystals()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("gina", "pw");
            game.Wait(() => game.Reply("/month_reward") != null, "the day's reward never came");
            // The first weapon in the inventory is used; its attack and the player's gold are
            // recorded before anything changes them.
            var weapon = (WeaponItem)PlayerInventory.InvenItemList.First(i => i is WeaponItem);
            int gold = PlayerHeros.Gold, atk = weapon.ATK;

            // From the item's details: the next level's stats are asked for, but reinforcing opens at level 3.
            game.Tap("LobbyMain", "OnClick_Item");
            Object.FindObjectOfType<PopMyBag>().SetData("CheckEquip");
            // The details popup is opened straight on the weapon instead of through a row tap,
            // with the bag already switched to equipment.
            PopItemInfo.pop(weapon, "MyBag", PlayerHeros.Player);
            game.Tap("_itemInfo", "OnClickReinforce");
            // The check reply naming item_lv 2 shows the client asked for the stats one level
            // above the weapon's current level 1.
            game.Wait(() => game.Reply("/user_item_up_check")?.Contains("\"item_lv\":2") == true, "the next level was never shown");
            game.Tap("PopItemReinforce", "OnClickConfirm");
            game.Until(() => false, 10);
            // No /user_item_up reply may exist yet, so confirming below the level limit sent
            // nothing.
            Assert.Null(game.Reply("/user_item_up"));

            // The instant reinforce asks its crystal price, and is refused when the crystals are short.
            var pop = PopItemUpgrade.popUpgrade(weapon);
            pop._itemUpgrade.OnClickPayedReinforce();
            game.Wait(() => Object.FindObjectOfType<popPayMsgBox>() != null, "the instant price was never shown");
            Object.FindObjectOfType<popPayMsgBox>().OnOK();
            // The refusal is recognised by that code in the reply, and the next line checks that
            // the client left the level unchanged.
            game.Wait(() => game.Reply("/user_item_up")?.Contains("441") == true, "the crystal reinforce was not refused");
            Assert.Equal(1, weapon.ItemLv);

            // Past its checks, the reinforce takes the gold and the stone, and the level and attack rise.
            pop.ReinforceItem(weapon);
            game.Wait(() => weapon.ItemLv == 2, "the weapon was never reinforced");
            Assert.True(weapon.ATK > atk);
            // The reinforce costs 1000 gold and one stone; the gold figure read at the start is
            // the baseline, since the instant attempt was refused.
            Assert.Equal(gold - 1000, PlayerHeros.Gold);
            Assert.Equal(4, PlayerInventory.GetItemByID("Reinforce_Stone").Count);
        });
    }

    [Fact]
    public void AllyMonsterEvolvesOnlyWithItsCostsIsSoldAndTheBookListsTheTable()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("iris", "pw");
            game.Wait(() => game.Reply("/month_reward") != null, "the day's reward never came");
            game.Tap("LobbyMain", "OnClick_MyBag");
            game.Wait(() => GameObject.Find("_myAllyList/_scrollView/000000002") != null, "the ally monsters were never listed");
            // Of the three starting monsters, the first one of grade 1 is taken, since evolution
            // is tested from the first grade.
            var slot = Enumerable.Range(0, 3).Select(i => GameObject.Find("_myAllyList/_scrollView/00000000" + i).GetComponent<InvenCharacter>())
                .First(s => s._allyActor.Grade == 1);
            slot.onClick();
            AllyMonster mon = slot._allyActor;

            // The evolution shows the next grade; with no evolve stones nor cores the game asks nothing,
            // and the instant evolution's crystal price is more than the hero has.
            game.Tap("PopPartyManager", "OnClick_Evolution");
            // The check reply must name grade 2, the grade one step above the monster's.
            game.Wait(() => game.Reply("/ally_evolve_check")?.Contains("\"grade\":2") == true, "the next grade was never shown");
            game.Tap("PopAllyMonEvolution", "OnClickConfirm");
            // This OK closes the message for the missing stones and cores; no evolve request goes
            // out.
            game.Popup.OnOK();
            game.Tap("PopAllyMonEvolution", "OnClickPayEvolution");
            game.Wait(() => Object.FindObjectOfType<popPayMsgBox>() != null, "the instant price was never shown");
            Object.FindObjectOfType<popPayMsgBox>().OnOK();
            game.Wait(() => game.Reply("/ally_evolve")?.Contains("441") == true, "the crystal evolution was not refused");
            // The " ->" suffix keeps /ally_evolve_check lines out of the count, so exactly one
            // evolve request (the instant one) reached the server.
            Assert.Single(game.Served, l => l.StartsWith("[server] /ally_evolve ->"));
            game.Popup.OnOK();
            game.Until(() => false, 1);
            // After one more frame the monster must still be grade 1, because both attempts were
            // turned down.
            Assert.Equal(1, mon.Grade);

            // Sold from its details (as the compose result shows them): gone from the list and the server.
            var info = NGUIScene.AddChild("Prefabs/UI/Lobby/AllyMonList/PopAllyMonInfo", true).GetComponent<PopAllyMonInfo>();
            info.SetData(mon);
            // Below the hero's level it may be reinforced from there too.
            Assert.True(info._btnReinforce.isEnabled);
            info.OnClickFire();
            game.Popup.OnOK();
            game.Wait(() => PlayerAllyMonList.GetMon(mon.UID) == null, "the monster was never sold");
            // The server's sell reply must no longer include the sold monster's UID.
            Assert.DoesNotContain(mon.UID, game.Reply("/user_sell"));

            // The book lists every monster of the table; a row tapped shows its monster.
            PopBook3 book = PopBook3.Pop();
            // The wait needs both a first monster and one grid row for each entry of the ally
            // table, so the list is complete before a row is tapped.
            game.Wait(() => book.bookMonList.GetFirstMon() != null && book.bookMonList.grid.transform.childCount == MonsterAllyData.MonsterAllyInfoList.Count,
                "the book never listed the monsters");
            var row = book.bookMonList.grid.transform.GetChild(1).GetComponent<InvenCharacter>();
            row.onClick();
            // Tapping the second row must fill the info panel's name label with that row's monster
            // name.
            Assert.Equal(row._monAllyInfo.Name, book.bookMonInfo._labelName.text);
        });
    }

    [Fact]
    public void StagePartyTakesAnAllyMonsterOnceKeepsItWithItsFormationAtTheServerAndAtTheNextStart()
    {
        using var device = new Device();
        // Both runs use the same device, so the second run logs in to the account and data that
        // the first one created.
        string uid = device.Run(game =>
        {
            game.NewPlayer("jill", "pw");
            game.Wait(() => !AutoFade.isFading, "the lobby never finished fading in");
            game.Tap("LobbyMain", "OnClick_Dungeon");
            // The world map is a scene load, so this wait gets a longer allowance of 900.
            game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the world map never opened", 900);
            // A few more idle steps let the map settle before its first concept is tapped.
            game.Until(() => false, 15);
            game.Tap("Concepts/1/1", "OnClick");
            game.Tap("DungeonPopup", "OnEnter");
            game.Wait(() => Object.FindObjectOfType<PopDungeonParty>() != null && !AutoFade.isFading, "the party popup never opened");
            var party = Object.FindObjectOfType<PopDungeonParty>();
            int hero = PlayerHeros.Player.GetBattlePoint();
            // The stat label ends with a space, the battle point formatted by N0 in the current
            // culture (for example 12345 gives "12,345" under an English culture), and three
            // trailing spaces.
            Assert.EndsWith(" " + hero.ToString("N0") + "   ", party._lblStat.text);

            // An empty slot opens the monster list; a monster tapped joins the party, tapped again leaves it.
            party._partyPanels.First(p => p._actor == null).OnShortClick();
            game.Wait(() => PopAllyParty.InitMonsterData, "the monsters were never listed");
            var list = Object.FindObjectOfType<AllyList>();
            AllyMonster mon = PlayerAllyMonList.AllyMonList[0];
            var icon = list.GetItem(mon.Actor.Status.ID);
            // The monster's battle point must be above zero, or the label check after joining
            // could not tell a join apart from no change.
            Assert.True(mon.Actor.GetBattlePoint() > 0);
            icon.onClick();
            // Two members means the hero plus the one monster that was tapped; a second tap on the
            // same icon takes it out again.
            Assert.Equal(2, PlayerHeros.PlayMember.Count(m => m != null));
            Assert.EndsWith(" " + (hero + mon.Actor.GetBattlePoint()).ToString("N0") + "   ", party._lblStat.text);
            icon.onClick();
            Assert.Equal(1, PlayerHeros.PlayMember.Count(m => m != null));
            Assert.EndsWith(" " + hero.ToString("N0") + "   ", party._lblStat.text);
            icon.onClick();
            list.GetItem(PlayerAllyMonList.AllyMonList[1].Actor.Status.ID).onClick();
            // Three members: the hero, the first monster tapped back in, and the second monster.
            Assert.Equal(3, PlayerHeros.PlayMember.Count(m => m != null));

            // Closing the list saves the party; the formation's toggle saves it again.
            game.Tap("PopAllyParty", "OnClickClose");
            // Closing the list must send a party change whose reply contains the first monster's
            // UID.
            game.Wait(() => game.Reply("/ally_change")?.Contains(mon.UID) == true, "the party was never saved");
            game.Tap("4btnToggleDefence", "OnClick");
            game.Wait(() => game.Reply("/ally_change")?.Contains("\"ally_formation\":\"Defence\"") == true, "the formation was never saved");
            return mon.UID;
        });
        string kept = device.Run(game =>
        {
            // No new player is made here: the second run logs in with the saved account and opens
            // the lobby.
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            game.Wait(() => PlayerHeros.Player != null, "no hero");
            var group = PlayerPartyManager.GetPartyGroup(PlayerPartyManager.PGI_STAGE);
            // The result is the formation, a space, then the CHARIDs of the monsters in the stage
            // group joined by commas, for example "Defence a,b".
            return group.Formation + " " + string.Join(",", group.Members.OfType<CMonster>().Select(m => m.Status.CHARID));
        });
        Assert.StartsWith("Defence ", kept);
        // "Defence " is eight characters, so Substring(8) leaves only the comma-separated ids; the
        // first monster's UID must be among them.
        Assert.Contains(uid, kept.Substring(8).Split(','));
        // Splitting the whole string on commas gives two parts only when exactly two monsters were
        // kept in the group.
        Assert.Equal(2, kept.Split(',').Length);
    }

    [Fact]
    public void TheMonsterNpcsComposeTakesTwoMonstersOfOneGradeFromThePartyManagerForGoldIntoOneOfTheNext()
    {
        using var device = new Device();
        device.Run(game =>
        {
            // A second monster of the first grade, a fairy grown on the farm.
            game.NewPlayer("kate", "pw");
            game.Wait(() => game.Reply("/month_reward") != null && !AutoFade.isFading, "the lobby never settled");
            game.Tap("LobbyMain", "OnClick_Farm");
            game.Wait(() => Application.loadedLevelName == "Farm" && GameObject.Find("Skill0") != null, "the farm never opened");
            game.Tap("Yard0", "OnClick");
            game.Tap("Seed_Fairy_Light", "OnClick");
            // The game needs a bubble on plot 0 before it can complete the growth early; the price
            // popup that follows is accepted.
            game.Wait(() => Object.FindObjectsOfType<FarmBubble>().Any(b => b.GetFieldNumber() == 0), "the seed was never planted");
            Object.FindObjectsOfType<FarmBubble>().First(b => b.GetFieldNumber() == 0).OnClick_Complete();
            game.Wait(() => game.Popup != null, "the price was never asked");
            game.Popup.OnOK();
            // Paying must drive the plot's remaining time to zero or below before the harvest tap.
            game.Wait(() => FarmData.ms_MyYardData.Find(y => y.field_num == 0).left_time <= 0, "the plot never ripened");
            game.Until(() => false, 5);
            game.Tap("0", "OnClick");
            // The harvest brings the list from three monsters to four.
            game.Wait(() => PlayerAllyMonList.AllyMonList.Count == 4, "the monster was never harvested");
            // Leaving the farm loads the lobby again; the wait also needs the monster NPC to be
            // present so it can be tapped.
            Object.FindObjectOfType<FarmScene>().OnBtnTown();
            game.Wait(() => Application.loadedLevelName == "Lobby" && !AutoFade.isFading && GameObject.Find("LobbyNPCs/Raisonetranger") != null, "the lobby never came back", 900);

            // The monster NPC's compose button: the party manager with the compose popup over it.
            game.Tap("LobbyNPCs/Raisonetranger", "onBtnTalk");
            game.Wait(() => Object.FindObjectOfType<NPCDialogBox>() != null && !AutoFade.isFading, "the NPC's dialog never opened");
            game.Tap("NPCDialogBox", "OnClick_Func2");
            game.Wait(() => Object.FindObjectOfType<PopCompMonster>() != null, "the compose popup never opened", 900);
            // The fourth slot, 000000003, must exist, so all four monsters are listed before the
            // icons are collected.
            game.Wait(() => CharList.InitListData && GameObject.Find("_myAllyList/_scrollView/000000003") != null, "the monsters were never listed");
            var comp = Object.FindObjectOfType<PopCompMonster>();
            var icons = Enumerable.Range(0, 4).Select(i => GameObject.Find("_myAllyList/_scrollView/00000000" + i).GetComponent<InvenCharacter>()).ToList();
            var slimes = icons.Where(i => i._allyActor.Grade == 1).ToList();
            // Exactly two grade-1 monsters are needed for a compose: the harvested one and one of
            // the starters.
            Assert.Equal(2, slimes.Count);

            // A monster of another grade is refused with a message; the two slimes fill the slots.
            slimes[0].onClick();
            icons.First(i => i._allyActor.Grade == 2).onClick();
            // Picking a grade-2 monster after a grade-1 one must raise a message popup.
            Assert.NotNull(game.Popup);
            game.Popup.OnOK();
            // After the refusal the right compose slot must still be empty, so the grade-2 monster
            // was not placed.
            Assert.False(comp._compSlot_r.IsCompMon());
            slimes[1].onClick();
            Assert.True(comp._compSlot_r.IsCompMon());
            // The UIDs are kept before composing, because both monsters are removed from the list
            // once the compose succeeds.
            string[] used = slimes.Select(s => s._allyActor.UID).ToArray();
            comp.OnClick_GoldComp();
            game.Wait(() => Object.FindObjectOfType<popCompMsgBox>() != null, "the compose was never asked");
            Object.FindObjectOfType<popCompMsgBox>().OnOK();
            // The wait needs both the compose reply and the first monster's removal from the list.
            game.Wait(() => game.Reply("/ally_compose") != null && PlayerAllyMonList.GetMon(used[0]) == null, "the monsters were never composed", 900);
            Assert.Null(PlayerAllyMonList.GetMon(used[1]));
            Assert.Contains("\"gold\":0", game.Reply("/ally_compose"));
            Assert.Contains("\"grade\":2", game.Reply("/ally_compose"));
            // The gold compose takes all of the player's gold: the reply reports 0 and the client
            // shows 0.
            Assert.Equal(0, PlayerHeros.Gold);

            // The success's effect ends with its buttons; its retry composes once more for crystals.
            game.Wait(() => GameObject.Find("CompPrefab/btn_back") != null, "the compose's buttons never came", 900);
            game.Tap("CompPrefab", "OnClick_RetryComp");
            Object.FindObjectOfType<popCompMsgBox>().OnOK();
            game.Wait(() => game.Reply("/ally_recompose") != null, "the retry never went through", 900);
            // The retry is paid in crystals, 4 of them as the reply reports, and again yields
            // grade 2.
            Assert.Contains("\"crystal\":4", game.Reply("/ally_recompose"));
            Assert.Contains("\"grade\":2", game.Reply("/ally_recompose"));
        });
    }
}
