using UnityEngine;

/// <summary>
/// Base of the scene scripts. isWasLoaded is raised by a scene once Unity reports it loaded
/// (OnLevelWasLoaded); AutoFade holds its cover until then and clears it afterwards.
/// </summary>
public class Scene : MonoBehaviour
{
	public static bool isWasLoaded = false;
}
