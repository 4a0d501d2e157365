/*
 * Runs one labyrinth battle between the player's party and up to five monsters. PrepareBattle sets
 * up the UI, monsters and the two turn groups, places every actor, then starts a coroutine chain.
 * In that chain both groups move into position, a title banner shows, and turns alternate between
 * player and monster groups through their On_EndAttack callbacks. When a group reports a result,
 * the end sequence hides the battle UI, shows a loss panel if needed, fades or not, and hands the
 * outcome to onBattleEndDelegator. The static instance lets CleanEndBattle work without a
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LabyrinthBattle : BattleManager
{
	private LabyrinthMonsterInfo monsterInfo;

	private List<CActor> pMembers;

	/// <summary>
	/// Set in Awake, so it refers to the instance awoken last. CleanEndBattle depends on it.
	/// </summary>
	public static LabyrinthBattle instance;

	private GameObject battleMon;

	/// <summary>
	/// Makes pMembers be built and sorted only on the first RegisterBattleGroup call. Later battles
	/// reuse that list and only refresh who is out.
	/// </summary>
	private bool isPlayerGroupSet;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Order matters here. RegisterBattleGroup must fill both groups' battleMembers before
	/// PlayerBattleBatch and MonsterBattleBatch read them, and the start coroutine runs last, once
	/// everyone stands in place.
	/// </summary>
	public void PrepareBattle(Transform bfTransform, LabyrinthMonsterInfo monInfo)
	{
		if (unscaledTime == null)
		{
			unscaledTime = gameObject.AddComponent<UnscaledTime>();
		}

		if (bgEffect == null)
		{
			bgEffect = gameObject.AddComponent<BackgroundEffect>();
		}
		bgEffect.Reset();
		BattleGroup.BattleTimeOut = false;

		IsBattle = true;

		battleSpeed = 1f;

		// Auto and speed settings are reloaded from saved preferences for each battle, defaulting
		// to off and 1.
		GameSetting.Battle_Auto = ExtendPlayerPrefs.GetBool("Battle_Auto", false);
		GameSetting.Battle_Speed = ExtendPlayerPrefs.GetFloat("Battle_Speed", 1f);

		battleField = bfTransform;
		battleField.gameObject.SetActive(true);

		monsterInfo = monInfo;

		MyFormation = PlayerHeros.Formation;
		EnFormation = FormationType.Normal;

		SetBattleBatchDummy();

		CreateEnemyMonster(monsterInfo);

		PreparePlayerMembers();

		RegisterBattleGroup();

		ActivateBattleUI();

		PlayerBattleBatch();

		MonsterBattleBatch();

		StartCoroutine(SEQ_StartBattle_Step2());
	}

	private IEnumerator OnBattleEnd(bool isWin)
	{
		yield return new WaitForSeconds(0.01f);

		TELSAVAN.Log("onBattleEndDelegator = " + isWin);

		if (onBattleEndDelegator != null)
		{
			battleSpeed = 1f;
			onBattleEndDelegator(isWin);
		}
	}

	private void On_EndBattleFade()
	{
		TELSAVAN.Log("On_EndBattleFade = " + playerGroup.battleResult);
		// Only a win tears down the battle UI and groups here. A loss goes straight to the
		// callback without that cleanup.
		if (playerGroup.battleResult == BattleResult.Win)
		{
			CleanEndBattle();
			StartCoroutine(OnBattleEnd(true));
		}
		else
		{
			StartCoroutine(OnBattleEnd(false));
		}
	}

	public static void CleanEndBattle()
	{
		instance.DeactivateBattleUI();
		instance.ReleaseBattleGroup();
		IsBattle = false;
	}

	public void ActivateBattleUI()
	{
		DungeonPanel dungeonPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
		dungeonPanel.SetBattleUI(true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, On_AutoBattle, On_BattleSpeed);

		DungeonParty dungeonParty = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
		if (dungeonParty != null)
		{
			// The battle with Index 1 passes true to SetMameberStatus, and every other index
			// passes false.
			if (monsterInfo.Index == 1)
			{
				dungeonParty.SetMameberStatus(PlayerHeros.PlayMember, true);
			}
			else
			{
				dungeonParty.SetMameberStatus(PlayerHeros.PlayMember, false);
			}
		}
	}

	private void DeactivateBattleUI()
	{
		DungeonPanel dungeonPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");
		dungeonPanel.SetBattleUI(false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null);
	}

	private void CreateEnemyMonster(LabyrinthMonsterInfo monInfo)
	{
		for (int i = 0; i < enemyMonsters.Length; i++)
		{
			enemyMonsters[i] = null;
		}

		if (battleMon == null)
		{
			battleMon = new GameObject("BattleMon");
		}

		// At most five list entries are used and the rest are ignored. A failed creation leaves
		// its slot null and only logs.
		int monCount = monInfo.MonsterList.Count;

		if (monCount > 5)
		{
			monCount = 5;
		}

		for (int i = 0; i < monCount; i++)
		{
			enemyMonsters[i] = ActorManager.CreateEnemyMonster(monInfo.MonsterList[i].Id);
			if (enemyMonsters[i] != null)
			{
				enemyMonsters[i].transform.parent = battleMon.transform;

				enemyMonsters[i].Status.LV = monInfo.MonsterList[i].Level;
				enemyMonsters[i].Status.GRADE = monInfo.MonsterList[i].Grade;
				enemyMonsters[i].Status.ATK = monInfo.MonsterList[i].Attack;				
				enemyMonsters[i].Status.DEF = monInfo.MonsterList[i].Defence;				
				enemyMonsters[i].Status.EVADE = monInfo.MonsterList[i].Evade;
				enemyMonsters[i].Status.CRI = monInfo.MonsterList[i].Cri;
				enemyMonsters[i].Status.CRIDG = monInfo.MonsterList[i].CriDmg;
				enemyMonsters[i].Status.MaxHP = monInfo.MonsterList[i].HP;
				enemyMonsters[i].Status.HP = monInfo.MonsterList[i].HP;
				enemyMonsters[i].Status.HP_t = monInfo.MonsterList[i].HP;
				enemyMonsters[i].Status.IsBOSS = monInfo.MonsterList[i].IsBoss;

				enemyMonsters[i].CastPassiveImmune(monInfo.MonsterList[i].Option);

				if (enemyMonsters[i].Status.IsBOSS)
				{
					// The boss scale multiplies the current scale instead of replacing it.
					enemyMonsters[i].transform.localScale *= monInfo.MonsterList[i].BossScale;
				}
			}
			else
			{
				TELSAVAN.LogError("Enemy Monster is null = " + i + " - " + monInfo.MonsterList[i].Id);
			}
		}
	}

	private void PreparePlayerMembers()
	{
		PlayerHeros.StartBattle();
	}

	private void FinishPlayerMembers()
	{
		TELSAVAN.Log("@@@@@ FINISHPLAYERMEMBERS()");

		PlayerHeros.EndBattle(RefuelHP.Retain, true);
	}

	private void RegisterBattleGroup()
	{        
		if (PlayerHeros.PlayMember == null)
		{
			TELSAVAN.LogError("PlayerHeros.PlayMember is NULL");
			return;
		}

		if (playerGroup == null)
		{
			playerGroup = gameObject.AddComponent<PlayerGroup>();
		}

		if (monsterGroup == null)
		{
			monsterGroup = gameObject.AddComponent<MonsterGroup>();
		}

		playerGroup.Init();
		monsterGroup.Init();

		if (!isPlayerGroupSet)
		{
			isPlayerGroupSet = true;

			// Null members are dropped, and the rest are sorted by class type, then by highest
			// MaxHP first. Slot index i follows this order.
			pMembers = PlayerHeros.PlayMember.Where(m => m != null)
								.OrderBy(m => m.Status.ClsType)
								.ThenByDescending(m => m.Status.MaxHP).ToList();
		}

		for (int i = 0; i < pMembers.Count; i++ )
		{
			// A member marked out keeps its index but gets a null slot, so positions stay stable
			// between battles.
			if (!pMembers[i].IsOut)
			{
				playerGroup.battleMembers[i] = pMembers[i];
			}
			else
			{
				playerGroup.battleMembers[i] = null;
			}
		}

		playerGroup.Prepare();
		playerGroup.autoBattle = false;
		playerGroup.On_EndAttack = PlayerTurnEnd;
		playerGroup.groupType = TurnGroup.Player;
		playerGroup.matchGroup = monsterGroup;
		playerGroup.formation = MyFormation;

		// Monsters get the same ordering, and additive effects are applied to each before it joins
		// the group.
		var sMembers = enemyMonsters.Where(m => m != null)
							.OrderBy(m => m.Status.ClsType)
							.ThenByDescending(m => m.Status.MaxHP).ToList();

		for (int i = 0; i < sMembers.Count; i++ )
		{
			sMembers[i].ApplyAdditiveEffect();
			monsterGroup.battleMembers[i] = sMembers[i];
		}

		monsterGroup.Prepare();
		monsterGroup.autoBattle = true;
		monsterGroup.On_EndAttack = MonsterTurnEnd;
		monsterGroup.groupType = TurnGroup.Monster;
		monsterGroup.matchGroup = playerGroup;
		monsterGroup.formation = EnFormation;

		playerGroup.SetGroupData();
		monsterGroup.SetGroupData();
	}

	private void ReleaseBattleGroup()
	{
		for (int i = 0; i < enemyMonsters.Length; i++)
		{
			if (enemyMonsters[i] != null)
			{
				enemyMonsters[i].StopAllCoroutines();

				// The monster object is destroyed after four seconds, but its array slot is
				// cleared at once, so the next battle starts empty.
				GameObject.Destroy(enemyMonsters[i].gameObject, 4f);

				enemyMonsters[i] = null;
			}
		}

		for (int i = 0; i < EtcObjects.Count; i++)
		{
			Destroy(EtcObjects[i]);
		}

		EtcObjects.Clear();

		playerGroup.Finish(false);
		monsterGroup.Finish(true);
	}

	private void PlayerBattleBatch()
	{
		for (int i = 0; i < playerGroup.battleMembers.Length; i++)
		{
			if (playerGroup.battleMembers[i] != null)
			{
				// Only players not marked out are placed. Every monster is placed, and its party
				// slot link is cleared.
				if (!playerGroup.battleMembers[i].IsOut)
				{
					playerGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);

					playerGroup.battleMembers[i].BattleStand();
				}
			}
		}
	}

	private void MonsterBattleBatch()
	{
		for (int i = 0; i < monsterGroup.battleMembers.Length; i++)
		{
			if (monsterGroup.battleMembers[i] != null)
			{
				monsterGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);

				monsterGroup.battleMembers[i].BattleStand();
				
				monsterGroup.battleMembers[i].partySlot = null;
			}
		}
	}

	private IEnumerator SEQ_StartBattle_Step1()
	{
		yield return new WaitForSeconds(0.5f);
	}

	private IEnumerator SEQ_StartBattle_Step2()
	{
		yield return new WaitForSeconds(0.2f);  // 링크된 이펙트 시작 타이밍 & 전체 속도 증가로 인해 매치 타이밍 수정.

		playerGroup.GoToBattlePos();
		monsterGroup.GoToBattlePos();

		// Polls once per frame until both groups report ready, then waits 1.2 seconds before
		// showing the banner.
		while (true)
		{
			if (playerGroup.IsTurnReady() && monsterGroup.IsTurnReady())
			{
				break;
			}

			yield return null;
		}

		yield return new WaitForSeconds(1.2f);


		BattleStart battleStart = (BattleStart) NGUIScene.GetPanel("BattleStart");

		UISprite sprTitle = battleStart.spriteTitle.GetComponent<UISprite>();


		// A boss battle always uses the boss banner. Otherwise Index 1 to 4 picks a numbered
		// banner, and any other index only logs, leaving the sprite as it was.
		if (monsterInfo.IsBossBattle)
		{
			sprTitle.spriteName = "bossbattle";
		}
		else
		{
			if (monsterInfo.Index == 1)
			{
				sprTitle.spriteName = "1stbattle";
			} 
			else if (monsterInfo.Index == 2)
			{
				sprTitle.spriteName = "2ndbattle";
			} 
			else if (monsterInfo.Index == 3)
			{
				sprTitle.spriteName = "3rdbattle";
			} 
			else if (monsterInfo.Index == 4)
			{
				sprTitle.spriteName = "4thbattle";
			}
			else
			{
				TELSAVAN.LogError("wrong battle = " + monsterInfo.Index);
			}
		}

		battleStart.Show(SEQ_StartBattle_Step3, null);
	}

	private IEnumerator SEQ_StartBattle_Step3()
	{
		yield return new WaitForFixedUpdate();

		DungeonParty dungeonParty = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
		if (dungeonParty != null)
		{
			dungeonParty.ActivateSlots();
		}

		StartCoroutine(AutoStartPlayerTurn());
	}

	private IEnumerator SEQ_EndBattle_Step1()
	{
		autoBattle = false;
		battleSpeed = 1f;

		DungeonParty dungeonParty = (DungeonParty)NGUIScene.GetPanel("DungeonParty");
		if (dungeonParty != null)
		{
			dungeonParty.DeactivateSlots();
		}

		DungeonPanel dungeonPanel = (DungeonPanel)NGUIScene.GetPanel("DungeonPanel");

		if (dungeonPanel.turnIndicate.activeSelf)
		{
			TELSAVAN.Log("Battle TurnIndicate is True");
		}
		dungeonPanel.turnIndicate.SetActive(false);
		dungeonPanel.isBattleUI = false;

		yield return new WaitForFixedUpdate();    // 오너 보고 로직 처리 한번더 기다림.

		// A win goes straight to Step2. A loss first shows the lose panel, handing it Step2.
		if (playerGroup.battleResult == BattleResult.Win)
		{
			StartCoroutine(SEQ_EndBattle_Step2());
		}
		else
		{
			ResultLose resultLose = (ResultLose)NGUIScene.GetPanel("ResultLose");
			resultLose.Show(SEQ_EndBattle_Step2);
		}
	}

	private IEnumerator SEQ_EndBattle_Step2()
	{
		playerGroup.EndBattle();
		monsterGroup.EndBattle();

		if (playerGroup.battleResult == BattleResult.Win)
		{
			yield return new WaitForSeconds(0.6f);

			// Normal wins fade to black before the result is passed on. Boss wins and losses call
			// On_EndBattleFade at once.
			if (!monsterInfo.IsBossBattle)
			{
				AutoFade.StartFade(Color.black, On_EndBattleFade);
			}
			else 
			{
				On_EndBattleFade();
			}
		}
		else
		{
			On_EndBattleFade();
		}

		yield return null;
	}

	private IEnumerator AutoStartPlayerTurn()
	{
		playerGroup.StartBattle();

		monsterGroup.StartBattle();

		// One frame passes between starting both groups and the first player turn.
		yield return null;

		TurnStart(TurnGroup.Player);
	}

	private void TurnStart(TurnGroup turn)
	{
		if (turn == TurnGroup.Player)
		{
			StartCoroutine(PlayerTurnStart());
		}
		else
		{
			StartCoroutine(MonsterTurnStart());
		}
	}

	private IEnumerator PlayerTurnStart()
	{
		playerGroup.StartTurn();

		yield return StartCoroutine(SEQ_StartTurn(0f));
		TELSAVAN.Log("Player TURN START");
		StartCoroutine(playerGroup.StartAttack());
	}

	private IEnumerator PlayerTurnEnd(bool isResult)
	{
		playerGroup.EndTurn();

		yield return StartCoroutine(SEQ_EndTurn(0f));
		TELSAVAN.Log("Player TURN END");
		// The end-of-turn callback either ends the battle when isResult is set, or increments the
		// scene's total turn count and starts the other group's turn. The monster side mirrors
		// this, so turns alternate player, monster, player.
		if (isResult)
		{
			StartCoroutine(SEQ_EndBattle_Step1());
		}
		else
		{
			LabyrinthBattleScene.TotalTurnCount++;
			TurnStart(TurnGroup.Monster);
		}
	}

	private IEnumerator MonsterTurnStart()
	{
		monsterGroup.StartTurn();

		yield return StartCoroutine(SEQ_StartTurn(0f));
		TELSAVAN.Log("Monster TURN START");
		StartCoroutine(monsterGroup.StartAttack());
	}

	private IEnumerator MonsterTurnEnd(bool isResult)
	{
		monsterGroup.EndTurn();

		yield return StartCoroutine(SEQ_EndTurn(0f));
		TELSAVAN.Log("Monster TURN END");

		if (isResult)
		{
			StartCoroutine(SEQ_EndBattle_Step1());
		}
		else
		{
			LabyrinthBattleScene.TotalTurnCount++;
			TurnStart(TurnGroup.Player);
		}
	}

	/// <summary>
	/// These wait only when delayTime is positive. Both turn routines pass 0.
	/// </summary>
	private IEnumerator SEQ_StartTurn(float delayTime)
	{
		if (delayTime > 0f)
		{
			yield return new WaitForSeconds(delayTime);
		}
	}

	private IEnumerator SEQ_EndTurn(float delayTime)
	{
		if (delayTime > 0f)
		{
			yield return new WaitForSeconds(delayTime);
		}
	}
}
