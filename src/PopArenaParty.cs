/*
 * Arena team-setup popup built on PopParty. The static ArenaGroupType decides whether every read
 * and write goes to ArenaManager's attack or defence team info. On_EnterPartyInfo loads the prefab
 * and SetData builds and fills five panels. AddParty and RemoveParty edit the shared group array
 * in place, re-sort it and refresh all panels. SetFormation tells the server only about real
 * changes. OnClickEnter requests the battle start, and Res_ArenaStart loads the battle scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopArenaParty : PopParty {

	public GameObject m_btnEnter;

	public ArenaGroup m_rival;

	/// <summary>
	/// Hides PopParty's static instance; Awake and On_EnterPartyInfo set it and OnDestroy clears
	/// it.
	/// </summary>
	new	public static PopArenaParty g_Inst = null;

	public enum GroupType {
		Attack = 0,
		Defence,

	}

	/// <summary>
	/// Static, so it must be set before the popup opens and keeps its value for later popups until
	/// reassigned.
	/// </summary>
	public static GroupType ArenaGroupType;

	public static FormationType GetBattleFormation()
	{
		FormationType ret;

		// Any value other than Attack falls through to the defence team, here and in every method
		// below.
		if(ArenaGroupType == GroupType.Attack) {
			ret = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.formation;
		}
		else {
			ret = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.formation;			
		}

		return ret;
	}

	public static CActor[] GetBattleMembers()
	{
		CActor[] ret = null;

		if(ArenaGroupType == GroupType.Attack) {
			ret = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group;
		}
		else {
			ret = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group;
		}

		return ret;
	}

	public static void On_PartyInfoCompleted()
	{
		WaitPrgs.hide();
	}

	public static void On_EnterPartyInfo()
	{
		GameObject ui = NGUIScene.AddChild("Prefabs/UI/Party/PopArenaParty", true);
		// Taking the component right after creation lets SetData be called on it immediately.
		g_Inst = ui.GetComponent<PopArenaParty>();
		g_Inst.SetData();

		// Expects a scene object named Unitparty with a party_camera child, whose camera gets the
		// resolution adjustment.
		GameObject bg3d = GameObject.Find("Unitparty");
		g_Inst._bg3d	= bg3d;
		Transform trs_cam		= bg3d.transform.Find("party_camera");
		Camera cam				= trs_cam.camera;
		AutoResolution.SetResolution(cam);
	}

	void Awake()
	{
		g_Inst = this;

		TELSAVAN.Log(PopParty.CurPartyType);
	}
	
	/// <summary>
	/// Before destroying itself, the popup leaves team-setting mode and redraws the arena panel's
	/// defence group from the stored defence info. It also hides every panel's actor so none stays
	/// visible in the scene.
	/// </summary>
	protected override void OnExitFade()
	{
		ArenaScene.instance.SwitchTeamSettingMode(false);
		// 맵 나가기전에 수비덱으로 다시 표현
		ArenaScene.instance.m_ArenaPanel.MyDefenceGroup.SetData(MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo);
		foreach( Party_Panel p in _partyPanels ) {
			if( p != null && p._actor != null )
				p._actor.SetActive(false);
		}

		Destroy(gameObject);
	}

	IEnumerator Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f, null);

		// Enters team-setting mode; OnExitFade switches it back off, and OnDestroy removes the
		// back-key subscription made below.
		ArenaScene.instance.SwitchTeamSettingMode(true);

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		FormationInfo();

		UpdateLeaderSkillStat();

		// Editing the defence team has no battle to start, so the enter button and rival display
		// are hidden.
		if(ArenaGroupType == GroupType.Defence) {
			m_btnEnter.SetActive(false);

			m_rival.gameObject.SetActive(false);
		}
		yield return null;	
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		g_Inst = null;

		QuestManager.OnDungeonStart();
		
	}

	public override void SetFormation()
	{
		// The PlayerHeros.Formation default is always overwritten by the chosen team's stored
		// formation. Because of that, the overload sees no change and sends no request.
		FormationType formation = PlayerHeros.Formation;

		if(ArenaGroupType == GroupType.Attack) {
			formation = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.formation;
		}
		else {
			formation = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.formation;
		}

		SetFormation(formation);
	}

	public override void SetFormation(FormationType formation)
	{
		// The new formation is stored before the labels refresh; the server request below runs
		// only if it differed from the old value.
		bool isChange = true;

		CActor[] member = null;
		if(ArenaGroupType == GroupType.Attack) {
			if(MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.formation == formation)
				isChange = false;

			member = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group;

			MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.formation = formation;
		}
		else {
			if(MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.formation == formation)
				isChange = false;

			member = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group;
			 
			MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.formation = formation;
		}
		
		FormationInfo();

		SetFomationLabel(formation, member);

		if(isChange == false)
			return;


		JSONObject req = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);

		string type;
		ArenaBattleTeaminfo info;
		if(ArenaGroupType == GroupType.Attack) {
			type = "Attack";
			info = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo;
		}
		else {
			type = "Defence";
			info = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo;
		}

		// Reads exactly five slots, so the group needs at least five entries. Example: [player,
		// monster A, null, null, null] becomes "player", A's CHARID, "", "", "".
		string[] charid = new string[5];
		for( int i = 0 ; i < 5 ; ++i ) {
			if( info.group[i] ) {
				if(info.group[i] == PlayerHeros.Player)  // 플레이어는 ID를 넘겨주지 않는다.
					charid[i] = "player";
				else
					charid[i] = info.group[i].Status.CHARID;
			}
			else {
				charid[i] = string.Empty;
			}
		}

		data.AddField("monster_one", charid[0]);
		data.AddField("monster_two", charid[1]);
		data.AddField("monster_three", charid[2]);
		data.AddField("monster_four", charid[3]);
		data.AddField("monster_five", charid[4]);
		data.AddField("type", type);
		data.AddField("ally_formation", info.formation.ToString());
		
		req.AddField("data", data);

		// No response handler is passed for this update.
		ClientNet.webServer.REQ_ArenaGroup(req.ToString(), null);
	}

	public override void SetData()
	{
		// Creates five fresh PartyPanel instances under the grid, each starting empty and tagged
		// with its slot index.
		_partyPanels = new Party_Panel[5];

		for( int i = 0 ; i < 5 ; ++i ) {
			GameObject panel = (GameObject)Resources.Load("Prefabs/UI/Party/PartyPanel" , typeof(GameObject) );
			panel = NGUITools.AddChild(_panelGrid.gameObject, panel);
			_partyPanels[i] = panel.GetComponent<Party_Panel>();
			_partyPanels[i].SetNoChar(true);
			_partyPanels[i]._userIndex = i;
		}

		_panelGrid.Reposition();
		

		// 멤버들 변경사항을 위치에 적용한다.
		if(ArenaGroupType == GroupType.Attack) {
			// The stored group is sorted in place by reference before the panels are filled, so
			// the panels show the sorted order.
			PlayerHeros.SortMemberForBattle(ref MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group);
		}
		else {
			PlayerHeros.SortMemberForBattle(ref MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group);
		}
		
		for( int i = 0 ; i < 5 ; ++i ) {
			SetOneData(i);
		}

		// 아레나 상대대 정보 매팅.
		if(ArenaGroupType == GroupType.Attack) {
			// Only attack mode shows a rival, read from RivalTeamInfos at
			// ArenaManager.SelectIndex.
			int selectIndex = MonoSingleton<ArenaManager>.instance.SelectIndex;
			
			ArenaBattleTeaminfo teaminfo = MonoSingleton<ArenaManager>.instance.RivalTeamInfos[selectIndex];

			m_rival.SetData(teaminfo);
		}

		UpdateTotalStat();

		// The base setup runs after the panels are filled, then the open event is dispatched.
		base.SetData();
		EventManager.dispatchEvent("OnOpenPopArenaParty");
	}
	/// <summary>
	/// Re-reads the chosen group on every call, so it reflects in-place edits. A null group or
	/// empty slot shows an empty panel.
	/// </summary>
	public override void SetOneData(int ind)
	{
		CActor[] actor = null;

		if(ArenaGroupType == GroupType.Attack) {
			actor = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group;
		}
		else {
			actor = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group;
		}		

		_partyPanels[ind].gameObject.SetActive(true);
		if(actor != null && actor[ind]) {
			_partyPanels[ind].SetActorData(actor[ind], gameObject);
		}
		else {
			_partyPanels[ind].SetActorData(null, gameObject);
		}
			
	}

	/// <summary>
	/// A null actor is rejected with false. Otherwise the actor overwrites slot nI, and the re-sort
	/// can move it, so it may not be shown at nI.
	/// </summary>
	public override bool AddParty(CActor actor, int nI)
	{
		if(actor == null)
			return false;

		if(ArenaGroupType == GroupType.Attack) {
			MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group[nI] = actor;

			PlayerHeros.SortMemberForBattle(ref MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group);
		}
		else {
			MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group[nI] = actor;
			
			PlayerHeros.SortMemberForBattle(ref MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group);			
		}
			
		AudioLive.PlayClip("UI_Party_In", true);
		actor.SetActive(true);

		// All five panels are refreshed because sorting can move any member.
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
		return true;
	}

	public override void RemoveParty(Party_Panel partyUI)
	{
		AudioLive.PlayClip("UI_Party_Out", true);

		// Finds the removed actor's slot in the current team, clears it and deactivates the actor
		// before re-sorting.
		CActor[] member = GetBattleMembers();
		int ind = PopAllyParty.GetIndex(partyUI._actor, member);
		CActor actor = member[ind];
		member[ind] = null;

		if(actor != null)
			actor.SetActive(false);

		PlayerHeros.SortMemberForBattle(ref member);

		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);

		CheckLeaderSkill();
	}

	/// <summary>
	/// Only the attack team is used, since the enter button is hidden in defence mode. Returns
	/// early while a start request is pending or when every slot is empty.
	/// </summary>
	public override void OnClickEnter()
	{
		if(bWaitNetwork)
			return;

		bool isEmpty = true;
		ArenaBattleTeaminfo myteam = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo;
		for( int i = 0 ; i < myteam.group.Length ; ++i ) {
			if(myteam.group[i] != null) {
				myteam.group[i].SetActive(true);
				isEmpty = false;
			}	
		}

		if(isEmpty) return;
		
		int selectIndex = MonoSingleton<ArenaManager>.instance.SelectIndex;
		ArenaBattleTeaminfo rivalteam = null;
		// Only the selected rival team is activated; every other rival team is cleared.
		for( int i = 0 ; i < MonoSingleton<ArenaManager>.instance.RivalTeamInfos.Count ; ++i ) {
			if(i == selectIndex) {
				rivalteam = MonoSingleton<ArenaManager>.instance.RivalTeamInfos[selectIndex];
				for( int k = 0 ; k < rivalteam.group.Length ; ++k ) {
					if(rivalteam.group[k] != null) {
						rivalteam.group[k].SetActive(true);
					}
				}
			}
			else {
				ArenaBattleTeaminfo at = MonoSingleton<ArenaManager>.instance.RivalTeamInfos[i];
				at.Clear();
			}
		}

		ClientNet.webServer.REQ_ArenaStart(rivalteam.targetInfo.CharId, rivalteam.random_str, Res_ArenaStart);
		// Blocks repeated clicks until Res_ArenaStart reports a failure; on success it stays set
		// while the battle scene loads.
		bWaitNetwork = true;
	}

	/// <summary>
	/// A nonzero rcode is a failure and re-enables entering. On success, history_str is wrapped as
	/// a "data" field, stored in ArenaManager, and the ArenaBattle scene is loaded additively with
	/// a black fade.
	/// </summary>
	public void Res_ArenaStart(int rcode , JSONObject data)
	{
		if(rcode != 0) {
			bWaitNetwork = false;
			return;
		}

		JSONObject filter = new JSONObject();
		filter.AddField("data", data["history_str"]);

		MonoSingleton<ArenaManager>.instance.HistoryString = filter.ToString();

		AutoFade.LoadLevelAdditive("ArenaBattle", Color.black);
	}
}
