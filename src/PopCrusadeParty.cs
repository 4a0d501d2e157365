/*
 * A party editing popup for crusade battles. It builds on PopParty but reads and writes the
 * player's team in CrusadeManager.MyBattleTeamInfo. SetData builds five panels, sorts the team,
 * fills each panel and shows the rival group. AddParty and RemoveParty edit the group array,
 * re-sort it and refresh all five panels along with the stats. g_Inst holds the live popup and is
 * cleared in OnDestroy. OnClickEnter sends the team to the server and loads the battle scene
 * additively on success.
 */
using UnityEngine;
using System.Collections;

public class PopCrusadeParty : PopParty {
	public static PopCrusadeParty g_Inst = null;

	public GameObject m_btnEnter;

	public CrusadeGroup m_rival;

	public static FormationType GetBattleFormation()
	{
		return CrusadeManager.MyBattleTeamInfo.formation;
	}

	public static CActor[] GetBattleMembers()
	{
		return CrusadeManager.MyBattleTeamInfo.group;
	}

	public static void On_PartyInfoCompleted()
	{
		WaitPrgs.hide();
	}

	/// <summary>
	/// Expects a scene object named Unitparty with a party_camera child, and fits that camera to
	/// the screen resolution.
	/// </summary>
	public static void On_EnterPartyInfo()
	{
		GameObject objPrefab = NGUIScene.AddChild("Prefabs/UI/Party/PopCrusadeParty", true);
		g_Inst = objPrefab.GetComponent<PopCrusadeParty>();
		g_Inst.SetData();

		GameObject objBg3d = GameObject.Find("Unitparty");
		g_Inst._bg3d	= objBg3d;
		Transform objCam = objBg3d.transform.Find("party_camera");
		Camera cam = objCam.camera;
		
		AutoResolution.SetResolution(cam);
	}

	private void Awake()
	{
		g_Inst = this;

		UI_Utill.SetActive<LobbyMain>(false);
		TELSAVAN.Log(PopParty.CurPartyType);
	}
	
