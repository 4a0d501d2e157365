/*
 * UITweener that passes Mathf.Lerp(from, to, factor) to a callback on each update; from 10 to 0 at
 * factor 0.5 passes 5.
 */
using UnityEngine;

public class TweenFunc : UITweener
{
	public float from;
	public float to;
	public System.Action<float> func;

	protected override void OnUpdate (float factor, bool isFinished)
	{
		float value = (Mathf.Lerp( from, to, factor ));
		func( value );
	}

	static public TweenFunc Begin (GameObject go, System.Action<float> action, float duration, float from, float to)
	{
		TweenFunc comp = UITweener.Begin<TweenFunc>(go, duration);
		comp.from = from;
		comp.to = to;
		comp.func = action;

		// A zero or negative duration applies the end value at once and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
	
}
