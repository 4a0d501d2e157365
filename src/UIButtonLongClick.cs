using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that also reacts to being held: after LongClickDelaySec of pressing, onLongClick runs;
/// releasing after a long click runs onUnClick instead of the ordinary click.
/// </summary>
public class UIButtonLongClick : UIButton
{
	public float LongClickDelaySec = 0.5f;
	public List<EventDelegate> onLongClick = new List<EventDelegate>();
	public List<EventDelegate> onUnClick = new List<EventDelegate>();

	float pressedAt = -1f;
	bool longClicked;

	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			pressedAt = Time.realtimeSinceStartup;
			longClicked = false;
		}
		else
		{
			pressedAt = -1f;
			if (longClicked)
				EventDelegate.Execute(onUnClick);
		}
	}

	void Update()
	{
		if (pressedAt < 0f || longClicked || !isEnabled)
			return;
		if (Time.realtimeSinceStartup - pressedAt >= LongClickDelaySec)
		{
			longClicked = true;
			EventDelegate.Execute(onLongClick);
		}
	}

	protected override void OnClick()
	{
		if (longClicked)
		{
			longClicked = false;
			return;
		}
		base.OnClick();
	}
}