	/// <summary>
	/// Hides the crusade map panel behind the popup and registers the back key; OnDestroy removes
	/// the same subscription.
	/// </summary>
	private IEnumerator Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1);

		var ally3d = UI_Utill.findGameObjectRecursivelyFromRoot("CrusadePanel");
		if(ally3d)
			ally3d.SetActive(false);

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		PopParty.FormationInfo();

		UpdateTotalStat();
		UpdateLeaderSkillStat();

		yield return null;
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		g_Inst = null;
		
		if(_bg3d != null)
		{
			_bg3d.gameObject.SetActive(false);
		}

		QuestManager.OnDungeonStart();
	}

	protected override void OnExitFade()
	{
		LobbyMain.instance.head_info.gameObject.SetActive(true);

		// 숨겨져있어 안보이는 얼라이면 다시 보여줌.
		var ally3d = UI_Utill.findGameObjectRecursivelyFromRoot("CrusadePanel");
		if(ally3d)
			ally3d.SetActive(true);

		// Hides each member model shown in the panels so none stay visible over the lobby.
		foreach (Party_Panel panel in _partyPanels)
		{
			if (panel != null && panel._actor != null)
			{
				panel._actor.SetActive(false);
			}
		}

		UI_Utill.SetActive<LobbyMain>(true);
		Destroy(gameObject);
	}

	public override void SetFormation()
	{
		FormationType formation = CrusadeManager.MyBattleTeamInfo.formation;
		SetFormation(formation);
	}

	public override void SetFormation(FormationType formation)
	{
		bool bSwitch = true;
		CActor[] monsters = null;
		if (CrusadeManager.MyBattleTeamInfo.formation == formation)
		{
			bSwitch = false;
		}
		monsters = CrusadeManager.MyBattleTeamInfo.group;
		
		CrusadeManager.MyBattleTeamInfo.formation = formation;
		PopParty.FormationInfo();

		SetFomationLabel(formation, monsters);
	}

	public override void SetData() {
		// _bg3d is still unset when On_EnterPartyInfo calls this, so the crusader scene's
		// background is shown here. On_EnterPartyInfo then replaces the reference with the
		// Unitparty object.
		if(_bg3d == null) {
			_bg3d = CrusaderScene.instance.m_PartyBg;
			_bg3d.gameObject.SetActive(true);
		}
		
		_partyPanels = new Party_Panel[5];

		for (int i = 0; i < 5; i++)
		{
			GameObject objPanel = (GameObject)Resources.Load("Prefabs/UI/Party/PartyPanel", typeof(GameObject));
			objPanel = NGUITools.AddChild(_panelGrid.gameObject, objPanel);
			_partyPanels[i] = objPanel.GetComponent<Party_Panel>();
			_partyPanels[i].SetNoChar(true);
			_partyPanels[i]._userIndex = i;
		}

		_panelGrid.Reposition();
		
		// Sorting happens before filling, so panel i shows the sorted group[i].
		PlayerHeros.SortMemberForBattle(ref CrusadeManager.MyBattleTeamInfo.group, 5);
		
		for (int i=0; i< 5; ++i)
		{
			SetOneData(i);
		}

		m_rival.SetData(CrusadeManager.RivalBattleTeamInfo, 0);
		CrusadeManager.DeactivateRivalGroup();

		UpdateTotalStat();

		base.SetData();

		EventManager.dispatchEvent("OnOpenPopCrusadeParty", null);
	}

	public override void SetOneData(int ind)
	{
		CActor[] group = GetBattleMembers();
		
		_partyPanels[ind].gameObject.SetActive(true);
		
		if (group != null && group[ind] != null)
		{
			group[ind].SetActive(true);
			_partyPanels[ind].SetActorData(group[ind], gameObject);
		}
		else
		{
			_partyPanels[ind].SetActorData(null, gameObject);
		}
	}

	public override bool AddParty(CActor actor, int nI)
	{
		if(actor == null) {
			return false;
		}

		// Placing an actor and re-sorting can shift other slots, so all five panels are refreshed.
		CrusadeManager.MyBattleTeamInfo.group[nI] = actor;
		PlayerHeros.SortMemberForBattle(ref CrusadeManager.MyBattleTeamInfo.group, 5);

		AudioLive.PlayClip("UI_Party_In", true);

		actor.SetActive(true);
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
		UpdateTotalStat();

		return true;
	}

	public override void RemoveParty(Party_Panel partyUI)
	{
		AudioLive.PlayClip("UI_Party_Out", true);

		CActor[] group = CrusadeManager.MyBattleTeamInfo.group;
		int ind = PopAllyParty.GetIndex(partyUI._actor, group);
		CActor actor = group[ind];
		group[ind] = null;
		
		if (actor != null)
		{
			actor.SetActive(false);
		}

		PlayerHeros.SortMemberForBattle(ref group, 5);

		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
		UpdateTotalStat();
	}

	public override void OnClickEnter()
	{
		// bWaitNetwork blocks repeat taps while the start request is pending. It is set after the
		// request is sent and reset only on a failed response.
		if (bWaitNetwork)
			return;

		TELSAVAN.Log("CrusadeBattle Enter!!!");

		// An empty team shows a localized message and sends nothing.
		if(CrusadeManager.MyBattleTeamInfo.GetMemberCount() == 0) {
			popMsgBox.Pop(LocalizeManager.Translate("먼저 진형을 편성하셔야 합니다."), "MT_OK");
			return;
		}

		string strData = CrusadeManager.MyBattleStatInfoToJsonString();
		TELSAVAN.Log(strData);
		ClientNet.webServer.REQ_CrusadeStart(strData, (rcode, _data) => {
			if(rcode == 0) {
				AutoFade.LoadLevelAdditive("CrusadeBattle", Color.black);
			} else {
				bWaitNetwork = false;
			}
		});

		bWaitNetwork = true;
	}
}
