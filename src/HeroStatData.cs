/*
 * Holds per-hero stat rows in a static list indexed by Id, each with a class, a stat value and a
 * skill list. Load clears the index, fills data from the parsed JSON and rebuilds the index
 * through PrepareData, so GetData only sees rows present when PrepareData last ran. LoadFromLocal
 * is a second entry point that reads a JSON file under Application.dataPath and hands the parsed
 * object to Load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using fastJSON;

public class SkillInfo
{
    public string Id;
    public string SkillType;
    public string WeaponType;
    /// <summary>
    /// Starts at 1, so a SkillInfo made with the parameterless constructor and never given a Level
    /// counts as level 1.
    /// </summary>
    public int Level = 1;
    public bool Action;
    public SkillInfo() {}
    public SkillInfo(string id,int level, string skillType, string weaponType, bool action)
    {
        this.Id = id;
        this.Level = level;
        SkillType = skillType;
        WeaponType = weaponType;
        Action = action;
    }
    public string ToString() {
        return "SkillInfo : " + Id + " - " + Level + " - " + SkillType + " - " + Action;
    }
}
public class HeroStatInfo
{
    public string _id;
    public string Id;
    public string Class;
    public string Stat;
    public int StatValue;
    public List<SkillInfo> SkillList;
}

public class HeroStatData : GameData {

    public static string dataPath = Application.streamingAssetsPath + "/HeroStatData.txt";
    public static List<HeroStatInfo> HeroStatInfoList = new List<HeroStatInfo>();
    private static Dictionary<string, HeroStatInfo> InfoContents = new Dictionary<string, HeroStatInfo>();
    public static void AddData(HeroStatInfo info)
    {
        HeroStatInfoList.Add(info);
    }
    public static HeroStatInfo GetData(string id)
    {
       
        HeroStatInfo kInfo = null;
        // TryGetValue leaves kInfo null on a miss, which the check below logs; a null id makes the
        // Dictionary throw ArgumentNullException.
        InfoContents.TryGetValue(id, out kInfo);

        if(kInfo == null)
        {
            TELSAVAN.Log("heroStatInfo not found!  = " + id);
        }

        return kInfo;
    }

    public static void PrepareData()
    {
        for (int i = 0; i < HeroStatInfoList.Count; ++i)
        {
            // Dictionary.Add throws on a repeated Id, so each row's Id must be unique within the
            // list.
            InfoContents.Add(HeroStatInfoList[i].Id, HeroStatInfoList[i]);
        }
    }
    public static void Save()
    {
        HeroStatData pdata = new HeroStatData();
        string str = JSONSerializer.Serialize<HeroStatData>(pdata);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(fastJSON.JsonData obj)
    {
        InfoContents.Clear();

        obj.FillObject<HeroStatData>();

        PrepareData();
        TELSAVAN.Log("[ HeroStatData ] Loaded!");
    }

    public static void LoadFromLocal()
    {
        string path = Application.dataPath + "/Temp/0_Data/HeroStatData.json";

        if(File.Exists(path))
        {
            StreamReader sr = new StreamReader(path);
            string json = sr.ReadToEnd();
            sr.Close();

            // The parsed result is cast with as, so JSON whose top level isn't a JsonData reaches
            // Load as null.
            fastJSON.JsonData jsondata = fastJSON.JSON.Parse(json) as fastJSON.JsonData;
            Load(jsondata);
        }
        else
        {
            TELSAVAN.Log("not found PresetData file");
        }
    }
}
