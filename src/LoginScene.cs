using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// First scene ("Login"): server select and patch info, game data download, account login
/// (ID/password or a new account), then the character is selected ("Lobby"/"Tutorial") or has to
/// be created ("Create"). The next scene is entered by touching the screen (LoginPanel).
/// </summary>
public class LoginScene : Scene
{
	public LoginPanel m_LoginPanel;
	public GameObject m_LoginBtns;	// login buttons shown once the game data is ready

	UserDefault userDefault;

	void Awake()
	{
		GameSetting.Init();
		ClientNet.InitNet();
		PushServiceInst.InitInstance();	// its device token is the push_id that /auth sends
		LocalPushManager.CreateSingleton(string.Empty);	// reminders scheduled on pause and quit

		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();
		AudioLive.PlayBgMusic("bgm_Login", 0f, 0f);

		LobbyScene.FromLogin = true;
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ShowPopup_ExitGame, UI_Utill.ApplicationQuit);
	}

	void Start()
	{
		ShowLoginBtn(false);
		StartCoroutine(InitScene());
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ShowPopup_ExitGame, UI_Utill.ApplicationQuit);
	}

	/// <summary>
	/// Server select and version list (PrepareURL retries through its own popup), then the game
	/// data and bundles are downloaded and loaded before the login buttons appear.
	/// </summary>
	IEnumerator InitScene()
	{
		m_LoginPanel.SetInfo(LocalizeManager.Translate("서버에 접속하고 있습니다."));

		bool prepared = false;
		ResourceDB.PrepareURL((bool isSucc) => prepared = isSucc);
		while (!prepared)
			yield return null;

		ResourceDB.Download(true);
		while (!ResourceDB.IsLoadedAssets)
		{
			m_LoginPanel.LoadingPrgsInfo();
			yield return null;
		}
		m_LoginPanel.LoadingPrgsInfo();
		m_LoginPanel.HideProgress();
		m_LoginPanel.SetInfo(string.Empty);

		ShowLoginBtn(true);
	}

	public void ShowLoginBtn(bool show)
	{
		if (m_LoginBtns != null)
			m_LoginBtns.SetActive(show);
	}

	// login button: ID / password (and the store choice) in PopIDAndPW
	public void OnBtnLogin()
	{
		ShowLoginBtn(false);
		PopIDAndPW.Pop(this);
	}

	/// <summary>
	/// Called once the account is chosen (UserAccount.AccountID/AccountType set). The own account
	/// takes the password that PopIDAndPW saved; the auth is sent when the game data is loaded.
	/// </summary>
	public void WebServerAuthConnect(bool isLogin)
	{
		ShowLoginBtn(false);
		if (UserAccount.AccountType == PLATFORM_ACCOUNT_TYPE.TELSAVANGames && isLogin)
			UserAccount.Password = ExtendPlayerPrefs.GetStringUTF8("telsavan_pw", string.Empty);

		StartCoroutine(AuthConnect(isLogin));
	}

	IEnumerator AuthConnect(bool isLogin)
	{
		if (!ResourceDB.IsLoadedAssets)
			ResourceDB.Download(isLogin);
		while (!ResourceDB.IsLoadedAssets)
			yield return null;

		ClientNet.webServer.REQ_Auth(On_Auth);
	}

	/// <summary>
	/// Reply of /auth: the session values go to UserAccount, then the character list is asked for.
	/// </summary>
	public void On_Auth(string strJson)
	{
		JSONObject json = new JSONObject(strJson);
		int rcode = json.HasField("rcode") ? (int)json["rcode"].n : -1;
		if (rcode != 0)
		{
			string msg = json.HasField("message") ? json["message"].str : LocalizeManager.Translate("서버에서 계정 인정이 되지 않았습니다.");
			popMsgBox.Pop(msg, popMsgBox.MT_OK, (o) =>
			{
				if (UserAccount.AccountType == PLATFORM_ACCOUNT_TYPE.TELSAVANGames)
					PopIDAndPW.Pop(this);
				else
					ShowLoginBtn(true);
			});
			return;
		}

		JSONObject data = json["data"];
		data.GetField(ref UserAccount.USN, "usn");
		data.GetField(ref UserAccount.AuthToken, "auth_token");
		data.GetField(ref UserAccount.LobbyIP, "lobby_ip");
		data.GetField(ref UserAccount.LobbyPORT, "lobby_port");
		data.GetField(ref UserAccount.Grade, "grade");
		data.GetField(ref UserAccount.SLogin, "slogin");
		data.GetField(ref UserAccount.DoChatBanned, "chat_banned");
		data.GetField(ref UserAccount.DoFirstBilling, "first_billing");
		data.GetField(ref UserAccount.DoReview, "review");
		data.GetField(ref UserAccount.DoStartPackage, "start_package");
		UserAccount.NewUser = false;

		TELSAVAN.Log("USN: " + UserAccount.USN);
		ClientNet.webServer.REQ_UserCharInfo(On_UserCharInfo);
	}

	/// <summary>
	/// No character yet (empty list, rcode 201): character creation. Otherwise the first
	/// character is selected.
	/// </summary>
	void On_UserCharInfo(int rcode, List<UserDefault> list)
	{
		if (rcode != 0 && rcode != 201)
		{
			ShowLoginBtn(true);
			return;
		}

		if (list.Count == 0)
		{
			ReadyToScene("Create");
			return;
		}

		ClientNet.webServer.REQ_UserCharSelect(list[0].CharId, On_UserCharSelect);
	}

	void On_UserCharSelect(int rcode, JSONObject data)
	{
		if (rcode != 0)
		{
			ShowLoginBtn(true);
			return;
		}

		userDefault = PlayerHeros.JsonToCharInfo(data["char_info"]);
		PlayerHeros.JsonToCharData(data["char_data"], userDefault);

		Dictionary<string, object> postParams = new Dictionary<string, object>();
		postParams.Add("char_id", userDefault.CharId);
		ClientNet.webServer.PostRqeust("/farm_info", postParams, ResFarmInfo, true, 3f);
	}

	void ResFarmInfo(string strData)
	{
		JSONObject json = new JSONObject(strData);
		int rcode = (int)json["rcode"].n;
		if (rcode != 0)
		{
			ClientNet.webServer.PublicReturnHandler(strData, null);
			ShowLoginBtn(true);
			return;
		}
		FarmData.SetUserFarmData(json["data"]);

		PlayerHeros.CreatePlayer(userDefault);
		PlayerHeros.Player.SetActive(false);

		ReadyToScene(TutorialManager.ms_State == TutorialState.FristStart ? "Tutorial" : "Lobby");
	}

	// the touch screen of the panel enters the next scene
	void ReadyToScene(string sceneName)
	{
		TELSAVAN.Log("Login -> " + sceneName);
		m_LoginPanel.NextSceneInfo(sceneName);
		m_LoginPanel.SetInfo(LocalizeManager.Translate("화면을 터치하세요."), true);
		m_LoginPanel.ShowTouchText();
	}
}
