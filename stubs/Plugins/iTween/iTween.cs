// Stands in for the iTween add-on: MoveTo/ScaleTo/ScaleFrom/Stop driven by a Hash of arguments,
// moving the transform's values over frames and sending the "oncomplete" message at the end.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, spring, easeOutExpo, easeInOutExpo, easeOutElastic }

	// Hash("key", value, "key", value, ...); keys are read case-insensitively.
	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int k = 0; k + 1 < args.Length; k += 2) h[args[k]] = args[k + 1];
		return h;
	}

	// Keys read: x, y, z, position (MoveTo) / scale (ScaleTo, ScaleFrom), time, delay, easetype,
	// islocal, ignoretimescale, oncomplete, oncompletetarget, oncompleteparams.
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, false, false); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, true, false); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, true, true); }

	public static void Stop(GameObject target)
	{
		foreach (var t in target.GetComponents<iTween>()) { t.stopped = true; Destroy(t); }
	}

	bool scale, from, isLocal, ignoreTimeScale, started, stopped;
	Hashtable args;
	Vector3 start, end;
	float time = 1f, delay, elapsed;
	EaseType ease = EaseType.easeOutExpo;

	/// <summary>
	/// Keys other than those listed, such as speed, looptype, onstart or onupdate, have no effect
	/// here. iTween acts on them.
	/// </summary>
	static void Launch(GameObject target, Hashtable args, bool scale, bool from)
	{
		foreach (var old in target.GetComponents<iTween>())
			if (old.scale == scale && !old.stopped) { old.stopped = true; Destroy(old); }
		var tw = target.AddComponent<iTween>();
		tw.scale = scale; tw.from = from; tw.args = args;
		if (args.ContainsKey("time")) tw.time = Convert.ToSingle(args["time"]);
		if (args.ContainsKey("delay")) tw.delay = Convert.ToSingle(args["delay"]);
		if (args.ContainsKey("islocal")) tw.isLocal = (bool)args["islocal"];
		if (args.ContainsKey("ignoretimescale")) tw.ignoreTimeScale = (bool)args["ignoretimescale"];
		object e = args["easetype"];
		if (e is EaseType et) tw.ease = et;
		else if (e is string es) tw.ease = (EaseType)Enum.Parse(typeof(EaseType), es, true);
		if (tw.delay <= 0f) tw.Begin();
	}

	Vector3 Current
	{
		get { return scale ? transform.localScale : isLocal ? transform.localPosition : transform.position; }
		set { if (scale) transform.localScale = value; else if (isLocal) transform.localPosition = value; else transform.position = value; }
	}

	void Begin()
	{
		started = true;
		Vector3 cur = Current, given = cur;
		object whole = args[scale ? "scale" : "position"];
		if (whole is Vector3 v) given = v;
		else if (whole is Transform tr) given = scale ? tr.localScale : isLocal ? tr.localPosition : tr.position;
		if (args.ContainsKey("x")) given.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y")) given.y = Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z")) given.z = Convert.ToSingle(args["z"]);
		// With a delay, ScaleFrom here jumps to the given scale only when the delay ends. iTween
		// sets the starting scale as soon as ScaleFrom is called.
		if (from) { start = given; end = cur; Current = start; }
		else { start = cur; end = given; }
	}

	void Update()
	{
		if (stopped) return;
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!started)
		{
			delay -= dt;
			if (delay > 0f) return;
			Begin();
			return;
		}
		elapsed += dt;
		float p = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
		float k = Ease(ease, p);
		Current = start + (end - start) * k;
		if (p < 1f) return;
		stopped = true;
		Destroy(this);
		string msg = args["oncomplete"] as string;
		if (string.IsNullOrEmpty(msg)) return;
		var receiver = args["oncompletetarget"] as GameObject ?? gameObject;
		if (args.ContainsKey("oncompleteparams")) receiver.SendMessage(msg, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		else receiver.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
	}

	// Fraction of the way from start to end at progress t (0..1); spring and elastic overshoot.
	static float Ease(EaseType e, float t)
	{
		if (t >= 1f) return 1f;
		switch (e)
		{
			case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f) return 0f;
				return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
			case EaseType.easeOutElastic:
				return t <= 0f ? 0f : Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
			case EaseType.spring: return 1f - Mathf.Cos(t * Mathf.PI * 2.5f) * Mathf.Exp(-6f * t);
			default: return t;
		}
	}
}
