/*
 * Keeps message entries in a static list plus an Id-keyed dictionary. Load clears both, fills the
 * class from the JSON data, then calls PrepareData to build the dictionary from the list. GetData
 * only sees entries that the last PrepareData indexed, while GetInfosOfType scans the list
 * directly. Save writes a serialized instance to a text file under streaming assets, replacing its
 * contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PecoMessageData : GameData
{
    public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/PecoMessageData.txt"; 
    static Dictionary<string, PecoMessageInfo> InfoContents = new Dictionary<string, PecoMessageInfo>();
	public static List<PecoMessageInfo> PecoMessageInfoList = new List<PecoMessageInfo>();

    /// <summary>
    /// Appends to the list only, so GetData cannot find the entry until PrepareData indexes it.
    /// </summary>
    public static void AddData(PecoMessageInfo info)
    {
        PecoMessageInfoList.Add(info);
    }
    public static PecoMessageInfo GetData(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        PecoMessageInfo foundInfo = null;

        InfoContents.TryGetValue(id, out foundInfo);


        if (foundInfo == null)
        {
            TELSAVAN.Log("accessoryInfo not found!  = " + id);
        }

        return foundInfo;
    }

    /// <summary>
    /// Indexes every list entry by Id without clearing the dictionary first, so it relies on Load
    /// having cleared it. A duplicate or null Id makes Dictionary.Add throw.
    /// </summary>
    public static void PrepareData()
    {
       
        foreach (PecoMessageInfo info in PecoMessageInfoList)
        {
            InfoContents.Add(info.Id, info);    
        }

    }

    /// <summary>
    /// Case-sensitive equality on Type; returns a new list, empty when nothing matches.
    /// </summary>
    public static List<PecoMessageInfo> GetInfosOfType(string type)
    {
		List<PecoMessageInfo> findInfoList = new List<PecoMessageInfo>();

        foreach (PecoMessageInfo info in PecoMessageInfoList)
        {
            if (info.Type == type)
            {
                findInfoList.Add(info);
            }
        }
        return findInfoList;
    }


    public static void Save()
    {
		PecoMessageData data = new PecoMessageData();
        string jsonData = JSONSerializer.Serialize(data);
        StreamWriter sw = new StreamWriter(dataPath);
        sw.Write(jsonData);
        sw.Close();
    }

    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();
        PecoMessageInfoList.Clear();

        json.FillObject<PecoMessageData>();

        PrepareData();

		TELSAVAN.Log("[ PecoNotificationData ] Loaded!");
    }

    
}
