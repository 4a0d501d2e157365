/*
 * Shows a skill's remaining turns on a label. On request it pops the number with a temporary
 * TweenScale that copies its curve from the prefab's own tween and removes itself when done.
 */
using UnityEngine;

public class TurnCounter : MonoBehaviour {
	private UILabel lblCount;

	private TweenScale _ts;
	private TweenScale ts;

	void Awake()
	{
		lblCount = GetComponent<UILabel>();
		
		_ts = GetComponent<TweenScale>();
	}

	void OnFinished()
	{
		Destroy(ts);
	}
	
	void TurnEffect()		//skill01 num tiwnig
	{
		ts = gameObject.AddComponent<TweenScale>();
		ts.style = UITweener.Style.Once;
		ts.animationCurve = _ts.animationCurve;
		ts.method = UITweener.Method.Linear;
		ts.from = transform.localScale;
		// Grows the label to 1.6x over 0.6 s.
		ts.to = new Vector3(1.6f, 1.6f, 1.0f);
		ts.duration = 0.6f;
		
		// when finished delete component TweenScale
		ts.AddOnFinished(new EventDelegate.Callback(OnFinished));
		ts.Play(true);
	}

	
	public void On_TurnData(int turn, bool effect)
	{
		// Zero or less leaves the label blank, and no pop plays.
		if (turn > 0)
		{
			lblCount.text = turn.ToString();
			if (effect) TurnEffect();
		}
		else
		{
			lblCount.text = string.Empty;
		}
	}
}
