/*
 * Holds guild raid rewards, each tied to a rank range and a list of reward items, in one static
 * list with no index. The JsonData overload of Load fills the list and sorts it by the lower bound
 * of each rank range. GetRankData then returns the entries whose Id contains RadonB and whose Type
 * is Rank, keeping that order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using fastJSON;

public class RaidRankInfo
{
    public int Min;
    public int Max;
}
public class RaidRewardInfo
{
    public string Id;
    public string RewardType;
    public int Count;
}
public class GuildRaidRewardInfo
{
    public string Id;
    public string Type;
    public RaidRankInfo Rank;
    public List<RaidRewardInfo> Reward = new List<RaidRewardInfo>();
}
public class GuildRaidRewardInfoData : GameData
{
    public static string dataPath = Application.streamingAssetsPath + "/GuildRaidRewardInfoData.txt";
    public static List<GuildRaidRewardInfo> GuildRaidRewardInfoList = new List<GuildRaidRewardInfo>();

    public static GuildRaidRewardInfo GetData(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;

        for (int i = 0; i < GuildRaidRewardInfoList.Count; ++i)
        {
            if (GuildRaidRewardInfoList[i].Id == id)
            {
                return GuildRaidRewardInfoList[i];
            }

        }

        return null;
    }


    public static List<GuildRaidRewardInfo> GetRankData()
    {

        List<GuildRaidRewardInfo> result = new List<GuildRaidRewardInfo>();
        for (int i = 0; i < GuildRaidRewardInfoList.Count; ++i)
        {
            GuildRaidRewardInfo data = GuildRaidRewardInfoList[i];
            // Every entry needs a non-null Id, since Contains is called on it for each row.
            if (data.Id.Contains("RadonB") && data.Type == "Rank")
                result.Add(data);
        }

        return result;
    }

    public static void Save()
    {
        GuildRaidRewardInfoData data = new GuildRaidRewardInfoData();
        string str = JSONSerializer.Serialize<GuildRaidRewardInfoData>(data);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    /// <summary>
    /// Unlike the JsonData overload, this one does not sort, so the list keeps its loaded order.
    /// </summary>
    public static void Load(string json)
    {
        GuildRaidRewardInfoList.Clear();

        GuildRaidRewardInfoData data = JSONSerializer.Deserialize<GuildRaidRewardInfoData>(json);

        TELSAVAN.Log("[ GuildRaidRewardInfoData ] Loaded!");
    }
    public static void Load(fastJSON.JsonData json)
    {
        GuildRaidRewardInfoList.Clear();

        json.FillObject<GuildRaidRewardInfoData>();


        // Ascending by Rank.Min, so rows with Min 11, 1, 4 end up as 1, 4, 11; every entry needs a
        // Rank, or the comparison throws a NullReferenceException.
        GuildRaidRewardInfoList.Sort((GuildRaidRewardInfo a, GuildRaidRewardInfo b) => { return a.Rank.Min.CompareTo(b.Rank.Min); });

        TELSAVAN.Log("[ GuildRaidRewardInfoData ] Loaded!");
    }

}
