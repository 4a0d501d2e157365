using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Type holds the slot name (Earring, Necklace, Bracelet, Ring). Lock marks an accessory whose
/// core is held back while that slot is already filled.
/// </summary>
public class AccessoryInfo : ItemBase
{
	public bool Lock;
}

/// <summary>
/// Accessory rows indexed by Id after Load. A duplicate Id throws.
/// </summary>
public class AccessoryData : GameData
{
	public static List<AccessoryInfo> AccessoryInfoList = new List<AccessoryInfo>();
	static Dictionary<string, AccessoryInfo> InfoContents = new Dictionary<string, AccessoryInfo>();

	/// <summary>
	/// A null or empty id returns null quietly; an unknown id logs and returns null.
	/// </summary>
	public static AccessoryInfo GetData(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		AccessoryInfo info = null;
		if (!InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("AccessoryInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		AccessoryInfoList.Clear();
		json.FillObject<AccessoryData>();
		for (int i = 0; i < AccessoryInfoList.Count; i++)
		{
			AccessoryInfoList[i].JsonIndex = i;
			InfoContents.Add(AccessoryInfoList[i].Id, AccessoryInfoList[i]);
		}
		TELSAVAN.Log("[ AccessoryData ] Loaded!");
	}
}
