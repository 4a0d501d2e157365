/*
 * Holds tutorial chapter scripts, loaded from JSON text assets, in a static list and looks them up
 * by chapter id. LoadFromLocal parses one chapter, normalizes its conversation sub ids through
 * Prepare, and appends the chapter.
 */
using fastJSON;
using System.Collections.Generic;
using UnityEngine;

public class TutorialConv
{
	public int sub_id;

	public string type;

	public string evt_type;

	public string evt_action;

	public string dp_type;

	public string location;

	public string name;

	public string message;
}
public class TutorialChapter
{
	public int ChapterId;

	public string ChapterCondition;

	public string ChapterName;

	public string QuestId;

	public string QuestNPC;

	public string QuestClearType;

	public int PrevId;

	public int NextId;

	public List<TutorialConv> Conversations = new List<TutorialConv>();

	/// <summary>
	/// Fills sub_id forward with the running maximum: any entry not larger than the highest seen so
	/// far takes that maximum. For example, 1, 0, 0, 2, 0 becomes 1, 1, 1, 2, 2.
	/// </summary>
	public void Prepare()
	{
		int maxSubId = 0;
		foreach (TutorialConv conv in this.Conversations)
		{
			if (conv.sub_id > maxSubId)
			{
				maxSubId = conv.sub_id;
			}
			else
			{
				conv.sub_id = maxSubId;
			}
		}
	}
}
public class TutorialData
{
	public static List<TutorialChapter> TutorialChapterInfoList = new List<TutorialChapter>();

	/// <summary>
	/// A linear search that returns the first chapter with a matching id, or null if none is
	/// loaded.
	/// </summary>
	public static TutorialChapter GetData(int chapter_id)
	{
		for (int i = 0; i < TutorialData.TutorialChapterInfoList.Count; i++)
		{
			if (TutorialData.TutorialChapterInfoList[i].ChapterId == chapter_id)
			{
				return TutorialData.TutorialChapterInfoList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Appends without checking ids; GetData returns only the first match.
	/// </summary>
	public static void SetData(TutorialChapter chapterData)
	{
		TutorialData.TutorialChapterInfoList.Add(chapterData);
	}

	public static void PrepareData()
	{
	}

	public static void Save()
	{
	}

	public static void Load(JsonData json)
	{
	}

	public static void LoadFromLocal(int chapter_id)
	{
		TELSAVAN.Log("tutorialtalk_" + chapter_id);
		// If the resource is missing, the method returns with nothing added.
		TextAsset textAsset = Resources.Load("Scenario/TutorialTalk_" + chapter_id) as TextAsset;
		if (textAsset == null)
		{
			return;
		}
		JsonData jsonData = JSON.Parse(textAsset.text) as JsonData;
		jsonData.FillObject<TutorialChapter>();
		TutorialChapter obj = jsonData.ToObject<TutorialChapter>();
		obj.Prepare();
		TutorialData.SetData(obj);
		TELSAVAN.Log("[ TutorialData ] Loaded!");
	}
}
