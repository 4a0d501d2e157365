/*
 * Holds labyrinth map rows in one static list, each row with its monsters, optional boss and
 * reward. Load clears the list and fills it through FillObject. GetData then scans the list by Id,
 * with no separate index.
 */
using System.Collections.Generic;
using UnityEngine;
using fastJSON;

public class LabyrinthInfo
{
	public int Id;
	public int LabyrinthKey;
	public int NextDir;
	public int Line;
	public int Grade;

	public int MonsterValue;
	public float HP;
	public float Attack;
	public _Monster[] Monsters;
	public _Boss Boss;
	public _Reward Reward;

	public class _Monster
	{
		public string Id;
		public int Level;
		public int Grade;
	}

	public class _Boss
	{
		public string Id;
		public float HP;
		public float Attack;
		public float BossScale;
		public _Monster[] Monsters;
	}

	public class _Reward
	{
		public string Id;
		public string RewardType;
		public string Grade;
		public int Count;
	}
}

public class LabyrinthMapData
{
	public LabyrinthMapData ()
	{

	}

	public static List<LabyrinthInfo> LabyrinthMapInfoList = new List<LabyrinthInfo>();
	/// <summary>
	/// Linear scan that returns the first row whose Id matches, or null when none does, so each
	/// lookup costs one pass over the list.
	/// </summary>
	public static LabyrinthInfo GetData(int id)
	{
		for (int i = 0; i < LabyrinthMapInfoList.Count; i++) {
			if (LabyrinthMapInfoList [i].Id == id) {
				return LabyrinthMapInfoList [i];
			}
		}
		return null;
	}

	public void PrepareData (){
		for (int i = 0; i < LabyrinthMapInfoList.Count; i++) {
		}

	}

	public static void Load (JsonData json)
	{
		// Cleared first so a second Load starts from an empty list.
		LabyrinthMapInfoList.Clear ();
		json.FillObject<LabyrinthMapData> ();
		TELSAVAN.Log ("[ LabyrinthMapData ] Loaded!");
	}

}
