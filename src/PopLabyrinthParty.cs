/*
 * Sets up the party before entering a labyrinth and sends the start request. On_EnterPartyInfo
 * creates the popup; Awake and Start hide lobby items and the labyrinth panel, and OnExitFade and
 * OnDestroy bring them back and tear down the party scene. SetData builds five party panels once
 * and fills them, while AddParty and RemoveParty change members and refresh every slot.
 * OnClickEnter sends the start request, and its response fills LabyrinthBattleScene's monster
 * queue before the battle scene is loaded additively.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopLabyrinthParty : PopParty
{
	/// <summary>
	/// Set in Awake to the most recently created popup.
	/// </summary>
	public static PopLabyrinthParty	g_Inst	= null;

	public enum DungeonEnterErrorCode
	{
		Success = 0,
		LackStamina,
	}

	public PopLabyrinthParty()
	{
	}

	public static FormationType GetBattleFormation()
	{
		return PlayerHeros.Formation;
	}

	public static CActor[] GetBattleMembers()
	{
		return PlayerHeros.PlayMember;
	}

	public static void On_PartyInfoCompleted()
	{
		WaitPrgs.hide();
	}

	public static void On_EnterPartyInfo()
	{
		GameObject go = NGUIScene.AddChild("Prefabs/UI/Party/PopLabyrinthParty", true);
		PopParty pop = go.GetComponent<PopParty>();
		CActor[] npcactors = null;

		// Outside the Arena scene, every hero other than the player is cleared from the array
		// PlayMember returns; non-hero actors are kept.
		if (Application.loadedLevelName != "Arena")
		{
			npcactors = PlayerHeros.PlayMember;
			for (int i = 0; i < npcactors.Length; i++)
			{
				if (npcactors[i] is CHero)
				{
					if (npcactors[i] != PlayerHeros.Player)
					{
						npcactors[i] = null;
					}
				}
			}
		}
		PlayerFriends.Sort(LocalizeManager.Translate("레벨순"));
		pop.SetData();
		GameObject camobj = GameObject.Find("Unitparty");
		Transform t = camobj.transform.Find("party_camera");
		Camera c = t.camera;
		AutoResolution.SetResolution(c);

		CharMenu charmenu = (CharMenu)NGUIScene.GetPanel("CharMenu");
		if(charmenu != null)
		{
			charmenu.Close();
		}
	}

	// Use this for initialization
	void Awake()
	{
		// The lobby's items are hidden while the popup is open.
		g_Inst = this;
		LobbyMain main = (LobbyMain)NGUIScene.GetPanel("LobbyMain");

		if (main != null)
		{
			main.HideItem((int)LobbyMain.HideType.HIDE_ALL);
		}
		TELSAVAN.Log(CurPartyType);
	}

	IEnumerator Start()
	{
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f);

		// The labyrinth panel is hidden while the popup is open and shown again in OnExitFade.
		GameObject go = UI_Utill.findGameObjectRecursivelyFromRoot("LabyrinthPanel");
		if(go)
		{
			go.SetActive(false);
		}

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);
		FormationInfo();
		UpdateLeaderSkillStat();
		yield return null;
	}

	void OnDestroy()
	{
		// Matches the subscription made in Start.
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

		LobbyMain main = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (main != null)
		{
			main.HideItem((int)LobbyMain.HideType.HIDE_ALL);
		}

		// Clears temporary players, deactivates members and hides the party background shared with
		// LabyrinthScene.
		TemporaryPlayerMgr.ClearTmpChildPlayer();
		PlayerHeros.DeactivateMember();
		if (_bg3d != null)
		{
			_bg3d.gameObject.SetActive(false);
		}

		QuestManager.OnDungeonStart();
	}

	protected override void OnExitFade()
	{
		GameObject go = UI_Utill.findGameObjectRecursivelyFromRoot("LabyrinthPanel");
		if(go)
		{
			go.SetActive(true);
		}
		UnityEngine.Object.Destroy(gameObject);
	}

	public DungeonEnterErrorCode IsEnterableToDungeon()
	{
		// needStamina comes from the base class; any value below it blocks entry.
		if(PlayerHeros.CurStamina < needStamina)
		{
			return DungeonEnterErrorCode.LackStamina;
		}
		return DungeonEnterErrorCode.Success;
	}

	public override void OnClickEnter()
	{
		// bWaitNetwork is true from the start request until its response arrives, so repeated
		// clicks send nothing.
		if (bWaitNetwork) return;

		bool empty = true;

		// At least one of the five panels must hold an actor before the request is sent.
		for (int i = 0; i < 5; i++)
		{
			if (_partyPanels[i]._actor != null)
			{
				empty = false;
				break;
			}
		}

		if (empty) return;

		On_BattleEnter();
		return;
	}

	public override void SetFormation()
	{
		FormationType formation = PlayerHeros.Formation;
		SetFormation(formation);
	}

	public override void SetFormation(FormationType formation)
	{
		bool bFommationChange = true;
		CActor[] backupPlayMember = null;
		if (PlayerHeros.Formation == formation)
			bFommationChange = false;

		// The members are taken before the formation changes so the label can be updated with
		// them.
		backupPlayMember = PlayerHeros.PlayMember;
		PlayerHeros.Formation = formation;

		FormationInfo();
		SetFomationLabel(formation, backupPlayMember);

		// The server request is only sent when the formation actually changed.
		if (!bFommationChange)
			return;

		ClientNet.webServer.REQ_PartyAllyChange(-1, string.Empty, null);
	}

	public override void SetData()
	{
		// _bg3d is null only on the first call, so the party group switch, background and five
		// panels are set up once per popup.
		if (_bg3d == null)
		{
			PlayerHeros.ChangePartyGroup(PlayerPartyManager.PGI_STAGE);

			_bg3d = LabyrinthScene.instance.m_PartyBg;
			_bg3d.gameObject.SetActive(true);

			_partyPanels = new Party_Panel[5];
			// Party_Panel를 5개 추가
			for (int i = 0; i < 5; i++)
			{
				GameObject go = (GameObject)Resources.Load("Prefabs/UI/Party/PartyPanel", typeof(GameObject));
				go = NGUITools.AddChild(_panelGrid.gameObject, go);
				_partyPanels[i] = go.GetComponent<Party_Panel>();
				_partyPanels[i].SetNoChar(true);
				_partyPanels[i]._userIndex = i;
			}
			_panelGrid.Reposition();
		}

		PlayerHeros.Player.CalcEquipedStat();
		foreach(AllyMonster monAlly in PlayerAllyMonList.AllyMonList)
		{
			monAlly.Actor.CalcEquipedStat();
		}

		// If the player is not in the party, they go into the first empty slot; with no empty slot
		// nothing is added.
		if (PlayerHeros.GetIndex(PlayerHeros.Player) < 0)
		{
			int firsEmptyslot = PlayerHeros.GetIndex(null);
			if (firsEmptyslot >= 0)
			{
				PlayerHeros.AddMember(PlayerHeros.Player, firsEmptyslot);
			}
		}
		// Members are sorted before each slot is refreshed, so panel i shows PlayMember[i].
		PlayerHeros.SortMemberForBattle();
		// 기존에 입장한 멤버와 파티 유저인포를 적용한다.
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);
		base.SetData();

		EventManager.dispatchEvent("OnOpenPopParty", null);
	}

	public override void SetOneData(int ind)
	{
		LevelLimitInfo info1 = LevelLimitData.GetDataByTag("ThirdParty");
		LevelLimitInfo info2 = LevelLimitData.GetDataByTag("FourthParty");
		
		// Slots 3 and 4 lock below the ThirdParty level, and slot 4 alone below the FourthParty
		// level. Example: limits 20 and 30 with the player at 25 lock only slot 4, showing Lv.30.
		if (PlayerHeros.Player.Status.LV < info1.Level && ind >= 3)
		{
			if (ind == 3)
			{
				_partyPanels[3].SetLock(LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]", info1.Level));
				return;
			}
			else if (ind == 4)
			{
				_partyPanels[4].SetLock(LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]", info2.Level));
				return;
			}
		}
		else if (PlayerHeros.Player.Status.LV < info2.Level && ind >= 4)
		{
			if (ind == 4)
			{
				_partyPanels[4].SetLock(LocalizeManager.Translate("[ff0000]잠금해제조건:[-][fff256]Lv.{0}[-]", info2.Level));
				return;
			}
		}


		// Locked slots returned above, so only unlocked panels are activated and filled.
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

	public override bool AddParty(CActor actor, int nI)
	{
		// A null actor is rejected before any sound or party change.
		if (actor == null) return false;

		AudioLive.PlayClip("UI_Party_In", true);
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

	public override void RemoveParty(Party_Panel partyUI)
	{
		AudioLive.PlayClip("UI_Party_Out", true);
		// The panel's actor is looked up by index, deactivated and deleted before the remaining
		// members are re-sorted.
		int i = PlayerHeros.GetIndex(partyUI._actor);
		if (PlayerHeros.PlayMember[i] != null)
		{
			PlayerHeros.PlayMember[i].SetActive(false);
		}
		PlayerHeros.DelMember(i);
		PlayerHeros.SortMemberForBattle();
		SetOneData(0);
		SetOneData(1);
		SetOneData(2);
		SetOneData(3);
		SetOneData(4);
		CheckLeaderSkill();
	}

	void On_BattleEnter()
	{
		// Cleared again in On_RecvLabyrinthStart whatever the result code.
		bWaitNetwork = true;
		LabyrinthInfo curlabyrinth = LabyrinthScene.CurLabyrinthInfo;
		int IDparty = PlayerHeros.partyGroup.Index;

		ClientNet.webServer.REQ_LabyrinthStart(curlabyrinth.Id, IDparty, On_RecvLabyrinthStart);
	}

	void On_RecvLabyrinthStart(int rcode, JSONObject data)
	{
		bWaitNetwork = false;
		// Only result code 0 prepares the battle; any other code just re-enables the enter button.
		if (rcode == 0)
		{
			TELSAVAN.Log(data.ToString());

			string strJSON = data.ToString();

			QuestManager.updateSomeQuestFromSrv(data);

			// 전투준비
			LabyrinthBattleScene.Labyrinth_Id = (int)data["labyrinth_id"].n;
			LabyrinthBattleScene.Labyrinth_Random_String = data["random_str"].str;

			// The queue is cleared so a previous run's stages are not carried over.
			LabyrinthBattleScene.LabyrinthMonsters.Clear();

			for (int i = 0; i < data["battle_data"].list.Count; i++)
			{
				LabyrinthMonsterInfo info = new LabyrinthMonsterInfo();

				JSONObject battledata = ((JSONObject)data["battle_data"].list[i]);

				string keyobj = battledata["key"].ToString();
				// Stage numbers start at 1, in the order the server listed them.
				info.Index = i + 1;
				info.IsBossBattle = false;

				// Any key whose text contains "Boss" makes a boss stage; its listed monster with
				// the boss id is marked as the boss and given the boss scale.
				if (keyobj.Contains("Boss"))
				{
					info.IsBossBattle = true;
					info.BossId = battledata["boss"].str;
					info.BossScale = battledata["boss_scale"].f;

					SetMonsterData(info, battledata.GetField("monster_list"));

					for (int j = 0; j < info.MonsterList.Count; j++)
					{
						if (info.MonsterList[j].Id == info.BossId)
						{
							info.MonsterList[j].IsBoss = true;
							info.MonsterList[j].BossScale = info.BossScale;
						}
					}

				}
				else
				{
					SetMonsterData(info, battledata.GetField("monster_list"));
				}

				// Stages are queued in server order, which is the order the battle scene reads
				// them.
				LabyrinthBattleScene.LabyrinthMonsters.Enqueue(info);
			}

			if (LabyrinthBattleScene.LabyrinthMonsters.Count == 0)
			{
				TELSAVAN.LogError("LabyrinthMonsters Stage = " + LabyrinthBattleScene.LabyrinthMonsters.Count);
			}

			// The battle scene is loaded additively, fading through black.
			AutoFade.LoadLevelAdditive("LabyrinthBattle", 0.0f, 1.0f,				// fade constant
				0.0f, Color.black,				// fade color
				null);
		}
	}

	void SetMonsterData(LabyrinthMonsterInfo monsterInfo, JSONObject mlist)
	{
		// A missing monster_list adds no monsters, leaving the stage with an empty MonsterList.
		if (mlist)
		{
			for (int j = 0; j < mlist.Count; j++)
			{
				MonsterData data = new MonsterData();
				data.Id = mlist[j]["id"].str;
				data.Level = (int)mlist[j]["level"].n;
				data.Grade = (int)mlist[j]["grade"].n;
				data.Attack = (int)mlist[j]["attack"].n;
				data.Defence = (int)mlist[j]["defence"].n;
				data.HP = (int)mlist[j]["hp"].n;
				data.Evade = mlist[j]["evade"].f;
				data.Cri = mlist[j]["cri"].f;
				data.CriDmg = (int)mlist[j]["cri_dmg"].n;

				// option is optional and is only set when present.
				if (mlist[j].HasField("option"))
				{
					data.Option = mlist[j]["option"].str;
				}

				// Each monster starts as non-boss at scale 1; boss stages overwrite this
				// afterwards.
				data.IsBoss = false;
				data.BossScale = 1.0f;
				monsterInfo.MonsterList.Add(data);
			}
		}
	}

}
