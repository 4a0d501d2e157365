/*
 * Picks a random tip, either a game tip from the loaded list or a monster entry drawn from
 * MonsterAllyData. Load clears the state, fills the list from JSON and calls PrepareData, which
 * tags every list entry with Type TIP_GAMEINFO. GetTip tags monster tips TIP_MONINFO, so callers
 * can tell the two kinds apart by Type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using fastJSON;


public class TipInfo
{
    public string Type;
    public string Tip;
    public string Image;
}

public class GameTipData : GameData {
    public static string dataPath = Application.streamingAssetsPath + "/GameTipData.txt";
    public static List<TipInfo> TipInfoList = new List<TipInfo>();
    private static Dictionary<string, TipInfo> InfoContents = new Dictionary<string, TipInfo>();
    public static TipInfo GetTip()
    {
        // An empty tip list returns null before either branch runs, even when monster data is
        // loaded.
        if (TipInfoList.Count == 0)
        {
            TELSAVAN.LogError("TipInfoList.Count == 0");
            return null;
        }

        TipInfo kInfo = null;

        int index = Utils.RandomCount(0, 2);

        // The monster branch is taken only when the first roll is 0 and at least one monster entry
        // exists; otherwise a list tip is returned.
        if (index == 0 && MonsterAllyData.MonsterAllyInfoList.Count >=1)
        {
            kInfo = new TipInfo();
            kInfo.Type = "TIP_MONINFO";

            // Rerolls until it draws a monster whose Id doesn't contain "Temp"; the tip text is
            // that monster Id itself.
            while (true)
            {
                index = Utils.RandomCount(0, MonsterAllyData.MonsterAllyInfoList.Count - 1);
                if (false == MonsterAllyData.MonsterAllyInfoList[index].Id.Contains("Temp"))
                {
                    kInfo.Tip = MonsterAllyData.MonsterAllyInfoList[index].Id;
                    break;
                }
            }
        }
        else
        {
            index = Utils.RandomCount(0, TipInfoList.Count - 1);
            TELSAVAN.Log("TipInfoList : " + index + "/" + TipInfoList.Count);
            // Returns the shared list object, so any change the caller makes to it changes the
            // loaded data.
            kInfo = TipInfoList[index];
        }

        return kInfo;
    }

    public static void PrepareData()
    {
        for (int i = 0; i < TipInfoList.Count; ++i)
        {
            TipInfoList[i].Type = "TIP_GAMEINFO";
        }
    }
    public static void Save()
    {
        GameTipData data = new GameTipData();
        string str = JSONSerializer.Serialize<GameTipData>(data);
        StreamWriter sr = new StreamWriter(dataPath);
        sr.Write(str);
        sr.Close();
    }
    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();
        TipInfoList.Clear();

        json.FillObject<GameTipData>();

        PrepareData();
        TELSAVAN.Log("[ GameTipData ] Loaded!");
    }

}
