/*
 * Holds gacha price entries in a static list and indexes them by price type and gacha type. Load
 * clears the list and the index, deserializes the given JSON, then calls PrepareData to rebuild
 * the index from the list. GetData, GetPrice and GetGachaID read only the index, so they find
 * nothing until PrepareData has run. Each lookup logs a miss and returns null, 0 or string.Empty
 * instead of throwing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using fastJSON;

public class GachaInfo
{
    public string Id;
    public string Type;     // FREE / STONE 
    public string PriceType;      // GOLD / STONE
    public int Price;
}

public class GachaData : GameData {
    public static string dataPath = Application.streamingAssetsPath + "/GachaData.txt";
    public static List<GachaInfo> GaChaInfoList = new List<GachaInfo>();
    /// <summary>
    /// Keyed first by PriceType, then by Type; for example an entry with Type FREE and PriceType
    /// GOLD is found with GetData("GOLD", "FREE").
    /// </summary>
    private static DoubleKeyDictionary<string,string, GachaInfo> InfoContents = new DoubleKeyDictionary<string,string, GachaInfo>();
    /// <summary>
    /// Only appends to the list; the entry can't be looked up until PrepareData runs.
    /// </summary>
    public static void AddData(GachaInfo info)
    {
        GaChaInfoList.Add(info);
    }
    public static GachaInfo GetData(string price_type, string item_type)
    {
        GachaInfo kInfo = null;
        if (InfoContents.ContainsKey(price_type,item_type))
        {
            kInfo = InfoContents[price_type, item_type];
        }
        else
        {
            TELSAVAN.Log("GachaInfoList not found!  = "+price_type+" | "+item_type);
        }

        return kInfo;
    }

    /// <summary>
    /// Price is stored as int and widened to float; a missing pair yields 0, the same value a
    /// zero-price entry gives.
    /// </summary>
    public static float GetPrice(string price_type, string item_type)
    {
        float price = 0;
        if (InfoContents.ContainsKey(price_type, item_type))
        {
            price = InfoContents[price_type, item_type].Price;
        }
        else
        {
            TELSAVAN.Log("GachaInfoList not found!  = " + price_type + " | " + item_type);
        }
        return price;
    }

    public static string GetGachaID(string price_type, string item_type)
    {
        string id = string.Empty;
        if (InfoContents.ContainsKey(price_type, item_type))
        {
            id = InfoContents[price_type, item_type].Id;
        }
        else
        {
            TELSAVAN.Log("GachaInfoList not found!  = " + price_type + " | " + item_type);
        }
        return id;
    }

    public static void PrepareData()
    {
        for (int i = 0; i < GaChaInfoList.Count; ++i)
        {
            InfoContents.Add(GaChaInfoList[i].PriceType, GaChaInfoList[i].Type, GaChaInfoList[i]);
        }
    }
    public static void Save()
    {
        GachaData gachaData = new GachaData();
        string str = JSONSerializer.Serialize<GachaData>(gachaData);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(string json)
    {
        // Clearing the index first means the rebuilt index holds only pairs from the newly loaded
        // list.
        InfoContents.Clear();
        GaChaInfoList.Clear();

        GachaData gachaData = JSONSerializer.Deserialize<GachaData>(json);

        PrepareData();
        TELSAVAN.Log("[ GachaInfoList ] Loaded!");
    }

}
