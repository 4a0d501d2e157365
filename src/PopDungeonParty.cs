/*
 * Runs the party-setup popup for Dungeon and Labyrinth entry, built on PopParty. On_EnterPartyInfo
 * creates it from a prefab, removes non-player heroes from the live member array and calls
 * SetData. On first use, SetData builds five slot panels; it then puts the player into a free slot
 * and refreshes every slot. AddParty and RemoveParty edit PlayerHeros members, then redraw all
 * slots and recheck the leader skill. OnClickEnter checks stamina and sends a stage-start request;
 * on success, RecvFieldInfo stores the map data and loads the field scene additively.
 */
using UnityEngine;
using System.Collections;

public class PopDungeonParty : PopParty
{
	public enum DungeonEnterErrorCode
	{
		Success = 0,
		LackStamina,
	}

	/// <summary>
	/// Set in Awake. SetTutorialData reads it, so a popup must exist before tutorial steps run.
	/// </summary>
	public static PopDungeonParty g_Inst = null;

	public UIButton		m_btnLeaderSkill;
	public UIButton		m_btnDungeonEnter;
	public UIButton		m_btnClose;

	/// <summary>
	/// "PartySlotFocus" highlights the "btnNonChar" child of the second panel (index 1), so the
	/// panels must already be built by SetData.
	/// </summary>
	public static void	SetTutorialData(string prgsEvent)
	{
		switch(prgsEvent)
		{
		case "PartySlotFocus":
			{
				Transform slot = g_Inst._partyPanels[1].transform.Find("btnNonChar");
				TutorialManager.SetFocusData(slot);
			}
			break;
		case "LeaderSkillBtn":
			{
				TutorialManager.SetFocusData(g_Inst.m_btnLeaderSkill);
			}
			break;
		case "DungeonEnter":
			{
				TutorialManager.SetFocusData(g_Inst.m_btnDungeonEnter);
			}
			break;
		}
	}

	static public FormationType GetBattleFormation()
	{
		return PlayerHeros.Formation;
	}
	
	static public CActor[] GetBattleMembers()
	{
		return PlayerHeros.PlayMember;
	}

	public static void On_PartyInfoCompleted()
	{
		WaitPrgs.hide();

		PopParty partyPop = UI_Utill.GetComponentFromRoot<PopParty>();
	}

	/// <summary>
	/// members refers to the same array as PlayerHeros.PlayMember, so nulling entries clears friend
	/// heroes from the live party. The scene must contain "Unitparty" with a "party_camera" child,
	/// or the lookups fail.
	/// </summary>
	public static void On_EnterPartyInfo()
	{
		GameObject popup = NGUIScene.AddChild("Prefabs/UI/Party/PopDungeonParty");

		PopParty party_pop = popup.GetComponent<PopParty>();

		CActor[] members = null;
		members = PlayerHeros.PlayMember;
		for (int i = 0; i < members.Length; i++)
		{
			if (members[i] != null && members[i] is CHero && members[i] != PlayerHeros.Player)
				members[i] = null;
		}

		PlayerFriends.Sort(LocalizeManager.Translate("레벨순"));
		party_pop.SetData();

		GameObject go = GameObject.Find("Unitparty");
		Transform t = go.transform.Find("party_camera");
		
		Camera c = t.camera;
		
		AutoResolution.SetResolution(c);

		CharMenu cm = (CharMenu)NGUIScene.GetPanel("CharMenu");
		if (cm!= null)
		{
			cm.Close();
		}
	}

	/// <summary>
	/// All lobby items are hidden while the popup is open. OnDestroy restores only the world head.
	/// </summary>
	void Awake()
	{
		g_Inst = this;

		LobbyMain lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (lobby != null)
		{
			lobby.HideItem((int)LobbyMain.HideType.HIDE_ALL);
		}
		
		TELSAVAN.Log(CurPartyType);
	}
	
