// The shop, summons, roulette, events and rewards (issue 14), each from the lobby through the game's own screens.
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
        game.Wait(() => AutoFade.isFading == false && game.Reply("/vip_slogin") != null, "the lobby never settled");
        game.Until(() => false, 10);
    }

    /// <summary>Waits until no fade runs, as the player's touches wait while the screen is covered.</summary>
    static void Settle(Game game) { game.Until(() => false, 5); game.Wait(() => !AutoFade.isFading, "a fade never ended", 900); game.Until(() => false, 5); }

    static int Replies(Game game, string route) { lock (game.Served) return game.Served.Count(l => l.StartsWith("[server] " + route + " -> ")); }

    /// <summary>Presses OK on the message box and waits for the route's next reply.</summary>
    static string Confirm(Game game, string route)
    {
        int before = Replies(game, route);
        game.Wait(() => game.Popup != null, "no message box");
        game.Popup.gameObject.SendMessage("OnOK");
        game.Wait(() => Replies(game, route) > before, "no reply on " + route);
        return game.Reply(route);
    }

    /// <summary>Opens the event popup's tab, as its toggle does when the player picks it.</summary>
    static PopEvent EventTab(Game game, string method)
    {
        if (Object.FindObjectOfType<PopEvent>() == null) PopEvent.Pop();
        game.Wait(() => Object.FindObjectOfType<PopEvent>() != null, "no event popup");
        var pop = Object.FindObjectOfType<PopEvent>();
        var toggle = new GameObject("tab " + method).AddComponent<UIToggle>();
        toggle.onChange.Add(new EventDelegate(pop, method));
        game.Until(() => false, 2);
        toggle.value = true;
        return pop;
    }

    /// <summary>The level 1 reward from the event popup's level tab: 100 crystals and 1000 gold.</summary>
    static void LevelOneReward(Game game)
    {
        int crystal = PlayerHeros.Crystal;
        EventTab(game, "OnClickLevelUp");
        game.Wait(() => Object.FindObjectOfType<LevelUpSlot>() is LevelUpSlot s && s._info != null && s._info.Level == 1, "no level 1 slot");
        Object.FindObjectOfType<LevelUpSlot>().onClickReward();
        game.Wait(() => PlayerHeros.Crystal == crystal + 100, "the level reward never came");
    }

    /// <summary>Spends the crystals on stamina, a buy at a time (its message closed), till fewer than the count are left.</summary>
    static void SpendCrystalsBelow(Game game, int count)
    {
        var stamina = ProductData.GetProductBySubID("ProductStamina_1");
        while (PlayerHeros.Crystal >= count)
        {
            int crystal = PlayerHeros.Crystal, rcode = -1;
            var shown = Object.FindObjectsOfType<popMsgBox>();
            popMsgBox done = null;
            BuyingUtill.BuyProductNoPop(stamina, "", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(0, rcode);
            game.Wait(() => PlayerHeros.Crystal == crystal - (int)stamina.Price && (done = Object.FindObjectsOfType<popMsgBox>().Except(shown).FirstOrDefault()) != null, "the stamina's price was not taken");
            done.gameObject.SendMessage("OnOK");
        }
    }

    [Fact]
    public void ShopSellsTheVipBuffForCrystalsRefusesStaminaWhenShortAndCrystalsNeedTheStore()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "shopper");
            int crystal = PlayerHeros.Crystal;
            LevelOneReward(game);
            Object.Destroy(Object.FindObjectOfType<PopEvent>().gameObject);
            game.Tap("LobbyMain", "OnClick_Shop");
            game.Wait(() => GameObject.Find("BtnMain(Clone)") != null, "no shop main menu");

            game.Tap("PopShop_b", "OnClickCrystal");
            game.Wait(() => Object.FindObjectOfType<BtnProduct>() != null, "no crystal products");
            game.Tap("BtnProduct(Clone)", "OnClickBuy");
            game.Popup.gameObject.SendMessage("OnOK");
            game.Wait(() => game.Popup != null && game.Popup._msg.text == LocalizeManager.Translate("결제 실패"), "no payment failure");
            Assert.Equal(crystal + 100, PlayerHeros.Crystal);
            game.Popup.gameObject.SendMessage("OnOK");

            game.Tap("PopShop_b", "OnClickVIP");
            game.Until(() => false, 3);
            game.Tap("BtnProduct(Clone)", "OnClickBuy");
            Assert.Contains("\"rcode\":0", Confirm(game, "/product_buy"));
            game.Wait(() => PlayerHeros.Crystal == crystal, "the buff's price was not taken");
            Assert.InRange(BuffManager.GetBuffinfo("VIPBuff").prog_time, 24 * 3600 - 60, 24 * 3600);
            Assert.True(VIP_Manager.stamina_buy_count > 0);

            game.Popup.gameObject.SendMessage("OnOK");
            SpendCrystalsBelow(game, (int)ProductData.GetProductBySubID("ProductStamina_1").Price);
            game.Tap("PopShop_b", "OnClickStamina");
            game.Until(() => false, 3);
            int stamina = PlayerHeros.CurStamina;
            game.Tap("BtnProduct(Clone)", "OnClickBuy");
            Assert.Contains("\"rcode\":401", Confirm(game, "/product_buy"));
            game.Wait(() => game.Popup?._msg.text == "크리스탈이 부족합니다.", "no shortage message");
            Assert.Equal(stamina, PlayerHeros.CurStamina);
        });
    }

    [Fact]
    public void StaminaForCrystalsOnlyAsOftenAsTheVipLevelAllowsADay()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "runner");
            LevelOneReward(game);
            var price = ProductData.GetProductBySubID("ProductStamina_1");
            int stamina = PlayerHeros.CurStamina, crystal = PlayerHeros.Crystal, rcode = -1;
            for (int i = 1; i <= 4; i++)
            {
                rcode = -1;
                BuyingUtill.BuyProductNoPop(price, "", (r, d) => rcode = r);
                game.Wait(() => rcode != -1, "no reply");
                Assert.Equal(i <= VipInfoData.GetData(0).StaminaBuyCount ? 0 : 403, rcode);
            }
            Assert.Equal(stamina + 90, PlayerHeros.CurStamina);
            Assert.Equal(crystal - 30, PlayerHeros.Crystal);
            Assert.Equal(0, VIP_Manager.stamina_buy_count);
        });
    }

    [Fact]
    public void ItemStoreSellsASlotOnceAndRefreshesForCrystalsOnly()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "trader");
            PopShopItem.pop("YunaStore");
            game.Wait(() => Object.FindObjectsOfType<BtnItem>().Count(b => b._json != null) == 6, "no store slots");
            var slot = Object.FindObjectsOfType<BtnItem>().First(b => b._json != null && b._json["PriceType"].str == "Gold" && b._json["Price"].n <= 1000);
            string id = slot._json["Id"].str;
            int gold = PlayerHeros.Gold, held = PlayerInventory.InvenItemList.Where(i => i.Id == id).Sum(i => i.Count);
            slot.OnClickBuy();
            Assert.Contains("\"rcode\":0", Confirm(game, "/store_buy"));
            game.Wait(() => PlayerHeros.Gold == gold - (int)slot._json["Price"].n, "the price was not taken");
            Assert.Equal(held + (int)slot._json["count"].n, PlayerInventory.InvenItemList.Where(i => i.Id == id).Sum(i => i.Count));
            Assert.True(slot._sprSoldOut.gameObject.activeSelf);

            // The same slot again, past the button: the server refuses what is sold.
            int rcode = -1;
            ClientNet.webServer.REQ_StoreBuy("YunaStore", (int)slot._json["slot_num"].n, slot._json["Id"].str, (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(403, rcode);

            SpendCrystalsBelow(game, (int)ProductData.GetProductBySubID("ProductResetStore_1").Price);
            Object.FindObjectOfType<PopShopItem>().OnClickRefresh();
            game.Wait(() => Object.FindObjectOfType<popShopRefresh>() != null, "no refresh popup");
            Object.FindObjectOfType<popShopRefresh>().OnOK();
            game.Wait(() => game.Reply("/store_reset") != null, "no refresh reply");
            Assert.Contains("\"rcode\":401", game.Reply("/store_reset"));

            // With crystals the refresh draws six new slots, none sold.
            LevelOneReward(game);
            int crystal = PlayerHeros.Crystal;
            Object.FindObjectOfType<PopShopItem>().OnClickRefresh();
            game.Wait(() => Object.FindObjectOfType<popShopRefresh>() != null, "no refresh popup");
            Object.FindObjectOfType<popShopRefresh>().OnOK();
            game.Wait(() => game.Reply("/store_reset").Contains("\"crystal\":" + (crystal - 20) + ","), "the refresh's price was not taken");
            game.Wait(() => Object.FindObjectsOfType<BtnItem>().Count(b => b._json != null && b._json["count"].n > 0) == 6, "no new slots");
        });
    }

    [Fact]
    public void FreeSummonDrawsEquipmentShownInTheEffectSceneThenTheTimerRuns()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "summoner");
            int items = PlayerInventory.InvenItemList.Count;
            game.Tap("LobbyMain", "OnClick_SummonItem");
            game.Wait(() => Object.FindObjectOfType<LotteryItem>() != null, "no item summon popup");
            Settle(game);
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
            Assert.True(PopSummon.free_equip_gacha_reset > 0);

            // The free draw is the day's one; a rare draw needs crystals the player doesn't have.
            int rcode = -1;
            ClientNet.webServer.REQ_GachaItem("ProductGachaEquipFree", "GachaEquipFree", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(403, rcode);
            rcode = -1;
            ClientNet.webServer.REQ_GachaItem("ProductGachaMonsterRare", "GachaMonsterRare", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(401, rcode);
            Assert.Equal(items + 1, PlayerInventory.InvenItemList.Count);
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
            game.Tap("LobbyMain", "OnClick_SummonMonster");
            game.Wait(() => Object.FindObjectOfType<LotteryUnit>() != null, "no monster summon popup");
            Settle(game);
            game.Tap("LotteryUnit", "OnClickFree");
            game.Wait(() => Application.loadedLevelName == "GachaEffect", "no summon effect scene");
            Settle(game);
            game.Tap("GachaEffectScene", "OnBtnSkip");
            game.Wait(() => Application.loadedLevelName == "Lobby" && PlayerAllyMonList.AllyMonList.Count == allies + 1, "no new monster", 900);
        });
    }

    [Fact]
    public void RouletteSpinGivesTheServersSlotOnceForTheCoin()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "spinner");
            Assert.Equal(1, PlayerHeros.RouletteCoin);
            game.Tap("LobbyMain", "OnClick_Roulette");
            game.Wait(() => Object.FindObjectOfType<PopAttendanceEvent>() != null, "no roulette");
            game.Until(() => false, 2);
            game.Tap("PopAttendanceEvent", "On_BtnSpin");
            game.Wait(() => Object.FindObjectOfType<PopSelectedAttendanceEventItem>() != null, "the wheel never stopped", 1200);
            string start = game.Reply("/roulette_start");
            Assert.Equal(0, PlayerHeros.RouletteCoin);
            game.Tap("PopSelectedAttendanceEventItem", "On_BtnClose");
            game.Wait(() => game.Reply("/roulette_reward") != null, "no reward");
            string token = System.Text.Json.Nodes.JsonNode.Parse(start)["data"]["random_str"].ToString();
            Assert.Contains(System.Text.Json.Nodes.JsonNode.Parse(start)["data"]["reward_id"].ToString(), game.Reply("/roulette_reward"));

            int rcode = -1;
            ClientNet.webServer.REQ_RouletteReward(token, (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(405, rcode);
            rcode = -1;
            ClientNet.webServer.REQ_RouletteStart((r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(403, rcode);
        });
    }

    [Fact]
    public void RewardsAreGivenOnceAndRefusedBelowTheirLevelOrTheSecondTime()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "collector");
            Assert.Equal(10, VIP_Manager.exp_crystal);
            LevelOneReward(game);
            Assert.Equal(2100, PlayerHeros.Gold);

            int rcode = -1;
            ClientNet.webServer.REQ_LevelUpReward("1", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(405, rcode);
            game.Wait(() => game.Popup?._msg.text == "the reward is already taken", "no refusal message");
            rcode = -1;
            ClientNet.webServer.REQ_LevelUpReward("5", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(406, rcode);

            EventTab(game, "OnClickDailyReward");
            game.Wait(() => Object.FindObjectsOfType<DailyRewardSlot>().Any(s => s._dailyRewardInfo?.Id == "Reward_3"), "no all-day time reward");
            Object.FindObjectsOfType<DailyRewardSlot>().First(s => s._dailyRewardInfo?.Id == "Reward_3").onClickReward();
            game.Wait(() => PlayerHeros.Gold == 2600, "no time reward");
            rcode = -1;
            ClientNet.webServer.REQ_TimeReward("Reward_3", (r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(405, rcode);

            // The login reward's box (its place in the missing lobby prefab), then the day's VIP login again.
            var login = NGUIScene.AddChild("Prefabs/UI/lobby/TomorrowReward").GetComponent<TomorrowReward>();
            login.setData(() => { });
            game.Wait(() => login._btnRecv.gameObject.activeSelf, "the login reward is not ready");
            login.OnClickReward();
            game.Wait(() => PlayerHeros.Gold == 2700 && !login._btnRecv.gameObject.activeSelf, "no login reward");
            rcode = -1;
            ClientNet.webServer.REQ_TomorrowReward((r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(405, rcode);
            rcode = -1;
            ClientNet.webServer.REQ_VIPSLogin((r, d) => rcode = d.HasField("day") ? 1 : r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(0, rcode);
            Assert.Equal(10, VIP_Manager.exp_crystal);

            // The day's attendance reward once more, then no more.
            rcode = -1;
            ClientNet.webServer.REQ_MonthRewardMore((r, d) => { rcode = r; UI_Utill.RecvReward(d); });
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(2800, PlayerHeros.Gold);
            rcode = -1;
            ClientNet.webServer.REQ_MonthRewardMore((r, d) => rcode = r);
            game.Wait(() => rcode != -1, "no reply");
            Assert.Equal(405, rcode);
        });
    }
}
