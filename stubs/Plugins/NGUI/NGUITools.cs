// Part of the NGUI replacement: NGUITools (making, finding, showing and destroying interface objects) and
// NGUIMath (widget bounds).
using UnityEngine;

static public class NGUITools
{
	/// A new empty object under the parent, at the parent's origin and on its layer.
	static public GameObject AddChild (GameObject parent)
	{
		return Attach(parent, new GameObject());
	}

	/// A copy of the prefab under the parent, at the parent's origin and on its layer.
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		return Attach(parent, prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject());
	}

	static GameObject Attach (GameObject parent, GameObject go)
	{
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// A new child object carrying a widget of type T at the given depth.
	static public T AddWidget<T> (GameObject go, int depth) where T : UIWidget
	{
		GameObject child = AddChild(go);
		child.name = typeof(T).Name;
		T w = child.AddComponent<T>();
		w.depth = depth;
		return w;
	}

	static public UISprite AddSprite (GameObject go, UIAtlas atlas, string spriteName, int depth)
	{
		UISprite sprite = AddWidget<UISprite>(go, depth);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	static public void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	static public bool GetActive (GameObject go) { return go != null && go.activeInHierarchy; }

	static public bool GetActive (this MonoBehaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// Destroys the object; a game object leaves its parent at once, so that the parent's child list no
	/// longer holds it.
	static public void Destroy (Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// The top object of the hierarchy that the object is in.
	static public GameObject GetRoot (GameObject go)
	{
		Transform t = go.transform;
		while (t.parent != null) t = t.parent;
		return t.gameObject;
	}

	/// The first camera that draws the layer.
	static public Camera FindCameraForLayer (int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if ((cam.cullingMask & mask) != 0) return cam;
		return null;
	}
}

static public class NGUIMath
{
	/// A point of the object's space expressed in the space of root, an ancestor of it (or in world space
	/// when root is null or not an ancestor).
	static public Vector3 ToSpaceOf (Transform root, Transform t, Vector3 p)
	{
		for (; t != null && t != root; t = t.parent)
			p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
		return p;
	}

	static public Bounds CalculateRelativeWidgetBounds (Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	/// Bounds of the active widgets under content (itself included), in the space of relativeTo; with no
	/// widget, an empty box at the content's origin.
	static public Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content)
	{
		Vector3 min = Vector3.zero, max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled || !w.gameObject.activeInHierarchy) continue;
			Bounds b = w.CalculateBounds();
			for (int i = 0; i < 4; ++i)
			{
				Vector3 c = new Vector3(i < 2 ? b.min.x : b.max.x, (i & 1) == 0 ? b.min.y : b.max.y, 0f);
				c = ToSpaceOf(relativeTo, w.transform, c);
				if (!any) { min = max = c; any = true; continue; }
				min = new Vector3(System.Math.Min(min.x, c.x), System.Math.Min(min.y, c.y), System.Math.Min(min.z, c.z));
				max = new Vector3(System.Math.Max(max.x, c.x), System.Math.Max(max.y, c.y), System.Math.Max(max.z, c.z));
			}
		}
		if (!any) return new Bounds(ToSpaceOf(relativeTo, content, Vector3.zero), Vector3.zero);
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