	/// <summary>
	/// For Dungeon, this hides four world-map UI objects and closes the Peco notice if it is
	/// showing. Otherwise it hides the labyrinth panel. OnExitFade reactivates the same objects,
	/// except the notice.
	/// </summary>
	IEnumerator Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0.0f, 1.0f);

		GameObject spriteBtn; 
		if (CurPartyType == PartyType.Dungeon)
		{
			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("Concepts");
			if (spriteBtn)
				spriteBtn.SetActive(false);

			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("bgAlphaPanel");
			if (spriteBtn)
				spriteBtn.SetActive(false);

			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("UIPanel");
			if (spriteBtn)
				spriteBtn.SetActive(false);

			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("Button_Peco");
			if(spriteBtn)
				spriteBtn.SetActive(false);
			
			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("PecoNotifyUI");
			if(spriteBtn && spriteBtn.activeSelf)
				spriteBtn.GetComponent<PecoNotifyUI>().OnClick_Close();
		}
		else
		{
			spriteBtn = UI_Utill.findGameObjectRecursivelyFromRoot("LabyrinthPanel");
			if (spriteBtn)
				spriteBtn.SetActive(false);
		}

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		FormationInfo();

		UpdateLeaderSkillStat();
		
		yield return null;
	}

	/// <summary>
	/// Because QuestManager.OnDungeonStart is called here, it runs whenever the popup is destroyed,
	/// including the Destroy in OnExitFade.
	/// </summary>
	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		LobbyMain lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (lobby != null)
		{
			lobby.HideItem((int)LobbyMain.HideType.WORLD_HEAD_ONLY);
		}
		
		TemporaryPlayerMgr.ClearTmpChildPlayer();
		PlayerHeros.DeactivateMember();

		if (_bg3d != null)
			_bg3d.gameObject.SetActive(false);
		
		QuestManager.OnDungeonStart();
	}

	void	Update()
	{
	}

	protected override void OnExitFade()
	{
		GameObject go;

		if (CurPartyType == PartyType.Dungeon)
		{
			go = UI_Utill.findGameObjectRecursivelyFromRoot("Concepts");
			if (go)
				go.SetActive(true);

			go = UI_Utill.findGameObjectRecursivelyFromRoot("bgAlphaPanel");
			if (go)
				go.SetActive(true);

			go = UI_Utill.findGameObjectRecursivelyFromRoot("UIPanel");
			if (go)
				go.SetActive(true);

			go = UI_Utill.findGameObjectRecursivelyFromRoot("Button_Peco");
			if(go)
				go.SetActive(true);
		}
		else
		{
			go = UI_Utill.findGameObjectRecursivelyFromRoot("LabyrinthPanel");
			if (go)
				go.SetActive(true);
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// Stamina equal to needStamina is enough. For example, 10 against 10 gives Success, and 9
	/// gives LackStamina.
	/// </summary>
	public DungeonEnterErrorCode IsEnterableToDungeon()
	{
		if (PlayerHeros.CurStamina < needStamina)
		{
			return DungeonEnterErrorCode.LackStamina;
		}		
		
		return DungeonEnterErrorCode.Success;
	}

	public override void OnClickEnter()
	{
		// bWaitNetwork blocks repeated presses while a stage-start request is pending.
		// RecvFieldInfo clears it.
		if (bWaitNetwork)
			return;

		DungeonEnterErrorCode code = IsEnterableToDungeon();
		if(code != DungeonEnterErrorCode.Success)
		{
			switch(code)
			{
			case DungeonEnterErrorCode.LackStamina:
				popMsgBox.Pop(LocalizeManager.Translate("스태미너가 부족해 던전에 입장할 수 없습니다."), "MT_OK", null, null, null);
				break;
			}

			return;
		}

		On_DungeonEnter(null);
	}

	public override void SetFormation()
	{
		FormationType ft = PlayerHeros.Formation;
		SetFormation(ft);
	}

	/// <summary>
	/// The comparison runs before the assignment. The labels always update, but the server request
	/// is sent only when the formation actually changes.
	/// </summary>
	public override void SetFormation(FormationType formation)
	{
		bool need_party_change = true;

		if (PlayerHeros.Formation == formation)
			need_party_change = false;

		CActor[] selected_members = PlayerHeros.PlayMember;

		PlayerHeros.Formation = formation;

		FormationInfo();

		SetFomationLabel(formation, selected_members);

		if (need_party_change == false)
			return;

		ClientNet.webServer.REQ_PartyAllyChange(-1, string.Empty, null);
	}

	/// <summary>
	/// A null _bg3d marks the first call. That call switches to the stage party group, shows the
	/// world-map backdrop and builds five panels from the prefab. Later calls reuse the panels.
	/// </summary>
	public override void SetData()
	{
		if (_bg3d == null)
		{
			PlayerHeros.ChangePartyGroup(PlayerPartyManager.PGI_STAGE);

			if (WorldmapScene.instance != null)
			{
				_bg3d = WorldmapScene.instance.m_PartyBg;
			}

			// _bg3d stays null if WorldmapScene.instance is null, and no backdrop is shown then.
			if (_bg3d != null)
				_bg3d.gameObject.SetActive(true);
			_partyPanels = new Party_Panel[5];
			for (int i = 0; i < 5; ++i)
			{
				GameObject pObj = (GameObject) Resources.Load("Prefabs/UI/Party/PartyPanel", typeof(GameObject));
				pObj = NGUITools.AddChild(_panelGrid.gameObject, pObj);
	
				_partyPanels[i] = pObj.GetComponent<Party_Panel>();
				_partyPanels[i].SetNoChar(true);
				_partyPanels[i]._userIndex = i;
			}

			_panelGrid.Reposition();
		}

		PlayerHeros.Player.CalcEquipedStat();

		// 몬스터의 장비도 스테이타스 계산을 추가.
		foreach(AllyMonster monster in PlayerAllyMonList.AllyMonList)
		{
			monster.Actor.CalcEquipedStat();
		}
		
		// In Worldmap, a player missing from the party goes into the first empty slot. If all
		// slots are full, the player stays out.
		if (Application.loadedLevelName == "Worldmap")
		{
			if (PlayerHeros.GetIndex(PlayerHeros.Player) < 0)
			{
				int pos = PlayerHeros.GetIndex(null);
				if (pos >= 0)
				{
					PlayerHeros.AddMember(PlayerHeros.Player, pos);
				}
			}
		}
		// Members are sorted before the slots are redrawn, so each panel shows its battle-order
		// actor. base.SetData runs only after all five slots are set.
		PlayerHeros.SortMemberForBattle();
		
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		base.SetData();

		EventManager.dispatchEvent("OnOpenPopParty");
	}

	/// <summary>
	/// Slots 0 to 2 are never locked here. For example, with ThirdParty at 10, FourthParty at 20
	/// and the player at 15, slot 3 opens and slot 4 shows the level-20 lock. At level 5 both are
	/// locked, and slot 4 shows FourthParty's level. Locked slots return before SetActive(true).
	/// </summary>
	public override void SetOneData(int ind)
	{
		LevelLimitInfo unlockPartyNum3 = LevelLimitData.GetDataByTag("ThirdParty");
		LevelLimitInfo unlockPartyNum4 = LevelLimitData.GetDataByTag("FourthParty");
		
		if(PlayerHeros.Player.Status.LV < unlockPartyNum3.Level && ind >= 3)
		{	
			if (ind == 3)
			{
				_partyPanels[3].SetLock( LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]",unlockPartyNum3.Level ) );
				return;
			}
			else if (ind == 4)
			{
				_partyPanels[4].SetLock( LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]",unlockPartyNum4.Level ) );
				return;
			}
		}
		else if(PlayerHeros.Player.Status.LV < unlockPartyNum4.Level && ind >= 4)
		{
			if (ind == 4)
			{
				_partyPanels[4].SetLock( LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]",unlockPartyNum4.Level ) );
				return;
			}
		}

		_partyPanels[ind].gameObject.SetActive(true);
		
		if (PlayerHeros.PlayMember != null && PlayerHeros.PlayMember[ind])
		{
			PlayerHeros.PlayMember[ind].SetActive(true);
			_partyPanels[ind].SetActorData(PlayerHeros.PlayMember[ind], gameObject);
		}
		else
		{
			_partyPanels[ind].SetActorData(null, gameObject);
		}
	}

	/// <summary>
	/// A null actor is rejected with false. Otherwise the actor is placed at nI and activated, the
	/// members are re-sorted, all five slots are redrawn and the leader skill is rechecked.
	/// </summary>
	public override bool AddParty(CActor actor, int nI)
	{
		if (actor == null)
			return false;

		AudioLive.PlayClip("UI_Party_In");
		
		PlayerHeros.AddMember(actor, nI);
		actor.SetActive(true);
		PlayerHeros.SortMemberForBattle();
		
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
		
		return true;
	}

	/// <summary>
	/// The out sound plays before the player check, so tapping the player's slot plays it but
	/// removes nothing. The index comes from PlayerHeros.GetIndex, so the panel's actor must be in
	/// PlayMember.
	/// </summary>
	public override void RemoveParty(Party_Panel partyUI)
	{
		AudioLive.PlayClip("UI_Party_Out");
		
		int ind = PlayerHeros.GetIndex(partyUI._actor);
		if (partyUI._actor == PlayerHeros.Player)
		{
			return;
		}

		if (PlayerHeros.PlayMember[ind] != null)
		{
			PlayerHeros.PlayMember[ind].SetActive(false);
		}
		PlayerHeros.DelMember(ind);
		PlayerHeros.SortMemberForBattle();
		
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
	}

	/// <summary>
	/// Outside the first-field tutorial, the first non-player hero in the party group is sent as
	/// the ally; otherwise the ally is empty. Daily dungeons send the week group ids with empty
	/// index and grade. Others send dungeon group, sub id, index 0 and grade.
	/// </summary>
	void On_DungeonEnter(object data)
	{
		bWaitNetwork = true;
		
		int ndx = 0;
		
		string ally = string.Empty;
		if(!TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField))
		{
			for(int i = 0; i < PlayerHeros.partyGroup.Members.Length; ++i)
			{
				if(PlayerHeros.partyGroup.Members[i] is CHero &&
					PlayerHeros.partyGroup.Members[i] != PlayerHeros.Player)
				{
					ally = PlayerHeros.partyGroup.Members[i].Status.CHARID;
					break;
				}
			}
		}

		if(WorldmapScene.ms_strDungeonType == "Daily")
		{
			ClientNet.webServer.REQ_StageStart(
				WorldmapScene.ms_strDungeonType, ally,
				WeekDungeonDlg.ms_WeekGroupId.ToString(), WeekDungeonDlg.ms_WeekGroupSubId.ToString(),
				string.Empty, string.Empty,
				new System.Action<int, JSONObject>(RecvFieldInfo));
		}
		else
		{
			ClientNet.webServer.REQ_StageStart(
				WorldmapScene.ms_strDungeonType, ally,
				DungeonScene.ms_DungeonGroupID.ToString(), DungeonScene.ms_DungeonSubID.ToString(),
				ndx.ToString(), DungeonScene.ms_DungeonGradeID.ToString(),
				new System.Action<int, JSONObject>(RecvFieldInfo));
		}
	}

	/// <summary>
	/// The wait flag is cleared for any rcode. Only rcode 0 stores the map JSON, stamina and
	/// next-stamina time, then loads the selected field scene additively with a black fade. On
	/// other codes, the popup stays open.
	/// </summary>
	void RecvFieldInfo(int rcode, JSONObject data)
	{
		bWaitNetwork = false;

		if (rcode == 0)
		{
			RandomeTile.ms_MapDataJson = data;

			int stamina = (int)RandomeTile.ms_MapDataJson["stamina"].n;
			PlayerHeros.NextStaminaTime = (int)RandomeTile.ms_MapDataJson["stamina_prog_time"].n;
			PlayerHeros.CurStamina = stamina;

			RandomeTile.ms_SceneName = WorldmapScene.m_SelectFieldScene;
			TELSAVAN.Log("GetFieldInfo = " + RandomeTile.ms_SceneName);

			AutoFade.LoadLevelAdditive(RandomeTile.ms_SceneName, Color.black, null);
		}
	}
}
