/*
 * Account-creation popup. It validates an ID and a matching password pair, stores them in
 * UserAccount and in player prefs, and requests account creation. On a zero result code it
 * requests authentication through the owning LoginScene and destroys itself. Cancel or the back
 * key returns to the ID/password popup.
 */
using UnityEngine;

public class PopCreateAccount : MonoBehaviour
{
	public UIInput	inputID;
	public UIInput	inputPW;
	public UIInput	inputAgainPW;

	[HideInInspector]
	public LoginScene loginScene;

	#region NGUI Events
	void Awake()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup , new System.Action ( OnBtnCancel ) );
	}
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup , new System.Action ( OnBtnCancel ) );
	}
	#endregion

	#region Public Methods
	
	public static void Pop(LoginScene loginScene)
	{
		// The scene reference is attached only when the prefab was added.
		GameObject o = NGUIScene.AddChild("Prefabs/login/PopCreateAccount");
		
		if (o != null)
		{
			o.GetComponent<PopCreateAccount>().loginScene = loginScene;
		}
	}
	
	public void OnBtnJoin()
	{
		if ( CheckPWAndID() )
		{
			// The account fields are filled before the request, and the credentials are saved
			// without waiting for the server result.
			UserAccount.AccountID   = inputID.value;
			UserAccount.Password    = inputPW.value;
			UserAccount.AccountType = PLATFORM_ACCOUNT_TYPE.TELSAVANGames;
			
			ClientNet.webServer.REQ_Create(Res_Create);
			
			ExtendPlayerPrefs.SetStringUTF8("telsavan_id", inputID.value);
			ExtendPlayerPrefs.SetStringUTF8("telsavan_pw", inputPW.value);
		}
	}
	
	public void Res_Create(int nRcode)
	{
		// A nonzero code leaves the popup open so the user can retry.
		if ( nRcode == 0 )
		{
			ClientNet.webServer.REQ_Auth(loginScene.On_Auth);

			Destroy(gameObject);
		}
	}
	
	public void OnBtnCancel()
	{
		PopIDAndPW.Pop(loginScene);
		Destroy(gameObject);
	}
	
	public void OnSubmitID()
	{
		
	}
	
	public void OnSubmitPW()
	{
		
	}
	
	public void OnSubmitAgainPW()
	{
		
	}
	#endregion

	#region Private Methods
	
	/// <summary>
	/// Checks run in the order ID, password, confirmation; the first failure shows its message and
	/// stops.
	/// </summary>
	private bool CheckPWAndID()
	{
		string id_s   = inputID.value;
		string pw_s   = inputPW.value;
		string pw_s_2 = inputAgainPW.value;
		
		if (string.IsNullOrEmpty(id_s))
		{
			popMsgBox.Pop(LocalizeManager.Translate("ID입력"), "MT_OK", null, null, null);
			return false;
		}
		
		if ( string.IsNullOrEmpty(pw_s) )
		{
			popMsgBox.Pop(LocalizeManager.Translate("PW입력"), "MT_OK", null, null, null);
			return false;
		}
		
		if ( pw_s != pw_s_2 )
		{
			popMsgBox.Pop(LocalizeManager.Translate("PW불일치"), "MT_OK", null, null, null);
			return false;
		}

		return true;
	}

	#endregion
}
