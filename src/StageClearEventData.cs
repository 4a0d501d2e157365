/*
 * Stage clear rewards are kept in a static list filled from JSON, each keyed by a stage string and
 * a type. Lookups scan the list and return the first entry that matches both stage and type, or
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageClearReward
{
    public string Id;
    public string RewardType;
    public int Count;
    public string Desc;
}

public class StageClearEventInfo
{
    public string Stage;
    public string Type;
    public string Desc;

    public List<StageClearReward> Reward = new List<StageClearReward>();
}

public class StageClearEventData : GameData
{
    public static List<StageClearEventInfo> StageClearEventInfoList = new List<StageClearEventInfo>();

    public void PrepareData()
    {
        
    }

    /// <summary>
    /// Builds the stage key as group_field_grade, so group 3, field 2, grade 1 gives "3_2_1".
    /// </summary>
    static public StageClearEventInfo GetData(int group, int field, int grade, string type)
    {
        return GetData(group.ToString() + "_" + field + "_" + grade, type);
    }

    /// <summary>
    /// Both comparisons are exact string equality, so the stage text must match character for
    /// character.
    /// </summary>
    static public StageClearEventInfo GetData(string stage, string type)
    {
        foreach (StageClearEventInfo info in StageClearEventInfoList)
        {
            if (info.Stage == stage && info.Type == type)
            {
                return info;
            }
        }

        return null;
    }
    
    public static void Load(string json)
    {
        StageClearEventData data = JSONSerializer.Deserialize<StageClearEventData>(json);
        data.PrepareData();

        TELSAVAN.Log("[ StageClearEventData ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {
        json.FillObject<StageClearEventData>();

        TELSAVAN.Log("[ StageClearEventData ] Loaded!");
    }

}
