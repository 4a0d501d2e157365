/*
 * Holds compose-item definitions, each with a type, a price and a material list, in one static
 * list that the whole game shares. The Load overloads hand JSON either to the serializer or to
 * FillObject for this type, and GetData then searches the static list by Id.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComposeItemInfo
{
    public string Id;
    public string Type;
    public int Price;
    public List<ComposeMaterial> MaterialList = new List<ComposeMaterial>();
}

public class ComposeItemData : GameData
{
    public static string dataPath = Application.streamingAssetsPath + "/ComposeItemInfoList.txt";
    public static List<ComposeItemInfo> ComposeItemInfoList = new List<ComposeItemInfo>();

    public static int EventMultiple = 0;

    /// <summary>
    /// Scans the list in order with string equality and returns the first entry whose Id matches,
    /// or null if none does, so the cost grows with the list length.
    /// </summary>
    public static ComposeItemInfo GetData(string Id)
    {
        ComposeItemInfo result = null;

        for (int i = 0; i < ComposeItemInfoList.Count; i++)
        {
            if (ComposeItemInfoList[i].Id == Id)
            {
                result = ComposeItemInfoList[i];
                break;
            }
        }
        return result;
    }

    public static void Save()
    {
    }

    public static void Load(string json)
    {
        ComposeItemData A = scm.JSONSerializer.Deserialize<ComposeItemData>(json);
        TELSAVAN.Log("[ ComposeItemData ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {
        json.FillObject<ComposeItemData>();

        TELSAVAN.Log("[ ComposeItemData ] Loaded!");
    }
}
