/*
 * Starts NGUI alpha or position tweens through a one-shot helper that remembers the target and an
 * optional completion callback. Each static entry point creates a new helper, which begins the
 * tween, sets from/to, registers its own onTweenEnd as the finish handler and plays forward. When
 * the tween finishes, onTweenEnd runs the callback, optionally deactivates or destroys the target,
 * clears its references and destroys itself.
 */
using UnityEngine;

//-----------------------------------------------------
public class UI_Tweener : Object
{
	public bool _isOnEndDestroy = false;
	public bool _isOnEndDeactive = false;

	private GameObject _go;
	private System.Action _OnTweenEnd;

	//-----------------------------------------------------
	public static TweenAlpha TweenAlpha(GameObject go, float duration, float alphaStart, float alphaEnd, System.Action OnEnd = null)
	{
		UI_Tweener p = new UI_Tweener();
		return p.alphaFunc(go, duration, alphaStart, alphaEnd, OnEnd);
	}

	//-----------------------------------------------------
	public static TweenPosition TweenPos(GameObject go, float duration, Vector3 to, System.Action OnEnd = null, UITweener.Method method = UITweener.Method.EaseInOut)
	{
		UI_Tweener p = new UI_Tweener();
		return p.posFunc(go, duration, to, OnEnd, method);
	}

	//-----------------------------------------------------
	public TweenAlpha alphaFunc(GameObject go, float duration, float alphaStart, float alphaEnd, System.Action OnEnd)
	{
		// An inactive target is logged and gets no tween; null is returned and OnEnd never runs.
		if (go.activeSelf == false)
		{
			TELSAVAN.LogError("go.activeSelf == false");
			return null;
		}

		_go = go;
		TweenAlpha t = UITweener.Begin<TweenAlpha>(_go, duration);
		t.from = alphaStart;
		t.to = alphaEnd;

		_OnTweenEnd = OnEnd;
		EventDelegate onEnd = new EventDelegate(onTweenEnd);
		t.AddOnFinished(onEnd);
		t.PlayForward();

		return t;
	}

	//-----------------------------------------------------
	public TweenPosition posFunc(GameObject go, float duration, Vector3 to, System.Action OnEnd, UITweener.Method method)
	{
		if (go.activeSelf == false)
		{
			TELSAVAN.LogError("go.activeSelf == false");
			return null;
		}

		_go = go;
		TweenPosition t = UITweener.Begin<TweenPosition>(_go, duration);
		t.method = method;
		// The tween starts from the target's current transform.position, wherever it is now.
		t.from = go.transform.position;
		t.to = to;

		_OnTweenEnd = OnEnd;
		EventDelegate onEnd = new EventDelegate(onTweenEnd);
		t.AddOnFinished(onEnd);
		t.PlayForward();

		return t;
	}

	//-----------------------------------------------------
	public void onTweenEnd()
	{
		// The callback runs before any deactivation or destruction, so it can still use the
		// target.
		if (_OnTweenEnd != null)
		{
			_OnTweenEnd();
		}

		if (_isOnEndDeactive == true)
		{
			_go.SetActive(false);
		}

		if (_isOnEndDestroy == true)
		{
			GameObject.Destroy(_go);
		}

		// References are cleared before the helper destroys itself.
		_OnTweenEnd = null;
		_go = null;

		GameObject.Destroy(this);
	}
}
