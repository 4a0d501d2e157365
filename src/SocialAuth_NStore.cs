/*
 * Wraps a native login plugin as a singleton MonoBehaviour behind SocialAuthInterface.
 * InitInstance creates one persistent GameObject carrying the component, and Init passes app
 * settings to the native side. ChannelLogin stores the caller's callback and starts the native
 * login. The native side answers through returnFromeNaver with JSON messages: an authentication
 * success triggers a profile request, and its "ApiCall" reply fills the profile fields and reports
 * 0, while failures report 2.
 */
using UnityEngine;
using System;
using System.Text;

#pragma warning disable 0108

public class SocialAuth_NStore : MonoBehaviour, SocialAuthInterface {
	private string email;
	private string nickname;
	private string enc_id;
	private string profile_image;
	private string age;
	private string gender;
	private string id;
	private string ci;
	private string birthday;

	private Action _onInitComplete = null;
	private Action _onHideUnity = null;
	private Action<int, object> onLogoutResultCallback = null;
	private Action<int, object> onLoginResultCallback = null;

	public SocialAuth_NStore()
	{

	}

	/// <summary>
	/// Shared instance; null until InitInstance runs, and reset to null by Release.
	/// </summary>
	private static SocialAuthInterface _instance = null;
	public static SocialAuthInterface InitInstance()
	{
		if(_instance == null) {
			GameObject go = new GameObject("SocialAuth_NStore");
			// Keeps the object, and the callbacks stored on it, alive across scene loads.
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<SocialAuth_NStore>();
		}
		return _instance;
	}

	public void Init(Action onInitComplete = null, Action onHideUnity = null)
	{
		_onInitComplete = onInitComplete;
		_onHideUnity = onHideUnity;

		string consumerKey = "YOUR_NAVER_CONSUMER_KEY";
		string consumerSecret = "YOUR_NAVER_CONSUMER_SECRET";
		string appName = "칠전팔기 영웅스토리 로그인";
		string serviceUrlScheme = "com.nhn.android.naverlogin.ui.OAuthLoginActivity";

		// The four values go to the native "initDataNStore" call in this order.
		PlatformServiceInst.NativeCall("initDataNStore", new object[]{ consumerKey, consumerSecret, appName, serviceUrlScheme });
		TELSAVAN.Log("Naver oauth initialized");
	}

	public bool isInitialized() {
		// Reports true whether or not Init has run.
		return true;
	}

	public string GetLoginID() {
		// Null until a successful profile reply has set it.
		return id;
	}

	public void ChannelExitGame(Action<int, object> onResult) {}

	/// <summary>
	/// returnFromeNaver handles no logout message, so success is reported once it is called.
	/// </summary>
	public void ChannelLogout(Action<int, object> onResult) {
		onLogoutResultCallback = onResult;

		PlatformServiceInst.NativeCall("LogoutNStore", new object[]{});

		if(onLogoutResultCallback != null) {
			onLogoutResultCallback(0, null);
		}
	}

	public void ChannelLogin(Action<int, object> onResult) {
		// Only the latest callback is kept; the result arrives later through returnFromeNaver, not
		// from this call.
		onLoginResultCallback = onResult;

		PlatformServiceInst.NativeCall("LoginNStore", new object[]{});
	}

	public void returnFromeNaver(string message)
	{ 
		// Parsing happens inside the delegate handed to DelayedCall.onFixedUpdateCall with this
		// object, not directly in this method.
		DelayedCall.onFixedUpdateCall(gameObject, delegate() 
		{
			fastJSON.JsonData data = fastJSON.JSON.Parse(message) as fastJSON.JsonData;

			// Messages whose method is none of the three handled values are ignored and fire no
			// callback.
			string method = data.GetString("method");

			if(method == "AuthSucc") {
				string accessToken = data.GetString("accessToken");
				string refreshToken = data.GetString("refreshToken");
				int expiresAt = data.GetInt("expiresAt");
				string tokenType = data.GetString("tokenType");
				
				// Success does not finish the login; the profile reply comes back as a separate
				// "ApiCall" message.
				PlatformServiceInst.NativeCall("RequestApiNStore", new object[]{ "https://apis.naver.com/nidlogin/nid/getUserProfile.xml" } );
			}
			else if(method == "AuthFail") {
				string errorCode = data.GetString("errorCode");
				string errorDesc = data.GetString("errorDesc");

				if(onLoginResultCallback != null) {
					onLoginResultCallback(2, null);
				}
			}
			else if(method == "ApiCall") {
				string url = data.GetString("url");
				string content = data.GetString("content");

				// An empty body shows a message box and reports login failure to the caller.
				if( ! string.IsNullOrEmpty(content) ) {
					// Replies for any other URL are ignored, so no callback fires.
					if(url == "https://apis.naver.com/nidlogin/nid/getUserProfile.xml") {
						var xmlLoaded = System.Xml.Linq.XDocument.Parse( content );

						var result = xmlLoaded.Root.Element("result");
						foreach(System.Xml.Linq.XElement ele in result.Elements()) {
							if(ele.Name.ToString() == "resultcode") {
								// A resultcode other than "00" reports 2 and returns before any
								// response field is read.
								if(ele.Value != "00") {
									if(onLoginResultCallback != null) {
										onLoginResultCallback(2, null);
									}
									return;
								}
							}
						}

						var response = xmlLoaded.Root.Element("response");
						// Fields missing from the response keep their earlier values.
						foreach(System.Xml.Linq.XElement ele in response.Elements()) {
							if(ele.Name.ToString() == "email") {
								email = ele.Value;
							}
							else if(ele.Name.ToString() == "nickname") {
								nickname = ele.Value;
							}
							else if(ele.Name.ToString() == "enc_id") {
								enc_id = ele.Value;
							}
							else if(ele.Name.ToString() == "profile_image") {
								profile_image = ele.Value;
							}
							else if(ele.Name.ToString() == "age") {
								age = ele.Value;
							}
							else if(ele.Name.ToString() == "gender") {
								gender = ele.Value;
							}
							else if(ele.Name.ToString() == "id") {
								id = ele.Value;
							}
							else if(ele.Name.ToString() == "ci") {
								ci = ele.Value;
							}
							else if(ele.Name.ToString() == "birthday") {
								birthday = ele.Value;
							}
						}

						if(onLoginResultCallback != null) {
							onLoginResultCallback(0, null);
						}
					}
				}
				else
				{
					popMsgBox.Pop("Naver 유저 정보를 가져 올 수 없습니다.", "MT_OK", null, null, null);
					if(onLoginResultCallback != null) {
						onLoginResultCallback(2, null);
					}
				}
			}
		});
	}

	public void Release()
	{
		GameObject go = gameObject;
		GameObject.Destroy(go);
		// Clearing the static reference lets the next InitInstance create a fresh object.
		_instance = null;
	}
}
