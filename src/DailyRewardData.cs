/*
 * Keeps daily reward entries in a static list plus a private Id dictionary; each entry has a type,
 * a RandValue, a description and one reward item. Load clears both collections, fills from JSON,
 * and PrepareData then builds the dictionary that GetDailyReward reads.
 */
using UnityEngine;
using System.Collections.Generic;
using fastJSON;

#region Data

public class DailyRewardItemInfo
{
	public string Id;
	public string RewardType;
	public int Count;
}

public class DailyRewardInfo
{
	public string Id;
	public string Type;
	public int RandValue;
	public string Desc;

	public DailyRewardItemInfo Reward = new DailyRewardItemInfo();

	public void PrepareData()
	{
	}
}

public class DailyRewardData : GameData
{
	public static string dataPath = Application.streamingAssetsPath + "/DailyRewardData.txt";

	static Dictionary<string, DailyRewardInfo> InfoContents = new Dictionary<string, DailyRewardInfo>();
	public static List<DailyRewardInfo> DailyRewardInfoList = new List<DailyRewardInfo>();

	public static DailyRewardInfo GetDailyReward(string id)
	{
		// Null or empty ids return null at once because a null key would throw in TryGetValue; a
		// miss on any other id is logged.
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		DailyRewardInfo result = null;
		InfoContents.TryGetValue(id, out result);
		if (result == null)
		{
			TELSAVAN.Log("RewardInfo not found!  = " + id);
		}
		return result;
	}

	public static void PrepareData()
	{
		for (int i = 0; i < DailyRewardInfoList.Count; i++)
		{
			DailyRewardInfoList[i].PrepareData();
			// Add throws on a repeated Id, which is why Load clears the dictionary before
			// rebuilding it.
			InfoContents.Add(DailyRewardInfoList[i].Id, DailyRewardInfoList[i]);
		}
	}

	public static void Load(JsonData json)
	{
		InfoContents.Clear();
		DailyRewardInfoList.Clear();

		json.FillObject<DailyRewardData>();

		PrepareData();

		TELSAVAN.Log("[ DailyRewardData ] Loaded!");
	}
}
#endregion
