/*
 * Level-gated buffs are kept in a static list that Load clears and refills from JSON. Save writes
 * a serialized instance to streaming assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class VipBuff
{
    public string Id;
    public string Name;
    public int Level;
    public string Type;
    public int Value;
    public string DescInfo;
    public string Icon;
}

public class VipBuffData : GameData
{
    public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/VipBuffInfoData.txt";
	public static List<VipBuff> VipBuffInfoList = new List<VipBuff>();


    /// <summary>
    /// Cumulative: returns every buff whose Level is at or below vipLv, in list order, so level 3
    /// gets the level 1, 2 and 3 buffs. The list is empty when none qualify.
    /// </summary>
    public static List<VipBuff> GetBuffs(int vipLv)
    {
        List<VipBuff> vipBuffInfo = new List<VipBuff>();

        for (int i = 0; i < VipBuffInfoList.Count; ++i)
        {
            if (VipBuffInfoList[i].Level <= vipLv)
            {
                vipBuffInfo.Add(VipBuffInfoList[i]);
            }
        }

        return vipBuffInfo;
    }

    public static void Save()
    {
		VipBuffData data = new VipBuffData();
        string jsonData = JSONSerializer.Serialize(data);
        StreamWriter sw = new StreamWriter(dataPath);
        sw.Write(jsonData);
        sw.Close();
    }

    public static void Load(fastJSON.JsonData json)
    {
		VipBuffInfoList.Clear();

        json.FillObject<VipBuffData>();

		TELSAVAN.Log("[ VipData ] Loaded!");
    }    
}
