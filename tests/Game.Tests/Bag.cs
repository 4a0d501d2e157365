// The bag, the party manager and the ally monsters (issue 12), each through the game's own screens from the lobby.
// Where a list's slot would hand its tap to its owner, the test calls the owner's method that the tap reaches:
// asked by the slot for other owner kinds, a placeholder prefab makes them, and the tap would go astray.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Bag
{
    [Fact]
    public void PartyManagerListsTheAllyMonstersAndGrowsOneWithAReinforceStone()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("erin", "pw");
            Assert.Equal(3, PlayerAllyMonList.AllyMonList.Count);
            game.Tap("LobbyMain", "OnClick_MyBag");
            game.Wait(() => GameObject.Find("_myAllyList/_scrollView/000000002") != null, "the ally monsters were never listed");
            var slot = GameObject.Find("_myAllyList/_scrollView/000000000").GetComponent<InvenCharacter>();
            Object.FindObjectOfType<CharList>().OnClickInven(slot);
            AllyMonster mon = slot._allyActor;
            Assert.Same(mon.Actor, PopPartyManager.g_Inst._actor);
            game.Tap("PopPartyManager", "OnClick_Reinforce");
            var pop = Object.FindObjectOfType<PopAllyMonReinforce>();
            game.Wait(() => pop._InvenItemUIList.Count == 1, "the reinforce stones were never listed");
            pop.AddItem(pop._InvenItemUIList[0]);
            game.Tap("PopAllyMonReinforce", "OnClickReinforce");
            game.Wait(() => PlayerAllyMonList.GetMon(mon.UID).EXP == 50, "the monster never grew");
            Assert.Equal(4, PlayerInventory.GetItemByID("Reinforce_Stone").Count);
        });
    }

    [Fact]
    public void BagListsTheItemsByCategoryAndSellsOneForItsPrice()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("fred", "pw");
            game.Wait(() => game.Reply("/month_reward") != null, "the day's reward never came");
            game.Tap("LobbyMain", "OnClick_Item");
            var bag = Object.FindObjectOfType<PopMyBag>();
            bag.SetData("CheckEquip");
            game.Wait(() => bag._InvenItemUIList.Count == 2, "the weapon and armor were never listed");
            bag.SetData("CheckEtc");
            game.Wait(() => bag._InvenItemUIList.Count == 1 && bag._InvenItemUIList[0]._invenItem.Id == "Reinforce_Stone", "the stones were never listed");
            int gold = PlayerHeros.Gold;
            bag._InvenItemUIList[0].onClick();
            game.Tap("_itemInfo", "OnClickSell");
            game.Popup.OnOK();
            game.Wait(() => PlayerHeros.Gold == gold + 10, "the stone was never sold");
            Assert.Equal(4, PlayerInventory.GetItemByID("Reinforce_Stone").Count);

            // The hero's only weapon can't be sold: there is nothing to put in its place, and nothing is asked.
            bag.SetData("CheckEquip");
            game.Wait(() => bag._InvenItemUIList.Count == 2, "the equipment was never listed again");
            var weapon = bag._InvenItemUIList.First(i => i._invenItem is WeaponItem);
            bag.OnClickInven(weapon);
            game.Tap("_itemInfo", "OnClickSell");
            game.Popup.OnOK();
            game.Until(() => false, 30);
            Assert.Single(game.Served, l => l.StartsWith("[server] /user_sell"));
            Assert.NotNull(PlayerInventory.GetItem(weapon._invenItem));
        });
    }
}
