using System.Collections.Generic;
using fastJSON;

public class ArmorInfo : ItemBase
{
	public string Model;
}

/// <summary>
/// Armor rows indexed by Id after Load. A duplicate Id throws.
/// </summary>
public class ArmorData : GameData
{
	public static List<ArmorInfo> ArmorInfoList = new List<ArmorInfo>();
	static Dictionary<string, ArmorInfo> InfoContents = new Dictionary<string, ArmorInfo>();

	/// <summary>
	/// A null or empty id returns null quietly; an unknown id logs and returns null.
	/// </summary>
	public static ArmorInfo GetData(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		ArmorInfo info = null;
		if (!InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("ArmorInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		ArmorInfoList.Clear();
		json.FillObject<ArmorData>();
		for (int i = 0; i < ArmorInfoList.Count; i++)
		{
			ArmorInfoList[i].JsonIndex = i;
			InfoContents.Add(ArmorInfoList[i].Id, ArmorInfoList[i]);
		}
		TELSAVAN.Log("[ ArmorData ] Loaded!");
	}
}
