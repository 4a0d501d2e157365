using System.Collections;
using UnityEngine;

/// <summary>
/// Chained iTween calls: go.iMoveTo().Islocal(true).X(0).Time(0.3f).EaseType(...).OnComplete("Done").Start().
/// Each setter fills one iTween argument; Start launches the tween.
/// </summary>
public static class iTweenExtension
{
	public class Tween
	{
		readonly GameObject target;
		readonly bool scaleFrom;
		readonly Hashtable args = new Hashtable();

		public Tween(GameObject target, bool scaleFrom)
		{
			this.target = target;
			this.scaleFrom = scaleFrom;
		}

		Tween Set(string key, object value)
		{
			args[key] = value;
			return this;
		}

		public Tween X(float x) { return Set("x", x); }
		public Tween Y(float y) { return Set("y", y); }
		public Tween Scale(Vector3 scale) { return Set("scale", scale); }
		public Tween Time(float time) { return Set("time", time); }
		public Tween Islocal(bool isLocal) { return Set("islocal", isLocal); }
		public Tween IgnoreTimesSale(bool ignore) { return Set("ignoretimescale", ignore); }
		public Tween EaseType(iTween.EaseType ease) { return Set("easetype", ease); }
		/// <summary>The method of the target object called by name when the tween ends.</summary>
		public Tween OnComplete(string method) { return Set("oncomplete", method); }

		public void Start()
		{
			Hashtable h = iTween.Hash();
			foreach (DictionaryEntry e in args)
				h[e.Key] = e.Value;
			if (scaleFrom)
				iTween.ScaleFrom(target, h);
			else
				iTween.MoveTo(target, h);
		}
	}

	public static Tween iMoveTo(this GameObject go)
	{
		return new Tween(go, false);
	}

	/// <summary>Scales from the given scale back to the current one.</summary>
	public static Tween iScaleFrom(this GameObject go)
	{
		return new Tween(go, true);
	}

	public static void iStop(this GameObject go)
	{
		iTween.Stop(go);
	}
}
