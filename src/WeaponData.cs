using System.Collections.Generic;
using fastJSON;

public class WeaponInfo : ItemBase
{
	public string WeaponType;
	public string AnimType;
	public string AttackID;
	public string LHandPrefab;
	public string RHandPrefab;
	public int AttackMin;
	public int DefenceMin;
	public float CriMin;
}

/// <summary>
/// Weapon rows indexed by Id after Load. A duplicate Id throws.
/// </summary>
public class WeaponData : GameData
{
	public static List<WeaponInfo> WeaponInfoList = new List<WeaponInfo>();
	static Dictionary<string, WeaponInfo> InfoContents = new Dictionary<string, WeaponInfo>();

	/// <summary>
	/// A null or empty id returns null quietly; an unknown id logs and returns null.
	/// </summary>
	public static WeaponInfo GetData(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		WeaponInfo info = null;
		if (!InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("WeaponInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		WeaponInfoList.Clear();
		json.FillObject<WeaponData>();
		for (int i = 0; i < WeaponInfoList.Count; i++)
		{
			WeaponInfoList[i].JsonIndex = i;
			InfoContents.Add(WeaponInfoList[i].Id, WeaponInfoList[i]);
		}
		TELSAVAN.Log("[ WeaponData ] Loaded!");
	}
}
