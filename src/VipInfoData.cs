/*
 * Per-level privileges, each level a row of counts, flags and descriptions. PrepareData sorts the
 * list by Lv and indexes it by level; both Load overloads clear first, fill from JSON, then
 * prepare. GetData looks up one level, and GetTrueLevel finds the lowest level that grants a named
 * field by reading each row's serialized JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

public class VipInfo
{
	public int Lv;
	public int MinExpCrystal;
	public int MaxExpCrystal;
    public int MinExpPrice;
    public int MaxExpPrice;
	public int RouletteCoin;
	public string RouletteCoinDesc;
	public int DungeonTicket;
	public string DungeonTicketDesc;
	public int StaminaBuyCount;
	public string StaminaBuyCountDesc;
	public int DungeonResetCount;
	public string DungeonResetCountDesc;
	public int ArenaResetCount;
	public string ArenaResetCountDesc;
	public int StoreResetCount;
	public string StoreResetCountDesc;
	public int ReviveCount;
	public string ReviveCountDesc;
	public int GuildMineGatherCount;
	public string GuildMineGatherCountDesc;
	public int WorshipCount;
	public string WorshipCountDesc;
	public int CrusadeCount;
	public string CrusadeCountDesc;
	public int MaxSkillPoint;
	public string MaxSkillPointDesc;
	public int MaxFarmPoint;
	public string MaxFarmPointDesc;
	public bool CrystalDungeonTicket;
	public string CrystalDungeonTicketDesc;
	public bool SkillPointBuy;
	public string SkillPointBuyDesc;
	public bool ArenaCoolReset;
	public string ArenaCoolResetDesc;
	public int FarmExpansion;
	public string FarmExpansionDesc;
	public int DailyQuestGuildPointPercent;
	public string DailyQuestGuildPointPercentDesc;
	public int GuildDungeonGold;
	public string GuildDungeonGoldDesc;
	public bool GuildHighWorship;
	public string GuildHighWorshipDesc;
	public bool UniqueTreasure;
	public string UniqueTreasureDesc;
	public int CrusadeItemPercent;
	public string CrusadeItemPercentDesc;
	public string Buff;
}

public class VipInfoData : GameData
{
	public static string dataPath = UnityEngine.Application.streamingAssetsPath + "/VipInfoInfoData.txt";

    static Dictionary<int, VipInfo> InfoContents = new Dictionary<int, VipInfo>();
	public static List<VipInfo> VipInfoList = new List<VipInfo>();

    public static void AddData(VipInfo info)
    {
        VipInfoList.Add(info);
    }
    /// <summary>
    /// Logs an error and returns null both when the level has no entry and when the stored entry is
    /// null.
    /// </summary>
    public static VipInfo GetData(int lv)
    {
        VipInfo FoundInfo = null;
        if( InfoContents.ContainsKey(lv ) )
        {
            FoundInfo = InfoContents[lv];
            if ( FoundInfo == null)
            {
                TELSAVAN.LogError("VipInfo not found!  = " + lv);
            }
        }
        else
        {
            TELSAVAN.LogError("VipInfo not found!  = " + lv);
        }

        return FoundInfo;
    }


	/// <summary>
	/// Relies on PrepareData's ascending sort to return the lowest level. Each row is serialized
	/// and reparsed so the field can be read by name: a numeric field qualifies once it reaches
	/// value, any other field when its boolean reads true. With ReviveCount 1, 2 and 3 at levels 0,
	/// 1 and 2, a request for 3 returns 2. Returns -1 when the field is absent or no row qualifies.
	/// </summary>
	public static int GetTrueLevel(string varName, int value)
	{
		for (int i = 0; i < VipInfoList.Count; ++i)
		{
			string json = JSONSerializer.Serialize<VipInfo>(VipInfoList[i]);
			
			JSONObject FoundInfo = new JSONObject(json);
			if (FoundInfo.HasField(varName))
			{
				if (FoundInfo[varName].IsNumber)
				{
					int Number = (int)FoundInfo[varName].n;
					if (Number >= value)
						return VipInfoList[i].Lv;
				}
				else if (FoundInfo[varName].b == true)
				{
					return VipInfoList[i].Lv;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// The sort gives GetTrueLevel its ascending order. The dictionary is not cleared here, so
	/// Load's clearing must come first, and each Lv must be unique or Dictionary.Add throws.
	/// </summary>
	public static void PrepareData()
	{
        VipInfoList.Sort( (a, b) => { return a.Lv.CompareTo( b.Lv );} );

        for (int i = 0; i < VipInfoList.Count; ++i)
        {         
            InfoContents.Add(VipInfoList[i].Lv, VipInfoList[i]);			
        }
	}

	public static void Save()
    {
		VipInfoData data = new VipInfoData();
        string jsonData = JSONSerializer.Serialize(data);
        StreamWriter sw = new StreamWriter(dataPath);
        sw.Write(jsonData);
        sw.Close();
    }

	public static void Load(string json)
	{
		InfoContents.Clear();
		VipInfoList.Clear();

        VipInfoData data = JSONSerializer.Deserialize<VipInfoData>(json);
        PrepareData();

		TELSAVAN.Log("[ VipData ] Loaded!");
    }

    public static void Load(fastJSON.JsonData json)
    {
        InfoContents.Clear();
        VipInfoList.Clear();

        json.FillObject<VipInfoData>();
        PrepareData();

        TELSAVAN.Log("[ VipData ] Loaded!");
    }

    public static void LoadFromLocal()
    {
        // Reassigns the shared dataPath, so a later Save writes to this file rather than to
        // streaming assets.
        dataPath = UnityEngine.Application.dataPath + "/Temp/0_Data/VipInfoList.json";
        // If the file is missing, the loaded data stays as it was and nothing is logged.
        if (File.Exists(dataPath))
        {
            StreamReader sr = new StreamReader(dataPath);
            string json = sr.ReadToEnd();

            sr.Close();
			InfoContents.Clear();
			VipInfoList.Clear();
            Load(json);
        }
    }
}
