/*
 * Runs the crusade map screen. Awake clears the lobby's "Crusade" button entry, requests dungeon
 * entry when arriving from the lobby, and binds the back key to OnBtnTown. InitScene then sets up
 * the music, labels, hidden player and lobby panel, and hooks the map's init callback. Once the
 * map finishes its data, team data is reset and the server's crusade state is requested. The reply
 * opens stages and copies each listed monster's remaining HP and cool time onto the matching
 * actor. The buttons return to the lobby, open the rules popup, or open the reset popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class CrusaderScene : MonoBehaviour
{	
	public UILabel _lblTitle;
	public UILabel _lblTryCount;

	public CrusadeMap m_CrusadeMap;
	
	public GameObject m_PartyBg;

	public static CrusaderScene instance;
	
	private void Awake()
	{
		if (LobbyMain._btnEfftsList.Contains("Crusade"))
			LobbyMain._btnEfftsList.Remove("Crusade");

		// The dungeon entry request is sent only when arriving directly from Lobby; returning from
		// a battle skips it.
		if (SceneHistoryManager.GetPrevScene() == "Lobby")
			ClientNet.webSocket.REQ_Dungeon_Enter();

		instance = this;
		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();

		// Paired with the Unsubscribe in OnDestroy using the same delegate.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

		InitScene();
		AnalyticsManager.Get().SendView("CrusaderScene", string.Empty);
	}

	private void OnDestroy()
	{
		StopAllCoroutines();

		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

		AudioLive.UnloadClips();
	}
	
	private IEnumerator WaitForAssetDownload()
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
	
	private void InitScene()
	{
		AudioLive.PlayBgMusic("bgm_Infinitemap", 0f, 0f);
		
		_lblTitle.text = LocalizeManager.Translate("크루세이더");

		SetTryCount();

		m_PartyBg.SetActive(false);
		PlayerHeros.Prepare();
		PlayerHeros.Player.SetActive(false);

		PlayerControlManager.EndControl();

		// Creates LobbyMain only when none exists, so the GetPanel lookup and cast below find a
		// panel.
		if (LobbyMain.instance == null)
		{
			NGUIScene.AddChild("Prefabs/Lobby/LobbyMain");
		}
		
		LobbyMain panel = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		panel.Open();
		// Passes HIDE_ALL, the mask with all low 28 bits set.
		panel.HideItem((int)LobbyMain.HideType.HIDE_ALL);

		m_CrusadeMap.On_EndInitData = On_EndInitData;

		EventManager.dispatchEvent("OnCrusaderSceneCreate");
	}

	/// <summary>
	/// Static but reads instance, so it needs a scene that has already run Awake.
	/// </summary>
	public static void SetTryCount()
	{
		instance._lblTryCount.text = CrusadeManager.GetTodayCrusadeCountString();
	}

	private void On_EndInitData()
	{
		CrusadeManager.InitTeamData();
		TELSAVAN.LogWarning("Prev Scene = " + SceneHistoryManager.GetPrevScene());

		ClientNet.webServer.REQ_Crusade(On_CrusadeEnter);
	}

	private void On_CrusadeEnter(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			// JSON numbers arrive as .n and are truncated to int.
			int cru_id = (int)data["crusade_id"].n;
			bool cru_cl = data["crusade_clear"].b;
			bool cru_rew = data["crusade_reward"].b;

			m_CrusadeMap.SetOpenStage(cru_id, cru_cl, cru_rew);

			int cnt = data["crusade_monster"].list.Count;
			for (int i = 0; i < cnt; i++)
			{
				JSONObject mon_inf = data["crusade_monster"].list[i];
				// Refreshes the member list for each monster before looking it up by its id
				// string; ids with no matching actor are skipped.
				PlayerHeros.RefreshAllMemberList();
				CActor mon = PlayerHeros.GetMemberFromAll(mon_inf["id"].str);
				
				if (mon != null)
				{
					// An re_hp of -1 here makes the battle scene leave this rival out of its entry
					// list.
					mon.Cru_HP = (int)mon_inf["re_hp"].n;
					mon.Cru_Turn = (int)mon_inf["cool_time"].n;
				}
			}
		}
	}

	public void OnBtnTown()
	{
		AutoFade.LoadLevelAdditive("Lobby", Color.black);

		// Team data is reset when leaving for the lobby.
		CrusadeManager.InitTeamData();
		
		if (ChatObject.IsOpened == true)
			ChatObject.CloseChat();
	}
	
	public void OnBtnRule()
	{
		TELSAVAN.Log("OnBtnRule");

		PopCrusadeRule.Create();
	}
	
	public void OnBtnShop()
	{
		TELSAVAN.Log("OnBtnShop");
	}
	
	public void OnBtnReset()
	{
		TELSAVAN.Log("OnBtnReset");
		
		// The reset popup opens only while crusade_count is above zero; at zero a message box
		// shows instead.
		if (VIP_Manager.crusade_count > 0)
		{
			PopCrusadeReset.Create();
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("남은 횟수가 없습니다."), "MT_OK", null, null);
		}
	}	
}
