using UnityEngine;

/// <summary>
/// Offer shown when a lost dungeon closes: OK goes to the lobby and opens the event's target
/// there (TargetEvent, e.g. "Shop_Crystal" = crystal shop), closing goes back to the world map.
/// </summary>
public class EventPopup : MonoBehaviour
{
	public static string TargetEvent = string.Empty;

	public string m_TargetEvent = "Shop_Crystal";

	public static EventPopup Create()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/EventPopup", true);
		return go.GetComponent<EventPopup>();
	}

	void Awake()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnBtnClose);
	}

	public void OnBtnOK()
	{
		TargetEvent = m_TargetEvent;
		AutoFade.LoadLevelAdditive("Lobby", Color.black);
		Destroy(gameObject);
	}

	public void OnBtnClose()
	{
		AutoFade.LoadLevelAdditive("Worldmap", Color.black);
		Destroy(gameObject);
	}
}
