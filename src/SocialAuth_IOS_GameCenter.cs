/*
 * Signs the player in through iOS Game Center behind SocialAuthInterface, using one component on a
 * GameObject that survives scene loads. InitInstance creates that object once, and Init only sets
 * a static flag. ChannelLogin works only after Init: it subscribes to GameCenterManager's auth
 * event, keeps the caller's callback and starts GameCenterManager. OnAuthFinished then
 * unsubscribes, stores the local user id on success and reports 0 or -1 through the kept callback.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class SocialAuth_IOS_GameCenter : MonoBehaviour, SocialAuthInterface {
	private static bool IsInitialized = false;
	private static SocialAuthInterface _instance = null;
	/// <summary>
	/// Builds the object only when _instance is null, so after Release the next call creates a
	/// fresh one.
	/// </summary>
	public static SocialAuthInterface InitInstance() {
		if(_instance == null) {
			var prefab = new GameObject ("SocialAuth_IOS_GameCenter");
			DontDestroyOnLoad (prefab);
			_instance = prefab.AddComponent<SocialAuth_IOS_GameCenter> ();
		}
		return _instance;
	}

	public void Init (System.Action onInitComplete = null, System.Action onHideUnity = null) {
		IsInitialized = true;
	}

	public bool isInitialized () {
		return IsInitialized;
	}

	GameCenterPlatform ios_platform;

	/// <summary>
	/// Stays empty until the first successful authentication, and GetLoginID returns it as is.
	/// </summary>
	private string id = string.Empty;
	public string GetLoginID(){
		return id;
	}
	/// <summary>
	/// Exit and logout do no Game Center work here and report code 0 at once.
	/// </summary>
	public void ChannelExitGame(System.Action<int, object> onResult) {
		if (onResult != null) {
			onResult(0, null);
		}
	}
	public void ChannelLogout(System.Action<int, object> onResult) {
		if (onResult != null) {
			onResult(0, null);
		}
	}


	System.Action<int, object> onLoginResultCallback;
	public void ChannelLogin(System.Action<int, object> onResult) {
		// Without a prior Init, this returns without ever calling onResult.
		if (IsInitialized){	// We are going to use IOS GameCenter and authentificate the player	  

			GameCenterManager.OnAuthFinished += OnAuthFinished;  // subscribe to auth result
			onLoginResultCallback = onResult;
			
			GameCenterManager.Init();

		}
	}

	void OnAuthFinished(ISN_Result res) {
		// Unsubscribing first means each ChannelLogin call handles exactly one auth result.
		GameCenterManager.OnAuthFinished -= OnAuthFinished;
		if(res.IsSucceeded) {
			Debug.Log ("IOS GameCenter Authenticated");
			
			//user id
			
			id = Social.localUser.id;



			if (onLoginResultCallback != null) {
				onLoginResultCallback(0, null);
			}
		} else {	// Player authentification failed			
			if (onLoginResultCallback != null) {
				onLoginResultCallback(-1, null);
			}
			IOSNativePopUpManager.showMessage("Game Center ", "Player authentication failed");
		}
		// Clearing the callback means a later auth result that no new ChannelLogin asked for
		// reports to nobody.
		onLoginResultCallback = null;
	}

	/// <summary>
	/// Destroys this component's GameObject and clears the singleton.
	/// </summary>
	public void Release() {
		var go = gameObject;
		Destroy (go);
		_instance = null;
	}
}
