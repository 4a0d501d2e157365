// Part of the NGUI replacement: UITweener moves a value from `from` to `to` over `duration` seconds, frame by
// frame in Update (after `delay`; once, looping or back and forth; along a method's curve), then runs its
// onFinished calls, sends callWhenFinished to eventReceiver and disables itself. TweenAlpha, TweenPosition,
// TweenRotation and TweenScale tween an alpha, the local position, the local rotation and the local scale.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// Reshapes the eased factor when set (maps 0..1 onto 0..1).
	public AnimationCurve animationCurve;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor;
	float mDirection = 1f;
	bool mStarted;
	float mStartTime;

	protected virtual void Update ()
	{
		float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (!mStarted) { mStarted = true; mStartTime = now + delay; }
		if (now < mStartTime) return;
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float f = mFactor + (duration > 0f ? dt / duration : 1f) * mDirection;
		bool finished = false;
		if (style == Style.Loop) f -= System.MathF.Floor(f);
		else if (style == Style.PingPong && (f > 1f || f < 0f))
		{
			f = f > 1f ? 2f - f : -f;
			mDirection = -mDirection;
		}
		else if (mDirection > 0f ? f >= 1f : f <= 0f) finished = true;
		mFactor = Mathf.Clamp01(f);
		Sample(mFactor, finished);
		if (!finished) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished);
	}

	/// Applies the value at factor (0..1) along the method's curve.
	public void Sample (float factor, bool isFinished)
	{
		float v = Mathf.Clamp01(factor);
		const float pi = 3.14159265f;
		if (method == Method.EaseIn) v = 1f - System.MathF.Sin(0.5f * pi * (1f - v));
		else if (method == Method.EaseOut) v = System.MathF.Sin(0.5f * pi * v);
		else if (method == Method.EaseInOut) v = v - System.MathF.Sin(2f * pi * v) / (2f * pi);
		if (animationCurve != null && animationCurve.keys.Length > 0) v = animationCurve.Evaluate(v);
		OnUpdate(v, isFinished);
	}

	protected abstract void OnUpdate (float factor, bool isFinished);

	/// Plays towards `to` (forward) or towards `from`, from where the tween now is.
	public void Play (bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward () { Play(true); }
	public void PlayReverse () { Play(false); }

	/// Back to the start of the current direction, the value applied; the delay counts again.
	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = mDirection > 0f ? 0f : 1f;
		Sample(mFactor, false);
	}

	public void SetOnFinished (EventDelegate del) { EventDelegate.Set(onFinished, del); }
	public void SetOnFinished (EventDelegate.Callback call) { EventDelegate.Set(onFinished, new EventDelegate(call)); }
	public void AddOnFinished (EventDelegate del) { EventDelegate.Add(onFinished, del); }
	public void AddOnFinished (EventDelegate.Callback call) { EventDelegate.Add(onFinished, new EventDelegate(call)); }
	public void RemoveOnFinished (EventDelegate del) { EventDelegate.Remove(onFinished, del); }

	/// The tweener of type T on the object (added if missing), set to play once forward from the start over
	/// duration seconds. Its onFinished calls stay.
	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.enabled = true;
		return comp;
	}

	/// Ends a zero-length tween at once with its final value.
	protected void FinishIfInstant ()
	{
		if (duration > 0f) return;
		Sample(1f, true);
		enabled = false;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	UIRect mRect;

	/// The alpha of the object's widget or panel.
	public float value
	{
		get { if (mRect == null) mRect = GetComponent<UIRect>(); return mRect != null ? mRect.alpha : 1f; }
		set { if (mRect == null) mRect = GetComponent<UIRect>(); if (mRect != null) mRect.alpha = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	static public TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

	public void SetStartToCurrentValue () { from = value; }
}

public class TweenRotation : UITweener
{
	/// Euler angles.
	public Vector3 from;
	public Vector3 to;

	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }

	static public TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		comp.FinishIfInstant();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

	static public TweenScale Begin (GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		comp.FinishIfInstant();
		return comp;
	}
}
