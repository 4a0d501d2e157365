/*
 * Stores crusade stage rows in a static list searched by crusade number; each row has a level,
 * gold, a box reward with gold and random rewards, and a reward list. Both Load overloads clear
 * the list before parsing and then run the empty PrepareData hook. Save writes serialized JSON
 * back to the data path.
 */
using UnityEngine;
using System.Collections.Generic;

#region Data
public class CruReward
{
	public string Id;
	public string Type;
	public int RandValue;
}

public class CruBoxReward
{
	public int Gold;
	public List<CruReward> RandomReward;
}

public class CrusadeInfo
{
	public int Crusade;
	public int Level;
	public int Gold;
	public CruBoxReward BoxReward;
    public List<CruReward> Reward;
}

public class CrusadeData : GameData
{
	public static string dataPath = Application.streamingAssetsPath + "/CrusadeData.txt";
	public static List<CrusadeInfo> CrusadeInfoList = new List<CrusadeInfo>();


	/// <summary>
	/// index is compared with each row's Crusade value, not used as a list position; the first
	/// match wins, and null means no row has it.
	/// </summary>
	public static CrusadeInfo GetData(int index)
	{
		CrusadeInfo result = null;
		for (int i = 0; i < CrusadeInfoList.Count; i++)
		{
			if(CrusadeInfoList[i].Crusade == index)
			{
				result = CrusadeInfoList[i];
				break;
			}
		}
		return result;
	}


    public static void PrepareData() 
    {
    
    }

	public static void Save()
	{
		CrusadeData save = new CrusadeData ();
		string json = scm.JSONSerializer.Serialize<CrusadeData> (save);
		// A StreamWriter opened with only a path replaces whatever the file held.
		System.IO.StreamWriter file = new System.IO.StreamWriter (dataPath);
		file.Write (json);
		file.Close ();
	}

	public static void Load(string json)
	{
		CrusadeInfoList.Clear();
		CrusadeData A = scm.JSONSerializer.Deserialize<CrusadeData>(json);

		PrepareData();

		TELSAVAN.Log("[ CrusadeData ] Loaded!");
	}

	public static void Load(fastJSON.JsonData json)
	{
		CrusadeInfoList.Clear();

		json.FillObject<CrusadeData>();

		PrepareData();

		TELSAVAN.Log("[ CrusadeData ] Loaded!");
	}

}
#endregion
