using System.Text.RegularExpressions;

/// <summary>
/// Chat text against ChatActionData: "Slang" rows are masked, a "/" command or a "Word" row in
/// the text gives the emotion the speaker plays (the row's Icon names the emotion).
/// </summary>
public static class ChatAction
{
	public static string CheckChatSlang(string msg, string mask)
	{
		foreach (ChatActionInfo info in ChatActionData.ChatActionInfoList)
		{
			if (info.Type == "Slang" && !string.IsNullOrEmpty(info.Content))
				msg = Regex.Replace(msg, Regex.Escape(info.Content), m => new string(' ', m.Length).Replace(" ", mask), RegexOptions.IgnoreCase);
		}
		return msg;
	}

	public static string CmdAction(string msg)
	{
		string cmd = msg.Trim().Split(' ')[0];
		foreach (ChatActionInfo info in ChatActionData.ChatActionInfoList)
		{
			if (info.Type == "Command" && info.Content == cmd)
				return info.Icon;
		}
		return string.Empty;
	}

	public static string WordAction(string msg)
	{
		foreach (ChatActionInfo info in ChatActionData.ChatActionInfoList)
		{
			if (info.Type == "Word" && !string.IsNullOrEmpty(info.Content) && msg.Contains(info.Content))
				return info.Icon;
		}
		return string.Empty;
	}
}
