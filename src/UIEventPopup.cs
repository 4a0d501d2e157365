/*
 * Shows event images one after another in a popup window. The window waits until every link either
 * has a texture or is marked skip. Closing an image saves an optional dismissal date, frees that
 * image's texture and moves a static index forward. Clicking an image opens its link in a notice
 * web view and closes the current page. The joystick is disabled while the window is open.
 */
using UnityEngine;
using System.Collections;

public class EventImageView : MonoBehaviour
{
	[HideInInspector] public string link_url;
	public GameObject Owener ;
	
	void OnClick()
	{
		// A click does nothing when no link is set.
		if ( link_url == null )
			return ;

		GameObject objPop = NGUIScene.AddChild("Prefabs/UI/lobby/PopNotice");
		objPop.GetComponent<PopNotice>().ShowWebView(link_url);
		if ( Owener != null )
		{
			// The owner reference is cleared before closing, so the view no longer points at the
			// window.
			GameObject owner = Owener;
			Owener = null;
			owner.GetComponent<EventPageWindow>().OnBtnClose();
		}
	}
}

public class EventPageWindow : MonoBehaviour
{
	public TweenScale tween;
	public UIToggle	toggle;
	public EventImageView	m_View;
	
	/// <summary>
	/// This index is static, so every window instance shares the position in EventLink.
	/// </summary>
	static int	m_nIndex = 0;
	
	public static void Open()
	{
		if ( ServerValueListData.EventLink.Count == 0 )
			return ;

		GameObject cloned = NGUIScene.AddChild("Prefabs/UI/lobby/EventPageWindow");
		cloned.GetComponent<EventPageWindow>().Show();
	}

	void Start()
	{
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, new System.Action(OnBtnClose));		
	}

	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup , new System.Action(OnBtnClose));		
	}
	public void OnBtnClose()
	{
		if (toggle.value)
		{
			// When the toggle is checked, today's date is stored under a key built from the image
			// index.
			ExtendPlayerPrefs.SetString("EventPageWindow" + m_nIndex, System.DateTime.Today.ToString());
		}
		
		Texture2D texture = ServerValueListData.EventLink[m_nIndex].texture;
		if ( texture != null )
		{
			// The texture is destroyed and its list entry set to null, so this image's memory is
			// released when it is closed.
			DestroyImmediate(texture) ;
			texture = null ;
			ServerValueListData.EventLink[m_nIndex].texture = null;
		}

		if ( m_nIndex < ServerValueListData.EventLink.Count )
		{
			Next();
		}
		else
		{
			PlayerControlManager.ActivateJoystick(true);
			Destroy(gameObject);
		}
	}
	
	void Next()
	{
		++m_nIndex;
		
		if ( m_nIndex >= ServerValueListData.EventLink.Count )
		{
			PlayerControlManager.ActivateJoystick(true);
			Destroy(gameObject);
		}
		else if ( ServerValueListData.EventLink[m_nIndex].texture != null )
		{
			// The next image is shown only if it has a texture; the tween restarts from the
			// beginning so each image scales in again.
			m_View.GetComponent<UITexture>().mainTexture = ServerValueListData.EventLink[m_nIndex].texture;
			m_View.Owener = gameObject ;
			m_View.link_url = ServerValueListData.EventLink[m_nIndex].link_url;
			
			tween.ResetToBeginning();
			tween.PlayForward();
		}
		else
		{
			// Reaching an entry without a texture ends the sequence instead of skipping past it.
			PlayerControlManager.ActivateJoystick(true);
			Destroy(gameObject);
		}
	}
	
	public void Show()
	{
		// Starts almost invisible so the scale tween can grow the window into view.
		transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		PlayerControlManager.ActivateJoystick(false);
		gameObject.SetActive(true);
		
		StartCoroutine(WaitImages());
	}
	
	private IEnumerator WaitImages()
	{
		while (true)
		{
			bool bIsEmptyOne = false;
			
			for ( int i = 0; i < ServerValueListData.EventLink.Count; ++i )
			{
				// The loop polls each frame until no entry is missing a texture unless that entry
				// is marked bSkip.
				if ( ServerValueListData.EventLink[i].texture == null && ServerValueListData.EventLink[i].bSkip == false  )
				{
					bIsEmptyOne = true;
					break;
				}
			}
			
			if ( bIsEmptyOne == false )
				break;
			
			yield return null;
		}
		
		// The first entry that has a texture is shown, and the index is set to it.
		for ( int i = 0; i < ServerValueListData.EventLink.Count; ++i )
		{
			if ( ServerValueListData.EventLink[i].texture != null )
			{
				m_View.GetComponent<UITexture>().mainTexture = ServerValueListData.EventLink[i].texture;
				m_View.Owener = gameObject ;
				
				m_View.link_url = ServerValueListData.EventLink[i].link_url;
				
				tween.PlayForward();
				m_nIndex = i;
				
				yield break;
			}
		}		
		
		// When no entry has a texture, the window is closed.
		PlayerControlManager.ActivateJoystick(true);
		Destroy(gameObject);
		yield break;
	}
}
