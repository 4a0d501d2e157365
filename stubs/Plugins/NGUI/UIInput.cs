// Part of the NGUI replacement: UIInput (a text field: keeps its value, runs onChange when it changes and
// onSubmit on Submit) and UIPopupList (a drop-down list: keeps its items and the chosen value, the first at start).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	static UIInput mSelected;

	public bool useNativeKeyboard;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}

	/// Whether the field has the keyboard focus (one field at a time).
	public bool isSelected
	{
		get { return mSelected == this; }
		set { if (value) mSelected = this; else if (mSelected == this) mSelected = null; }
	}

	public void Submit () { EventDelegate.Execute(onSubmit); }
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			EventDelegate.Execute(onChange);
		}
	}

	/// As NGUI's does when it starts: with nothing chosen, the first item is chosen, which runs onChange.
	protected virtual void Start ()
	{
		if (string.IsNullOrEmpty(mSelectedItem) && items.Count > 0) value = items[0];
	}
}
