/*
 * Sets up the weekly dungeon selection scene. Awake applies resolution, music and NGUI reset,
 * binds the back key to OnBtnTown, then runs InitScene. InitScene makes sure the lobby panel
 * exists, hides the player and ends control. InitDlg then opens and hides the lobby and requests
 * "Daily" special stage data from the server, showing the WeekDungeonPopup when the reply
 * succeeds.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class WeeklymapScene : Scene
{

	[UnityEngine.HideInInspector]
	public static WeeklymapScene instance;

	public GameObject m_PartyBg;

	void Awake()
	{
		instance = this;
		AutoResolution.ResolutionView();

		AudioLive.PlayBgMusic("bgm_DungeonSelect");

		NGUIScene.ResetNGUI();

		// Unsubscribed in OnDestroy with the same delegate.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

		InitScene();


		AnalyticsManager.Get().SendView("WeeklymapScene");
		// After setup, forces a generation-0 collection and unloads unused assets.
		GC.Collect(0, GCCollectionMode.Forced);
		Resources.UnloadUnusedAssets();
	}

	IEnumerator WaitForAssetDownload()
	{
		while (true)
		{
			if (ResourceDB.IsLoadedAssets)
			{
				InitScene();
				break;
			}
			yield return null;
		}
	}

	void OnDestroy()
	{
		instance = null;
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);
	}

	void InitScene()
	{
		// Creates the lobby panel if it is absent, so InitDlg's GetPanel lookup can find it.
		if (LobbyMain.instance == null)
		{
			NGUIScene.AddChild("Prefabs/Lobby/LobbyMain");
		}
		PlayerHeros.DelFriend();
		PlayerHeros.Prepare();
		PlayerHeros.Player.SetActive(false);
		PlayerControlManager.EndControl();
		InitDlg();
	}

	void Start()
	{
	}
	
	public void OnTouch()
	{
		if (LobbyMain.instance.pecoNotifyUI != null)
			LobbyMain.instance.pecoNotifyUI.OnClick_Close();
	}
	

	public void InitDlg()
	{
		var lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (lobby != null)
		{
			lobby.Open();
			// Hides the WORLD_HEAD_ONLY items, then deactivates the lobby so only the weekly popup
			// shows over this scene.
			lobby.HideItem((int)LobbyMain.HideType.WORLD_HEAD_ONLY);
			lobby.gameObject.SetActive(false);
		}
		ClientNet.webServer.REQ_SpecialStage("Daily", (rcode, data) =>
			{
				// Only return code 0 opens the popup; other codes do nothing.
				if (rcode == 0)
				{
					WorldmapScene.ms_strDungeonType = "Daily";
					var weekdlg = NGUIScene.AddChild("Prefabs/UI/world/WeekDungeonPopup", false).GetComponent<WeekDungeonDlg>();
					weekdlg.SetWeekData(data);
				}
			});
	}
	
	public void OnBtnTown()
	{
		// Loads the lobby additively with a black fade and closes chat if it is open.
		AutoFade.LoadLevelAdditive("Lobby", Color.black);
		if (ChatObject.IsOpened)
		{
			ChatObject.CloseChat();
		}
	}
}
