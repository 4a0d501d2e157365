/*
 * Maps ids to head-up icon names read from a bundled resource. GetData scans linearly and returns
 * the first match's Icon, or string.Empty when none matches.
 */
using UnityEngine;
using System.Collections.Generic;
using fastJSON;


public class HeadUpIcon
{
    public string Id;
    public string Icon;
}

public class HeadUpIconData
{
    public static List<HeadUpIcon> HeadUpIconInfoList = new List<HeadUpIcon>();

    public static string GetData(string id)
    {
        for(int i=0; i< HeadUpIconInfoList.Count; ++i)
        {
            if(HeadUpIconInfoList[i].Id==id)
            {
                return HeadUpIconInfoList[i].Icon;
            }
        }

        return string.Empty;
    }

    public static void PrepareData()
    {
  
    }
    public static void Save()
    {
    }
    public static void Load(fastJSON.JsonData json)
    {
    }

    public static void LoadFromLocal()
    {

        // The HeadUpIcon text asset must exist under a Resources folder; otherwise Resources.Load
        // gives null and reading .text throws.
        TextAsset resource_file = Resources.Load("HeadUpIcon") as TextAsset;
        fastJSON.JsonData obj = fastJSON.JSON.Parse(resource_file.text) as fastJSON.JsonData;

        obj.FillObject<HeadUpIconData>();

        PrepareData();
        TELSAVAN.Log("[ HeadUpIconData ] Loaded!");
    }
}
