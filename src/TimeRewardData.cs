/*
 * Time-based reward entries, each with one reward, are kept in a static list. Both Load overloads
 * ignore null input and otherwise clear the list before deserializing. LoadFromLocal reads a JSON
 * file under the project data folder and passes it to Load. Save writes a serialized instance to
 * streaming assets.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TimeReward
{
    public string Id;
    public string RewardType;
    public int Count;
}

public class TimeRewardInfo
{
	public string Id;
	public string Desc;
    public int StartTime;
    public int EndTime;
    public TimeReward Reward;
}

public class TimeRewardData : GameData
{
    public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/TimeRewardData.txt"; 

    public static List<TimeRewardInfo> TimeRewardInfoList = new List<TimeRewardInfo>();

    /// <summary>
    /// Linear scan in list order; returns null when no Id matches.
    /// </summary>
    public static TimeRewardInfo GetData(string id)
    {
        foreach (TimeRewardInfo info in TimeRewardInfoList)
        {
            if (info.Id == id)
            {
                return info;
            }
        }

        return null;
    }

    public static void Save()
    {
        TimeRewardData data = new TimeRewardData();
        string jsonData = JSONSerializer.Serialize(data);
        StreamWriter sw = new StreamWriter(dataPath);
        sw.Write(jsonData);
        sw.Close();
    }

    /// <summary>
    /// A null string returns before the clear, so the previously loaded list stays intact.
    /// </summary>
    public static void Load(string json)
	{
		if (json == null) return;

        TimeRewardInfoList.Clear();

        TimeRewardData data = JSONSerializer.Deserialize<TimeRewardData>(json);

		TELSAVAN.Log("[ TimeRewardData ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {
		if (json == null) return;

        TimeRewardInfoList.Clear();

        json.FillObject<TimeRewardData>();

        TELSAVAN.Log("[ TimeRewardData ] Loaded!");
    }

    /// <summary>
    /// If the file is missing it only logs, leaving the current data unchanged.
    /// </summary>
    public static void LoadFromLocal()
    {
        string devFilePath = Application.dataPath + "/Temp/0_Data/TimeRewardData.json";
        TELSAVAN.Log(devFilePath);
        if (File.Exists(devFilePath))
        {
            StreamReader sr = new StreamReader(devFilePath);
            string json = sr.ReadToEnd();

            sr.Close();

            Load(json);
        }
        else
        {
            TELSAVAN.Log("not found TimeRewardData file");
        }
    }
}
