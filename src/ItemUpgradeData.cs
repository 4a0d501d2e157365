/*
 * Keeps upgrade rows keyed by an item type string and a target level, and each row carries its own
 * list of _Material entries indexed by Id. Load clears both static tables and fills them through
 * FillObject. PrepareData then walks the list: each row indexes its materials and is registered
 * under (Type, Level). Lookups by item go through GetData(InvenItem), which maps the item's class
 * to a type string and asks for the row one level above the item's current level. Save writes a
 * serialized new ItemUpgradeData to the streaming-assets path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;
using SimpleJson;

public class ItemUpgradeInfo
{
	public string Type;
	public int Level;
	public int Rate;
	public int Price;

	/// <summary>
	/// Lookup table built from MaterialList by PrepareData. It stays empty until then, so
	/// GetMaterial returns null for every id before that call.
	/// </summary>
	private Dictionary<string, _Material> InfoContents = new Dictionary<string, _Material>();
	public List<_Material> MaterialList = new List<_Material> ();

	public ItemUpgradeInfo ()
	{
	}

	public _Material GetMaterial(string id)
	{
		_Material info = null;
		InfoContents.TryGetValue(id, out info);
		if (info == null) 
		{
			TELSAVAN.Log ("EvolveMaterial not found!  = " + id);
		}
		return info;
	}


	/// <summary>
	/// Uses Dictionary.Add, so a repeated material Id throws ArgumentException. Calling this twice
	/// on the same row also throws.
	/// </summary>
	public void PrepareData ()
	{
		for (int i = 0; i < MaterialList.Count; i++) 
		{
			InfoContents.Add (MaterialList[i].Id, MaterialList[i]);
		}
	}
}


public class ItemUpgradeData : GameData
{
   

	public static string dataPath = Application.streamingAssetsPath + "/ItemUpgradeData.txt";
    static DoubleKeyDictionary<string, int, ItemUpgradeInfo> InfoContents = new DoubleKeyDictionary<string, int, ItemUpgradeInfo>();

	public static List<ItemUpgradeInfo> ItemUpgradeInfoList = new List<ItemUpgradeInfo> ();

	public ItemUpgradeData ()
	{
	}

	public static void AddData (ItemUpgradeInfo info)
	{
		ItemUpgradeInfoList.Add (info);
	}

	public static ItemUpgradeInfo GetData (string type, int level)
	{
		ItemUpgradeInfo info = null;
		if (InfoContents.ContainsKey(type, level))
		{
			info = InfoContents[type, level];
		}
		else
		{
			TELSAVAN.Log ("itemUpgradeInfo not found!  = " + type + " | " + level);
		
		}
		return info;

	}

	/// <summary>
	/// Example: a WeaponItem at ItemLv 3 reads the ("Weapon", 4) row, which is the row for the next
	/// level. Items of any other class get null without a log line.
	/// </summary>
	public static ItemUpgradeInfo GetData (InvenItem itm)
	{
		if(itm is WeaponItem)
			return ItemUpgradeData.GetData ("Weapon", (itm as WeaponItem).ItemLv + 1);
		else if(itm is ArmorItem)
			return ItemUpgradeData.GetData ("Armor", (itm as ArmorItem).ItemLv + 1);
		else if(itm is AccessoryItem)
			return ItemUpgradeData.GetData ("Accessory", (itm as AccessoryItem).ItemLv + 1);
		else
			return null;
	}

	public static void PrepareData ()
	{
		for (int i = 0; i < ItemUpgradeInfoList.Count; i++) 
		{
			ItemUpgradeInfoList[i].PrepareData();
			InfoContents.Add (ItemUpgradeInfoList[i].Type, ItemUpgradeInfoList[i].Level, ItemUpgradeInfoList [i]);
		}
	}
		
	public static void Save ()
	{
		ItemUpgradeData upgradeinfo = new ItemUpgradeData ();
		string json = JSONSerializer.Serialize<ItemUpgradeData> (upgradeinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}

	public static void Load (JsonData json)
	{
		// Both tables are emptied before refilling, so a reload starts from nothing.
		InfoContents.Clear ();
		ItemUpgradeInfoList.Clear ();
		json.FillObject<ItemUpgradeData>();
		PrepareData ();
		TELSAVAN.Log ("[ ItemUpgradeInfoList ] Loaded!");
	}
}
