// Part of the NGUI replacement: a text widget. It keeps its text and style, measures the text with the
// stand-in font of NGUIText, and resizes itself to the text when its overflow method says so.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public bool applyGradient;
	public Overflow overflowMethod = Overflow.ShrinkContent;

	public string text { get { return mText; } set { mText = value ?? ""; Fit(); } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; Fit(); } }

	/// The size that the text takes when printed (wrapped at the width unless the label grows freely).
	public Vector2 printedSize
	{
		get { return NGUIText.CalculatePrintedSize(mText, mFontSize, overflowMethod == Overflow.ResizeFreely ? 0 : width); }
	}

	public override void MakePixelPerfect ()
	{
		base.MakePixelPerfect();
		Fit();
	}

	void Fit ()
	{
		if (overflowMethod != Overflow.ResizeFreely && overflowMethod != Overflow.ResizeHeight) return;
		Vector2 s = printedSize;
		if (overflowMethod == Overflow.ResizeFreely) mWidth = System.Math.Max(2, Mathf.CeilToInt(s.x));
		mHeight = System.Math.Max(2, Mathf.CeilToInt(s.y));
	}
}
