/*
 * Decides which red-dot notification markers in the NGUI interface should light up, and creates,
 * refreshes or hides them. UpdateRedDot clears the cached check results and then calls UpdateData
 * on each RedDot under a root, so the cached checks below are recomputed on their first call after
 * each refresh starts. The cached checks store their answer in a static int: -1 means not yet
 * computed, 0 means false and 1 means true. isSummon, isFarmHarvest and isCreateMonster are not
 * cached and run fresh on every call. Most per-character checks test PlayerHeros.Player and then
 * each ally monster, stopping at the first match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RedDotMgr : MonoSingleton<RedDotMgr>
{
    /// <summary>
    /// Walks the whole GUI root, not a subtree, and asks every InvenItemInfo found to refresh its
    /// plus mark; unlike the red-dot refresh, no cached flags are cleared first.
    /// </summary>
    public void UpdateAllItemPlusMark()
    {
        List<InvenItemInfo> infos = UI_Utill.GetComponentsRecursively<InvenItemInfo>(NGUIScene.guiRoot, false);
        foreach (InvenItemInfo info in infos)
        {
            info.UpdatePlusMark();
        }
    }
    /// <summary>
    /// A null component is ignored; otherwise the refresh is limited to the component's own
    /// GameObject subtree.
    /// </summary>
    public void UpdateRedDotMono(MonoBehaviour mono)
    {
        if (mono == null)
        {
            return;
        }

        this.UpdateRedDot(mono.gameObject);
    }
    /// <summary>
    /// With no root, the whole GUI under NGUIScene.guiRoot is refreshed; if that is also null
    /// nothing happens and the cached flags are left untouched.
    /// </summary>
    public void UpdateRedDot(GameObject root = null)
    {
        if (root == null)
        {
            root = NGUIScene.guiRoot;
        }
        if (root == null)
        {
            return;
        }

        // When the summon reset value is still -1, PopSummon.check is requested with an empty
        // callback before the dots are refreshed; isSummon reads these reset values.
        if (PopSummon.free_equip_gacha_reset == -1)
        {
            PopSummon.check(delegate() { return; });
        }

        // Clearing must come before UpdateData, otherwise the dots would reuse answers cached in
        // an earlier pass and miss inventory, quest or level changes made since.
        ClearFlag();

        List<RedDot> reds = UI_Utill.GetComponentsRecursively<RedDot>(root, false);
        foreach (RedDot red in reds)
        {
            red.UpdateData();
        }
    }
    /// <summary>
    /// A null component is ignored; otherwise every RedDot under the component's GameObject is
    /// deactivated, not destroyed.
    /// </summary>
    public void RemoveRedDotMono(MonoBehaviour mono)
    {
        if (mono == null)
        {
            return;
        }

        this.RemoveRedDot(mono.gameObject);
    }
    /// <summary>
    /// Same defaulting as UpdateRedDot: a null root means the whole GUI, and a null GUI root means
    /// nothing is done. Dots found are only deactivated and no cached flag is cleared.
    /// </summary>
    public void RemoveRedDot(GameObject root = null)
    {
    	if(root == null)
    	{
            root = NGUIScene.guiRoot;
    	}
        if (root == null)
        {
            return;
        }
    	
    	List<RedDot> reds = UI_Utill.GetComponentsRecursively<RedDot>(root, false);
    	foreach (RedDot red in reds)
    	{
			red.gameObject.SetActive(false);
    	}
    }



    /// <summary>
    /// Tri-state caches shared by all callers. Each check sets its flag to 0 before scanning, so an
    /// early break leaves 1 and a full scan without a match leaves 0.
    /// </summary>
    private static int IS_EQUIPABLE = -1;
    private static int IS_COMPOSIBLE = -1;
    private static int IS_COMPOSIBLE_EQUIP = -1;
    private static int IS_UPGRADIBLE = -1;
    private static int IS_HAVE_BETTER_ITEM = -1;
    private static int IS_SKILLUPGRADIBLE = -1;
    private static int IS_EVOLUTIONABLE = -1;
    private static int IS_QUEST = -1;
    private static int IS_WORLDCLEAR = -1;
    private static int IS_LABYRINTHCLEAR = -1;

    /// <summary>
    /// Resets every cache to -1 so the next call to each check rescans game data; until this runs,
    /// the checks keep returning answers computed before any later change to the player's state.
    /// </summary>
    public static void ClearFlag()
    {
        IS_EQUIPABLE = -1;
        IS_COMPOSIBLE = -1;
        IS_COMPOSIBLE_EQUIP = -1;
        IS_UPGRADIBLE = -1;
        IS_HAVE_BETTER_ITEM = -1;
        IS_SKILLUPGRADIBLE = -1;
        IS_EVOLUTIONABLE = -1;        
        IS_QUEST = -1;
        IS_WORLDCLEAR = -1;
        IS_LABYRINTHCLEAR = -1;
    }

    /// <summary>
    /// True when the hero or any ally monster has an empty equipment slot that an inventory item
    /// could fill; the answer stays cached in IS_EQUIPABLE until ClearFlag runs.
    /// </summary>
    public static bool isEquipable()
    {
        if (IS_EQUIPABLE == -1)
        {
            IS_EQUIPABLE = 0;
            if (isEquipable(PlayerHeros.Player))
            {
                IS_EQUIPABLE = 1;
            }
            else
            {
                foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
                {
                    if (isEquipable(mon.Actor))
                    {
                        IS_EQUIPABLE = 1;
                        break;
                    }
                }
            }
        }
        return IS_EQUIPABLE == 1;
    }
    /// <summary>
    /// Tests the six slot names in a fixed order and returns on the first hit; the isComposeEquip,
    /// isUpgadible and isBetterItemHave overloads use the same six names, so a new slot type
    /// belongs in each of them.
    /// </summary>
    public static bool isEquipable(CActor actor)
    {
        if (actor == null)
        {
            return false;
        }

        if (isEquipable(actor, "Weapon"))
        {
            return true;
        }
        if (isEquipable(actor, "Armor"))
        {
            return true;
        }
        if (isEquipable(actor, "Earring"))
        {
            return true;
        }
        if (isEquipable(actor, "Necklace"))
        {
            return true;
        }
        if (isEquipable(actor, "Bracelet"))
        {
            return true;
        }
        if (isEquipable(actor, "Ring"))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// A slot counts only when nothing is equipped there and PlayerInventory.GetItemList, asked
    /// with the actor's class and level, returns a list rather than null; an occupied slot does not
    /// count here even if a stronger item is held.
    /// </summary>
    public static bool isEquipable(CActor actor, string type)
    {
        if (actor == null)
        {
            return false;
        }

        EquipItem equiped = actor.GetEquipedItem(type);
        if (equiped == null && PlayerInventory.GetItemList(type, actor.Status.CLASS, actor.Status.LV, true) != null)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Scans the whole inventory for any MaterialItem that ItemUpgrade accepts as composible,
    /// regardless of who could use the result; cached in IS_COMPOSIBLE.
    /// </summary>
    public static bool isComposible()
    {
        if (IS_COMPOSIBLE == -1)
        {
            IS_COMPOSIBLE = 0;
            foreach (InvenItem item in PlayerInventory.InvenItemList)
            {
                if (item is MaterialItem &&
                    ItemUpgrade.isComposible(item as MaterialItem))
                {
                    IS_COMPOSIBLE = 1;
                    break;

                }
            }
        }
        return IS_COMPOSIBLE == 1;
    }
    /// <summary>
    /// Narrower than isComposible: only cores that would produce an item for an empty slot the hero
    /// or an ally can use are counted; cached in IS_COMPOSIBLE_EQUIP.
    /// </summary>
    public static bool isComposeEquip()
    {
        if (IS_COMPOSIBLE_EQUIP == -1)
        {
            IS_COMPOSIBLE_EQUIP = 0;
            if (isComposeEquip(PlayerHeros.Player))
            {
                IS_COMPOSIBLE_EQUIP = 1;
            }
            else
            {
                foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
                {
                    if (isComposeEquip(mon.Actor))
                    {
                        IS_COMPOSIBLE_EQUIP = 1;
                        break;
                    }
                }
            }
        }
        return IS_COMPOSIBLE_EQUIP == 1;
    }
    public static bool isComposeEquip(CActor actor)
    {
        if (actor == null)
        {
            return false;
        }


        if (isComposeEquip(actor, "Weapon"))
        {
            return true;
        }
        if (isComposeEquip(actor, "Armor"))
        {
            return true;
        }
        if (isComposeEquip(actor, "Earring"))
        {
            return true;
        }
        if (isComposeEquip(actor, "Necklace"))
        {
            return true;
        }
        if (isComposeEquip(actor, "Bracelet"))
        {
            return true;
        }
        if (isComposeEquip(actor, "Ring"))
        {
            return true;
        }
                
        return false;
    }
    /// <summary>
    /// Expects a non-null actor; the one-argument overload performs that check before calling here.
    /// An occupied slot returns false at once.
    /// </summary>
    public static bool isComposeEquip(CActor actor, string type)
    {
        EquipItem equiped = actor.GetEquipedItem(type);
        if (equiped != null)
        {
            return false;
        }

        foreach (InvenItem item in PlayerInventory.InvenItemList)
        {
            if (!(item is MaterialItem))
            {
                continue;
            }
            // Only the three core item types can turn into equipment, so other materials are
            // skipped before asking ItemUpgrade for the resulting item.
            if (item.Type != "ArmorCore" &&
                item.Type != "WeaponCore" &&
                item.Type != "AccessoryCore")
            {
                continue;
            }
            ItemBase equip = ItemUpgrade.GetItemInfoFromCore(item as MaterialItem);
            if (equip == null)
            {
                continue;
            }
            // Weapons and armor are matched by their info class, so a WeaponInfo only fits the
            // "Weapon" slot and an ArmorInfo only the "Armor" slot; any other result must carry a
            // Type string equal to the slot name, and a null Type is skipped. For example a core
            // yielding a "Ring" item counts only when type is "Ring".
            if (equip is WeaponInfo)
            {
                if (type != "Weapon")
                {
                    continue;
                }
            }
            else if (equip is ArmorInfo)
            {
                if (type != "Armor")
                {
                    continue;
                }
            }
            else
            {
                if (equip.Type == null)
                {
                    continue;
                }
                if (equip.Type != type)
                {
                    continue;
                }
            }
            // The class restriction is checked before composibility, so a core the actor's class
            // cannot use never lights the dot even if it could be composed.
            if (!PlayerInventory.isEquip_AbleClass(equip, actor.Status.CLASS))
            {
                continue;
            }
            if (ItemUpgrade.isComposible(item as MaterialItem))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Same hero-then-allies scan as isEquipable, cached in IS_UPGRADIBLE.
    /// </summary>
    public static bool isUpgadible()
    {
        if (IS_UPGRADIBLE == -1)
        {
            IS_UPGRADIBLE = 0;

            if (isUpgadible(PlayerHeros.Player))
            {
                IS_UPGRADIBLE = 1;
            }
            else
            {
                foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
                {
                    if (isUpgadible(mon.Actor))
                    {
                        IS_UPGRADIBLE = 1;
                        break;
                    }
                }
            }
        }
        return IS_UPGRADIBLE == 1;
    }
    /// <summary>
    /// The "ReinforceItem" level-limit check runs before the null check, so below that limit any
    /// actor, even null, gets false without the slots being looked at.
    /// </summary>
    public static bool isUpgadible(CActor actor)
    {
        if (!LevelLimitData.IsRedDotShowLevel("ReinforceItem", 2))
        {
            return false;
        }

        if (actor == null)
        {
            return false;
        }

        if (RedDotMgr.isUpgadible(actor, "Weapon"))
        {
            return true;
        }
        if (RedDotMgr.isUpgadible(actor, "Armor"))
        {
            return true;
        }
        if (RedDotMgr.isUpgadible(actor, "Earring"))
        {
            return true;
        }
        if (RedDotMgr.isUpgadible(actor, "Necklace"))
        {
            return true;
        }
        if (RedDotMgr.isUpgadible(actor, "Bracelet"))
        {
            return true;
        }
        if (RedDotMgr.isUpgadible(actor, "Ring"))
        {
            return true;
        }
        return false;
    }
    public static bool isUpgadible(CActor actor, string type)
    {
        return false;
    }



    /// <summary>
    /// Cached in IS_HAVE_BETTER_ITEM; true when the hero or an ally wears an item that some spare
    /// inventory item beats.
    /// </summary>
    public static bool isBetterItemHave()
    {
        if (IS_HAVE_BETTER_ITEM == -1)
        {
            IS_HAVE_BETTER_ITEM = 0;
            if (isBetterItemHave(PlayerHeros.Player))
            {
                IS_HAVE_BETTER_ITEM = 1;
            }
            else
            {
                foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
                {
                    if (isBetterItemHave(mon.Actor))
                    {
                        IS_HAVE_BETTER_ITEM = 1;
                        break;
                    }
                }
            }
        }
        return IS_HAVE_BETTER_ITEM == 1;
    }
    public static bool isBetterItemHave(CActor actor)
    {
        if (actor == null)
        {
            return false;
        }

        if (RedDotMgr.isBetterItemHave(actor, "Weapon"))
        {
            return true;
        }
        if (RedDotMgr.isBetterItemHave(actor, "Armor"))
        {
            return true;
        }
        if (RedDotMgr.isBetterItemHave(actor, "Earring"))
        {
            return true;
        }
        if (RedDotMgr.isBetterItemHave(actor, "Necklace"))
        {
            return true;
        }
        if (RedDotMgr.isBetterItemHave(actor, "Bracelet"))
        {
            return true;
        }
        if (RedDotMgr.isBetterItemHave(actor, "Ring"))
        {
            return true;
        }
        return false;

    }
    /// <summary>
    /// Only occupied slots are compared, empty ones being isEquipable's concern. A candidate must
    /// have the same Type as the equipped item, be usable at the actor's class and level, and not
    /// be worn by anyone.
    /// </summary>
    public static bool isBetterItemHave(CActor actor, string type)
    {
        if (actor == null)
        {
            return false;
        }

        EquipItem equiped = actor.GetEquipedItem(type);
        if (equiped == null)
        {
            return false;
        }
        foreach (InvenItem inven in PlayerInventory.InvenItemList)
        {
            if (inven.Type != equiped.Type)
            {
                continue;
            }

            if (!PlayerInventory.isEquip_AbleClassLevel(inven.GetStaticInfo(), actor))
            {
                continue;
            }

            // Skipping items that already have an equiper keeps one character's gear from being
            // offered as an upgrade for another.
            if (PlayerInventory.GetEquiper(inven) != null)
            {
                continue;
            }

            // An inventory item that is not an EquipItem becomes null here, and isBetterItem then
            // returns false.
            if (isBetterItem(equiped, inven as EquipItem))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Compares BattlePoint only: equipped 120 against a spare 150 gives true, equal values give
    /// false, and a null on either side gives false.
    /// </summary>
    public static bool isBetterItem(EquipItem one, EquipItem two)
    {
        if (one == null || two == null)
        {
            return false;
        }
        return two.BattlePoint > one.BattlePoint;
    }

    /// <summary>
    /// The SkillPoint check comes first, so with no points the flag is stored as 0 without looking
    /// at any character.
    /// </summary>
    public static bool isSkillUpgradible()
    {
        if (IS_SKILLUPGRADIBLE == -1)
        {
            IS_SKILLUPGRADIBLE = 0;
            if(PlayerHeros.SkillPoint > 0)
            {
                if (isSkillUpgradible(PlayerHeros.Player))
                {
                    IS_SKILLUPGRADIBLE = 1;
                }
                else
                {
                    foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
                    {
                        if (isSkillUpgradible(mon.Actor))
                        {
                            IS_SKILLUPGRADIBLE = 1;
                            break;
                        }
                    }
                }
            }
        }
        return IS_SKILLUPGRADIBLE == 1;
    }
    /// <summary>
    /// The hero's third skill slot is never counted. The index follows each entry's slot position,
    /// null entries included.
    /// </summary>
    public static bool isSkillUpgradible(CActor actor)
    {
        if (PlayerHeros.SkillPoint <= 0)
        {
            return false;
        }
        int index = -1;
        foreach (SkillItem item in actor.SkillItems)
        {
            index += 1;
            if (item == null)
            {
                continue;
            }

            if (actor == PlayerHeros.Player && index == 2)
            {
                continue;
            }

            if (isSkillUpgradible(actor, item))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks one slot: an index past the end of SkillItems, an empty slot and the hero's third
    /// slot (index 2) all return false before the item itself is tested.
    /// </summary>
    public static bool isSkillUpgradible(CActor actor, int index)
    {
        if (actor == null)
        {
            return false;
        }

        if (PlayerHeros.SkillPoint <= 0)
        {
            return false;
        }

        if (actor.SkillItems.Count - 1 < index)
        {
            return false;
        }

        SkillItem item = actor.SkillItems[index];
        if (item == null)
        {
            return false;
        }

        if (actor == PlayerHeros.Player && index == 2)
        {
            return false;
        }
        return isSkillUpgradible(actor, item);
    }
    /// <summary>
    /// Character level an upgrade is tied to: OpenLv plus the current SkillLv minus one, so OpenLv
    /// 5 and SkillLv 2 give 6.
    /// </summary>
    public static int SkillUpLv(SkillItem itm)
    {
        return itm.OpenLv + itm.SkillLv - 1;
    }
    /// <summary>
    /// Levels 1, 2 and 3 have fixed prices of 100, 200 and 500; from level 4 on the price is
    /// (SkillUpLv - 3) * 1000, so OpenLv 5 and SkillLv 4 give SkillUpLv 8 and a price of 5000.
    /// </summary>
    public static int SkillUpPrice(SkillItem itm)
    {
        if (itm.SkillLv == 1)
        {
            return 100;
        }
        else if(itm.SkillLv == 2)
        {
            return 200;
        }
        else if (itm.SkillLv == 3)
        {
            return 500;
        }
        return (RedDotMgr.SkillUpLv(itm) - 3) * 1000;
    }
    /// <summary>
    /// Basic attacks never count. A skill at level 0 is still locked and counts as soon as the
    /// actor's level reaches OpenLv, with no point or gold check.
    /// </summary>
    public static bool isSkillUpgradible(CActor actor, SkillItem itm)
    {
        if (actor == null || itm == null)
        {
            return false;
        }
        if(itm.UseClass == "BasicAttack")
        {
            return false;
        }

        if(itm.SkillLv == 0)
        {
            if(itm.OpenLv <= actor.Status.LV)
            {
                return true;
            }
            return false;
        }

        // A learned skill needs the actor's level above SkillUpLv, at least one skill point and
        // enough gold. For example OpenLv 5 and SkillLv 2 at actor level 6 give SkillUpLv 6, which
        // is not below 6, so false; at level 7 it is true if gold is at least 200.
        if (SkillUpLv(itm) >= actor.Status.LV
        || PlayerHeros.SkillPoint < 1
        || SkillUpPrice(itm) > PlayerHeros.Gold)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Only ally monsters are checked, not the hero; the decision belongs to PopAllyMonEvolution
    /// and the result is cached in IS_EVOLUTIONABLE.
    /// </summary>
    public static bool isEvolutionable()
    {
        if (IS_EVOLUTIONABLE == -1)
        {
            IS_EVOLUTIONABLE = 0;
            foreach (AllyMonster mon in PlayerAllyMonList.AllyMonList)
            {
                if (isEvolutionable(mon.Actor))
                {
                    IS_EVOLUTIONABLE = 1;
                    break;
                }
            }
        }

        return IS_EVOLUTIONABLE == 1;
    }
    public static bool isEvolutionable(CActor actor)
    {
        return PopAllyMonEvolution.isEvolutionable(actor);
    }

    /// <summary>
    /// Lights for any completed quest in the listed categories, then for any acceptable quest not
    /// of type "Tutorial", then for a cleared stage with "Stage" event data whose reward is
    /// unclaimed, checked in that order.
    /// </summary>
    public static bool isQuest()
    {
        if (IS_QUEST == -1)
        {
            IS_QUEST = 0;
            List<QuestInfoOngoing> complete = QuestManager.GetCompleteQuestInfos("Normal VIP Daily Tutorial", string.Empty);
            List<QuestInfo> accept = QuestManager.GetAcceptableQuestInfos(string.Empty, "Normal Daily Tutorial", string.Empty);

            // Tutorial entries are counted so they can be subtracted: 3 acceptable quests of which
            // 2 are tutorials leave 3 - 2 = 1 and set the flag, while 2 tutorials alone do not.
            int tiCount = 0;
            foreach(QuestInfo info in accept)
            {
                if(info.Type == "Tutorial")
                {
                    tiCount++;
                }
            }

            if (complete.Count > 0)
            {
                IS_QUEST = 1;
            }
            else if(accept.Count - tiCount > 0)
            {
                IS_QUEST = 1;
            }
            else
            {
                // Stages without "Stage" event data are skipped, so an unclaimed Reward on such a
                // stage does not count.
                foreach (StageClearInfo clear in PlayerHeros.StageClearList)
                {
                    StageClearEventInfo eventInfo = StageClearEventData.GetData(clear.StageId, "Stage");
                    if (eventInfo == null)
                    {
                        continue;
                    }
                    if (clear.Reward == false)
                    {
                        IS_QUEST = 1;
                        break;
                    }
                }
            }
        }
        return IS_QUEST == 1;
    }
    /// <summary>
    /// Same scan as the stage part of isQuest, but against "World" event data and the separate
    /// EventReward flag; cached in IS_WORLDCLEAR.
    /// </summary>
    public static bool isWorldClear()
    {
        if (IS_WORLDCLEAR == -1)
        {
            IS_WORLDCLEAR = 0;
            foreach (StageClearInfo clear in PlayerHeros.StageClearList)
            {
                StageClearEventInfo eventInfo = StageClearEventData.GetData(clear.StageId, "World");
                if (eventInfo == null)
                {
                    continue;
                }
                if (clear.EventReward == false)
                {
                    IS_WORLDCLEAR = 1;
                    break;
                }
            }
        }
        return IS_WORLDCLEAR == 1;
    }
    /// <summary>
    /// Labyrinth counterpart of isWorldClear, using LabyrinthClearList, "Labyrinth" event data and
    /// event_reward.
    /// </summary>
    public static bool isLabyrinthClear()
    {
        if (IS_LABYRINTHCLEAR == -1)
        {
            IS_LABYRINTHCLEAR = 0;
            foreach (LabyrinthClearInfo clear in PlayerHeros.LabyrinthClearList)
            {
                StageClearEventInfo eventInfo = StageClearEventData.GetData(clear.id, "Labyrinth");
                if (eventInfo == null)
                {
                    continue;
                }
                if (clear.event_reward == false)
                {
                    IS_LABYRINTHCLEAR = 1;
                    break;
                }
            }
        }
        return IS_LABYRINTHCLEAR == 1;
    }
    

    /// <summary>
    /// Not cached: reads both PopSummon reset values on every call and returns true when either is
    /// exactly 0; any other value, -1 included, gives false.
    /// </summary>
    public static bool isSummon()
    {
        if (PopSummon.free_equip_gacha_reset == 0 ||
            PopSummon.free_monster_gacha_reset == 0
            )
        {
            return true;
        }
        return false;

    }

    /// <summary>
    /// Not cached: true when any farm notification carries "Harvest" in value1; a null or empty
    /// list gives false.
    /// </summary>
    public static bool isFarmHarvest()
    {
        List<PecoNotifyInfo> notifys = PecoNotifySystem.GetNotify(PecoNotifyInfo.NotifyType.Farm);
        if(notifys != null)
        {
            for (int i = 0; i < notifys.Count; i++)
            {
                if (notifys[i].value1 == "Harvest")
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Not cached; stops at the first monster that can be created, so the whole MonsterAllyInfoList
    /// is scanned only when none can.
    /// </summary>
    public static bool isCreateMonster()
    {
        foreach(MonsterAllyInfo monInfo in MonsterAllyData.MonsterAllyInfoList)
        {
            if(isCreateMonster(monInfo))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Only monsters the player does not own qualify. The core is the inventory item whose ID is
    /// the monster's Id plus "Core"; grades 1 to 3 take the required count from
    /// ServerValueListData, any other grade needs one core, so a grade 4 monster qualifies with a
    /// single core.
    /// </summary>
    public static bool isCreateMonster(MonsterAllyInfo monInfo)
    {
        AllyMonster mon = PlayerAllyMonList.FindMonByID(monInfo.Id);

        if (mon == null)
        {
            InvenItem core = PlayerInventory.GetItemByID(monInfo.Id + "Core", false);
            if (core != null)
            {
                int needCoreCount = 1;
                if (monInfo.Grade == 1)
                {
                    needCoreCount = (int)ServerValueListData.MonsterCoreCompletedOne;
                }
                else if (monInfo.Grade == 2)
                {
                    needCoreCount = (int)ServerValueListData.MonsterCoreCompletedTwo;
                }
                else if (monInfo.Grade == 3)
                {
                    needCoreCount = (int)ServerValueListData.MonsterCoreCompletedThree;
                }

                if (core.Count >= needCoreCount)
                {
					return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Static overload chosen when a type id is passed: hides only the first dot whose _EventType
    /// matches, leaves further matches visible, and does nothing when none match.
    /// </summary>
    public static void RemoveRedDot(GameObject go, string typeID)
    {
        List<RedDot> reds = UI_Utill.GetComponentsRecursively<RedDot>(go, false);
        for(int i = 0; i < reds.Count; i++)
        {
            if(reds[i]._EventType == typeID)
            {
                reds[i].gameObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Reuses the first dot under go with a matching _EventType; otherwise loads the RedDot prefab,
    /// adds it as a child at depth 33 and local position (52, 52), and tags it with typeID so later
    /// calls find it.
    /// </summary>
    public static RedDot AddRedDot(GameObject go, string typeID, bool active, bool upMark = false)
    {
        GameObject red = null;
        List<RedDot> reds = UI_Utill.GetComponentsRecursively<RedDot>(go, false);
        for (int i = 0; i < reds.Count; i++)
        {
            if (reds[i]._EventType == typeID)
            {
                red = reds[i].gameObject;
                break;
            }
        }

        RedDot redDot = null;
        if(red == null)
        {
            red = Resources.Load("Prefabs/UI/etc/RedDot", typeof(GameObject)) as GameObject;
            red = NGUITools.AddChild(go, red);
            UIWidget widget = red.GetComponent<UIWidget>();
            widget.depth = 33;
            redDot = red.GetComponent<RedDot>();
            redDot._EventType = typeID;
            red.transform.localPosition = new Vector3(52f, 52f, 0f);
        }
        else
        {
			redDot = red.GetComponent<RedDot>();
        }

        // Visibility is set on both new and reused dots. upMark only switches the up mark on;
        // passing false leaves an existing mark as it was.
        red.gameObject.SetActive(active);
        if(upMark == true)
        {
            redDot.SetUpMark(true);
        }

        return redDot;
    }
}
