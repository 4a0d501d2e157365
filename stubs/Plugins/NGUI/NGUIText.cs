// Part of the NGUI replacement: text helpers. NGUI markup ([rrggbb], [-], [b], [url=...] and the like) is
// stripped; glyphs are measured with a fixed-pitch stand-in font: half the font size for a narrow character,
// the whole size for a wide one (Hangul, kana, CJK, full-width forms).
using System.Text;
using UnityEngine;

static public class NGUIText
{
	/// The font size that GetGlyphWidth measures with.
	static public int fontSize = 16;

	static public float GetGlyphWidth (int ch, int prev)
	{
		if (ch < 32) return 0f;
		bool wide = (ch >= 0x1100 && ch <= 0x115F) || (ch >= 0x2E80 && ch <= 0xA4CF) || (ch >= 0xAC00 && ch <= 0xD7A3)
			|| (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFF00 && ch <= 0xFF60) || (ch >= 0xFFE0 && ch <= 0xFFE6);
		return wide ? fontSize : fontSize * 0.5f;
	}

	static readonly string[] mTags = { "b", "i", "u", "s", "c", "t", "sub", "sup", "/b", "/i", "/u", "/s", "/c", "/t", "/sub", "/sup", "/url", "-" };

	/// Length of the markup tag that starts at index, or 0 when none starts there.
	static int TagLength (string text, int index)
	{
		if (text[index] != '[') return 0;
		int end = text.IndexOf(']', index);
		if (end < 0) return 0;
		string tag = text.Substring(index + 1, end - index - 1);
		bool hex = (tag.Length == 6 || tag.Length == 8);
		for (int i = 0; hex && i < tag.Length; ++i) hex = System.Uri.IsHexDigit(tag[i]);
		if (hex || System.Array.IndexOf(mTags, tag.ToLowerInvariant()) >= 0 || tag.StartsWith("url=")) return end - index + 1;
		return 0;
	}

	/// The text without its markup tags.
	static public string StripSymbols (string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int n = TagLength(text, i);
			if (n > 0) { i += n; continue; }
			sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	/// Width of the longest line and height of all lines of the text; lines wrap at maxWidth when it is above 0.
	static public Vector2 CalculatePrintedSize (string text, int size, int maxWidth)
	{
		text = StripSymbols(text);
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		int keep = fontSize;
		fontSize = size;
		float x = 0f, widest = 0f;
		int lines = 1;
		foreach (char c in text)
		{
			if (c == '\n') { widest = System.Math.Max(widest, x); x = 0f; ++lines; continue; }
			float w = GetGlyphWidth(c, 0);
			if (maxWidth > 0 && x > 0f && x + w > maxWidth) { widest = System.Math.Max(widest, x); x = 0f; ++lines; }
			x += w;
		}
		fontSize = keep;
		return new Vector2(System.Math.Max(widest, x), lines * size);
	}
}
