/*
 * Loads costume definitions into a static list and indexes them by Id in a private dictionary;
 * each costume has stat bonuses plus move, EXP, collect and gold extras. Load must clear both
 * collections, fill the list, then call PrepareData, because GetData reads only the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

#region Data

public class CostumeInfo : ItemBase
{
	public int Attack;
	public int Defence;
	public int HP;
	public int Evade;
	public int Cri;
	public int Cri_Dmg;

	public int MoveSpeed; // 이동속도 증가 
	public int ExtraEXP;	// 부가경험치 증가 
	public int CollectSpeed; // 자원 채취 시 추가 채취량 증가 
	public int ExtraGold;	// 추가골드

	public string DescInfo;
	public void PrepareData()
	{
	}
}

public class CostumeData : GameData
{
	public static string dataPath = Application.streamingAssetsPath + "/CostumeData.txt";

	static Dictionary<string, CostumeInfo> InfoContents = new Dictionary<string, CostumeInfo>();
	public static List<CostumeInfo> CostumeInfoList = new List<CostumeInfo>();

	public static CostumeInfo GetData(string id)
	{
		// Null or empty ids return null at once without a log, since a null dictionary key would
		// throw in TryGetValue.
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		CostumeInfo result = null;
		InfoContents.TryGetValue(id, out result);
		if (result == null)
		{
			TELSAVAN.Log("RewardInfo not found!  = " + id);
		}
		return result;
	}
	public static void PrepareData()
	{
		for (int i = 0; i < CostumeInfoList.Count; i++)
		{
			CostumeInfoList[i].PrepareData();
			// JsonIndex records each costume's position in the loaded list.
			CostumeInfoList[i].JsonIndex = i;
			// A repeated or null Id makes Add throw, which leaves the remaining entries unindexed.
			InfoContents.Add(CostumeInfoList[i].Id, CostumeInfoList[i]);
		}
	}
	public static void Load(fastJSON.JsonData json)
	{
		InfoContents.Clear();
		CostumeInfoList.Clear();

		json.FillObject<CostumeData>();

		PrepareData();

		TELSAVAN.Log("[ CostumeData ] Loaded!");
	}
}
#endregion
