/*
 * Holds leader skill rows and their effects, with each effect's value growing by skill level. Load
 * clears the list and the Id index, then fills the list. PrepareData records each row's list
 * position in JsonIndex and indexes it by Id for GetData. DescStr formats a skill's description
 * with the level-scaled values of its first one or two effects.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class LeaderEffectInfo {
	public string Target_Type;
	public string Target_Value;
	public string Effect_Type;
	public int Effect_Value;

	public LeaderEffectInfo()
	{}

    /// <summary>
    /// Grows the stored value by 5 per level above 1. For example, Effect_Value 20 at lv 3 gives 20
    /// + 2 * 5 = 30, and lv 1 gives the base 20. A zero base stays 0 at every level.
    /// </summary>
    public int GetEffect_Value(int lv)
    {
        if (Effect_Value == 0) return 0;
        return Effect_Value + ((lv - 1) * 5);
    }
}

public class LeaderSkillInfo : ItemBase
{
	public int Turn;
	public string Attr;
	public List<LeaderEffectInfo> LeaderEffectList;
	public string Skill_Icon;

    /// <summary>
    /// -1 marks an absent effect. With one effect Desc gets one argument, otherwise two. Example:
    /// Desc "{0}% up" with one effect of 10 at lv 2 gives "15% up".
    /// </summary>
    public string DescStr(int lv)
    {
        int fVal = -1;
        int sVal = -1;

        if (LeaderEffectList.Count > 0)
            fVal = LeaderEffectList[0].GetEffect_Value(lv);
        if (LeaderEffectList.Count > 1)
            sVal = LeaderEffectList[1].GetEffect_Value(lv);

        if (sVal == -1)
            return string.Format(Desc, fVal);
        else
            return string.Format(Desc, fVal, sVal);
    }
}

public class LeaderSkillData : GameData {

	public static string dataPath = Application.streamingAssetsPath + "/LeaderSkillData.txt";
	static Dictionary<string, LeaderSkillInfo> InfoContents = new Dictionary<string, LeaderSkillInfo>();

	public static List<LeaderSkillInfo> LeaderSkillInfoList = new List<LeaderSkillInfo> ();

	public LeaderSkillData()
	{}
	
	public static void AddData (LeaderSkillInfo info)
	{
		LeaderSkillInfoList.Add (info);
	}
	
	/// <summary>
	/// Null or empty ids return null before the lookup and without a log line. Unknown ids are
	/// logged and also return null.
	/// </summary>
	public static LeaderSkillInfo GetData (string id)
	{
		if (string.IsNullOrEmpty (id)) 
		{
			return null;
		}
		LeaderSkillInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.Log ("LeaderSkillInfo not found!  = " + id);
		}
		return info;
		
	}
	
	/// <summary>
	/// JsonIndex keeps each row's position in the loaded list. Dictionary.Add throws on a repeated
	/// Id.
	/// </summary>
	public static void PrepareData ()
	{
		for (int i = 0; i < LeaderSkillInfoList.Count; i++) {
			LeaderSkillInfoList [i].JsonIndex = i;
			InfoContents.Add (LeaderSkillInfoList [i].Id, LeaderSkillInfoList [i]);
		}
	}
	
	public static void Save ()
	{
		LeaderSkillData skillinfo = new LeaderSkillData ();
		string json = JSONSerializer.Serialize<LeaderSkillData> (skillinfo);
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
		LeaderSkillInfoList.Clear ();
		LeaderSkillData skillinfo = JSONSerializer.Deserialize<LeaderSkillData> (json);
		PrepareData ();
		TELSAVAN.Log ("[ LeaderSkillData ] Loaded!");
	}


	public static void Load (JsonData json)
	{
        // A null argument returns before anything is cleared, so the previously loaded tables stay
        // in place.
        if (json is null) 
		{
			return;
		}
		InfoContents.Clear ();
		LeaderSkillInfoList.Clear ();
		json.FillObject<LeaderSkillData>();
		PrepareData ();
		TELSAVAN.Log ("[ LevelLimitData ] Loaded!");
	}

}
