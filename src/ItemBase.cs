/*
 * Base record for item data, plus static helpers that map an item's category and type strings to
 * the matching data table and back. The two GetStaticInfo overloads route a type string to the
 * armor, weapon, skill, material, accessory or costume table and log an error when nothing is
 * found. GetType turns a loaded item back into a type string that the two-argument GetStaticInfo
 * accepts.
 */
using UnityEngine;

public class ItemBase {
    public int JsonIndex;

    // Static(Json) information
    public string _id;
    public string Id;
    public string Name;
    public string Class;
    public string Type;
    public string Grade;
    public int EquipLv;
    public int SellPrice;
    public bool Trade;
    public string Icon;
    public string Desc;
    public int CollectExp;

    //! 아이템 카테고리 별 static 데이터 찾아서 리턴
    public static ItemBase GetStaticInfo(ItemCategory Category, string Type, string Id)
    {
        ItemBase kInfo = null;
        // Equipment and Skill share one inner switch, so the Type string alone picks the table
        // there; for example Category Skill with Type "Weapon" still reads WeaponData.
        switch (Category)
        {
            case ItemCategory.Equipment:
            case ItemCategory.Skill:
                switch (Type)
                {
                    case "Armor":
                        kInfo = ArmorData.GetData(Id);
                        break;
                    case "Weapon":
                        kInfo = WeaponData.GetData(Id);
                        break;
                    case "Active":
                        kInfo = ActiveSkillData.GetData(Id);
                        break;
                    case "Passive":
                        kInfo = PassiveSkillData.GetData(Id);
                        break;
                    case "Leader":
                        kInfo = LeaderSkillData.GetData(Id);
                        break;
                }
                break;
            // Accessory and Material ignore Type and go straight to their table.
            case ItemCategory.Accessory:
                kInfo = AccessoryData.GetData(Id);
                break;
            case ItemCategory.Material:
                kInfo = MaterialData.GetData(Id);
                break;
            // Decoration handles only Type "Costume"; any other type, or a category not listed,
            // leaves kInfo null and reaches the error log.
            case ItemCategory.Decoration:
                switch (Type)
                {
                    case "Costume":
                        kInfo = CostumeData.GetData(Id);
                        break;
                }
                break;
        }

        if(kInfo == null)
        {
            TELSAVAN.LogError("GetStaticInfo error can`t find.. = " + Id);
        }

        return kInfo;
    }

    public static ItemBase GetStaticInfo(string Type, string Id)
    {
        ItemBase kInfo = null;
        // Dispatches on Type alone. All material subtypes from Evolve through Material read
        // MaterialData, and the four accessory slot names plus "Accessory" read AccessoryData. An
        // unlisted Type leaves kInfo null and logs.
        switch (Type)
        {
            case "Armor":
                kInfo = ArmorData.GetData(Id);
                break;
            case "Weapon":
                kInfo = WeaponData.GetData(Id);
                break;
            case "Active":
                kInfo = ActiveSkillData.GetData(Id);
                break;
            case "Passive":
                kInfo = PassiveSkillData.GetData(Id);
                break;
            case "Leader":
                kInfo = LeaderSkillData.GetData(Id);
                break;
            case "Evolve":
            case "Reinforce":
            case "Grow":
            case "Seed":
            case "Special":
            case "Ticket":
            case "Etc":
            case "Core":
            case "LeaderSkillCore":
            case "MonsterCore":
            case "ArmorCore":
            case "WeaponCore":
            case "AccessoryCore":
            case "Material":
                kInfo = MaterialData.GetData(Id);
                break;
			case "Earring":
			case "Necklace":
			case "Bracelet":
			case "Ring":
			case "Accessory":
                kInfo = AccessoryData.GetData(Id);
				break;
            case "Costume":
                kInfo = CostumeData.GetData(Id);
                break;
        }

        if (kInfo == null)
        {
            TELSAVAN.LogError("GetStaticInfo error can`t find..22 = "+ Type + " : " + Id);
        }

        return kInfo;
    }

    /// <summary>
    /// Checks the runtime class in a fixed order and returns the first match. Each string it can
    /// return, such as "Leader" or "Material", is a case in GetStaticInfo(string, string), so the
    /// result can be passed back there with the item's Id. A null item or an unmatched class gives
    /// string.Empty.
    /// </summary>
    public static string GetType(ItemBase itmInfo, bool detailAccType = false)
    {
        string result = string.Empty;

        if (itmInfo is WeaponInfo)
        {
            result = "Weapon";
        }
        else if (itmInfo is ArmorInfo)
        {
            result = "Armor";
        }
        else if (itmInfo is AccessoryInfo)
        {
            // With detailAccType the accessory's own Type string is returned; if that is a slot
            // name such as "Ring", GetStaticInfo(string, string) still routes it to AccessoryData.
            if(detailAccType)
            {
                result = itmInfo.Type;
            }
            else
            {
                result = "Accessory";
            }

        }
        else if (itmInfo is LeaderSkillInfo)
        {
            result = "Leader";
        }
        else if (itmInfo is PassiveSkillInfo)
        {
            result = "Passive";
        }
        else if (itmInfo is ActiveSkillInfo)
        {
            result = "Active";
        }
        else if (itmInfo is CostumeInfo)
        {
            result = "Costume";
        }
        else if (itmInfo is MaterialInfo)
        {
            result = "Material";

        }

        return result;
    }
}
