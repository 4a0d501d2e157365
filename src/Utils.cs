using System;
using UnityEngine;

public class Utils
{
	static System.Random random = new System.Random();

	/// <summary>
	/// A colour from 0-255 components.
	/// </summary>
	public static Color ColorInt(float r, float g, float b)
	{
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// A whole number from min to max, both included (1, 100 rolls a percentage).
	/// </summary>
	public static int RandomRange(int min, int max)
	{
		return max < min ? min : random.Next(min, max + 1);
	}

	public static float RandomRange(float min, float max)
	{
		return min + (float)random.NextDouble() * (max - min);
	}

	/// <summary>
	/// An index below count: 0 to count - 1.
	/// </summary>
	public static int RandomCount(int count)
	{
		return count <= 0 ? 0 : random.Next(count);
	}

	/// <summary>
	/// A whole number from min to max, both included.
	/// </summary>
	public static int RandomCount(int min, int max)
	{
		return RandomRange(min, max);
	}

	/// <summary>
	/// Real time since the last frame, whatever the battle speed; measured by the UnscaledTime
	/// component that battles add.
	/// </summary>
	public static float UnscaledDeltaTime()
	{
		return UnscaledTime.deltaTime;
	}

	/// <summary>
	/// The descendant (at any depth, inactive ones too) with the name; the first found depth-first.
	/// </summary>
	public static Transform FindChildByName(string name, Transform parent)
	{
		if (parent == null)
			return null;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindChildByName(name, child);
			if (found != null)
				return found;
		}
		return null;
	}

	public static Transform FindTransform(Transform parent, string name)
	{
		return FindChildByName(name, parent);
	}

	/// <summary>
	/// A Unix time stamp (seconds) as local time.
	/// </summary>
	public static DateTime TimeStampToDate(int timeStamp)
	{
		return TimeStampToDate64(timeStamp);
	}

	public static DateTime TimeStampToDate64(long timeStamp)
	{
		return DateTimeOffset.FromUnixTimeSeconds(timeStamp).LocalDateTime;
	}

	/// <summary>
	/// Appends the Korean particle that fits the word's last syllable: withoutFinal after a vowel
	/// (를, 가), withFinal after a final consonant (을, 이). Closing brackets and tags around the
	/// word are skipped when looking for the last syllable.
	/// </summary>
	public static string AttachPostposition(string word, string withoutFinal, string withFinal)
	{
		if (string.IsNullOrEmpty(word))
			return word;
		for (int i = word.Length - 1; i >= 0; i--)
		{
			char c = word[i];
			if (c >= '\uAC00' && c <= '\uD7A3')
				return word + (((c - 0xAC00) % 28) == 0 ? withoutFinal : withFinal);
			if (char.IsLetterOrDigit(c))
				break;
		}
		return word + withFinal;
	}
}
