using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Level growth of one active skill. Damage is the lv 1 value and Damage_Rate the lv 70 value;
/// Use_Range is how many targets share it (Count_Check divides by the real target count instead).
/// </summary>
public class ActiveSkillLvInfo
{
	public string SkillId;
	public string Attack_Type;
	public int Damage;
	public int Damage_Rate;
	public int Use_Range;
	public bool Count_Check;
	public int Stun_Turn;
	public float Rate_Value;
	public string Desc;
	public string Desc2;
}

/// <summary>
/// One row per skill, indexed by SkillId after Load. A duplicate SkillId throws.
/// </summary>
public class ActiveSkillLvData : GameData
{
	public static List<ActiveSkillLvInfo> ActiveSkillLvInfoList = new List<ActiveSkillLvInfo>();
	static Dictionary<string, ActiveSkillLvInfo> InfoContents = new Dictionary<string, ActiveSkillLvInfo>();

	public static ActiveSkillLvInfo GetData(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		ActiveSkillLvInfo info = null;
		if (!InfoContents.TryGetValue(id, out info)) TELSAVAN.Log("ActiveSkillLvInfo not found!  = " + id);
		return info;
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		ActiveSkillLvInfoList.Clear();
		json.FillObject<ActiveSkillLvData>();
		for (int i = 0; i < ActiveSkillLvInfoList.Count; i++)
			InfoContents.Add(ActiveSkillLvInfoList[i].SkillId, ActiveSkillLvInfoList[i]);
		TELSAVAN.Log("[ ActiveSkillLvData ] Loaded!");
	}
}
