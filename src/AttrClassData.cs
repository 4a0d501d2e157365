using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Affinity of an attacking attribute against a defending one: Type is "Forward", "Reverse" or
/// "Same", Value the synastry factor.
/// </summary>
public class AttrClassInfo
{
	public string Attacker;
	public string Defender;
	public string Type;
	public float Value;
}

public class AttrClassData : GameData
{
	public static List<AttrClassInfo> AttrClassInfoList = new List<AttrClassInfo>();

	/// <summary>
	/// The first row for this attacker/defender pair, or null.
	/// </summary>
	public static AttrClassInfo GetData(string attacker, string defender)
	{
		AttrClassInfo info = AttrClassInfoList.Find(a => a.Attacker == attacker && a.Defender == defender);
		if (info == null) TELSAVAN.Log("AttrClassInfo not found!  = " + attacker + " - " + defender);
		return info;
	}

	public static void Load(JsonData json)
	{
		AttrClassInfoList.Clear();
		json.FillObject<AttrClassData>();
		TELSAVAN.Log("[ AttrClassData ] Loaded!");
	}
}
