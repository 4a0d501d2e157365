using UnityEngine;

/// <summary>
/// Added by the battle managers: measures the real time between frames, unaffected by the battle
/// speed (Time.timeScale), for the battle's time limit (Utils.UnscaledDeltaTime).
/// </summary>
public class UnscaledTime : MonoBehaviour
{
	public static float deltaTime;

	float last = -1f;

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		deltaTime = last < 0f ? 0f : now - last;
		last = now;
	}
}
