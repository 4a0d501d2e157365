/*
 * Turns the object, plays its drop clip and then its open clip, and destroys the object three
 * seconds after opening.
 */
using System;
using System.Collections;
using UnityEngine;

public class Dropbox : MonoBehaviour
{
	public void DropOpen(Action on_Opened = null)
	{
		base.transform.Rotate(new Vector3(0f, 1f, 0f), 90f);
		
		base.StartCoroutine(PlayAnimation("drop_01", 1f, delegate {
			base.StartCoroutine(PlayAnimation("open_01", 1f, on_Opened));
		}));
	}

	private IEnumerator PlayAnimation(string animClip, float speed, Action onCallback = null)
	{
		Animation pAnimation = GetComponent<Animation>();

		// Time is counted against the clip's own length, not scaled by speed.
		pAnimation[animClip].speed = speed;
		pAnimation.Play(animClip);
		float t = 0;
		float l = pAnimation[animClip].length;
		while (true)
		{
			t += Time.deltaTime;
			if (t >= l)
			{
				if (onCallback != null)
				{
					onCallback();
					onCallback = null;
				}
				// Only the open clip schedules destruction, after the caller's callback has run.
				if (animClip == "open_01")
				{
					Destroy(base.gameObject, 3f);
				}
				break;
			}
			yield return null;
		}
	}
}
