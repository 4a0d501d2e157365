/*
 * All edits act on the static GuildRaidManager.MyBattleTeamInfo, and the popup keeps only its
 * panels. On_EnterPartyInfo creates the prefab and calls SetData, which builds five panels. Each
 * change sorts the group with SortMemberForBattle and redraws all five slots from it. OnExitFade
 * hides the shown actors, resets the team data and loads the lobby; OnDestroy also calls
 * QuestManager.OnDungeonStart.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Party screen of the guild raid ("GuildRaid" scene): the edits go into
/// GuildRaidManager.MyBattleTeamInfo (five slots); Enter starts the raid fight, Back returns to the
/// lobby, where the guild raid dialog opens again.
/// </summary>
public class PopGuildRaidParty : PopParty
{
	public static PopGuildRaidParty g_Inst = null;

	public static FormationType GetBattleFormation()
	{
		return GuildRaidManager.MyBattleTeamInfo.formation;
	}

	public static CActor[] GetBattleMembers()
	{
		return GuildRaidManager.MyBattleTeamInfo.group;
	}

	public static void On_PartyInfoCompleted()
	{
		WaitPrgs.hide();
	}

	public static void On_EnterPartyInfo()
	{
		GameObject ui = NGUIScene.AddChild("Prefabs/UI/Party/PopGuildRaidParty", true);
		g_Inst = ui.GetComponent<PopGuildRaidParty>();
		g_Inst.SetData();

		// party_camera may be missing; the resolution is adjusted only when it is found.
		Transform trs_cam = g_Inst._bg3d.transform.Find("party_camera");
		if (trs_cam != null)
			AutoResolution.SetResolution(trs_cam.camera);
	}

	void Awake()
	{
		g_Inst = this;
	}

	IEnumerator Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		PopParty.FormationInfo();
		UpdateTotalStat();
		UpdateLeaderSkillStat();
		yield return null;
	}

	void OnDestroy()
	{
		// This pairs with the Subscribe in Start, so the back key no longer calls a destroyed
		// popup.
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);
		g_Inst = null;
		QuestManager.OnDungeonStart();
	}

	protected override void OnExitFade()
	{
		foreach (Party_Panel panel in _partyPanels)
		{
			if (panel != null && panel._actor != null)
				panel._actor.SetActive(false);
		}
		// The actors are hidden while the panels still hold them, and the team is reset before the
		// lobby loads.
		GuildRaidManager.InitTeamData();
		AutoFade.LoadLevelAdditive("Lobby", Color.black);
		Destroy(gameObject);
	}

	public override void SetFormation()
	{
		SetFormation(GuildRaidManager.MyBattleTeamInfo.formation);
	}

	public override void SetFormation(FormationType formation)
	{
		GuildRaidManager.MyBattleTeamInfo.formation = formation;
		PopParty.FormationInfo();
		SetFomationLabel(formation, GuildRaidManager.MyBattleTeamInfo.group);
	}

	public override void SetData()
	{
		if (_bg3d == null)
		{
			_bg3d = GuildRaidScene.instance.m_PartyBg;
			_bg3d.SetActive(true);
		}

		// Five panels are always built, one per slot with _userIndex set to it, and each starts
		// empty until SetOneData fills it.
		_partyPanels = new Party_Panel[5];
		for (int i = 0; i < 5; i++)
		{
			GameObject panel = (GameObject)Resources.Load("Prefabs/UI/Party/PartyPanel", typeof(GameObject));
			panel = NGUITools.AddChild(_panelGrid.gameObject, panel);
			_partyPanels[i] = panel.GetComponent<Party_Panel>();
			_partyPanels[i].SetNoChar(true);
			_partyPanels[i]._userIndex = i;
		}
		_panelGrid.Reposition();

		// The group is sorted before drawing, so the panels show the order SortMemberForBattle
		// gives.
		PlayerHeros.SortMemberForBattle(ref GuildRaidManager.MyBattleTeamInfo.group, 5);
		for (int i = 0; i < 5; ++i)
			SetOneData(i);

		UpdateTotalStat();
		base.SetData();
	}

	public override void SetOneData(int ind)
	{
		CActor[] group = GetBattleMembers();
		_partyPanels[ind].gameObject.SetActive(true);
		// A filled slot has its actor switched on; an empty slot gets null actor data.
		if (group[ind] != null)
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
		if (actor == null)
			return false;

		// The actor goes into slot nI and the group is then re-sorted, so it may end up in another
		// slot. nI must be 0 to 4.
		GuildRaidManager.MyBattleTeamInfo.group[nI] = actor;
		PlayerHeros.SortMemberForBattle(ref GuildRaidManager.MyBattleTeamInfo.group, 5);

		AudioLive.PlayClip("UI_Party_In", true);
		actor.SetActive(true);
		for (int i = 0; i < 5; ++i)
			SetOneData(i);

		CheckLeaderSkill();
		UpdateTotalStat();
		return true;
	}

	public override void RemoveParty(Party_Panel partyUI)
	{
		AudioLive.PlayClip("UI_Party_Out", true);

		CActor[] group = GuildRaidManager.MyBattleTeamInfo.group;
		// The slot is found by looking up the panel's actor, since sorting can move actors away
		// from their panel's index.
		int ind = PopAllyParty.GetIndex(partyUI._actor, group);
		CActor actor = group[ind];
		group[ind] = null;
		if (actor != null)
			actor.SetActive(false);

		// The group is re-sorted after the removal and all five panels are redrawn.
		PlayerHeros.SortMemberForBattle(ref group, 5);
		for (int i = 0; i < 5; ++i)
			SetOneData(i);

		CheckLeaderSkill();
		UpdateTotalStat();
	}

	/// <summary>
	/// guild_raid_start gives the boss (GuildRaidManager.SetRaidData), then the fight scene loads.
	/// </summary>
	public override void OnClickEnter()
	{
		// bWaitNetwork blocks repeated taps while the request is out. It is cleared only on
		// failure, because success leaves for the fight scene.
		if (bWaitNetwork)
			return;

		if (!GuildRaidManager.IsExistMember())
		{
			// The message asks the player to set up the formation first; LocalizeManager looks it
			// up by this Korean source text.
			popMsgBox.Pop(LocalizeManager.Translate("먼저 진형을 편성하셔야 합니다."), "MT_OK");
			return;
		}

		bWaitNetwork = true;
		ClientNet.webServer.REQ_GuildRaidStart(GuildRaidManager.RaidId, (rcode, data) =>
		{
			if (rcode != 0)
			{
				bWaitNetwork = false;
				return;
			}
			// The boss data is stored before the battle scene loads additively.
			GuildRaidManager.SetRaidData(data);
			AutoFade.LoadLevelAdditive("GuildRaidBattle", Color.black);
		});
	}
}
