// Part of the NGUI replacement: UIRect (anything with an alpha) and UIWidget (a coloured rectangle with a
// pivot, size and depth). The stand-in draws nothing; widgets keep their values.
using UnityEngine;

public class UIRect : MonoBehaviour
{
	[SerializeField] protected float mAlpha = 1f;

	public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }

	/// The nearest rect above this one in the hierarchy.
	public UIRect parent
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
			}
			return null;
		}
	}

	// The stand-in keeps no anchors, so there is nothing to reset or update.
	public void ResetAnchors () { }
	public void UpdateAnchors () { }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Material mMat;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public virtual int width { get { return mWidth; } set { mWidth = value; } }
	public virtual int height { get { return mHeight; } set { mHeight = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
	public virtual Material material { get { return mMat; } set { mMat = value; } }

	/// Where the pivot sits in the rectangle: (0,0) bottom left to (1,1) top right.
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	/// Changing the pivot moves the transform so that the rectangle stays where it is.
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector2 before = pivotOffset;
			mPivot = value;
			Vector2 after = pivotOffset;
			Transform t = transform;
			Vector3 shift = new Vector3((after.x - before.x) * width, (after.y - before.y) * height, 0f);
			t.localPosition += t.localRotation * Vector3.Scale(t.localScale, shift);
		}
	}

	/// The rectangle in the widget's own space.
	public Bounds CalculateBounds ()
	{
		Vector2 po = pivotOffset;
		return new Bounds(new Vector3((0.5f - po.x) * width, (0.5f - po.y) * height, 0f), new Vector3(width, height, 0f));
	}

	/// Rounds the position to whole pixels; sized widgets also take their content's size.
	public virtual void MakePixelPerfect ()
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public virtual void MarkAsChanged () { }

	/// Fits a box collider on the widget to its rectangle.
	public void ResizeCollider ()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Bounds b = CalculateBounds();
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, box.size.z);
	}
}
