/*
 * Maps player levels to experience thresholds and caps. PrepareData sorts rows by Lv and fills
 * Acc_Exp as a running total of Req_Exp. GetByExp and GetLevelByExp use that total to turn
 * accumulated experience into a level row. Load runs PrepareData after filling, since GetData and
 * GetByExp both rely on the sorted order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using fastJSON;

public class LevelExpInfo
{
	public int Lv;
	public int Req_Exp;
	public int Max_Friend;
	public int Max_Stamina;
	public int Max_Cost;
    public int Acc_Exp;


	public LevelExpInfo ()
	{
	}

   
}

public class LevelExpData : GameData
{
    public static List<LevelExpInfo> LevelExpInfoList = new List<LevelExpInfo>();

	public LevelExpData ()
	{}

	/// <summary>
	/// Index is lv - 1 on the sorted list. With 10 rows, lv 3 reads index 2 and lv 15 is capped to
	/// the last row. lv 0 or below gives null.
	/// </summary>
	public static LevelExpInfo GetData (int lv)
	{
		if (lv <= 0) 
		{
			return null;
		}

        if (lv >= LevelExpInfoList.Count)
            return LevelExpInfoList[LevelExpInfoList.Count-1];

		return LevelExpInfoList[lv-1];
	}

    /// <summary>
    /// Returns the first row whose cumulative threshold exceeds exp. With Acc_Exp 100, 250 and 450,
    /// exp 120 gives the second row, and any exp of 450 or more gives the last.
    /// </summary>
    public static LevelExpInfo GetByExp(int exp)
    {
        foreach (LevelExpInfo info in LevelExpInfoList)
        {
            if (exp < info.Acc_Exp)
            { return info; }
        }

        return LevelExpInfoList[LevelExpInfoList.Count - 1];
    }

    public static int GetLevelByExp(int exp)
    {
        return GetByExp(exp).Lv;
    }

    public static void PrepareData()
    {
        // Ascending by Lv, so list position i holds level i + 1 when levels start at 1 with no
        // gaps.
        LevelExpInfoList.Sort(delegate(LevelExpInfo c1, LevelExpInfo c2){
            return c1.Lv - c2.Lv;
        });

        // Needs at least one row. The first threshold is just its own Req_Exp, and each later one
        // adds the previous total.
        LevelExpInfoList[0].Acc_Exp = LevelExpInfoList[0].Req_Exp;

        int count = LevelExpInfoList.Count;
        for (int i=1;i<count;++i)
        {
            LevelExpInfo entry = LevelExpInfoList[i];
            entry.Acc_Exp = entry.Req_Exp + LevelExpInfoList[i-1].Acc_Exp;
        }
    }

    public static void Load(JsonData json)
    {
        LevelExpInfoList.Clear();
        json.FillObject<LevelExpData>();

        PrepareData();
        TELSAVAN.Log("[ LevelExpData ] Loaded!");
    }
}
