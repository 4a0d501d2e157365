// Part of the NGUI replacement: UIProgressBar (a value from 0 to 1 shown by a foreground widget), UISlider
// (the same, set by the user) and UIScrollBar (a slider that drives a scroll view).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue;
	float mAlpha = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			ForceUpdate();
			EventDelegate.Execute(onChange);
		}
	}

	/// The alpha of the bar's widgets.
	public float alpha
	{
		get { return mAlpha; }
		set
		{
			mAlpha = value;
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	/// Shows the value on the foreground: a filled sprite fills that far.
	public virtual void ForceUpdate ()
	{
		UIBasicSprite s = foregroundWidget as UIBasicSprite;
		if (s != null && s.type == UIBasicSprite.Type.Filled) s.fillAmount = mValue;
	}
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider
{
	public float scrollValue { get { return value; } set { this.value = value; } }
}
