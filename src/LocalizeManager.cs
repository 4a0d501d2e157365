using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text in the player's language. Keys are the Korean source texts or text ids of the translate
/// table (TranslateDic, loaded from Resources/TranslateDicData); a text the table does not know
/// is shown as it is.
/// </summary>
public class LocalizeManager
{
	/// <summary>"kor", "jpn", "chn" or "eng": the column of the translate table in use.</summary>
	static string currentLanguage = "kor";

	public static string GetCurrentLanguage()
	{
		return currentLanguage;
	}

	/// <summary>
	/// The text of key in the current language, filled with args as string.Format does.
	/// </summary>
	public static string Translate(string key, params object[] args)
	{
		if (string.IsNullOrEmpty(key))
			return key;
		string text = key;
		TranslateInfo info = TranslateDic.GetData(TranslateDic.GetKeyHash(key));
		if (info != null)
		{
			string t = currentLanguage == "jpn" ? info.jpn : currentLanguage == "chn" ? info.chn : currentLanguage == "eng" ? info.eng : info.kor;
			if (!string.IsNullOrEmpty(t))
				text = t;
		}
		return args == null || args.Length == 0 ? text : SafeFormat(text, args);
	}

	/// <summary>
	/// format filled with the translated key as {0} and args from {1} on, e.g.
	/// Format("{0} : {1}", "전투력", 1200).
	/// </summary>
	public static string Format(string format, string key, params object[] args)
	{
		object[] all = new object[(args == null ? 0 : args.Length) + 1];
		all[0] = Translate(key);
		if (args != null)
			Array.Copy(args, 0, all, 1, args.Length);
		return SafeFormat(format, all);
	}

	/// <summary>
	/// Translates the text of every label under root, hidden ones too (prefabs are made with the
	/// source texts).
	/// </summary>
	public static void PrefabTranslate(GameObject root)
	{
		if (root == null)
			return;
		foreach (UILabel label in root.GetComponentsInChildren<UILabel>(true))
			if (!string.IsNullOrEmpty(label.text))
				label.text = Translate(label.text);
	}

	static string SafeFormat(string format, object[] args)
	{
		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			return format;
		}
	}
}
