/*
 * Models owned items as a class tree (equipment, materials, leader skills and costumes) and keeps
 * them in static lists that every caller shares through PlayerInventory. Items are added, merged,
 * looked up and removed by UID or by Id. Materials stack into one entry per UID, while each piece
 * of equipment is its own entry. Equip checks compare an item's static class and required level
 * with a hero's class and level, and consult the player and ally monsters to find who wears an
 * item. Sorting stores the chosen method in static fields that the comparison callback then reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvenItem
{
	public string		UID;
	public string		OwnId;
	public ItemCategory		Category;
	public string		Type;
	public string		Id;
	public string		Class;
	public int			SellPrice;
	public bool			Trade;
	/// <summary>
	/// Backs Count; every numeric or flag value in these item classes sits in such a wrapper and is
	/// reached only through a property that reads or writes its value.
	/// </summary>
	ACInt				acCount	= new ACInt(1);
	public string		Grade;
	public double		CreatedTime = 0;

	/// <summary>
	/// Leaves every field at its default, so Count stays at the wrapper's initial 1 and Class and
	/// Trade are not filled from static data.
	/// </summary>
	public InvenItem() { }
    /// <summary>
    /// Sets Count to 1, then copies Class and Trade from the static item data found by category,
    /// type and id; if no static entry exists, both keep their defaults.
    /// </summary>
    public InvenItem(string uid, string char_id, ItemCategory category, string type, string id)
	{
		UID = uid;
		OwnId = char_id;
		Category = category;
		Type = type;
		Id = id;
		Count = 1;

        ItemBase info = GetStaticInfo();
        if (info != null)
        {
            Class = info.Class;
            Trade = info.Trade;
        }
	}

	public int Count
	{
		get {return acCount.value;}
		set {acCount.value = value;}
	}

	/// <summary>
	/// Looks up the static definition by this item's Category, Type and Id; the lookup runs on
	/// every call, so sort and filter code that calls it per item repeats the lookup.
	/// </summary>
	public ItemBase GetStaticInfo()
    {
        return ItemBase.GetStaticInfo(Category, Type, Id);
    }

    public override string ToString()
    {
        return "  InvenItem : " + Category + " - " + Type + " - " + Id + " - " + UID;
    }
}

/// <summary>
/// Shared base for weapons, armour and accessories, holding level, stats and per-stat experience
/// values behind int and float properties.
/// </summary>
public class EquipItem : InvenItem
{
	ACInt		acUpgradePoint	= new ACInt(0);
	ACInt		acItemLv		= new ACInt(0);
	ACInt		acItemMaxLv		= new ACInt(0);
	ACInt		acBattle_point	= new ACInt();
	ACInt		acATK			= new ACInt(0);
	ACInt		acDEF			= new ACInt(0);
	ACInt		acHP			= new ACInt(0);
	ACFloat		acCRI			= new ACFloat(0);
	ACInt		acCRIDG			= new ACInt(0);
	ACFloat		acEVADE			= new ACFloat(0);
	ACInt		acExp_atk		= new ACInt(0);
	ACInt		acExp_hp		= new ACInt(0);
	ACInt		acExp_def		= new ACInt(0);
	ACInt		acExp_evade		= new ACInt(0);
	ACInt		acExp_cri		= new ACInt(0);
	ACInt		acExp_cri_dmg	= new ACInt(0);

	public EquipItem(string uid, string char_id, ItemCategory category, string type, string id) :base(uid, char_id, category, type, id)
	{
	}
	public int UpgradePoint
	{
		get { return acUpgradePoint.value; }
		set { acUpgradePoint.value = value; }
	}
	public int ItemLv
	{
		get { return acItemLv.value; }
		set { acItemLv.value = value; }
	}
	public int ItemMaxLv
	{
		get { return acBattle_point.value; }
		set { acBattle_point.value = value; }
	}
	public int BattlePoint
	{
		get { return acItemMaxLv.value; }
		set { acItemMaxLv.value = value; }
	}
	public int ATK
	{
		get { return acATK.value; }
		set { acATK.value = value; }
	}
	public int DEF
	{
		get { return acDEF.value; }
		set { acDEF.value = value; }
	}
	public int HP
	{
		get { return acHP.value; }
		set { acHP.value = value; }
	}
	public float CRI
	{
		get { return acCRI.value; }
		set { acCRI.value = value; }
	}
	public int CRIDG
	{
		get { return acCRIDG.value; }
		set { acCRIDG.value = value; }
	}
	public float EVADE
	{
		get { return acEVADE.value; }
		set { acEVADE.value = value; }
	}
	
	public int EXP_ATK
	{
		get { return acExp_atk.value; }
		set { acExp_atk.value = value; }
	}
	public int EXP_HP
	{
		get { return acExp_hp.value; }
		set { acExp_hp.value = value; }
	}
	public int EXP_DEF
	{
		get { return acExp_def.value; }
		set { acExp_def.value = value; }
	}
	public int EXP_EVADE
	{
		get { return acExp_evade.value; }
		set { acExp_evade.value = value; }
	}
	public int EXP_CRI
	{
		get { return acExp_cri.value; }
		set { acExp_cri.value = value; }
	}
	public int EXP_CRI_DMG
	{
		get { return acExp_cri_dmg.value; }
		set { acExp_cri_dmg.value = value; }
	}
}
public class WeaponItem : EquipItem
{
	ACString	acAttackId	= new ACString();


	public WeaponItem(string uid, string char_id, ItemCategory category, string type, string id) : base(uid, char_id, category, type, id)
	{

	}

	public string AttackId
	{
		get { return acAttackId.value; }
		set { acAttackId.value = value; }
	}
}

public class ArmorItem : EquipItem
{
	public ArmorItem(string uid, string char_id, ItemCategory category, string type, string id)
		: base(uid, char_id, category, type, id)
	{
	}
}
public class AccessoryItem : EquipItem
{
	public AccessoryItem(string uid, string char_id, ItemCategory category, string type, string id)
		: base(uid, char_id, category, type, id)
	{
	}
	/// <summary>
	/// Matches the accessory type names exactly and case-sensitively; any other string, null
	/// included, gives false.
	/// </summary>
	public static bool isAccessoryType(string clear_type)
	{
		if(clear_type == "Accessory" || clear_type == "Earring" ||clear_type == "Necklace" || clear_type == "Bracelet" || clear_type == "Ring")
			return true;
		return false;
	}
}

public class MaterialItem : InvenItem
{
	/// <summary>
	/// Experience value carried by a material, exposed through Exp.
	/// </summary>
	ACInt acExp = new ACInt(0);

	public MaterialItem(string uid, string char_id, ItemCategory category, string type, string id)
		: base(uid, char_id, category, type, id)
	{
	}
	public int Exp
	{
		get { return acExp.value; }
		set { acExp.value = value; }
	}

	/// <summary>
	/// Exact, case-sensitive match against the fixed set of material type names; null or any
	/// unlisted name returns false.
	/// </summary>
	public static bool isMaterialType(string clear_type)
	{
        if (clear_type == "Evolve" || clear_type == "Reinforce" || clear_type == "Grow" ||
            clear_type == "Seed" || clear_type == "Special" || clear_type == "Ticket" || clear_type == "Etc" ||
            clear_type == "Core" || clear_type == "LeaderSkillCore" || clear_type == "MonsterCore" ||
            clear_type == "ArmorCore" || clear_type == "WeaponCore" || clear_type == "AccessoryCore" || clear_type == "Material")
			return true;
		return false;
	}
}

public class LeaderSkillItem : InvenItem
{
	ACString	acAttr	= new ACString();
	ACInt		acLv			= new ACInt(0);

	public LeaderSkillItem(string uid, string char_id, ItemCategory category, string type, string id) : base(uid, char_id, category, type, id)
	{
	}

	public string Attr
	{
		get { return acAttr.value; }
		set { acAttr.value = value; }
	}
	public int Level
	{
		get { return acLv.value; }
		set { acLv.value = value; }
	}

	/// <summary>
	/// Finds the static leader skill data by Id and formats its description for this item's current
	/// Level.
	/// </summary>
	public string DescStr()
	{
		LeaderSkillInfo info = LeaderSkillData.GetData(Id);
		return info.DescStr(Level);
	}
}

public class CostumeItem : InvenItem
{
    /// <summary>
    /// Remaining time, expiry flag and unlimited flag; AddCostume copies all three onto an already
    /// stored costume with the same UID.
    /// </summary>
    ACDouble acExtraTime = new ACDouble(0);
    ACBool acIsTimeOver = new ACBool(false);
    ACBool acIsUnlimited = new ACBool(false);


    public CostumeItem(string uid, string char_id, ItemCategory category, string type, string id) : base(uid, char_id, category, type, id)
    {
    }
    public double ExtraTime
    {
        get { return acExtraTime.value; }
        set { acExtraTime.value = value; }
    }
    public bool isTimeOver
    {
        get { return acIsTimeOver.value; }
        set { acIsTimeOver.value = value; }
    }
    public bool isUnlimited
    {
        get { return acIsUnlimited.value; }
        set { acIsUnlimited.value = value; }
    }

}

public class PlayerInventory : MonoSingleton<PlayerInventory>
{
	/// <summary>
	/// Shared static lists: leader skills, all other items, costumes, and the UIDs of items gained
	/// through AddItemCheckQuest.
	/// </summary>
	public static List<LeaderSkillItem>	LeaderSkillList = new List<LeaderSkillItem>();
	public static List<InvenItem>	InvenItemList = new List<InvenItem>();
    public static List<CostumeItem> CostumeItemList = new List<CostumeItem>();
	public static List<string> NewItemIdList = new List<string>();

	/// <summary>
	/// Empties only the item and costume lists; leader skills and the new-item UID list keep their
	/// contents.
	/// </summary>
	public static void Clear()
	{
		InvenItemList.Clear();
        CostumeItemList.Clear();
	}
	public static void AddLeaderSkill(LeaderSkillItem skillItem)
	{
		LeaderSkillList.Add(skillItem);
	}
	/// <summary>
	/// Returns the first leader skill whose UID matches, or null for a null or empty uid or no
	/// match.
	/// </summary>
	public static LeaderSkillItem GetLeaderSkill(string uid)
	{
		if(string.IsNullOrEmpty(uid))
			return null;
		LeaderSkillItem lskillItem = LeaderSkillList.Find((item)=>{return (item.UID == uid);});
		return lskillItem;
	}
    public static LeaderSkillItem GetLeaderSkillByID(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        LeaderSkillItem lskillItem = LeaderSkillList.Find((item) => { return (item.Id == id); });
        return lskillItem;
    }
    /// <summary>
    /// True only when at least one leader skill sits at exactly Level 2; a skill at Level 3 does
    /// not count.
    /// </summary>
    public static bool IsDoLeaderSkilltuto()
    {
        LeaderSkillItem lskillItem = LeaderSkillList.Find((a) => { return a.Level == 2; });

        return lskillItem != null ? true : false;
    }

	/// <summary>
	/// Materials stack on an existing entry with the same UID, and every other item is appended
	/// even if its UID is already present.
	/// </summary>
	public static void AddItem(InvenItem invenItem, bool isMaterialUpdate = false)
	{
		if(invenItem == null)
			return;

        if (invenItem is MaterialItem)
        {
            // Looks the UID up in the item list; the cast yields null if the stored item is not a
            // material, and the incoming item is then appended as a new entry.
            MaterialItem mi = GetItem(invenItem.UID) as MaterialItem;
            if (mi != null)
            {
                mi.CreatedTime = invenItem.CreatedTime;
                // With isMaterialUpdate the incoming count replaces the stored one; otherwise it
                // is added, and a count of 0 adds 1. Example: stored 3 plus incoming 0 gives 4,
                // plus incoming 2 gives 5, and an update with 7 gives 7.
                if (isMaterialUpdate)
                    mi.Count = invenItem.Count;
                else
                {
				    if(invenItem.Count == 0)
					    mi.Count++;
				    else
					    mi.Count += invenItem.Count;
			    }
                // The incoming object is dropped after merging, so callers that keep a reference
                // to it hold an object that is not in the list.
                return;
            }
        }

		InvenItemList.Add(invenItem);
	}


	/// <summary>
	/// Besides adding the item, records its UID once in NewItemIdList and passes its Id to the
	/// quest manager.
	/// </summary>
	public static void AddItemCheckQuest(InvenItem invenItem, bool materialItemUpdate = false)
	{
		if(invenItem == null)
			return;
		
		AddItem(invenItem, materialItemUpdate);
		if(NewItemIdList.Contains(invenItem.UID) == false)
			NewItemIdList.Add(invenItem.UID);

		QuestManager.addItemTemporary(invenItem.Id);
	}


	/// <summary>
	/// Only weapons, armour, accessories and materials are looked up by UID; any other item kind,
	/// including a null argument, returns null.
	/// </summary>
	public static InvenItem GetItem(InvenItem item)
	{
		if(item is WeaponItem || item is ArmorItem)
			return GetItem(item.UID);

		if(item is AccessoryItem)
			return GetItem(item.UID);

		if(item is MaterialItem)
			return GetItem(item.UID);

		return null;
	}

	/// <summary>
	/// Returns the first item with this UID, or null for a null or empty uid; GetItemByUID below
	/// searches the same way.
	/// </summary>
	public static InvenItem GetItem(string uid)
	{
		if(string.IsNullOrEmpty(uid))
			return null;

		InvenItem invenItem = InvenItemList.Find(item => item.UID == uid);
		return invenItem;
	}
    public static EquipItem GetEquipItem(string uid)
    {
        return GetItem(uid) as EquipItem;
    }
	public static InvenItem GetItemByUID(string uid)
	{
		if(string.IsNullOrEmpty(uid))
			return null;

		InvenItem invenItem = InvenItemList.Find(item => item.UID == uid);
		return invenItem;
	}

	/// <summary>
	/// Equipment is removed whole whatever count is given, materials lose count units, and any
	/// other item kind is left in the list.
	/// </summary>
	public static void RemoveItem(InvenItem item, int count = 1)
	{
		if(item is WeaponItem || item is ArmorItem)
			RemoveItem(item.UID, ItemCategory.Equipment);

		if(item is AccessoryItem)
			RemoveItem(item.UID, ItemCategory.Accessory);

		if(item is MaterialItem)
			RemoveMaterialItem(item.UID, count);
	}
	public static void RemoveItem(string uid, ItemCategory category)
	{
		if(string.IsNullOrEmpty(uid))
			return;

		// Both UID and stored Category must match, so a weapon or armour whose Category is not
		// Equipment stays in the list.
		InvenItem invenItem = InvenItemList.Find(item => item.UID == uid && item.Category == category);
		if(invenItem != null)
			InvenItemList.Remove(invenItem);
	}

	/// <summary>
	/// Returns the first item, in list order, that has the same Type and a different UID, that the
	/// actor's class can equip, and that is not in execptList; the level is not checked.
	/// </summary>
	public static EquipItem GetReplaceItem(EquipItem item, CActor actor, List<InvenItemInfo> execptList = null)
	{
		foreach(InvenItem o in InvenItemList)
		{
			if(item.Type != o.Type)
				continue;
			if(item .UID == o.UID)
				continue;

			ItemBase temp_info1 = o.GetStaticInfo();
			if(!isEquip_AbleClass(temp_info1, actor.Status.CLASS))
				continue;

			// 이미 특정 케릭터에게 제외목록에 들어가 있으면 넘긴다.
			if(execptList != null)
			{
				// The inner loop stops early on a UID match, so i reaching execptList.Count means
				// the item was not excluded.
				int i=0;
				for(i=0; i<execptList.Count; i++) 
				{
					if(execptList[i]._invenItem.UID == o.UID)
					{
						break;
					}
				}
				if(execptList.Count != i) continue;
			}

			// The cast returns null for a non-equipment item of the same Type, which ends the
			// search with null instead of moving on.
			return o as EquipItem;
		}
		return null;
	}

	/// <summary>
	/// Checks the player hero first and then each ally monster in list order, returning the first
	/// actor that has the item equipped; non-equipment always gets null.
	/// </summary>
	public static CActor GetEquiper(InvenItem item)
	{
		if(item is EquipItem)
		{
			if(PlayerHeros.Player.IsEquiped(item))
				return PlayerHeros.Player;
			
			foreach(AllyMonster mon in PlayerAllyMonList.AllyMonList)
			{
				if(mon.Actor.IsEquiped(item))
					return mon.Actor;
			}
		}

		return null;
	}

	/// <summary>
	/// Subtracts count and removes the entry once the total reaches zero or below. Example: 5 minus
	/// 3 leaves 2 in place, and 2 minus 3 removes it.
	/// </summary>
	public static void RemoveMaterialItem(string uid, int count)
	{
		MaterialItem mi = GetItem(uid) as MaterialItem;
		if(mi == null)
			return;
		
		mi.Count -= count;
		if(mi.Count <= 0)
			RemoveItem(uid, ItemCategory.Material);
	}

	/// <summary>
	/// For equipment, counts the entries with this Id, skipping equipped ones when checkUnequip is
	/// set; the first material with this Id returns its stacked Count at once instead.
	/// </summary>
	public static int GetItemCount(string id, bool checkUnequip)
	{
		if(string.IsNullOrEmpty(id)) return 0;

		int result = 0;
		foreach(InvenItem item in InvenItemList)
		{
			if(id == item.Id)
			{
				if(item is MaterialItem)
				{
					return item.Count;
				}
				if(checkUnequip && GetEquiper(item) != null)
					continue;

				result++;
			}
		}

		return result;
	}

	/// <summary>
	/// Returns the first entry with this Id; a material is returned even when equipped filtering is
	/// requested, because only equipment can have an equiper.
	/// </summary>
	public static InvenItem GetItemByID(string id, bool checkUnequip = false)
	{
		if(string.IsNullOrEmpty(id)) return null;

		foreach(InvenItem item in InvenItemList)
		{
			if(id == item.Id)
			{
				if(item is MaterialItem)
				{
					return item;
				}
				if(checkUnequip && GetEquiper(item) != null)
					continue;

				return item;
			}
		}
		
		return null;
	}

	/// <summary>
	/// When the stack drops to zero or below, RemoveItemByID removes the first item with the Id
	/// through RemoveItem, which for a material subtracts one more unit before removing it by UID
	/// with the Material category. Example: 2 minus 2 gives 0, then -1, then the entry is removed.
	/// </summary>
	public static void RemoveMaterialItemByID(string id, int count)
	{
		MaterialItem mi = GetItemByID(id, false) as MaterialItem;
		if(mi == null) {
			TELSAVAN.LogError("itm is null = "+id);
			return;
		}

		mi.Count -= count;
		if(mi.Count <= 0)
			RemoveItemByID(id);
	}
	public static void RemoveItemByID(string id)
	{
		if(string.IsNullOrEmpty(id))
			return;

		InvenItem invenItem = InvenItemList.Find(item => item.Id == id);
		if(invenItem != null)
			RemoveItem(invenItem);
	}

	/// <summary>
	/// Returns null for a null or empty subType and an empty list when nothing matches; the static
	/// info of every item is fetched and read before its category is tested.
	/// </summary>
	public static List<InvenItem> GetMaterialItemBySubType(string subType)
	{
		if(string.IsNullOrEmpty(subType))
			return null;

		List<InvenItem> result = new List<InvenItem>();

		foreach(InvenItem item in InvenItemList)
		{
			ItemBase info = item.GetStaticInfo();
			if(item.Category == ItemCategory.Material && info.Type == subType)
				result.Add(item);
		}

		return result;
	}




    /// <summary>
    /// Merges by UID: a new UID is appended, while an existing one keeps its object and takes the
    /// incoming time and flag values.
    /// </summary>
    public static void AddCostume(CostumeItem costume)
    {
        CostumeItem exCostume = GetCostumeItem(costume.UID);

        if (exCostume == null)
        {
            CostumeItemList.Add(costume);
        }
        else
        {
            exCostume.ExtraTime = costume.ExtraTime;
            exCostume.isTimeOver = costume.isTimeOver;
            exCostume.isUnlimited = costume.isUnlimited; ;
        }
    }
    public static CostumeItem GetCostumeItem(string uid)
    {
        CostumeItem costumeItem = CostumeItemList.Find(item => item.UID == uid);
        return costumeItem;
    }
    public static CostumeItem GetCostumeItemByID(string id)
    {
        CostumeItem costumeItem = CostumeItemList.Find(item => item.Id == id);
        return costumeItem;
    }
    /// <summary>
    /// Rebuilds the costume list from costume_list in the JSON. Costumes missing from the data are
    /// dropped, a known Id reuses its old object with ExtraTime refreshed from prog_time, and an
    /// unknown Id is built from its JSON entry.
    /// </summary>
    public static void UpdateCostumeItems(JSONObject data)
    {
        // The snapshot keeps the old objects findable after the list is cleared, so reused
        // costumes keep their other state.
        CostumeItem[] temp = new CostumeItem[CostumeItemList.Count];
        CostumeItemList.CopyTo(temp);
        CostumeItemList.Clear();

        foreach (JSONObject o in data["costume_list"].list)
        {
            string costumeid = o["id"].str;
            CostumeItem nextCostume = null;

            // Matches by Id rather than UID, so the first old costume with that Id is reused even
            // if its UID differs.
            foreach (CostumeItem exItem in temp)
            {
                if (exItem.Id == costumeid)
                {
                    nextCostume = exItem;
                    break;
                }
            }

            if (nextCostume == null)
                nextCostume = PlayerHeros.JsonToCostume(o);
            else
                nextCostume.ExtraTime = o["prog_time"].n;

            AddCostume(nextCostume);
        }
    }

    public static void ClearCostumeItem()
    {
        CostumeItemList.Clear();
    }

    #region Equip Item & Param
    public static bool isHave(InvenItem item)
    {
        for (int i = 0; i < InvenItemList.Count; i++)
        {
            if (item.UID == InvenItemList[i].UID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// An item whose Class is null counts as a match for any class.
    /// </summary>
    public static bool isHave(string type, string Class)
    {
        for (int i = 0; i < InvenItemList.Count; i++)
        {
            InvenItem item = InvenItemList[i];

            if (item.Type == type)
            {
                if (item.Class == Class || item.Class == null)
                    return true;
            }
        }

        return false;
    }

    public static bool isEquip_AbleClassLevel(ItemBase item, CActor actor = null)
    {
        if (isEquip_AbleClassLevel(item, actor.Status.CLASS, actor.Status.LV))
            return true;
        return false;
    }
    /// <summary>
    /// Level is checked first; both the level and the class must pass.
    /// </summary>
    public static bool isEquip_AbleClassLevel(ItemBase item, string Class, int Lv)
    {
        if (!isEquip_AbleLevel(item, Lv))
            return false;

        return isEquip_AbleClass(item, Class);
    }

    public static bool isEquip_AbleClass(ItemBase item, string Class)
    {
        // Accessory definitions skip the class check and fit every class.
        if (item is AccessoryInfo)
            return true;

        return isEquip_AbleClass(item.Class, Class);
    }

    /// <summary>
    /// Plate, Leather and Cloth go only to their listed hero classes (Defender or DarkWarrior,
    /// Gunner, Magician); every other pair needs the two strings to be equal. Example: Plate for
    /// Gunner falls through to "Plate" == "Gunner" and fails.
    /// </summary>
    public static bool isEquip_AbleClass(string itmclass, string heroClass)
    {
        if (itmclass == "Plate" || itmclass == "Leather" || itmclass == "Cloth")
        {
            if (heroClass == "Defender" || heroClass == "DarkWarrior")
            {
                if (itmclass == "Plate")
                    return true;
            }
            else if (heroClass == "Gunner")
            {
                if (itmclass == "Leather")
                    return true;
            }
            else if (heroClass == "Magician")
            {
                if (itmclass == "Cloth")
                    return true;
            }
        }

        return itmclass == heroClass;
    }
    /// <summary>
    /// With no actor given, the player hero's level is used.
    /// </summary>
    public static bool isEquip_AbleLevel(ItemBase item, CActor actor = null)
    {
        if (actor == null)
            return isEquip_AbleLevel(item, PlayerHeros.Player.Status.LV);
        else
            return isEquip_AbleLevel(item, actor.Status.LV);
    }

    /// <summary>
    /// The required level is inclusive: EquipLv 10 passes at Lv 10 and fails at Lv 9.
    /// </summary>
    public static bool isEquip_AbleLevel(ItemBase item, int Lv)
    {
        return item.EquipLv <= Lv;
    }
    #endregion

    #region Item List
    /// <summary>
    /// Filters by exact Type and equipability, optionally dropping equipped items, and returns null
    /// rather than an empty list when nothing is left.
    /// </summary>
    public static List<InvenItem> GetItemList(string type, string Class, int Lv, bool checkUnEquiped)
    {
        List<InvenItem> ls = new List<InvenItem>();
        for (int i = 0; i < InvenItemList.Count; i++)
        {
            InvenItem item = InvenItemList[i];

            if (item.Type != type)
                continue;

            // Accessories are checked only against the level, so any class gets them.
            if (item is AccessoryItem)
            {
                if (!isEquip_AbleLevel(item.GetStaticInfo(), Lv))
                    continue;
            }
            else
            {
                if (!isEquip_AbleClassLevel(item.GetStaticInfo(), Class, Lv))
                    continue;
            }

            if (checkUnEquiped)
                if (GetEquiper(item) != null)
                    item = null;

            if (item != null)
                ls.Add(item);
        }

        if (ls.Count == 0)
            ls = null;

        return ls;
    }

    /// <summary>
    /// Every owned item of the type that the class can wear, equipped or not, at any level.
    /// </summary>
    public static List<InvenItem> GetSameEquipItems(string type, string Class)
    {
        return InvenItemList.FindAll(item => item.Type == type && isEquip_AbleClass(item.GetStaticInfo(), Class));
    }

    /// <summary>
    /// The first owned item of the type that someone has equipped, or null.
    /// </summary>
    public static InvenItem GetEquipped(string type)
    {
        return InvenItemList.Find(item => item.Type == type && GetEquiper(item) != null);
    }
    #endregion

    #region Sort ltem List
    /// <summary>
    /// Written by Sort just before the list sort and read by SortFunc on every comparison, so the
    /// method stays fixed during one sort.
    /// </summary>
    private static string _sortMethodValue;
    private static bool _sortAccend;
    public static void Sort(string sortMethod, bool bAccend = true)
    {
        _sortMethodValue = sortMethod;
        _sortAccend = bAccend;
        InvenItemList.Sort(SortFunc);
    }

    /// <summary>
    /// Compares the stored method with translated sort labels on each call; any method matching
    /// none of the three labels sorts by grade.
    /// </summary>
    private static int SortFunc(InvenItem a, InvenItem b)
    {
        if (_sortMethodValue == LocalizeManager.Translate("장비순"))
        {
            return SortEquip(a, b);
        }
        else if (_sortMethodValue == LocalizeManager.Translate("재료순"))
        {
            return SortMaterial(a, b);
        }
        else if (_sortMethodValue == LocalizeManager.Translate("획득순"))
        {
            return SortCreatedTime(a, b);
        }
        else
        {
            return SortGrade(a, b);
        }
    }

    /// <summary>
    /// Larger CreatedTime sorts first, so the newest items lead the list.
    /// </summary>
    private static int SortCreatedTime(InvenItem a, InvenItem b)
    {
        if (a.CreatedTime == b.CreatedTime)
        {
            return 0;
        }

        if (a.CreatedTime < b.CreatedTime)
            return 1;
        else
            return -1;
    }

    /// <summary>
    /// Ascending by the static definition's JsonIndex, used as the final tie-break within a kind
    /// and grade.
    /// </summary>
    private static int SortIndex(InvenItem a, InvenItem b)
    {
        return a.GetStaticInfo().JsonIndex.CompareTo(b.GetStaticInfo().JsonIndex);
    }

    /// <summary>
    /// Ranks kinds as weapon 0, armour 1, accessory 2 and material 3; other item kinds keep 0 and
    /// sort alongside weapons.
    /// </summary>
    private static int SortEquip(InvenItem a, InvenItem b)
    {
        int aIndex = 0;
        int bIndex = 0;
        if (a is WeaponItem)
            aIndex = 0;
        if (a is ArmorItem)
            aIndex = 1;
        if (a is AccessoryItem)
            aIndex = 2;
        if (a is MaterialItem)
            aIndex = 3;

        if (b is WeaponItem)
            bIndex = 0;
        if (b is ArmorItem)
            bIndex = 1;
        if (b is AccessoryItem)
            bIndex = 2;
        if (b is MaterialItem)
            bIndex = 3;

        // 1. 장비순 무기>방어구>악세사리 > 재료
        // 2. 그리고 장비순 각각의 아래에서 등급순 비교
        // 3. 같은 장비순의 아래에서, 같은 등급이면 아이템 idx순으로 정렬

        if (aIndex == bIndex)
        {
            // 같은 장비순이니까 아래에서 등급순으로 정렬
            if (a.Grade == b.Grade)
                return SortIndex(a, b);
            else
                return SortGrade(a, b);
        }

        // Different kinds are ordered by rank alone, the lower rank first, before grade is
        // compared.
        if (aIndex > bIndex)
            return 1;
        else
            return -1;
    }

    /// <summary>
    /// Leader skills, costumes and plain items keep index 0 and come ahead of the four ranked kinds
    /// at 3 to 6.
    /// </summary>
    private static int SortSkill(InvenItem a, InvenItem b)
    {
        int aIndex = 0;
        int bIndex = 0;
        if (a is WeaponItem)
            aIndex = 3;
        if (a is ArmorItem)
            aIndex = 4;
        if (a is AccessoryItem)
            aIndex = 5;
        if (a is MaterialItem)
            aIndex = 6;

        if (b is WeaponItem)
            bIndex = 3;
        if (b is ArmorItem)
            bIndex = 4;
        if (b is AccessoryItem)
            bIndex = 5;
        if (b is MaterialItem)
            bIndex = 6;

        if (aIndex == bIndex)
        {
            // 같은 장비순이니까 아래에서 등급순으로 정렬
            if (a.Grade == b.Grade)
                return SortIndex(a, b);
            else
                return SortGrade(a, b);
        }

        if (aIndex > bIndex)
            return 1;
        else
            return -1;
    }

    /// <summary>
    /// Same scheme as SortEquip with materials ranked 0; other item kinds also stay at 0 and sort
    /// with materials.
    /// </summary>
    private static int SortMaterial(InvenItem a, InvenItem b)
    {
        int aIndex = 0;
        int bIndex = 0;
        if (a is MaterialItem)
            aIndex = 0;
        if (a is WeaponItem)
            aIndex = 1;
        if (a is ArmorItem)
            aIndex = 2;
        if (a is AccessoryItem)
            aIndex = 3;

        if (b is MaterialItem)
            bIndex = 0;
        if (b is WeaponItem)
            bIndex = 1;
        if (b is ArmorItem)
            bIndex = 2;
        if (b is AccessoryItem)
            bIndex = 3;

        // 1. 재료순 재료 > 무기>방어구>악세사리
        // 2. 그리고 재료순 각각의 아래에서 등급순 비교
        // 3. 같은 재료순의 아래에서, 같은 등급이면 아이템 idx순으로 정렬

        if (aIndex == bIndex)
        {
            // 같은 장비순이니까 아래에서 등급순으로 정렬
            if (a.Grade == b.Grade)
                return SortIndex(a, b);
            else
                return SortGrade(a, b);
        }

        if (aIndex > bIndex)
            return 1;
        else
            return -1;
    }

    /// <summary>
    /// Unique sorts first, then Rare, Magic and Normal. A grade outside these four ranks as Normal.
    /// Example: a Rare (2) against a Magic (1) gives 1.CompareTo(2) = -1, so the Rare comes first.
    /// </summary>
    private static int SortGrade(InvenItem a, InvenItem b)
    {
        int aGradeIndex = 0;
        int bGradeIndex = 0;
        if (a.Grade == "Normal")
            aGradeIndex = 0;
        else if (a.Grade == "Magic")
            aGradeIndex = 1;
        else if (a.Grade == "Rare")
            aGradeIndex = 2;
        else if (a.Grade == "Unique")
            aGradeIndex = 3;

        if (b.Grade == "Normal")
            bGradeIndex = 0;
        else if (b.Grade == "Magic")
            bGradeIndex = 1;
        else if (b.Grade == "Rare")
            bGradeIndex = 2;
        else if (b.Grade == "Unique")
            bGradeIndex = 3;
        if (aGradeIndex == bGradeIndex)
        {
            return 0;

        }

        return bGradeIndex.CompareTo(aGradeIndex);
    }

    /// <summary>
    /// Static item definitions get the same order, with the highest grade first and unknown grades
    /// treated as Normal.
    /// </summary>
    public static int SortGrade(ItemBase a, ItemBase b)
    {
        int aGradeIndex = 0;
        int bGradeIndex = 0;
        if (a.Grade == "Normal")
            aGradeIndex = 0;
        else if (a.Grade == "Magic")
            aGradeIndex = 1;
        else if (a.Grade == "Rare")
            aGradeIndex = 2;
        else if (a.Grade == "Unique")
            aGradeIndex = 3;

        if (b.Grade == "Normal")
            bGradeIndex = 0;
        else if (b.Grade == "Magic")
            bGradeIndex = 1;
        else if (b.Grade == "Rare")
            bGradeIndex = 2;
        else if (b.Grade == "Unique")
            bGradeIndex = 3;

        return bGradeIndex.CompareTo(aGradeIndex);
    }
    #endregion
}
