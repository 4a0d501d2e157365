/*
 * Keeps per-grade compose rules, each a rate and a list of typed prices, in a static list. Load
 * empties the list, fills it from JSON through FillObject, runs the PrepareData hook and logs;
 * GetData then looks entries up by grade.
 */
using UnityEngine;
using System.Collections.Generic;

#region Data
public class CompPriceInfo
{
    public string Type;
    public int Value;
}

public class ComposeMonsterInfo
{
    public int Grade;
    public int Rate;
    public List<CompPriceInfo> Price = new List<CompPriceInfo>();
}

public class ComposeMonsterData : GameData
{
    public static string dataPath = Application.streamingAssetsPath + "/ComposeMonsterInfoList.txt";
    public static List<ComposeMonsterInfo> ComposeMonsterInfoList = new List<ComposeMonsterInfo>();

    public static int EventMultiple = 0;

    /// <summary>
    /// Matches on each row's Grade field, not its list position, and returns the first hit or null
    /// when no row has that grade.
    /// </summary>
    public static ComposeMonsterInfo GetData(int grade)
    {
        ComposeMonsterInfo result = null;

        for (int i = 0; i < ComposeMonsterInfoList.Count; i++)
        {
            if (ComposeMonsterInfoList[i].Grade == grade)
            {
                result = ComposeMonsterInfoList[i];
                break;
            }
        }
        return result;
    }

    public static void PrepareData()
    {

    }

    public static void Load(fastJSON.JsonData json)
    {
        ComposeMonsterInfoList.Clear();
        json.FillObject<ComposeMonsterData>();

        PrepareData();
        TELSAVAN.Log("[ ComposeMonsterData ] Loaded!");
    }
}
#endregion
