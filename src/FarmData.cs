/*
 * Holds the farm's static state: seed definitions indexed by Id, the player's planted fields,
 * expansion tiers, level EXP ranges and skill level rows. SetUserFarmData rebuilds the field list
 * from a JSONObject and starts SeedTimeCouter, whose Update counts down left_time on those same
 * MyYardData entries. Seed definitions arrive through Load and FillObject, while the expansion,
 * level and skill tables are parsed field by field by their own loaders. GetExpansionData depends
 * on the sort by MaxFarm that LoadExpansion performs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using fastJSON;

public class FarmData : GameData {
    public static List<SeedInfo> FarmInfoList = new List<SeedInfo>();
    private static Dictionary<string, SeedInfo> InfoContents = new Dictionary<string, SeedInfo>();

    public static List<MyYardData> ms_MyYardData = new List<MyYardData>();

    public static List<FarmExpansionData> ms_FarmExpansion = new List<FarmExpansionData>();
    public static List<FarmLevelExpInfo> ms_FarmLvData = new List<FarmLevelExpInfo>();
    public static List<FARM_SKILL_DATA> ms_FarmSkillData = new List<FARM_SKILL_DATA>();

    /// <summary>
    /// Written by the FarmPoint setter, but the getter reads PlayerHeros.FarmPoint instead.
    /// </summary>
    static int ms_Farm_Point = 0;
    public static int FarmPoint
    {
        get
        {
            return PlayerHeros.FarmPoint;
        }
        set
        {
            ms_Farm_Point = value;
            PlayerHeros.FarmPoint = ms_Farm_Point;
        }
    }
    public static int ms_Farm_Max_Point = 0;
    public static int ms_FarmLv = 0;

    public static void PrepareData()
    {
        for (int i = 0; i < FarmInfoList.Count; i++)
        {
            // Add throws on a repeated seed Id, so Load clears InfoContents first.
            InfoContents.Add(FarmInfoList[i].Id, FarmInfoList[i]);
        }
    }
    public static SeedInfo GetData(string id)
    {
        SeedInfo kInfo = null;
        InfoContents.TryGetValue(id, out kInfo);

        if (kInfo == null)
        {
            TELSAVAN.Log("SeedInfo not found!  = " + id);
        }

        return kInfo;
    }

    /// <summary>
    /// Returns the first tier whose MaxFarm exceeds the open count. With tiers sorted to MaxFarm 4,
    /// 6 and 8, an open count of 4 gives the 6 tier and a count of 8 gives null.
    /// </summary>
    public static FarmExpansionData GetExpansionData(int current_open_count)
    {
        for (int i = 0; i < ms_FarmExpansion.Count; ++i)
        {
            var data = ms_FarmExpansion[i];

            if (data.MaxFarm > current_open_count)
                return data;
        }

        return null;
    }

    public static int GetCompleteCount() {
        int field_count = 0;
        foreach (MyYardData yardData in ms_MyYardData) {
            // A field counts as ready once it holds a seed and its countdown has reached zero or
            // below.
            if (yardData.seed_id.Length > 0 && yardData.left_time <= 0) {
                field_count++;
            }
        }

        return field_count;
    }

    /// <summary>
    /// Only the first field with this number is reset; its thief_id and finish_time are left as
    /// they were.
    /// </summary>
    public static void ClearFarmData(int field_num)
    {
        foreach (MyYardData yardData in ms_MyYardData) {
            if (yardData.field_num == field_num) {
                yardData.seed_id = string.Empty;
                yardData.total_time = 0;
                yardData.left_time = 0;
                break;
            }
        }
    }

    /// <summary>
    /// Reuses an existing entry whose number matches, keeping its thief_id; otherwise it appends a
    /// new entry with both timers set to time.
    /// </summary>
    public static void AddFarmData(int field_num, string id, float time) {
        foreach (MyYardData yardData in ms_MyYardData) {
            if (yardData.field_num == field_num) {
                yardData.seed_id = id;
                yardData.total_time = time;
                yardData.left_time = time;
                return;
            }
        }

        MyYardData temp = new MyYardData();
        temp.field_num = field_num;
        temp.seed_id = id;
        temp.left_time = temp.total_time = time;
        ms_MyYardData.Add(temp);
    }

    public static void SetUserFarmData(JSONObject kData) {
        // Creates the countdown object only once; later calls find the instance already set and do
        // nothing.
        SeedTimeCouter.Create();

        ms_MyYardData.Clear();
        JSONObject farm = kData["farm_info"];

        int farm_point = 0;
        farm.GetField(ref farm_point, "farm_point");
        farm.GetField(ref ms_FarmLv, "level");
        farm.GetField(ref ms_Farm_Max_Point, "max_farm_point");

        // Assigning through the property also pushes the value into PlayerHeros.FarmPoint.
        FarmPoint = farm_point;

        JSONObject farms = kData["farm_list"];
        // farm_list may be absent, which leaves no fields after the Clear above.
        if (farms != null) {
            int iLen = farms.Count;
            for (int i = 0; i < iLen; ++i) {
                JSONObject f = farms[i];
                MyYardData yd = new MyYardData();
                f.GetField(ref yd.field_num, "field_num");
                f.GetField(ref yd.seed_id, "id");
                // prog_time becomes the remaining time and grow_time the total. SeedTimeCouter
                // then subtracts unscaled frame time from left_time on every frame.
                yd.left_time = (float)f["prog_time"].n;
                yd.total_time = (float)f["grow_time"].n;
                f.GetField(ref yd.thief_id, "thief_id");

                // Fields that are already finished get finish_time here, because the counter sets
                // it, and raises the harvest notice, only when left_time crosses zero.
                if (yd.left_time <= 0)
                    yd.finish_time = System.DateTime.Now;

                ms_MyYardData.Add(yd);
            }
        }
    }

    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();

        json.FillObject<FarmData>();

        PrepareData();

        TELSAVAN.Log("[ FarmData ] Loaded!");
    }

    public static void LoadExpansion(fastJSON.JsonData json)
    {
        // New entries are appended to any already in ms_FarmExpansion, and a null json still
        // reaches the sort.
        if (json != null)
        {
            int iLen = json.Count;
            for (int i = 0; i < iLen; ++i)
            {
                var js = json[i] as fastJSON.JsonData;

                var data = new FarmExpansionData();
                data.Lv = js.GetInt("Lv");
                data.MaxFarm = js.GetInt("MaxFarm");
                data.Price = js.GetInt("Price");
                data.PriceType = js.GetString("PriceType");

                ms_FarmExpansion.Add(data);
            }
        }

        // Sorts in ascending MaxFarm order, which the first-match scan in GetExpansionData relies
        // on.
        ms_FarmExpansion.Sort((FarmExpansionData a, FarmExpansionData b) => { return a.MaxFarm - b.MaxFarm; });

        TELSAVAN.Log("[ FarmExpansionInfoList ] Loaded!");
    }

    public static void LoadFarmLevelData(fastJSON.JsonData json)
    {
        ms_FarmLvData.Clear();

        if (json != null)
        {
            int iLen = json.Count;
            for (int i = 0; i < iLen; ++i)
            {
                var js = json[i] as fastJSON.JsonData;

                var data = new FarmLevelExpInfo();
                data.Lv = js.GetInt("Level");
                data.MinExp = js.GetInt("MinExp");
                data.MaxExp = js.GetInt("MaxExp");

                ms_FarmLvData.Add(data);
            }
        }

        TELSAVAN.Log("[ FarmLevelExpInfoList ] Loaded!");
    }

    /// <summary>
    /// When no row has this level, min and max keep the caller's values and an error is logged. If
    /// the row for level 3 holds 100 and 250, min becomes 100 and max becomes 250.
    /// </summary>
    public static void GetLevelExpData(int lv, ref int min, ref int max)
    {
        for (int idx = 0; idx < ms_FarmLvData.Count; ++idx)
        {
            if (ms_FarmLvData[idx].Lv == lv)
            {
                min = ms_FarmLvData[idx].MinExp;
                max = ms_FarmLvData[idx].MaxExp;
                return;
            }
        }
        TELSAVAN.LogError("Invalid Farm Level");
    }

    public static void LoadFarmSkillData(fastJSON.JsonData json)
    {
        ms_FarmSkillData.Clear();

        if (json != null)
        {
            int iLen = json.Count;
            for (int idx = 0; idx < iLen; ++idx)
            {
                var js = json[idx] as fastJSON.JsonData;

                var data = new FARM_SKILL_DATA();
                data.id = js.GetString("Id");
                data.name = js.GetString("Name");

                // Each skill's SkillInfo array becomes one FARM_SKILL_POINT_DATA per level,
                // holding its Value and Point.
                fastJSON.JsonData json_list = js.GetObject("SkillInfo");
                int len = json_list.Count;
                for (int i = 0; i < len; ++i)
                {
                    fastJSON.JsonData json_list2 = json_list[i] as fastJSON.JsonData;

                    var skill_data = new FARM_SKILL_POINT_DATA();
                    skill_data.Lv = json_list2.GetInt("Level");
                    skill_data.Value = json_list2.GetInt("Value");
                    skill_data.Point = json_list2.GetInt("Point");

                    data.skill_data.Add(skill_data);
                }

                ms_FarmSkillData.Add(data);
            }
        }

        TELSAVAN.Log("[ FarmSkillInfoList ] Loaded!");
    }

    /// <summary>
    /// Only the first skill with this id is searched. A known id with no matching level returns
    /// null without a log, while an unknown id logs an error.
    /// </summary>
    public static FARM_SKILL_POINT_DATA GetFarmSkillData(string id, int lv)
    {
        for (int idx = 0; idx < ms_FarmSkillData.Count; ++idx)
        {
            if (ms_FarmSkillData[idx].id == id)
            {
                var skill_data = ms_FarmSkillData[idx].skill_data;

                for (int i = 0; i < skill_data.Count; ++i)
                {
                    if (skill_data[i].Lv == lv)
                    {
                        return skill_data[i];
                    }
                }

                return null;
            }
        }

        TELSAVAN.LogError("Invalid Farm Skill id");
        return null;
    }

}
