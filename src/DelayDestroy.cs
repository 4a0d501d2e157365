using UnityEngine;

/// <summary>
/// Destroys its object delayTime seconds after it starts (effects that are spawned and forgotten).
/// </summary>
public class DelayDestroy : MonoBehaviour
{
	public float delayTime = 1f;

	void Start()
	{
		Destroy(gameObject, delayTime);
	}
}
