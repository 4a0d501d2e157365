/*
 * Describes guild raids. Each raid has a boss with stats and timed stat boosts, kill rewards, a
 * drop-rate range with its candidates, and per-category drop tables. Raids live in one static list
 * with no index, and GetData scans it by Id.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using fastJSON;

public class StatAmp
{
    public string Effect_Type;
    public int Effect_Value;
    public int Turn;
}

public class BossInfo
{
    public string Id;
    public int Hp;
    public float Attack;
    public int Level;
    public int Grade;
    public float BossScale;
    public int ResetDay;
    public int ResetTime;
    public string IconPostFix;
    public string Immune;


    public List<StatAmp> AmpInfo = new List<StatAmp>();
}

public class DropItemBaseInfo
{
    public string Id;
    public int RandValue;
}

public class DropItemInfo
{
    public string Id;
    public int Count;
    public int RandValue;
}

public class BossBattleDropInfo
{
    public int RateMin;
    public int RateMax;
    public List<DropItemBaseInfo> DropItem = new List<DropItemBaseInfo>();
}

/// <summary>
/// Every list is created empty with the object, so a category the loader leaves untouched reads as
/// an empty list rather than null.
/// </summary>
public class BossBattleDropDataInfo
{
    public List<DropItemInfo> Weapon = new List<DropItemInfo>();
    public List<DropItemInfo> Armor = new List<DropItemInfo>();
    public List<DropItemInfo> Accessory = new List<DropItemInfo>();
    public List<DropItemInfo> Material = new List<DropItemInfo>();
    public List<DropItemInfo> Monster = new List<DropItemInfo>();
    public List<DropItemInfo> MonsterCore = new List<DropItemInfo>();
}

public class KillRewardInfo
{
    public string Id;
    public string RewardType;
    public int Count;
}

public class GuildRaidInfo
{
    public string Id;
    public string Name;
    public string Desc;

    public string Limit;
    public int LimitValue;

    public int ReqGuildPoint;

    public BossInfo Boss;
    public List<KillRewardInfo> KillRewards = new List<KillRewardInfo>();
    /// <summary>
    /// BossBattleDrop candidates carry only Id and RandValue, while the per-category lists in
    /// BossBattleDropData also carry a Count.
    /// </summary>
    public BossBattleDropInfo BossBattleDrop;
    public BossBattleDropDataInfo BossBattleDropData;
}

public class GuildRaidInfoData : GameData
{
    public static string dataPath = Application.streamingAssetsPath + "/GuildRaidInfoData.txt";
    public static List<GuildRaidInfo> GuildRaidInfoList = new List<GuildRaidInfo>();

    /// <summary>
    /// Linear scan returning the first raid whose Id matches; a null or empty id and an unknown id
    /// both log an error and return null.
    /// </summary>
    public static GuildRaidInfo GetData(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            TELSAVAN.LogError("id is null or empty");

            return null;
        }

        for (int i = 0; i < GuildRaidInfoList.Count; ++i)
        {
            if (GuildRaidInfoList[i].Id == id)
            {
                return GuildRaidInfoList[i];
            }

        }

        TELSAVAN.LogError("wrong id = " + id);

        return null;
    }


    public static void Save()
    {
        GuildRaidInfoData data = new GuildRaidInfoData();
        string str = JSONSerializer.Serialize<GuildRaidInfoData>(data);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(fastJSON.JsonData json)
    {
        // Clearing before the null check means a null argument empties the list instead of keeping
        // the previously loaded raids.
        GuildRaidInfoList.Clear();

        if (json == null)
        {
            return;
        }

        json.FillObject<GuildRaidInfoData>();

        TELSAVAN.Log("[ GuildRaidInfoData ] Loaded!");
    }
}
