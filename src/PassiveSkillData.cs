/*
 * Holds passive skill rows and an Id index. Each row has an opening level, a turn count, an icon
 * and an effect list. Load clears both tables, fills the list and runs PrepareData, which records
 * each row's list position in JsonIndex and indexes it by Id. GetData returns null on a null or
 * empty id without logging, and logs ids it cannot find.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;
using SimpleJson;
public class PassiveEffectInfo {
	public string Event_Type;
	public int Event_Turn;
	public int Event_Value;
    public string TargetType;
    public string Effect_Type;
    public int Effect_Value;
    public float GrowValue;

    public SkillItem pSkill;
}

public class PassiveSkillInfo : ItemBase
{
	public int OpenLevel;
    public int Turn;
	public string Skill_Icon;
    public List<PassiveEffectInfo> PassiveEffectList;
}

public class PassiveSkillData : GameData {

	public static string dataPath = Application.streamingAssetsPath + "/PassiveSkillData.txt";
	static Dictionary<string, PassiveSkillInfo> InfoContents = new Dictionary<string, PassiveSkillInfo>();

	public static List<PassiveSkillInfo> PassiveSkillInfoList = new List<PassiveSkillInfo> ();

	public PassiveSkillData ()
	{
	}
	
	public static void AddData (PassiveSkillInfo info)
	{
		PassiveSkillInfoList.Add (info);
	}
	
	public static PassiveSkillInfo GetData (string id)
	{
		if (string.IsNullOrEmpty (id)) 
        {
			return null;
		}
		PassiveSkillInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.Log ("PassiveSkillInfo not found!  = " + id);
		}
		return info;
		
	}
	
	public static void PrepareData ()
	{
		for (int i = 0; i < PassiveSkillInfoList.Count; i++) 
		{
			// JsonIndex mirrors the row's position in PassiveSkillInfoList after this load. A
			// repeated Id makes Dictionary.Add throw.
			PassiveSkillInfoList [i].JsonIndex = i;
			InfoContents.Add (PassiveSkillInfoList[i].Id, PassiveSkillInfoList [i]);
		}
	}
		
	public static void Save ()
	{
		PassiveSkillData skillinfo = new PassiveSkillData ();
		string json = JSONSerializer.Serialize<PassiveSkillData> (skillinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}

	public static void Load (JsonData json)
	{
		// Clearing the index first lets Load run again without Add meeting keys from the previous
		// load.
		InfoContents.Clear ();
		PassiveSkillInfoList.Clear ();
		json.FillObject<PassiveSkillData>();
		PrepareData ();
		TELSAVAN.Log ("[ PassiveSkillData ] Loaded!");
	}

}
