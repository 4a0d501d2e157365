// Part of the NGUI replacement: UIButton (runs its onClick calls when the object gets the OnClick message)
// and UIToggle (a check box or, with a group number, one of a set of tabs; a click flips it and runs onChange).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// The button whose onClick calls are running.
	static public UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	/// The object whose sprite shows the button's state (this object unless set).
	public GameObject tweenTarget;
	public Color hover = Color.white;
	[SerializeField] string mNormalSprite;
	bool mHasDefault;
	Color mDefaultColor = Color.white;

	protected virtual void Awake ()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	/// The colour the target widget has when the button is idle (its colour when first asked).
	public Color defaultColor
	{
		get
		{
			if (!mHasDefault)
			{
				UIWidget w = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
				if (w != null) mDefaultColor = w.color;
				mHasDefault = true;
			}
			return mDefaultColor;
		}
		set { mDefaultColor = value; mHasDefault = true; }
	}

	/// The sprite the target shows when idle; setting it shows it.
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sp = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
			if (sp != null) sp.spriteName = value;
		}
	}

	/// Whether the button takes clicks: the component is enabled and its collider (if any) too.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
		}
	}

	protected virtual void OnClick ()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = prev; }
	}
}

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> mActive = new List<UIToggle>();

	/// The toggle whose onChange calls are running.
	static public UIToggle current;

	/// Toggles with the same non-zero group are exclusive: turning one on turns the others off.
	public int group;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue;
	bool mStarted;

	public bool value
	{
		get { return mStarted ? mValue : startsActive; }
		set
		{
			if (!mStarted) { startsActive = value; return; }
			Set(value);
		}
	}

	void Set (bool state)
	{
		if (mValue == state) return;
		if (state && group != 0)
			foreach (UIToggle t in mActive.ToArray())
				if (t != this && t.group == group && t.mStarted) t.Set(false);
		mValue = state;
		UIToggle prev = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = prev; }
	}

	protected virtual void OnEnable () { mActive.Add(this); }
	protected virtual void OnDisable () { mActive.Remove(this); }

	protected virtual void Start ()
	{
		if (mStarted) return;
		mStarted = true;
		if (startsActive) Set(true);
	}

	/// A click turns a check box over; a tab of a group only turns on.
	protected virtual void OnClick ()
	{
		if (!enabled) return;
		Start();
		if (group != 0 && mValue) return;
		Set(!mValue);
	}
}
