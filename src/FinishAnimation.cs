using UnityEngine;

/// <summary>
/// Sits on an animated object; the animation's last event (OnFinishAnimation) calls Finish.
/// </summary>
public class FinishAnimation : MonoBehaviour
{
	public System.Action Finish;

	public void OnFinishAnimation()
	{
		if (Finish != null)
			Finish();
	}
}
