/*
 * Holds material item rows in a list plus an Id index. Load clears both, fills the list, and
 * PrepareData stores each row's list position in JsonIndex and indexes it by Id. GetData returns
 * null for null or empty ids and logs an error for ids not in the index.
 */
using System.Collections.Generic;
using fastJSON;
using UnityEngine;
using SimpleJson;

public class MaterialInfo : ItemBase
{
	public int Count;
	public int Exp;
	public string SubDesc;
}

public class MaterialData : GameData
{
	public static string dataPath = Application.streamingAssetsPath + "/MaterialData.txt";
    public static List<MaterialInfo> MaterialInfoList = new List<MaterialInfo> ();

	private static Dictionary<string, MaterialInfo> InfoContents = new Dictionary<string, MaterialInfo>();

    public MaterialData()
    {}

    public static void AddData(MaterialInfo info)
    {
		MaterialInfoList.Add (info);
	}

	public static MaterialInfo GetData(string id)
    {
		if (string.IsNullOrEmpty (id)) 
		{
			return null;
		}
		MaterialInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.LogError ("MaterialInfo not found!  = " + id);
		}
		return info;

	}

    /// <summary>
    /// Dictionary.Add throws on a repeated Id, so material Ids must be unique within one load.
    /// </summary>
    public static void PrepareData()
    {
        for (int i = 0; i < MaterialInfoList.Count; i++)
        {
			MaterialInfoList[i].JsonIndex = i;
			InfoContents.Add (MaterialInfoList [i].Id, MaterialInfoList [i]);
        }

    }

    public static void Save()
    {
    }

    public static void Load(JsonData json)
    {
        // Clearing the index first lets Load run again without Add meeting keys from the previous
        // load.
        InfoContents.Clear();
        MaterialInfoList.Clear();
        json.FillObject<MaterialData>();
        PrepareData();
        TELSAVAN.Log("[ MaterialData ] Loaded!");
    }
}
