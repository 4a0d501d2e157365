/*
 * Holds enemy monster rows in a list and an Id index, built the same way as the ally table. Load
 * clears both, fills the list and runs PrepareData. LoadFromLocal parses a local JSON file with
 * fastJSON and hands the result to Load. GetData skips null or empty ids without logging and logs
 * unknown ones as errors.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class MonsterEnemyInfo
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
	public string Desc;
	public List<SkillInfo> SkillList;

	public MonsterEnemyInfo ()
	{
	}

	public override string ToString ()
	{
		return "MonsterEnemy: " + Id + " " + Name + " " + AttackID + " " + Icon;
	}
}

public class MonsterEnemyData : GameData
{

	public static string dataPath = Application.streamingAssetsPath + "/MonsterEnemyData.txt";
	static Dictionary<string, MonsterEnemyInfo> InfoContents = new Dictionary<string, MonsterEnemyInfo>();

	public static List<MonsterEnemyInfo> MonsterEnemyInfoList = new List<MonsterEnemyInfo> ();

	public MonsterEnemyData ()
	{
	}

	public static void AddData (MonsterEnemyInfo info)
	{
		MonsterEnemyInfoList.Add (info);
	}

	public static MonsterEnemyInfo GetData (string id)
	{
		if (StringExtension.IsNullOrEmpty (id)) 
		{
			return null;
		}
		MonsterEnemyInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.LogError ("monsterInfo not found!  = " + id);
		}
		return info;

	}

	public static void PrepareData ()
	{
		for (int i = 0; i < MonsterEnemyInfoList.Count; i++) {
			// Rows without a Model take their Id as the model name before they are indexed.
			if(string.IsNullOrEmpty(MonsterEnemyInfoList[i].Model))
			{
				MonsterEnemyInfoList[i].Model = MonsterEnemyInfoList[i].Id;
			}
			// A repeated Id makes Dictionary.Add throw, leaving later rows unindexed.
			InfoContents.Add (MonsterEnemyInfoList [i].Id, MonsterEnemyInfoList [i]);
            // Rows with no Attr still go into the index; the error log only reports them.
            if (MonsterEnemyInfoList[i].Attr.IsNullOrEmpty())
            {
                TELSAVAN.LogError("[ " + MonsterEnemyInfoList[i].Id + " ] = " + MonsterEnemyInfoList[i].Attr);
            }
        }
	}

	public static void Save ()
	{
		MonsterEnemyData monsterinfo = new MonsterEnemyData ();
		string json = JSONSerializer.Serialize<MonsterEnemyData> (monsterinfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}



	public static void Load (JsonData json)
	{
		InfoContents.Clear ();
		MonsterEnemyInfoList.Clear ();
		json.FillObject<MonsterEnemyData>();
		PrepareData ();
		TELSAVAN.Log ("[ MonsterEnemyData ] Loaded!");
	}

	public static void LoadFromLocal()
	{
		// Shadows the static dataPath; this copy points at a JSON file under Application.dataPath,
		// and a missing file only writes a log line.
		string dataPath = Application.dataPath + "/Temp/0_Data/MonsterEnemyData.json";
		TELSAVAN.Log (dataPath);
		if (File.Exists(dataPath)) 
		{
			StreamReader sr =new StreamReader(dataPath);
			string json = sr.ReadToEnd();
			sr.Close ();
			// The as-cast passes null to Load when the parsed value is not a JsonData.
			Load (fastJSON.JSON.Parse(json) as JsonData);
		}
		else
		{
			TELSAVAN.Log ("not found MonsterEnemyData file");
		}
	}
}
