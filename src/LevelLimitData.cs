/*
 * Holds level gates for game features, each tied to one or more tags, a required level and a deny
 * message. Feature checks look a tag up through GetDataByTag and compare the row's Level with the
 * player's current level. A tag with no row counts as open. Rows load from JsonData, from a JSON
 * string, or from a local file that feeds the string overload.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;


public class LevelLimitInfo
{
	public int Level;
	public int VIP_Level;
	public string Title;
	public string Desc;
	public string DenyMsg;
	public bool Show;
	public List<string> Tags = new List<string>();

	public LevelLimitInfo ()
	{
	}
}

public class LevelLimitData : GameData
{

	public static string dataPath = Application.streamingAssetsPath + "/LevelLimitData.txt";
	public static List<LevelLimitInfo> LevelLimitInfoList = new List<LevelLimitInfo> ();
    
	public LevelLimitData ()
	{}

	public static LevelLimitInfo GetData (int level)
	{
		foreach (LevelLimitInfo info in LevelLimitInfoList) 
		{
			if (info.Level == level) 
			{
				return info;
			}
		}

			
		return null;
	}

	/// <summary>
	/// Returns the first row, in list order, that carries the tag anywhere in its Tags, or null
	/// when none does.
	/// </summary>
	public static LevelLimitInfo GetDataByTag (string tag)
	{
		foreach (LevelLimitInfo info in LevelLimitInfoList)
		{
            foreach( string curtag in info.Tags)
            {
                if (curtag == tag)
                {
                    return info;
                }
            }
		}
		return null;
	}

    /// <summary>
    /// Open when the player level is at least the row's Level. Below that it returns false and, if
    /// raiseMsg is set, pops the row's DenyMsg.
    /// </summary>
    public static bool IsOpen(string tag, bool raiseMsg = true)
    {
        LevelLimitInfo info = GetDataByTag(tag);
        if (info == null) return true;
        if (info.Level > PlayerHeros.Player.Status.LV)
        {
            if (raiseMsg)
            {
                popSmallNotice.Pop(info.DenyMsg, 2f);
            }
            return false;
        }

        return true;
    }
    /// <summary>
    /// True only for the first gap levels after unlocking. Example: Level 10 with gap 3 gives true
    /// at player levels 10, 11 and 12, and false at 9 and at 13. An unknown tag returns true.
    /// </summary>
    public static bool IsRedDotShowLevel(string tag, int gap)
    {
        LevelLimitInfo info = GetDataByTag(tag);
        if (info == null) return true;
        if (info.Level > PlayerHeros.Player.Status.LV) return false;
        if (info.Level + gap <= PlayerHeros.Player.Status.LV) return false;
        return true;
    }

	public static void Save ()
	{
		LevelLimitData limitData = new LevelLimitData ();
		string json = JSONSerializer.Serialize<LevelLimitData> (limitData);
		StreamWriter sr = new StreamWriter (dataPath);
		sr.Write (json);
		sr.Close ();
	}

	public static void Load(string json)
	{
        if (json == null)
        {
            return;
        }
        LevelLimitInfoList.Clear();
        LevelLimitData limitData = JSONSerializer.Deserialize<LevelLimitData>(json);
		TELSAVAN.Log ("[ LevelLimitData ] Loaded!");
	}


	public static void Load (JsonData json)
	{
		// A null argument returns before clearing, keeping the previous rows.
		if (json is null) 
		{
			return;
		}
		LevelLimitInfoList.Clear ();
		json.FillObject<LevelLimitData>();

		TELSAVAN.Log ("[ LevelLimitData ] Loaded!");
	}

	public static void LoadFromLocal()
	{
		// This local path shadows the static dataPath and points at a JSON file under
		// Application.dataPath. When the file is missing, only a log line is written.
		string dataPath = Application.dataPath + "/Temp/0_Data/LevelLimitData.json";
		TELSAVAN.Log (dataPath);
		if (File.Exists(dataPath)) 
		{
			StreamReader sr =new StreamReader(dataPath);
			string json = sr.ReadToEnd();
			sr.Close ();
			Load (json);
		}
		else
		{
            TELSAVAN.Log ("not found LevelLimitData file");
		}
	}
}
