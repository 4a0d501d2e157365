/*
 * Holds per-level guild settings such as member limit, vice master count, daily ranking point cap
 * and cheer costs, indexed by Level. Load clears the index and list, fills the list from JSON,
 * then PrepareData keys each row by its Level for GetData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using fastJSON;

public class GuildLevelInfo
{
    public int Level;
    public int Point;
    public int Price;
    public int People;
    public int ViceMaster;
    public int DailyTotalGuildPoint; //! 하루 길드 랭킹 포인트 한도치
    public int CheerStaminaFree;
    public int CheerStaminaPaid;
    public int CheerGoldFree;
    public int CheerGoldPaid;
}

public class GuildLevelInfoData : GameData {
    public static string dataPath = Application.streamingAssetsPath + "/GuildLevelInfoData.txt";
    public static List<GuildLevelInfo> GuildLevelInfoList = new List<GuildLevelInfo>();
    private static Dictionary<int, GuildLevelInfo> InfoContents = new Dictionary<int, GuildLevelInfo>();
    public static void AddData(GuildLevelInfo info)
    {
        GuildLevelInfoList.Add(info);
    }
    /// <summary>
    /// Looks up by the Level field, not by list position, so level 3 gets the row whose Level is 3
    /// wherever it sits in the list; an unknown level logs and returns null.
    /// </summary>
    public static GuildLevelInfo GetData(int level)
    {

        GuildLevelInfo kInfo = null;
        if (InfoContents.ContainsKey(level))
        {
            kInfo = InfoContents[level];
        }
        else
        {
            TELSAVAN.Log("GuildLevelInfoList not found!  = " + level);
        }

        return kInfo;
    }

    public static void PrepareData()
    {
        for (int i = 0; i < GuildLevelInfoList.Count; ++i)
        {
            // A repeated Level makes Dictionary.Add throw, so each level may appear once.
            InfoContents.Add(GuildLevelInfoList[i].Level, GuildLevelInfoList[i]);
        }
    }
    public static void Save()
    {
        GuildLevelInfoData data = new GuildLevelInfoData();
        string str = JSONSerializer.Serialize<GuildLevelInfoData>(data);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();
        GuildLevelInfoList.Clear();

        json.FillObject<GuildLevelInfoData>();

        PrepareData();
        TELSAVAN.Log("[ GuildLevelInfoList ] Loaded!");
    }

  

}
