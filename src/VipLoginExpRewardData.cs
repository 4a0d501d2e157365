/*
 * Login rewards by day are kept in a static list that Load clears and refills from JSON. GetReward
 * returns the first entry for the given day by linear scan, or null when that day has none.
 */
using System.Collections.Generic;
using UnityEngine;

public class VipLoginExpRewardInfo
{
    public int Day;
    public int VipExp;
}

public class VipLoginExpRewardData : GameData
{
    public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/VipLoginExpRewardData.txt";
    public static List<VipLoginExpRewardInfo> VipLoginExpRewardInfoList = new List<VipLoginExpRewardInfo>();

    public static VipLoginExpRewardInfo GetReward(int day)
    {
        for (int i = 0; i < VipLoginExpRewardInfoList.Count; ++i)
        {
            if (VipLoginExpRewardInfoList[i].Day == day)
            {
                return VipLoginExpRewardInfoList[i];
            }
        }

        return null;
    }

    public static void Load(fastJSON.JsonData json)
    {
		VipLoginExpRewardInfoList.Clear();

        json.FillObject<VipLoginExpRewardData>();

		TELSAVAN.Log("[ VipLoginExpRewardData ] Loaded!");
    }
}
