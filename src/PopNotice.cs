/*
 * Shows a web page inside the popup through a WebViewObject and disables the player joystick from
 * Awake until HidePopup turns it back on and destroys the popup. ShowWebView keeps the URL so that
 * Web_BackKey can reload it, and sizes the view before loading.
 */
using UnityEngine;

public class PopNotice : MonoBehaviour
{
	public UITexture spriteBG;
	public UIWidget titleBar;
	public int padding = 1;

	private WebViewObject webView;
	private string cacheUrl = string.Empty;

	//===========================================================================
	void Awake()
	{
		webView = GetComponent<WebViewObject>();
		webView.Init();
		PlayerControlManager.ActivateJoystick(false);

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, HidePopup);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, HidePopup);
	}

	public void Web_BackKey()
	{
		webView.LoadURL(cacheUrl);
	}
	//===========================================================================
	public void ShowWebView(string url)
	{
		cacheUrl = url;
		CalcSize();
		webView.LoadURL(url);
		webView.SetVisibility(true);       
	}

	//===========================================================================
	public void HidePopup()
	{
		PlayerControlManager.ActivateJoystick(true);
		Destroy(gameObject);
	}

	// 웹뷰 위치 조정
	void CalcSize()
	{
		int top = 0;
		if (titleBar)
			top = titleBar.height;

		int left = 0;
		int right = 0;
		int bottom = top;
		int botMargin = 0;

		// 웹뷰 높이 조정
		int nRealHeight = (int)(UnityEngine.Screen.width * 0.5625f);		// 가로 * 9 / 16 = 세로
		// Example: at 1280x800 with an 80-pixel title bar, nRealHeight is 720 and the margin is
		// 40, so bottom becomes 80 + 40 = 120. At 1280x600 the else branch gives 80 * 600/720,
		// truncated to 66.
		if (nRealHeight < UnityEngine.Screen.height)
		{
			int  nBottomMargin = (UnityEngine.Screen.height - nRealHeight) / 2;
			bottom = (int)(bottom * (nRealHeight / 720.0f)) + nBottomMargin;
		}
		else
		{
			bottom = (int)(bottom * (UnityEngine.Screen.height / 720.0f));
		}

		// The value computed as bottom goes into the second margin slot, and botMargin, which
		// stays 0, goes into the fourth.
		webView.SetMargins(left, bottom, right, botMargin);
	}
}
