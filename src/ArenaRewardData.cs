/*
 * Load empties the static ArenaRewardInfoList before FillObject<ArenaRewardData> reads the table,
 * then logs that the load is done.
 */
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Weekly arena reward for a rank bracket (Rank.Min..Rank.Max).
/// </summary>
public class ArenaRewardInfo
{
	public MinMax Rank = new MinMax();
	public List<ArenaReward> Reward = new List<ArenaReward>();
}

public class ArenaRewardData : GameData
{
	public static List<ArenaRewardInfo> ArenaRewardInfoList = new List<ArenaRewardInfo>();

	public static void Load(JsonData json)
	{
		ArenaRewardInfoList.Clear();
		json.FillObject<ArenaRewardData>();
		TELSAVAN.Log("[ ArenaRewardData ] Loaded!");
	}
}
