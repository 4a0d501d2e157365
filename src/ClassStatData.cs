using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Base stat rows (StatInfo) by stat id, e.g. a hero class "Attack_1" or a monster's Stat.
/// </summary>
public class ClassStatData : GameData
{
	public static List<StatInfo> ClassStatInfoList = new List<StatInfo>();
	static Dictionary<string, StatInfo> InfoContents = new Dictionary<string, StatInfo>();

	/// <summary>
	/// An unknown or empty id logs and returns null.
	/// </summary>
	public static StatInfo GetData(string id)
	{
		StatInfo info = null;
		if (string.IsNullOrEmpty(id) || !InfoContents.TryGetValue(id, out info)) TELSAVAN.LogError("StatInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		ClassStatInfoList.Clear();
		json.FillObject<ClassStatData>();
		for (int i = 0; i < ClassStatInfoList.Count; i++)
			InfoContents.Add(ClassStatInfoList[i].Id, ClassStatInfoList[i]);
		TELSAVAN.Log("[ ClassStatData ] Loaded!");
	}
}
