/*
 * Holds growth rows for passive skills, keyed by SkillId and level. PrepareData stores every row
 * at level 1, and GetData sets the requested level to 1 before the lookup. So any level asked for
 * returns the skill's single row. Load clears the tables, fills the list and rebuilds the index.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class PassiveSkillLvInfo
{
	public string SkillId;
	public string Grow_Type;
	public float GrowValue;
	public string Desc;
	public string Desc2;
}

public class PassiveSkillLvData : GameData {

	public static string dataPath = Application.streamingAssetsPath + "/PassiveSkillLvData.txt";
	static DoubleKeyDictionary <string, int, PassiveSkillLvInfo> InfoContents = new DoubleKeyDictionary<string, int, PassiveSkillLvInfo>();

	public static List<PassiveSkillLvInfo> PassiveSkillLvInfoList = new List<PassiveSkillLvInfo> ();

	public PassiveSkillLvData ()
	{
	}
	
	public static void AddData (PassiveSkillLvInfo info)
	{
		PassiveSkillLvInfoList.Add (info);
	}
	
	public static PassiveSkillLvInfo GetData (string id, int lv)
	{

		// Forcing lv to 1 matches the key PrepareData uses. GetData("x", 7) reads ("x", 1), and
		// any not-found log shows level 1.
		lv = 1;
		PassiveSkillLvInfo info = null;
		if (InfoContents.ContainsKey(id, lv))
		{
			info = InfoContents[id, lv];
			// Reached only when the key exists but the stored value itself is null.
			if(info == null)
			{
				TELSAVAN.Log ("PassiveSkillLvInfo not found!  = " + id);
			}
		}
		else
		{
			TELSAVAN.Log ("PassiveSkillLvInfo not found!  = " + id + " | " + lv);
		}
		return info;

	}
	
	public static void PrepareData ()
	{
		for (int i = 0; i < PassiveSkillLvInfoList.Count; i++) {
			// Every row gets level key 1, so two rows with the same SkillId share one key.
			InfoContents.Add (PassiveSkillLvInfoList [i].SkillId, 1, PassiveSkillLvInfoList [i]);
		}
	}
	
	public static void Save ()
	{
		PassiveSkillLvData skillinfo = new PassiveSkillLvData ();
		string json = JSONSerializer.Serialize<PassiveSkillLvData> (skillinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}
	
	public static void Load (JsonData json)
	{
		InfoContents.Clear ();
		PassiveSkillLvInfoList.Clear ();
		json.FillObject<PassiveSkillLvData>();
		PrepareData ();
		TELSAVAN.Log ("[ PassiveSkillLvData ] Loaded!");
	}

}
