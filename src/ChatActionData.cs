using System.Collections.Generic;
using fastJSON;

/// <summary>
/// A chat action: Type "Command" rows are the emotion buttons, Content the text sent (a "/"
/// command), Icon the button sprite.
/// </summary>
public class ChatActionInfo
{
	public string Type;
	public string Content;
	public string Icon;
}

public class ChatActionData : GameData
{
	public static List<ChatActionInfo> ChatActionInfoList = new List<ChatActionInfo>();

	public static void Load(JsonData json)
	{
		ChatActionInfoList.Clear();
		json.FillObject<ChatActionData>();
		TELSAVAN.Log("[ ChatActionData ] Loaded!");
	}
}
