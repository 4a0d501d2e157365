// Part of the NGUI replacement: UIPanel (groups widgets, has an alpha, a depth, a render queue setting and a
// clipping rectangle), UIDrawCall (what a panel would draw with; the stand-in draws nothing, so panels hold
// none) and UICamera (the camera that sends interface events, here only its event type).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue { Automatic, StartAt, Explicit }

	public int depth;
	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();
	/// The clipping rectangle: x, y its centre and z, w its size in the panel's space (no clipping when empty).
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;
	public Vector2 clipSoftness;

	// Nothing is drawn, so there is nothing to rebuild.
	public void SetDirty () { }

	/// Whether the widget's rectangle overlaps the panel's clipping rectangle.
	public bool IsVisible (UIWidget w)
	{
		if (w == null || !w.enabled || !w.gameObject.activeInHierarchy) return false;
		if (baseClipRegion.z <= 0f || baseClipRegion.w <= 0f) return true;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, w.transform);
		float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
		return b.max.x >= cx - baseClipRegion.z * 0.5f && b.min.x <= cx + baseClipRegion.z * 0.5f
			&& b.max.y >= cy - baseClipRegion.w * 0.5f && b.min.y <= cy + baseClipRegion.w * 0.5f;
	}
}

public class UIDrawCall : MonoBehaviour
{
	public Material baseMaterial;
	public Material dynamicMaterial;
}

public class UICamera : MonoBehaviour
{
	public enum EventType { World_3D, UI_3D, World_2D, UI_2D }

	public EventType eventType = EventType.UI_3D;
}
