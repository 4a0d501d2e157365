/*
 * State effect definitions with key lists are kept in a static list that Load clears and refills
 * from JSON. GetData returns the first entry with a matching Id by linear scan, or null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

public class StateEffectInfo
{
	public string Id;
	public string Type;
	public string Name;
	public string Animclip;
	public string Icon;
	public string Desc;
	public List<KeyInfo> KeyList = new List<KeyInfo>();
}

public class StateEffectData : GameData
{
	public static List<StateEffectInfo> StateEffectInfoList = new List<StateEffectInfo>();

	public static StateEffectInfo GetData(string id)
	{
		for (int i = 0; i < StateEffectInfoList.Count; ++i)
		{
			if (StateEffectInfoList[i].Id == id)
			{
				return StateEffectInfoList[i];
			}
		}

		return null;
	}

	public static void Load( fastJSON.JsonData json)
    {
        StateEffectInfoList.Clear();

        json.FillObject<StateEffectData>();

		TELSAVAN.Log("[ StateEffectData ] Loaded!");
    }    
}
