/*
 * Holds NPC talk rows in a list plus an Id index. Each row has a name, an icon, two fixed-size
 * string arrays and a list of speech lines. Load clears both tables, fills the list and has
 * PrepareData index each row by Id. GetData returns null and logs for an unknown id.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class TalkInfo
{
	public string _id;
	public string Id;
	public string Name;
	public string Icon;
	/// <summary>
	/// A new TalkInfo starts with both arrays at length 2 holding null entries.
	/// </summary>
	public string[] Func_1 = new string[2];
	public string[] Func_2 = new string[2];
	public List<string> SpeechList = new List<string>();

	public TalkInfo ()
	{
	}
}

public class NPCTalkData : GameData
{
	public static string dataPath = Application.streamingAssetsPath + "/NPCTalkData.txt";
	private static Dictionary<string, TalkInfo> InfoContents = new Dictionary<string, TalkInfo>();

	public static List<TalkInfo> TalkInfoList = new List<TalkInfo>();

	public NPCTalkData ()
	{
	}

	public static void AddData (TalkInfo info)
	{
		TalkInfoList.Add (info);
	}

	public static TalkInfo GetData (string id)
	{
		TalkInfo info = null;
		InfoContents.TryGetValue (id, out info);
		if (info == null) 
		{
			TELSAVAN.Log ("talkInfo not found!  = " + id);
		}
		return info;

	}

	public static void PrepareData ()
	{
		for (int i = 0; i < TalkInfoList.Count; i++) {
			// Dictionary.Add throws on a repeated Id, so talk Ids must be unique within one load.
			InfoContents.Add (TalkInfoList [i].Id, TalkInfoList[i]);
		}
	}

	public static void Save ()
	{
		NPCTalkData talkdatainfo = new NPCTalkData ();
		string json = JSONSerializer.Serialize<NPCTalkData> (talkdatainfo);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}

	public static void Load (JsonData json)
	{
		// Clearing the index first lets Load run again without Add meeting keys from the previous
		// load.
		InfoContents.Clear ();
		TalkInfoList.Clear ();
		json.FillObject<NPCTalkData>();
		PrepareData ();
		TELSAVAN.Log ("[ NPCTalkData ] Loaded!");
	}
}
