using UnityEngine;

/// <summary>
/// Keeps the game's 16:9 picture (1280x720 design size) on any screen: on a screen of another
/// shape the cameras draw into a centred 16:9 viewport with bars top and bottom or left and right.
/// </summary>
public class AutoResolution
{
	const float TargetAspect = 16f / 9f;

	/// <summary>
	/// The viewport rect of the 16:9 picture on the current screen.
	/// </summary>
	static Rect ViewRect()
	{
		float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : TargetAspect;
		if (aspect > TargetAspect)
		{
			float w = TargetAspect / aspect;
			return new Rect((1f - w) * 0.5f, 0f, w, 1f);
		}
		float h = aspect / TargetAspect;
		return new Rect(0f, (1f - h) * 0.5f, 1f, h);
	}

	/// <summary>
	/// Fits every camera of the loaded scene.
	/// </summary>
	public static void ResolutionView()
	{
		foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
			SetResolution(cam);
	}

	/// <summary>
	/// letterbox false gives the camera the whole screen (render-texture and full-screen cameras).
	/// </summary>
	public static void SetResolution(Camera cam, bool letterbox = true)
	{
		if (cam != null)
			cam.rect = letterbox ? ViewRect() : new Rect(0f, 0f, 1f, 1f);
	}

	public static void SetResolution(GameObject go, bool letterbox = true)
	{
		if (go != null)
			SetResolution(go.GetComponent<Camera>(), letterbox);
	}

	/// <summary>
	/// Fits the NGUI camera.
	/// </summary>
	public static void SetResolutionNGUI()
	{
		SetResolution(NGUIScene.GetCamera());
	}
}
