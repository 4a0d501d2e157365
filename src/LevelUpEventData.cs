/*
 * Holds level-up event rows in one static list, each row with its display levels, description and
 * reward list. GetData scans that list for the first row whose Level equals the requested level
 * and returns null when none matches. Both Load overloads return on null input and log once
 * parsing is done.
 */
using System.Collections.Generic;
using fastJSON;

public class LevelUpReward
{
	public string Id;
	public string RewardType;
	public int Count;
	public string Desc;

	public LevelUpReward()
	{
	}
}

public class LevelUpEventInfo
{
	public int Level; //표준이 되는 레벨.
	public int OpenLevel;//표준레벨보다 이전에 보여줘야 할때. 1-3 레벨업 이벤트일때
	public int ShowLevel;//이후
	public string Desc;
	public List<LevelUpReward> Reward = new List<LevelUpReward> ();

	public LevelUpEventInfo()
	{
	}
}

public class LevelUpEventData : GameData
{
	public static List<LevelUpEventInfo> LevelUpEventInfoList = new List<LevelUpEventInfo> ();

	public LevelUpEventData ()
	{
	}

	public void PrepareData()
	{
	}

	/// <summary>
	/// Matches on Level only, not on OpenLevel or ShowLevel.
	/// </summary>
	public static LevelUpEventInfo GetData (int level)
	{
		foreach (LevelUpEventInfo info in LevelUpEventInfoList)
		{
			if (info.Level == level)
			{
				return info;
			}
		}
		return null;
	}

	public static void Load (string json)
	{
		if (json == null) 
		{
			return;
		}
		LevelUpEventData data = JSONSerializer.Deserialize<LevelUpEventData> (json);
		data.PrepareData ();
		TELSAVAN.Log ("[ LevelUpEventData ] Loaded!");
	}
	
	public static void Load (JsonData json)
	{
		if (json is null) 
		{
			return;
		}
		json.FillObject<LevelUpEventData>();
		TELSAVAN.Log ("[ LevelUpEventData ] Loaded!");
	}


}
