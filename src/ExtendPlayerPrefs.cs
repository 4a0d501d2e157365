using System;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs with bools (stored as 1/0) and text of any alphabet: the UTF8 variants store the
/// UTF-8 bytes as Base64, so account names in Korean or Chinese survive every platform's store.
/// </summary>
public class ExtendPlayerPrefs
{
	public static bool GetBool(string key, bool defaultValue = false)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static float GetFloat(string key, float defaultValue = 0f)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(key, value);
	}

	public static string GetString(string key, string defaultValue = "")
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	/// <summary>
	/// A missing key, or a value that was not stored by SetStringUTF8, gives defaultValue.
	/// </summary>
	public static string GetStringUTF8(string key, string defaultValue = "")
	{
		string stored = PlayerPrefs.GetString(key, string.Empty);
		if (string.IsNullOrEmpty(stored))
			return defaultValue;
		try
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(stored));
		}
		catch (FormatException)
		{
			return defaultValue;
		}
	}

	public static void SetStringUTF8(string key, string value)
	{
		PlayerPrefs.SetString(key, string.IsNullOrEmpty(value) ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}
}
