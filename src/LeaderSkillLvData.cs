/*
 * Holds per-skill growth rows for leader skills, each with a growth type, a value and two
 * description strings. PrepareData registers every row under its SkillId and a fixed level of 1.
 * GetData resets the requested level to 1 before looking up, so each skill has a single row
 * whatever level is asked. Load(string) returns on empty input; otherwise it clears the tables,
 * deserializes and rebuilds the index.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class LeaderSkillLvInfo
{
	public string SkillId;
	public string Grow_Type;
	public int Grow_Value;
	public string Desc;
	public string Desc2;

	public LeaderSkillLvInfo()
	{}
}

public class LeaderSkillLvData : GameData
{

	public static string dataPath = Application.streamingAssetsPath + "/LeaderSkillLvData.txt";
	static DoubleKeyDictionary <string, int, LeaderSkillLvInfo> InfoContents = new DoubleKeyDictionary<string, int, LeaderSkillLvInfo>();

	public static List<LeaderSkillLvInfo> LeaderSkillLvInfoList = new List<LeaderSkillLvInfo>();

	public LeaderSkillLvData()
	{}

	public static void AddData (LeaderSkillLvInfo info)
	{
		LeaderSkillLvInfoList.Add (info);
	}
	
	public static LeaderSkillLvInfo GetData (string id, int lv)
	{

		// Overriding lv keeps the lookup in step with PrepareData, which stores every row at level
		// 1. GetData("x", 5) reads ("x", 1), and the not-found log prints 1.
		lv = 1;
		LeaderSkillLvInfo info = null;
		if (InfoContents.ContainsKey(id, lv)) 
		{
			info = InfoContents[id, lv];
			if(info == null)
			{
				TELSAVAN.Log ("LeaderSkillLvInfo not found!  = " + id);
			}
		}
		else
		{
			TELSAVAN.Log ("LeaderSkillLvInfo not found!  = " + id + " | " + lv);
		}
		return info;

	}
	
	public static void PrepareData ()
	{
		for (int i = 0; i < LeaderSkillLvInfoList.Count; i++) {
			// Level key is fixed at 1 for every row, matching the override in GetData.
			InfoContents.Add (LeaderSkillLvInfoList [i].SkillId, 1, LeaderSkillLvInfoList [i]);
		}
	}
	
	public static void Save ()
	{
		LeaderSkillLvData skillinfo = new LeaderSkillLvData ();
		string json = JSONSerializer.Serialize<LeaderSkillLvData> (skillinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}
	
	public static void Load (string json)
	{
		if (json.IsNullOrEmpty ()) {
			return;
		}
		InfoContents.Clear ();
		LeaderSkillLvInfoList.Clear ();
		LeaderSkillLvData skillinfo = JSONSerializer.Deserialize<LeaderSkillLvData> (json);
		PrepareData ();
		TELSAVAN.Log ("[ LeaderSkillData ] Loaded!");
	}

}
