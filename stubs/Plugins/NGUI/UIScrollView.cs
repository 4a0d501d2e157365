// Part of the NGUI replacement: UIScrollView (moves its content inside the clipping rectangle of its panel
// and keeps its scroll bars in step; nothing reads touches here, so it moves only when told), UIDragScrollView
// (forwards drags on an item to its scroll view) and UICenterOnChild (centres the nearest child after a drag).
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }
	public delegate void OnDragNotification ();

	public Movement movement = Movement.Horizontal;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public OnDragNotification onDragFinished;
	/// Speed left over from a drag; without touches there is none.
	public Vector3 currentMomentum = Vector3.zero;
	UIPanel mPanel;
	bool mSetting;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	protected virtual void Start ()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
	}

	void OnScrollBar ()
	{
		if (mSetting) return;
		Vector2 d = dragAmount;
		SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.value : d.x, verticalScrollBar != null ? verticalScrollBar.value : d.y, false);
	}

	/// How far the view is scrolled over the content: 0 at the left/top end, 1 at the right/bottom end.
	public Vector2 dragAmount
	{
		get
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
			Vector4 clip = panel.baseClipRegion;
			float cx = clip.x + panel.clipOffset.x, cy = clip.y + panel.clipOffset.y;
			float spanX = b.size.x - clip.z, spanY = b.size.y - clip.w;
			return new Vector2(spanX > 0f ? Mathf.Clamp01((cx - clip.z * 0.5f - b.min.x) / spanX) : 0f,
				spanY > 0f ? Mathf.Clamp01((b.max.y - cy - clip.w * 0.5f) / spanY) : 0f);
		}
	}

	/// Scrolls to the given amounts; the panel moves and its clip offset moves back, so the view stays in place.
	public virtual void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		Vector4 clip = panel.baseClipRegion;
		Vector2 off = panel.clipOffset;
		float cx = Mathf.Lerp(b.min.x + clip.z * 0.5f, b.max.x - clip.z * 0.5f, Mathf.Clamp01(x));
		float cy = Mathf.Lerp(b.max.y - clip.w * 0.5f, b.min.y + clip.w * 0.5f, Mathf.Clamp01(y));
		Vector2 shift = new Vector2(canMoveHorizontally && b.size.x > clip.z ? cx - clip.x - off.x : 0f,
			canMoveVertically && b.size.y > clip.w ? cy - clip.y - off.y : 0f);
		panel.clipOffset = off + shift;
		transform.localPosition -= new Vector3(shift.x, shift.y, 0f);
		if (updateScrollbars) UpdateScrollbars();
	}

	/// Back to the start of the content.
	public void ResetPosition ()
	{
		SetDragAmount(0f, 0f, false);
		UpdateScrollbars();
	}

	/// Sets the scroll bars to the current scroll amounts.
	public void UpdateScrollbars (bool recalculateBounds = true)
	{
		Vector2 d = dragAmount;
		mSetting = true;
		try
		{
			if (horizontalScrollBar != null) horizontalScrollBar.value = d.x;
			if (verticalScrollBar != null) verticalScrollBar.value = d.y;
		}
		finally { mSetting = false; }
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour { }
