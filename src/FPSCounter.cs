using UnityEngine;

/// <summary>
/// Counts the frames drawn per real second; fps holds the count of the last whole second.
/// </summary>
public class FPSCounter : MonoBehaviour
{
	public static int fps;

	int frames;
	float start = -1f;

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (start < 0f)
			start = now;
		++frames;
		if (now - start >= 1f)
		{
			fps = Mathf.RoundToInt(frames / (now - start));
			frames = 0;
			start = now;
		}
	}
}
