/*
 * Holds ally monster rows in a list and an Id index. Load clears both, fills the list from
 * JsonData and runs PrepareData. PrepareData fills in a default Model, indexes each row by Id and
 * flags rows without Attr. LoadFromLocal reads a JSON file from a local folder, parses it with
 * fastJSON and passes the result to the same Load. ToString gives a one-line summary for logs.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class MonsterAllyInfo
{
	public string _id;
	public string Id;
	public string Model;
	public string Name;
	public string AttackID;
	public string Icon;
	public string Class;
	public string Attr;
	public string Stat;
	public float StatValue;
	public int Grade;
	public string Desc;
	public string SubDesc;
    public int CollectExp;
	public List<SkillInfo> SkillList;

	public MonsterAllyInfo ()
	{
	}

	public override string ToString ()
	{
		return "MonsterAlly: " + Id + " " + Name + " " + AttackID + " " + Icon;
	}
}

public class MonsterAllyData : GameData
{

	public static string dataPath = Application.streamingAssetsPath + "/MonsterAllyData.txt";
	static Dictionary<string, MonsterAllyInfo> InfoContents = new Dictionary<string, MonsterAllyInfo>();

	public static List<MonsterAllyInfo> MonsterAllyInfoList = new List<MonsterAllyInfo> ();

	public MonsterAllyData ()
	{
	}

	public static void AddData (MonsterAllyInfo info)
	{
		MonsterAllyInfoList.Add (info);
	}

	/// <summary>
	/// Unknown ids are logged as errors and return null.
	/// </summary>
	public static MonsterAllyInfo GetData (string id)
	{
		MonsterAllyInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.LogError ("monsterInfo not found!  = " + id);
		}
		return info;
	}

	public static void PrepareData ()
	{
		for (int i = 0; i < MonsterAllyInfoList.Count; i++) {
			// An empty Model falls back to the Id, so a row without its own Model uses its Id as
			// the model name.
			if(string.IsNullOrEmpty(MonsterAllyInfoList[i].Model))
			{
				MonsterAllyInfoList[i].Model = MonsterAllyInfoList[i].Id;
			}
            // Dictionary.Add throws on a repeated Id, which stops the rest of the pass.
            InfoContents.Add (MonsterAllyInfoList [i].Id, MonsterAllyInfoList [i]);
            // A missing Attr is only logged; the row stays indexed.
            if (MonsterAllyInfoList[i].Attr.IsNullOrEmpty())
            {
                TELSAVAN.LogError("[ " + MonsterAllyInfoList[i].Id + " ] = " + MonsterAllyInfoList[i].Attr);                
            }
		}
	}

	public static void Save ()
	{
		MonsterAllyData monsterinfo = new MonsterAllyData ();
		string json = JSONSerializer.Serialize<MonsterAllyData> (monsterinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}
    
	public static void Load (JsonData json)
	{
		// Both tables are emptied first so the index and list are rebuilt together from the new
		// data.
		InfoContents.Clear ();
		MonsterAllyInfoList.Clear ();
		json.FillObject<MonsterAllyData>();
		PrepareData ();
		TELSAVAN.Log ("[ MonsterAllyData ] Loaded!");
	}

	public static void LoadFromLocal()
	{
		string dataPath = Application.dataPath + "/Temp/0_Data/MonsterAllyData.json";
		TELSAVAN.Log (dataPath);
		if (File.Exists(dataPath)) 
		{
			StreamReader sr =new StreamReader(dataPath);
			string json = sr.ReadToEnd();
			sr.Close ();
			// The parsed object is cast with as, so anything other than JsonData reaches Load as
			// null.
			Load (fastJSON.JSON.Parse(json) as JsonData);
		}
		else
		{
			TELSAVAN.Log ("not found MonsterAllyData file");
		}
	}
}
