/*
 * Holds guild buff definitions in a static list indexed by Id, each with a per-level table of
 * point and crystal values. Load clears both, fills the list from JSON and calls PrepareData to
 * build the Id index. GetData reads that index and logs and returns null for an unknown Id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using fastJSON;

public class GuildBuffLevelInfo
{
    public int Level;
    public int Point;
    public int Crystal;
}

public class GuildBuffInfo
{
    public string Id;
    public string Name;
    public int Grow;
    public string Icon;
    public string Desc;
    public List<GuildBuffLevelInfo> BuffInfo = new List<GuildBuffLevelInfo>();

    /// <summary>
    /// Linear scan returning the first row whose Level equals the argument; a level with no
    /// matching row, such as one past the table, gives null.
    /// </summary>
    public GuildBuffLevelInfo GetLevelInfo(int level)
    {
        for (int i = 0; i < BuffInfo.Count; ++i)
        {
            if (BuffInfo[i].Level == level)
                return BuffInfo[i];
        }

        return null;
    }
}

public class GuildBuffInfoListData : GameData {
    public static string dataPath = Application.streamingAssetsPath + "/GuildBuffInfoListData.txt";
    public static List<GuildBuffInfo> GuildBuffInfoList = new List<GuildBuffInfo>();
    private static Dictionary<string, GuildBuffInfo> InfoContents = new Dictionary<string, GuildBuffInfo>();
    public static void AddData(GuildBuffInfo info)
    {
        GuildBuffInfoList.Add(info);
    }
    public static GuildBuffInfo GetData(string id)
    {

        GuildBuffInfo kInfo = null;
        if (InfoContents.ContainsKey(id))
        {
            kInfo = InfoContents[id];
        }
        else
        {
            TELSAVAN.Log("GuildBuffInfoList not found!  = " + id);
        }

        return kInfo;
    }

    public static void PrepareData()
    {
        for (int i = 0; i < GuildBuffInfoList.Count; ++i)
        {
            // Dictionary.Add throws on a repeated Id, so Ids must be unique and the index must be
            // cleared before this runs again.
            InfoContents.Add(GuildBuffInfoList[i].Id, GuildBuffInfoList[i]);
        }
    }
    public static void Save()
    {
        GuildBuffInfoListData data = new GuildBuffInfoListData();
        string str = JSONSerializer.Serialize<GuildBuffInfoListData>(data);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();
        GuildBuffInfoList.Clear();

        json.FillObject<GuildBuffInfoListData>();

        PrepareData();
        TELSAVAN.Log("[ GuildBuffInfoList ] Loaded!");
    }

}
