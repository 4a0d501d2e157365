// Part of the NGUI replacement: UIGrid (places its active children in fixed-size cells) and UITable (places
// them in rows and columns sized by their widgets). Both lay out when they start and on Reposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	/// Cells per row (horizontal) or per column (vertical); 0 puts all in one line.
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	protected virtual void Start () { Reposition(); }

	/// The active children, in order.
	static public List<Transform> ActiveChildren (Transform t)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (c.gameObject.activeSelf) list.Add(c);
		}
		return list;
	}

	/// Places the children left to right and top to bottom (or top to bottom, then left to right).
	public virtual void Reposition ()
	{
		List<Transform> list = ActiveChildren(transform);
		for (int i = 0; i < list.Count; ++i)
		{
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			int col = arrangement == Arrangement.Horizontal ? along : across;
			int row = arrangement == Arrangement.Horizontal ? across : along;
			float z = list[i].localPosition.z;
			list[i].localPosition = new Vector3(col * cellWidth, -row * cellHeight, z);
		}
	}
}

public class UITable : MonoBehaviour
{
	/// Cells per row; 0 puts all in one row.
	public int columns;
	public Vector2 padding = Vector2.zero;

	protected virtual void Start () { Reposition(); }

	/// Places the children in rows of `columns`, each column as wide as its widest child and each row as
	/// tall as its tallest, top left first.
	public virtual void Reposition ()
	{
		List<Transform> list = UIGrid.ActiveChildren(transform);
		int cols = columns > 0 ? columns : System.Math.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		Vector2[] corner = new Vector2[list.Count];
		float[] widths = new float[cols], heights = new float[rows];
		for (int i = 0; i < list.Count; ++i)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, list[i]);
			Vector3 p = list[i].localPosition;
			corner[i] = new Vector2(b.min.x - p.x, b.max.y - p.y);
			widths[i % cols] = System.Math.Max(widths[i % cols], b.size.x);
			heights[i / cols] = System.Math.Max(heights[i / cols], b.size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; ++c)
			{
				int i = r * cols + c;
				list[i].localPosition = new Vector3(x + padding.x - corner[i].x, y - padding.y - corner[i].y, list[i].localPosition.z);
				x += widths[c] + padding.x * 2f;
			}
			y -= heights[r] + padding.y * 2f;
		}
	}
}
