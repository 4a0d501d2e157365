using System.Collections.Generic;
using fastJSON;

/// <summary>
/// A monster shown and fought in a stage.
/// </summary>
public class E_Monster
{
	public string Id;
	public int Level;
	public int Grade;
}

/// <summary>
/// One difficulty of a stage: star count, stamina cost, monsters (the first is the boss) and the
/// ids of what can drop, by kind.
/// </summary>
public class GradeInfo
{
	public int Id;
	public int Difficulty;
	public int Energy;
	public List<E_Monster> Monsters = new List<E_Monster>();
	public List<string> Weapon = new List<string>();
	public List<string> Armor = new List<string>();
	public List<string> Accessory = new List<string>();
	public List<string> Material = new List<string>();
	public List<string> MonsterCore = new List<string>();
	public List<string> UniqueCore = new List<string>();
}

/// <summary>
/// One stage (sub field) of a world map group. GradeData[grade - 1] is the data of grade 1
/// (normal), 2 (hero), ...
/// </summary>
public class DungeonInfo
{
	public int Id;
	public string Name;
	public string Tag;
	public string Bgm;
	public string Img;
	public string SceneName;
	public bool Herb;
	public bool Ore;
	public List<GradeInfo> GradeData = new List<GradeInfo>();
}

/// <summary>
/// A world map group (chapter); SubFields[n - 1] is stage n.
/// </summary>
public class WorldMapInfo
{
	public int Group;
	public string Name;
	public int PatchNum;
	public List<DungeonInfo> SubFields = new List<DungeonInfo>();

	/// <summary>
	/// Stage number sub (1-based), or null when out of range.
	/// </summary>
	public DungeonInfo GetField(int sub)
	{
		return (sub >= 1 && sub <= SubFields.Count) ? SubFields[sub - 1] : null;
	}
}

/// <summary>
/// World map groups. A stage is named "group_sub_grade", e.g. "1_3_2" is stage 3 of group 1 on
/// grade 2.
/// </summary>
public class WorldMapData : GameData
{
	public static List<WorldMapInfo> WorldMapInfoList = new List<WorldMapInfo>();

	/// <summary>
	/// The group with this number, or null (logged).
	/// </summary>
	public static WorldMapInfo GetData(int group)
	{
		WorldMapInfo info = WorldMapInfoList.Find(w => w.Group == group);
		if (info == null) TELSAVAN.Log("WorldMapInfo not found!  = " + group);
		return info;
	}

	public static void Load(JsonData json)
	{
		WorldMapInfoList.Clear();
		json.FillObject<WorldMapData>();
		TELSAVAN.Log("[ WorldMapData ] Loaded!");
	}

	public static DungeonInfo GetDungeonInfo(int group, int sub)
	{
		WorldMapInfo info = GetData(group);
		return info == null ? null : info.GetField(sub);
	}

	public static DungeonInfo GetDungeonInfo(string stage)
	{
		int[] n = UI_Utill.getStageNums(stage);
		return GetDungeonInfo(n[0], n[1]);
	}

	/// <summary>
	/// The grade data of a stage, or null when the stage or grade is not in the table.
	/// </summary>
	public static GradeInfo GetGradeInfo(int group, int sub, int grade)
	{
		DungeonInfo d = GetDungeonInfo(group, sub);
		return (d == null || grade < 1 || grade > d.GradeData.Count) ? null : d.GradeData[grade - 1];
	}

	public static GradeInfo GetGradeInfo(string stage)
	{
		int[] n = UI_Utill.getStageNums(stage);
		return GetGradeInfo(n[0], n[1], n[2]);
	}

	/// <summary>
	/// Every stage ("group_sub_grade") where the thing of this kind and id can be got. The kind is
	/// "Monster", "Weapon", "Armor", "Accessory" (or an accessory slot name); anything else is a
	/// material, looked up among materials and cores.
	/// </summary>
	public static List<string> GetContains(string type, string id)
	{
		List<string> stages = new List<string>();
		foreach (WorldMapInfo w in WorldMapInfoList)
			for (int s = 0; s < w.SubFields.Count; s++)
				for (int g = 0; g < w.SubFields[s].GradeData.Count; g++)
				{
					GradeInfo gi = w.SubFields[s].GradeData[g];
					bool has;
					if (type == "Monster") has = gi.Monsters.Exists(m => m.Id == id);
					else if (type == "Weapon") has = gi.Weapon.Contains(id);
					else if (type == "Armor") has = gi.Armor.Contains(id);
					else if (AccessoryItem.isAccessoryType(type)) has = gi.Accessory.Contains(id);
					else has = gi.Material.Contains(id) || gi.MonsterCore.Contains(id) || gi.UniqueCore.Contains(id);
					if (has) stages.Add(w.Group + "_" + (s + 1) + "_" + (g + 1));
				}
		return stages;
	}

	public static List<string> GetContains(ItemBase item)
	{
		return item == null ? new List<string>() : GetContains(ItemBase.GetType(item), item.Id);
	}
}
