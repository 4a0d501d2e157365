using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens a plain number from one value to another over a duration (real time), passing each
/// value to onValueChangedCall; the last value passed is exactly the target. The finish callback
/// runs once the target is reached.
/// </summary>
public class TELSAVANTweenNum : MonoBehaviour
{
	public float from;
	public float to;
	public float duration = 1f;
	public List<Action<float>> onValueChangedCall = new List<Action<float>>();

	float elapsed;
	Action onFinished;

	/// <summary>
	/// Starts (or restarts) the tween on go, reusing its TELSAVANTweenNum if it has one; the
	/// value callbacks already added stay.
	/// </summary>
	public static TELSAVANTweenNum Begin(GameObject go, float duration, float from, float to)
	{
		TELSAVANTweenNum tween = go.GetComponent<TELSAVANTweenNum>();
		if (tween == null)
			tween = go.AddComponent<TELSAVANTweenNum>();
		tween.duration = duration;
		tween.from = from;
		tween.to = to;
		tween.elapsed = 0f;
		tween.onFinished = null;
		tween.enabled = true;
		return tween;
	}

	public void SetOnFinished(Action callback)
	{
		onFinished = callback;
	}

	void Update()
	{
		elapsed += Time.unscaledDeltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		float value = t >= 1f ? to : Mathf.Lerp(from, to, t);
		foreach (Action<float> call in onValueChangedCall.ToArray())
			call(value);
		if (t >= 1f)
		{
			enabled = false;
			Action done = onFinished;
			onFinished = null;
			if (done != null)
				done();
		}
	}
}
