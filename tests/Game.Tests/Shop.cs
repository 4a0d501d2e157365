// The shop, summons, roulette, events and rewards, each from the lobby through the game's own screens.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Shop
{
    /// <summary>A new player in the lobby with the day's attendance popup closed.</summary>
    static void InLobby(Game game, string id)
    {
        game.NewPlayer(id, "pw");
        game.Wait(() => game.Reply("/month_reward") != null && GameObject.Find("PopAttendance") != null, "no attendance popup");
        game.Tap("PopAttendance", "OnBtnClose");
        // The lobby counts as settled once no fade covers the screen and the day's VIP login has
        // been answered. The ten extra frames let whatever that reply opens finish before the
        // test's first touch.
        game.Wait(() => AutoFade.isFading == false && game.Reply("/vip_slogin") != null, "the lobby never settled");
        game.Until(() => false, 10);
    }

    /// <summary>Waits until no fade runs, as the player's touches wait while the screen is covered.</summary>
    static void Settle(Game game) { game.Until(() => false, 5); game.Wait(() => !AutoFade.isFading, "a fade never ended", 900); game.Until(() => false, 5); }

    /// <summary>
    /// Counts the server's replies on the route since this start, because Device clears the log at
    /// each start. A rising count tells a new reply apart from an earlier one with the same text,
    /// which Reply alone cannot do.
    /// </summary>
    static int Replies(Game game, string route) { lock (game.Served) return game.Served.Count(l => l.StartsWith("[server] " + route + " -> ")); }

    /// <summary>Presses OK on the message box and waits for the route's next reply.</summary>
    static string Confirm(Game game, string route)
    {
        // The count is taken before OK is pressed, so the wait below passes only on the reply this
        // press brings, not on an earlier reply on the same route.
        int before = Replies(game, route);
        game.Wait(() => game.Popup != null, "no message box");
        game.Popup.gameObject.SendMessage("OnOK");
        game.Wait(() => Replies(game, route) > before, "no reply on " + route);
        return game.Reply(route);
    }

    [Fact]
    public void ShopSellsStaminaForCrystalsUntilTheyAreShortAndCrystalsNeedTheStore()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "shopper");
            // Read once the lobby has settled, this count is the base for the failed payment and
            // the stamina prices below.
            int crystal = PlayerHeros.Crystal;
            game.Tap("LobbyMain", "OnClick_Shop");
            game.Wait(() => GameObject.Find("BtnMain(Clone)") != null, "no shop main menu");

            game.Tap("PopShop_b", "OnClickCrystal");
            game.Wait(() => Object.FindObjectOfType<BtnProduct>() != null, "no crystal products");
            game.Tap("BtnProduct(Clone)", "OnClickBuy");
            // OK on the purchase box starts the payment, and its failure shows in a new message
            // box with the crystals unchanged.
            game.Popup.gameObject.SendMessage("OnOK");
            game.Wait(() => game.Popup != null && game.Popup._msg.text == LocalizeManager.Translate("결제 실패"), "no payment failure");
            Assert.Equal(crystal, PlayerHeros.Crystal);
            game.Popup.gameObject.SendMessage("OnOK");

            // Stamina, 30 for 10 crystals: the new character's 20 pay twice, then they are short.
            game.Tap("PopShop_b", "OnClickStamina");
            // Three frames let the stamina products show before the first tap reaches them.
            game.Until(() => false, 3);
            int stamina = PlayerHeros.CurStamina;
            // Each pass buys once and waits for the crystals to drop by 10 per purchase so far: 10
            // after the first, 20 after the second. It then closes every open message box so the
            // next tap reaches the product button.
            for (int i = 1; i <= 2; i++)
            {
                game.Tap("BtnProduct(Clone)", "OnClickBuy");
                Assert.Contains("\"rcode\":0", Confirm(game, "/product_buy"));
                game.Wait(() => PlayerHeros.Crystal == crystal - 10 * i, "the stamina's price was not taken");
                game.Until(() => false, 5);
                foreach (popMsgBox box in Object.FindObjectsOfType<popMsgBox>()) box.gameObject.SendMessage("OnOK");
                game.Until(() => false, 2);
            }
            // Two purchases of 30 stamina each make 60 more.
            Assert.Equal(stamina + 60, PlayerHeros.CurStamina);
            game.Tap("BtnProduct(Clone)", "OnClickBuy");
            // With no crystals left, the server refuses the third purchase with rcode 401, and the
            // stamina stays as it was.
            Assert.Contains("\"rcode\":401", Confirm(game, "/product_buy"));
            game.Wait(() => game.Popup?._msg.text == "크리스탈이 부족합니다.", "no shortage message");
            Assert.Equal(stamina + 60, PlayerHeros.CurStamina);
        });
    }

    [Fact]
    public void ItemStoreSellsASlotOnceAndRefreshesForCrystals()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "trader");
            PopShopItem.pop("YunaStore");
            // The store is ready once six slots hold their item data.
            game.Wait(() => Object.FindObjectsOfType<BtnItem>().Count(b => b._json != null) == 6, "no store slots");
            // The slot picked is one sold for at most 1000 gold; First fails the test if the draw
            // has no such slot.
            var slot = Object.FindObjectsOfType<BtnItem>().First(b => b._json != null && b._json["PriceType"].str == "Gold" && b._json["Price"].n <= 1000);
            string id = slot._json["Id"].str;
            // The held amount sums every inventory entry with the item's id, so it is right
            // however the items are split into entries.
            int gold = PlayerHeros.Gold, held = PlayerInventory.InvenItemList.Where(i => i.Id == id).Sum(i => i.Count);
            slot.OnClickBuy();
            Assert.Contains("\"rcode\":0", Confirm(game, "/store_buy"));
            game.Wait(() => PlayerHeros.Gold == gold - (int)slot._json["Price"].n, "the price was not taken");
            Assert.Equal(held + (int)slot._json["count"].n, PlayerInventory.InvenItemList.Where(i => i.Id == id).Sum(i => i.Count));
            Assert.True(slot._sprSoldOut.gameObject.activeSelf);

            // The refresh draws six new slots, none sold, for the new character's 20 crystals.
            Object.FindObjectOfType<PopShopItem>().OnClickRefresh();
            game.Wait(() => Object.FindObjectOfType<popShopRefresh>() != null, "no refresh popup");
            Object.FindObjectOfType<popShopRefresh>().OnOK();
            // The reply's crystal of 0 shows that the refresh took all of the new character's 20
            // crystals.
            game.Wait(() => game.Reply("/store_reset")?.Contains("\"crystal\":0,") == true, "the refresh's price was not taken");
            game.Wait(() => Object.FindObjectsOfType<BtnItem>().Count(b => b._json != null && b._json["count"].n > 0) == 6, "no new slots");
        });
    }

    [Fact]
    public void FreeSummonDrawsEquipmentShownInTheEffectSceneThenTheTimerRunsAndTenAreShownOneByOne()
    {
        using var device = new Device();
        // The server goes through AppContext because a start's body may capture nothing.
        // AppContext data is shared by the whole process, so it reaches the body's own load
        // context, and GameServer is not among the assemblies that context loads anew.
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            InLobby(game, "summoner");
            // Entries are counted, so each drawn equipment adds one: one after the free summon,
            // eleven after the ten.
            int items = PlayerInventory.InvenItemList.Count;
            game.Tap("LobbyMain", "OnClick_SummonItem");
            game.Wait(() => Object.FindObjectOfType<LotteryItem>() != null, "no item summon popup");
            Settle(game);
            // With no crystals yet, the rare summon is refused at once with a message box.
            game.Tap("LotteryItem", "OnClickRare");
            Assert.Equal("크리스탈이 부족합니다.", game.Popup._msg.text);
            game.Popup.gameObject.SendMessage("OnOK");
            game.Until(() => false, 2);
            game.Tap("LotteryItem", "OnClickFree");
            game.Wait(() => Application.loadedLevelName == "GachaEffect", "no summon effect scene");
            Assert.Single(GachaEffectScene.GachaResult.m_ListData);
            Settle(game);
            game.Tap("GachaEffectScene", "OnBtnSkip");
            game.Wait(() => Application.loadedLevelName == "Lobby" && Object.FindObjectOfType<popItemGetList>() != null, "no result in the lobby", 900);
            Assert.Equal(items + 1, PlayerInventory.InvenItemList.Count);
            // The free summon has started its timer, so its reset value is now above zero.
            Assert.True(PopSummon.free_equip_gacha_reset > 0);

            // Ten at once for the 900 crystals the operators mail: the effect scene shows them one by one, its next
            // button going on as each has been shown, and after the last back to the lobby's list of the ten.
            ((GameServer.Server)AppContext.GetData("server")).Command("mail summoner 900 Crystal");
            game.Tap("popItemGetList", "OnClickConfirm");
            game.Tap("LobbyMain", "OnClick_Post");
            game.Tap("PostPop", "OnClickReward");
            // At least 900, since the crystals are checked only for having arrived, not for their
            // exact total.
            game.Wait(() => PlayerHeros.Crystal >= 900, "the mailed crystals never came");
            game.Tap("PostPop", "OnClickClose");
            Settle(game);
            game.Tap("LotteryItem", "OnClick10Serial");
            // The ten-draw asks for confirmation, answered directly through the box's OnOK.
            game.Popup.OnOK();
            game.Wait(() => Application.loadedLevelName == "GachaEffect", "no summon effect scene");
            Assert.Equal(10, GachaEffectScene.GachaResult.m_ListData.Count);
            // Each pass waits until the next button is active again, which happens once a draw has
            // been shown, and then presses it. Ten presses go through all ten draws, and the last
            // leads back to the lobby.
            for (int shown = 1; shown <= 10; shown++)
            {
                game.Wait(() => GachaEffectScene.Instance?.m_NextButton.activeSelf == true, "draw " + shown + " was never shown", 900);
                game.Tap("GachaEffectScene", "OnBtnNext");
            }
            game.Wait(() => Application.loadedLevelName == "Lobby" && Object.FindObjectOfType<popItemGetList>() != null, "no result in the lobby", 900);
            Assert.Equal(items + 11, PlayerInventory.InvenItemList.Count);
        });
    }

    [Fact]
    public void EveryWeaponArmorAndAllyADrawCanGiveHasItsModel()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "collector");
            var parent = new GameObject("models").transform;
            // The summon's effect scene builds each drawn reward's model as here; a drop, reward or chest gives from the same tables.
            var drawable = WeaponData.WeaponInfoList.Select(w => (w.Id, "Weapon")).Concat(ArmorData.ArmorInfoList.Select(a => (a.Id, "Armor")))
                .Concat(MonsterAllyData.MonsterAllyInfoList.Select(m => (m.Id, "Monster")));
            // Any id whose model comes back null, or whose build throws a NullReferenceException,
            // is kept, so a failure lists exactly the ids without a model.
            Assert.Empty(drawable.Where(d =>
            {
                try { return GachaVisualData.CreateGachaVisualData(d.Id, "Normal", d.Item2, parent).model == null; }
                catch (NullReferenceException) { return true; }
            }).Select(d => d.Id));
        });
    }

    [Fact]
    public void FreeMonsterSummonJoinsTheAllyList()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "tamer");
            int allies = PlayerAllyMonList.AllyMonList.Count;
            // An equipment summon ticket pays for no monster: the normal summon still asks for friendship points.
            PlayerInventory.AddItem(new MaterialItem("ticket", PlayerHeros.Player.Status.CHARID, ItemCategory.Material, "Ticket", "Ticket_Equip_Normal"));
            game.Tap("LobbyMain", "OnClick_SummonMonster");
            game.Wait(() => Object.FindObjectOfType<LotteryUnit>() != null, "no monster summon popup");
            // Settle lets the popup's fade end first, because touches are ignored while the screen
            // is covered.
            Settle(game);
            game.Tap("LotteryUnit", "OnClickNomal");
            game.Wait(() => game.Popup != null, "no message box");
            Assert.Equal(LocalizeManager.Translate("우정 포인트가 부족합니다."), game.Popup._msg.text);
            game.Popup.gameObject.SendMessage("OnOK");
            game.Tap("LotteryUnit", "OnClickFree");
            game.Wait(() => Application.loadedLevelName == "GachaEffect", "no summon effect scene");
            Settle(game);
            game.Tap("GachaEffectScene", "OnBtnSkip");
            // The wait ends only when the lobby is back and the ally list has grown by exactly
            // one.
            game.Wait(() => Application.loadedLevelName == "Lobby" && PlayerAllyMonList.AllyMonList.Count == allies + 1, "no new monster", 900);
        });
    }

    [Fact]
    public void RouletteSpinGivesTheServersSlotOnceForTheCoinAndASecondCoinRaisesASpinToTheMegaRoulette()
    {
        using var device = new Device();
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            InLobby(game, "spinner");
            // A new character starts with one roulette coin; the two mailed below bring it to
            // three.
            Assert.Equal(1, PlayerHeros.RouletteCoin);
            // Two more coins, mailed by the operators, for a spin raised to the mega roulette below.
            ((GameServer.Server)AppContext.GetData("server")).Command("mail spinner 2 RouletteCoin");
            game.Tap("LobbyMain", "OnClick_Post");
            game.Tap("PostPop", "OnClickReward");
            game.Wait(() => PlayerHeros.RouletteCoin == 3, "the mailed coins never came");
            game.Tap("PostPop", "OnClickClose");
            game.Tap("LobbyMain", "OnClick_Roulette");
            game.Wait(() => Object.FindObjectOfType<PopAttendanceEvent>() != null, "no roulette");
            game.Until(() => false, 2);
            game.Tap("PopAttendanceEvent", "On_BtnSpin");
            game.Wait(() => Object.FindObjectOfType<PopSelectedAttendanceEventItem>() != null, "the wheel never stopped", 1200);
            // The start reply carries the server's drawn reward id. The reward reply must name the
            // same id, so the prize the game asks for is the one the server drew.
            string start = game.Reply("/roulette_start");
            // The spin took one coin, from 3 to 2.
            Assert.Equal(2, PlayerHeros.RouletteCoin);
            game.Tap("PopSelectedAttendanceEventItem", "On_BtnClose");
            game.Wait(() => game.Reply("/roulette_reward") != null, "no reward");
            Assert.Contains(System.Text.Json.Nodes.JsonNode.Parse(start)["data"]["reward_id"].ToString(), game.Reply("/roulette_reward"));

            // The next spin raised to the mega roulette for a further coin: its slot (50 crystals or 10000 gold) given at once.
            game.Wait(() => Object.FindObjectOfType<PopSelectedAttendanceEventItem>() == null, "the prize popup stayed");
            int crystal = PlayerHeros.Crystal, gold = PlayerHeros.Gold;
            game.Tap("PopAttendanceEvent", "On_BtnSpin");
            game.Wait(() => Object.FindObjectOfType<PopSelectedAttendanceEventItem>() != null, "the wheel never stopped", 1200);
            // Raising the spin to the mega roulette takes another coin. One coin for this spin and
            // one for the raise use up the last two, which is why 0 is expected at the end.
            game.Tap("PopSelectedAttendanceEventItem", "On_BtnMegaRoulette");
            game.Tap("PopAttendanceEvent", "On_BtnSpin");
            // Either of the mega roulette's two slots may come, so the wait accepts 50 more
            // crystals or 10000 more gold.
            game.Wait(() => PlayerHeros.Crystal == crystal + 50 || PlayerHeros.Gold == gold + 10000, "the mega roulette gave nothing", 1200);
            Assert.Contains("\"reward_id\":\"MegaRoulette_", game.Reply("/mega_roulette_reward"));
            Assert.Equal(0, PlayerHeros.RouletteCoin);
        });
    }
}
