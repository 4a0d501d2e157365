// The hero's jobs from the lobby: info, equipment, costumes, the helmet and skills, through the game's own screens.
using System.Net;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

/// <summary>
/// Hero tests also run each start of the game through its own screens, and read the client's state
/// and the server's replies. A few runs use accounts made over the web API before the game starts.
/// </summary>
public class Hero
{
    /// <summary>A new player in the lobby, its entry fade over and the lobby socket entered.</summary>
    static void InLobby(Game game, string id)
    {
        game.NewPlayer(id, "pw");
        // Unlike the guild helpers, this also waits until the lobby's entry fade is over, so taps
        // are not made during the fade.
        game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby never settled");
    }

    /// <summary>Calls the web route through the game's own request method and waits for its reply code.</summary>
    static int Rcode(Game game, Action<Action<int, JSONObject>> request)
    {
        // int.MinValue marks "no reply yet". The callback writes the reply code, and the wait ends
        // once that code arrives; success is 0, as the equip test below expects.
        int rcode = int.MinValue;
        request((rc, data) => rcode = rc);
        game.Wait(() => rcode != int.MinValue, "no reply");
        return rcode;
    }

    [Fact]
    public void MyInfoShowsTheHerosStatsLevelAndEquippedItemsAndEquippingAnotherWeaponRaisesTheAttack()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "erin");
            CHero hero = PlayerHeros.Player;
            game.Tap("LobbyMain", "OnClick_MyInfo");
            LobbyMyBag bag = null;
            game.Wait(() => (bag = Object.FindObjectOfType<LobbyMyBag>()) != null, "the hero's info never opened");
            ActorInfo info = bag._myHeroInfo;
            // A new hero is level 1. Its class is shown through translateClass.
            Assert.Equal(" Lv.1 " + UI_Utill.translateClass(hero.Status.CLASS), info._labelClassLevel.text);
            Assert.Contains(" " + hero.Status.ATK, info._attr[0].text);
            // A new hero wears a weapon and no ring.
            Assert.True(info._attachedItems[(int)UI_Utill.Slot.Weapon].gameObject.activeSelf);
            Assert.False(info._attachedItems[(int)UI_Utill.Slot.Ring].gameObject.activeSelf);
            Assert.Equal(PlayerHeros.Gold.ToString(), Object.FindObjectOfType<UserProperty>().Unit_Gold.Value);

            // The bag's weapon list shows the better, unequipped weapon first.
            InvenItem old = hero.GetEquipedItem(EquipSlot.Weapon);
            int atk = hero.Status.ATK;
            // The first item clone in the bag is the better weapon that is not equipped.
            game.Tap("invenItem(Clone)", "onClick");
            game.Tap("_itemInfo", "OnClickEquip");
            // Waiting on a change of reference notices the new weapon as soon as it is equipped.
            game.Wait(() => hero.GetEquipedItem(EquipSlot.Weapon) != old, "the weapon was never equipped");
            InvenItem now = hero.GetEquipedItem(EquipSlot.Weapon);
            // Attack moves by the difference between the two weapons. For example, 50 attack with
            // a 10-attack weapon swapped for a 15-attack one gives 55.
            Assert.Equal(atk - ((EquipItem)old).ATK + ((EquipItem)now).ATK, hero.Status.ATK);
            Assert.Contains("\"item_id\":\"" + now.UID + "\"", game.Reply("/user_char_equip"));
            game.Wait(() => bag._myHeroInfo._attr[0].text.Contains(" " + hero.Status.ATK), "the info's attack never followed");
        });
    }

    [Fact]
    public void AnotherPlayerChangingItsEquipmentIsShownWithItsNewLooks()
    {
        using var device = new Device();
        // The first run's returned string is kept in AppContext so the second run can read it.
        AppContext.SetData("other", device.Run(game =>
        {
            InLobby(game, "fred");
            // The hero keeps its weapon and armor on; an accessory comes off.
            InvenItem acc = PlayerInventory.InvenItemList.First(i => i is AccessoryItem);
            Assert.Equal(0, Rcode(game, cb => ClientNet.webServer.REQ_UserCharEquip(PlayerHeros.Player, acc.Type, acc.UID, cb)));
            // The character id and the item uid are joined by a space, and split apart again in
            // the next run.
            return PlayerHeros.Player.Status.CHARID + " " + acc.UID;
        }));
        device.Run(game =>
        {
            InLobby(game, "gina");
            string[] other = ((string)AppContext.GetData("other")).Split(' ');
            // fred is connected as another device for this run and is disposed when it ends.
            using var fred = new Town.Other(GameSetting.ConnectWebURL, "fred", other[0]);
            game.Wait(() => LobbyManager.FindOtherPlayer(other[0]) != null, "the other player never appeared");
            // fred's equip push must make the game ask /other_char_info for the new looks. The
            // earring uid it shows must be the item fred's run named.
            fred.Send("chat.charEquipHandler.charEquip", new JsonObject { ["char_id"] = other[0] });
            game.Wait(() => game.Served.Any(l => l.StartsWith("[server] /other_char_info -> ") && l.Contains("on_edit")), "the game never asked for the new looks");
            game.Wait(() => LobbyManager.FindOtherPlayer(other[0]).Hero?.GetEquipedItem(EquipSlot.Earring)?.UID == other[1], "the other player's new earring never showed");
        });
    }

    [Fact]
    public void ACostumeBoughtForItsPriceIsWornUntilItsTimeEnds()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "hana");
            game.Tap("LobbyMain", "OnClick_Costume");
            game.Wait(() => game.Reply("/user_char_costume_list") != null && LobbyCostume.instance != null, "the costume list never came");
            // The first costume's first price: a free trial of an hour.
            game.Tap("selectCostumeInfo", "OnSelectPrice");
            game.Tap("selectCostumeInfo", "OnBtnBuy");
            game.Wait(() => PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume) != null, "the costume was never worn");
            var worn = (CostumeItem)PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
            // The first costume in the list is worn, with a time limit.
            Assert.Equal(CostumeData.CostumeInfoList[0].Id, worn.Id);
            Assert.False(worn.isUnlimited);
            // About an hour, counted in seconds, less the time that has already passed.
            Assert.InRange(worn.ExtraTime, 3500, 3600);
            Assert.Contains("\"costume_body_id\":\"" + worn.UID + "\"", game.Reply("/user_char_costume"));

            // Its hour passes: the lobby takes it off, and the server agrees.
            worn.ExtraTime = 0.01;
            // The lobby takes off the ended costume by itself. The server's reply then holds an
            // empty costume_body_id.
            game.Wait(() => PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume) == null, "the ended costume was never taken off");
            Assert.Contains("\"costume_body_id\":\"\"", game.Reply("/user_char_costume"));
        });
    }

    [Fact]
    public void ACostumeIsRefusedByTheGameWhenTheCrystalsAreTooFew()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "kate");
            game.Tap("LobbyMain", "OnClick_Costume");
            game.Wait(() => game.Reply("/user_char_costume_list") != null && LobbyCostume.instance != null, "the costume list never came");
            // The thirty days' price is 100 crystals, more than the hero has: the game says so and asks nothing.
            int crystal = PlayerHeros.Crystal;
            SelectCostumeInfo select = LobbyCostume.instance.selectCostumeInfo;
            // The second entry of the price list is chosen before the price is selected.
            select.priceList.value = select.priceList.items[1];
            game.Tap("selectCostumeInfo", "OnSelectPrice");
            game.Tap("selectCostumeInfo", "OnBtnBuy");
            Assert.Equal(LocalizeManager.Translate("크리스탈이 부족합니다."), game.Popup._msg.text);
            // The game refuses with the crystal message, sends no /costume_buy, and leaves the
            // crystals as they were.
            Assert.Null(game.Reply("/costume_buy"));
            Assert.Equal(crystal, PlayerHeros.Crystal);
        });
    }

    [Fact]
    public void TheHelmetHiddenInThePartyScreenStaysHiddenAtTheNextStart()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "ivan");
            // The helmet is shown at the first start.
            Assert.True(PlayerHeros.Player.Feature.IsHelmet);
            game.Tap("LobbyMain", "OnClick_MyBag");
            // The party screen shows the hero's gold, crystals and exp too.
            PopPartyManager party = Object.FindObjectOfType<PopPartyManager>();
            game.Wait(() => party._actor == PlayerHeros.Player, "the party screen never showed the hero");
            Assert.Equal(PlayerHeros.Gold.ToString(), party.Unit_Gold.Value);
            Assert.Equal(PlayerHeros.Crystal.ToString(), party.Unit_Crystal.Value);
            // The exp label's total is the level 1 Req_Exp plus one, so a Req_Exp of 99 shows
            // "0/100".
            Assert.Equal("0/" + (LevelExpData.GetData(1).Req_Exp + 1), party._lblExpPrgsBar.text);
            game.Tap("PopPartyManager", "OnClickHelmet");
            game.Wait(() => !PlayerHeros.Player.Feature.IsHelmet, "the helmet was never hidden");
            Assert.Contains("\"head_view\":false", game.Reply("/user_char_head"));
        });
        device.Run(game =>
        {
            // No id or password is typed on this start. The check relies on it landing in ivan's
            // account, where the helmet is still hidden.
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            game.Wait(() => PlayerHeros.Player != null, "no hero");
            Assert.False(PlayerHeros.Player.Feature.IsHelmet);
        });
    }

    [Fact]
    public void ALevelFiveHeroOpensItsSecondSkillAndRaisesItsFirstForASkillPointAndGold()
    {
        using var device = new Device();
        // jack is made at level 5 on the server before the game runs, and his login types that
        // account.
        Veteran(device.Server, "jack", 5);
        device.Run(game =>
        {
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Type("inputID", "jack");
            game.Type("inputPW", "pw");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby never settled");
            game.Tap("LobbyMain", "OnClick_MyBag");
            game.Tap("PopPartyManager", "OnClick_TabSkills");
            // The skills tab's own list (the hero info beside it holds a list of its own).
            GameObject tab = Object.FindObjectOfType<PopPartyManager>()._tabSkill;
            SkillSlot[] slots = null;
            // Only slots under the skills tab that have both an item and an icon are counted.
            // Exactly three must show.
            game.Wait(() => (slots = tab.GetComponentsInChildren<SkillSlot>().Where(s => s._itm != null && s._icon != null).ToArray()).Length == 3, "the skill list never showed");
            SkillSlot first = slots.Single(s => s._itm.Id == "Gunner_Skill_01"), second = slots.Single(s => s._itm.Id == "Gunner_Skill_02");
            Assert.Equal(0, second._itm.SkillLv);
            // The day's reward must be in, with its gold equal to the current gold, before gold is
            // read. Otherwise that reward could change gold during the checks.
            game.Wait(() => game.Reply("/month_reward")?.Contains("\"gold\":" + PlayerHeros.Gold + "}") == true, "the day's reward never came");
            int gold = PlayerHeros.Gold;

            // Opening the second skill costs no gold and leaves 10 skill points.
            second.OnClickPlus();
            game.Wait(() => second._itm.SkillLv == 1, "the second skill never opened");
            Assert.Equal(10, PlayerHeros.SkillPoint);
            Assert.Equal(gold, PlayerHeros.Gold);

            // Raising the first skill to level 2 costs one point and 100 gold. The reply, the
            // timer reading between 290 and 300 and the gold label all follow.
            first.OnClickPlus();
            game.Wait(() => first._itm.SkillLv == 2, "the first skill never rose");
            Assert.Equal(9, PlayerHeros.SkillPoint);
            Assert.Equal(gold - 100, PlayerHeros.Gold);
            Assert.Contains("\"gold\":" + (gold - 100) + ",", game.Reply("/skill_up"));
            Assert.Contains("\"skill_point\":9", game.Reply("/skill_up"));
            Assert.InRange(PlayerHeros.SkillPointProgTime, 290, 300);
            Assert.Equal((gold - 100).ToString(), Object.FindObjectOfType<UserProperty>().Unit_Gold.Value);
        });
    }

    [Fact]
    public void LeaderSkillsAreOpenedAndRaisedWithTheirElementsCoresAndOneIsSetAsTheLeaders()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "nina");
            // The party screen before a world map stage opens it.
            game.Tap("LobbyMain", "OnClick_Dungeon");
            game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the world map never opened");
            game.Tap("WorldmapScene", "OnEnter");
            game.Tap("PopDungeonParty", "OnClickLeaderSkill");
            // A slot only counts when it has an icon and an active upgrade button.
            LeaderSkillSlot Slot(string id) => Object.FindObjectsOfType<LeaderSkillSlot>().FirstOrDefault(s => s._itmInfo?.Id == id && s._icon != null && s._btnSkillUp.gameObject.activeSelf);
            // Count is read from the inventory item, so this needs the core item to be present.
            int Cores(string id) => PlayerInventory.GetItemByID(id).Count;
            game.Tap("PopLeaderSkill", "OnClick_Fire");
            game.Wait(() => Slot("Leader_Fire_Attack") != null, "the fire tab never showed its leader skill");
            // Opening the fire skill leaves 30 FireCore and makes it the hero's leader skill.
            Slot("Leader_Fire_Attack").On_ClickSkillUpgrade();
            game.Wait(() => PlayerInventory.GetLeaderSkillByID("Leader_Fire_Attack") != null, "the fire leader skill never opened");
            Assert.Equal(30, Cores("FireCore"));
            Assert.Equal("Leader_Fire_Attack", PlayerHeros.Player.Status.LeaderSkillId);

            game.Wait(() => Slot("Leader_Fire_Attack")?._itm != null, "the opened skill's slot never showed");
            Slot("Leader_Fire_Attack").On_ClickSkillUpgrade();
            game.Wait(() => PlayerHeros.Player.Status.LeaderSkillLV == 2, "the fire leader skill never rose");
            // Raising the fire skill spends the rest of the FireCore, so the item is gone and is
            // checked as null rather than counted.
            Assert.Null(PlayerInventory.GetItemByID("FireCore"));

            game.Tap("PopLeaderSkill", "OnClick_Earth");
            game.Wait(() => Slot("Leader_All_Hp") != null, "the earth tab never showed its leader skill");
            Slot("Leader_All_Hp").On_ClickSkillUpgrade();
            // Opening the earth skill makes it the leader skill in place of fire.
            game.Wait(() => PlayerHeros.Player.Status.LeaderSkillId == "Leader_All_Hp", "the earth leader skill never opened");

            // The fire one, picked again in the total tab, is the leader's again.
            game.Tap("PopLeaderSkill", "OnClick_Total");
            LeaderSkillSlot fire = null;
            game.Wait(() => (fire = Object.FindObjectsOfType<LeaderSkillSlot>().FirstOrDefault(s => s._itm?.Id == "Leader_Fire_Attack" && s._icon != null)) != null, "the total tab never showed the fire skill");
            // Picking fire in the total tab sets it as leader again, at its level 2.
            fire.On_Click();
            game.Wait(() => PlayerHeros.Player.Status.LeaderSkillId == "Leader_Fire_Attack", "the fire leader skill was never set");
            Assert.Contains("\"leader_skill\":\"Leader_Fire_Attack\",\"level\":2", game.Reply("/leader_skill"));
        });
    }

    [Fact]
    public void AHeroInfoSlotListsItsItemsWornFirstAndEquipsOneAndASlotWithNothingListsNothing()
    {
        using var device = new Device();
        device.Run(game =>
        {
            InLobby(game, "lily");
            game.Tap("LobbyMain", "OnClick_MyBag");
            game.Wait(() => Object.FindObjectOfType<PopPartyManager>()?._myHeroInfo._actor == PlayerHeros.Player, "the party screen never showed the hero");
            game.Tap("_myHeroInfo", "onClickWeapon");
            ItemSelectList list = null;
            // The weapon list holds two items, and the one that is worn comes first.
            game.Wait(() => (list = Object.FindObjectOfType<ItemSelectList>())?._InvenItemUIList.Count == 2, "the weapon list never showed");
            Assert.Equal(PlayerHeros.Player.GetEquipedItem(EquipSlot.Weapon), list._InvenItemUIList[0]._invenItem);
            InvenItem other = list._InvenItemUIList[1]._invenItem;
            list._InvenItemUIList[1].onClick();
            Object.FindObjectOfType<PopItemInfoAndList>()._itemInfo.OnClickEquip();
            game.Wait(() => PlayerHeros.Player.GetEquipedItem(EquipSlot.Weapon) == other, "the weapon was never equipped");
            Assert.Contains("\"item_id\":\"" + other.UID + "\"", game.Reply("/user_char_equip"));

            // The hero owns no ring: its slot's list is empty.
            game.Wait(() => Object.FindObjectOfType<PopItemInfoAndList>() == null, "the list never closed");
            // The ring list is opened only after the item popup has closed.
            game.Tap("_myHeroInfo", "onClickRing");
            game.Wait(() => Object.FindObjectOfType<ItemSelectList>() != null, "the ring list never opened");
            game.Until(() => false, 5);
            Assert.Empty(Object.FindObjectOfType<ItemSelectList>()._InvenItemUIList);
        });
    }

    /// <summary>The account's start into the lobby; the attendance closed asks the day's VIP login, which tells the VIP
    /// level. The skills tab then shows the buy button of a hero with no skill points left, which is pressed.</summary>
    static void BuySkillPoints(Game game)
    {
        // BuySkillPoints is used with lee and with max, set as the "account" in AppContext before
        // each run.
        Town.LogIn(game);
        // Closing the attendance popup is what sends the day's VIP login.
        game.Tap("PopAttendance", "OnBtnClose");
        game.Wait(() => game.Reply("/vip_slogin") != null, "no VIP login");
        game.Tap("LobbyMain", "OnClick_MyBag");
        game.Tap("PopPartyManager", "OnClick_TabSkills");
        SkillList list = Object.FindObjectOfType<PopPartyManager>()._tabSkill.GetComponent<SkillList>();
        game.Wait(() => list._btnBuyngSkillPoint.gameObject.activeSelf, "the buy button never showed");
        // Veteran's ten raises left no skill points, which is why the buy button shows.
        Assert.Equal(0, PlayerHeros.SkillPoint);
        list.OnClickBuySkillpoint();
        game.Wait(() => game.Popup != null, "no message box");
    }

    [Fact]
    public void SkillPointsAreBoughtWhenNoneAreLeftFromTheVipLevelThatAllowsItAndRefusedBelowIt()
    {
        using var device = new Device();
        // Five raises of each of two skills. Veteran's mailed gold pays for them.
        string[] raises = Enumerable.Repeat("Gunner_Skill_01", 5).Concat(Enumerable.Repeat("Gunner_Passive_01", 5)).ToArray();
        Veteran(device.Server, "lee", 6, raises);
        Veteran(device.Server, "max", 6, raises);
        // Only max gets VIP exp, so lee stays below the VIP level the purchase needs.
        device.Server.AddVipExp("max", 100);
        AppContext.SetData("account", "lee");
        device.Run(game =>
        {
            BuySkillPoints(game);
            // lee is refused with the VIP level 1 message, and no purchase request goes out.
            Assert.Equal(LocalizeManager.Translate("VIP {0} 레벨 이상부터, 스킬 포인트 구매 가능합니다.", 1), game.Popup._msg.text);
            Assert.Null(game.Reply("/product_buy"));
        });
        AppContext.SetData("account", "max");
        device.Run(game =>
        {
            BuySkillPoints(game);
            int crystal = PlayerHeros.Crystal;
            // max's OK buys 10 points for the product's crystal price.
            game.Popup.OnOK();
            game.Wait(() => PlayerHeros.SkillPoint == 10, "the skill points were never bought");
            Assert.Equal(crystal - ProductData.GetProductBySubID("ProductSkillPoint_10").Price, PlayerHeros.Crystal);
            Assert.Contains("\"skill_point\":10", game.Reply("/product_buy"));
        });
    }

    /// <summary>An account with a Gunner of the level, made over the web API as another device would; the skills named
    /// are then raised a level each, with the gold of the operators' gift mail.</summary>
    static void Veteran(GameServer.Server server, string account, int level, params string[] raises)
    {
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        JsonNode Post(string route, Dictionary<string, string> form) =>
            JsonNode.Parse(http.PostAsync(server.WebURL + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
        Post("/create", new() { ["account"] = account, ["pwd"] = "pw" });
        var auth = Post("/auth", new() { ["account"] = account, ["pwd"] = "pw" })["data"];
        var who = new Dictionary<string, string> { ["usn"] = (string)auth["usn"], ["auth_token"] = (string)auth["auth_token"] };
        // new(who) copies the usn and token into a fresh form before the character fields are
        // added. The returned char_id then joins who for the posts after it.
        who["char_id"] = (string)Post("/user_char_add", new(who)
        {
            ["level"] = level.ToString(), ["char_class"] = "Gunner", ["class"] = "Attack",
            ["gender"] = "Man", ["face_type"] = "Face_01", ["hair_style"] = "Hair_01", ["hair_color"] = "Black",
        })["data"]["char_id"];
        // Without raises, no gold is mailed.
        if (raises.Length == 0) return;
        // The server is sent a command to mail the account 7000, and claiming all notifications
        // collects it.
        server.Command($"mail {account} 7000");
        Post("/notification_reward_all", who);
        // Each raise must answer rcode 0. An empty monster_id is sent along with the skill.
        foreach (string skill in raises) Assert.Equal(0, (int)Post("/skill_up", new(who) { ["monster_id"] = "", ["skill_id"] = skill })["rcode"]);
    }
}
