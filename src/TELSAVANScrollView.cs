using UnityEngine;

/// <summary>
/// The game's scroll view. isEnumerating is raised while a list fills it row by row over several
/// frames, so the content is not clamped to a half-built list.
/// </summary>
public class TELSAVANScrollView : UIScrollView
{
	public bool isEnumerating;

	/// <summary>
	/// Scrolls to the given drag amount, by default the start (top left) of the content.
	/// </summary>
	public void ToZeroPoint(bool updateScrollbars = true, float x = 0f, float y = 0f)
	{
		SetDragAmount(x, y, false);
		if (updateScrollbars)
			UpdateScrollbars(true);
	}

	/// <summary>
	/// Brings the content back inside the view if it was moved past either end.
	/// </summary>
	public void RestrictWithinBounds(bool instant)
	{
		if (isEnumerating)
			return;
		Vector2 d = dragAmount;
		SetDragAmount(d.x, d.y, false);
	}
}
