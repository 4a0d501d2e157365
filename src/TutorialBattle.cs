/*
 * Runs a scripted tutorial battle on top of BattleManager. PrepareBattle sets up the field, both
 * battle groups and the UI. A chain of coroutines then stages the opening, alternates player and
 * monster turns and tears the battle down. Control passes from step to step through coroutines
 * that start the next one, and through the On_EndAttack callback each group invokes when its
 * attack finishes. The static instance, set in Awake, lets AutoBattle and CleanEndBattle reach the
 * live battle, and the public StartBattle_Step3 resumes the opening after PrepareBattle's staging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBattle : BattleManager
{
	/// <summary>
	/// Static, so it is shared by every battle; PrepareBattle overwrites the 150 start value with
	/// 90 on each setup.
	/// </summary>
	public static float BattleTimeCount = 150f;

	private bool isBattleTimeCounter;

	private BattleEntryInfo MyEntryInfo;

	private BattleEntryInfo EnEntryInfo;

	/// <summary>
	/// Set in Awake to the most recently awakened component; AutoBattle and CleanEndBattle read it.
	/// </summary>
	public static TutorialBattle instance;

	/// <summary>
	/// Does nothing when no tutorial battle has awakened yet or RegisterBattleGroup has not created
	/// the player group.
	/// </summary>
	public static void AutoBattle(bool auto)
	{
		if (instance == null)
		{
			return;
		}
		if (instance.playerGroup != null)
		{
			instance.playerGroup.autoBattle = auto;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Order matters: the entry infos and formations must be stored before RegisterBattleGroup
	/// reads them, and the groups must exist before the batch methods place members. The dummies
	/// set by SetBattleBatchDummy are passed to every BattleReady call. The last step starts the
	/// opening coroutine and returns at once.
	/// </summary>
	public void PrepareBattle(Transform bfTransform, BattleEntryInfo myEntryInfo, BattleEntryInfo enEntryInfo)
	{
		// The helper components are added only once and reused when the same object prepares
		// another battle.
		if (unscaledTime == null)
		{
			unscaledTime = base.gameObject.AddComponent<UnscaledTime>();
		}
		if (BattleManager.bgEffect == null)
		{
			BattleManager.bgEffect = base.gameObject.AddComponent<BackgroundEffect>();
		}
		BattleManager.bgEffect.Reset();
		BattleGroup.BattleTimeOut = false;
		BattleManager.IsBattle = true;
		TutorialBattle.BattleTimeCount = 90f;
		// The tutorial runs at 1.4 speed; SEQ_EndBattle_Step1 and OnBattleEnd set it back to 1.
		this.battleSpeed = 1.4f;
		GameSetting.Battle_Auto = false;
		GameSetting.Battle_Speed = 1f;
		this.battleField = bfTransform;
		this.battleField.gameObject.SetActive(true);
		this.MyEntryInfo = myEntryInfo;
		this.EnEntryInfo = enEntryInfo;
		this.MyFormation = this.MyEntryInfo.Formation;
		this.EnFormation = this.EnEntryInfo.Formation;
		base.SetBattleBatchDummy();
		this.RegisterBattleGroup();
		this.ActivateBattleUI();
		this.PlayerBattleBatch();
		this.MonsterBattleBatch();
		base.StartCoroutine(this.SEQ_StartBattle_Step2());
	}

	/// <summary>
	/// The short wait runs the end callback at least one frame after CleanEndBattle. If no delegate
	/// is registered, nothing happens.
	/// </summary>
	private IEnumerator OnBattleEnd(bool isWin)
	{
		yield return new WaitForSeconds(0.01f);
		TELSAVAN.Log("onBattleEndDelegator = " + isWin);
		if (this.onBattleEndDelegator != null)
		{
			this.battleSpeed = 1f;
			this.onBattleEndDelegator(isWin);
		}
	}

	/// <summary>
	/// Only a win leads to cleanup and the end callback here; any other result does neither.
	/// </summary>
	private void On_EndBattleFade()
	{
		TELSAVAN.Log("On_EndBattleFade = " + this.playerGroup.battleResult);
		if (this.playerGroup.battleResult == BattleResult.Win)
		{
			TutorialBattle.CleanEndBattle();
			base.StartCoroutine(this.OnBattleEnd(true));
		}
	}

	/// <summary>
	/// Goes through instance, so a TutorialBattle must have awakened first.
	/// </summary>
	public static void CleanEndBattle()
	{
		TutorialBattle.instance.ReleaseBattleGroup();
		BattleManager.IsBattle = false;
	}

	private void On_AutoBattle(bool auto)
	{
	}

	public void ActivateBattleUI()
	{
		DungeonPanel dungeonPanel = NGUIScene.GetPanel("DungeonPanel") as DungeonPanel;
		dungeonPanel.SetBattleUI(true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, new Action<bool>(this.On_AutoBattle), null);
	}

	private void DeactivateBattleUI()
	{
		DungeonPanel dungeonPanel = NGUIScene.GetPanel("DungeonPanel") as DungeonPanel;
		dungeonPanel.SetBattleUI(false, GameSetting.Battle_Auto, GameSetting.Battle_Speed, null, null);
		DungeonParty dungeonParty = NGUIScene.GetPanel("DungeonParty") as DungeonParty;
		if (dungeonParty != null)
		{
			dungeonParty.RestoreMameberStatus();
		}
	}

	/// <summary>
	/// If PlayMember is null, it logs and returns before any group is created. Members are copied
	/// by index, so each entry list must be no longer than its group's battleMembers array, or the
	/// assignment throws.
	/// </summary>
	private void RegisterBattleGroup()
	{
		if (PlayerHeros.PlayMember == null)
		{
			TELSAVAN.LogError("PlayerHeros.PlayMember is NULL");
			return;
		}
		if (this.playerGroup == null)
		{
			this.playerGroup = base.gameObject.AddComponent<PlayerGroup>();
		}
		if (this.monsterGroup == null)
		{
			this.monsterGroup = base.gameObject.AddComponent<MonsterGroup>();
		}
		this.playerGroup.Init();
		this.monsterGroup.Init();
		for (int i = 0; i < this.MyEntryInfo.Members.Count; i++)
		{
			this.playerGroup.battleMembers[i] = this.MyEntryInfo.Members[i];
		}
		this.playerGroup.Prepare();
		this.playerGroup.autoBattle = false;
		// On_EndAttack is how each group hands control back: the player's callback leads to the
		// monster turn and the monster's to the player turn, which forms the turn loop.
		this.playerGroup.On_EndAttack = new Func<bool, IEnumerator>(this.PlayerTurnEnd);
		this.playerGroup.groupType = TurnGroup.Player;
		this.playerGroup.matchGroup = this.monsterGroup;
		this.playerGroup.formation = this.MyEntryInfo.Formation;
		for (int j = 0; j < this.EnEntryInfo.Members.Count; j++)
		{
			// Each enemy gets ApplyAdditiveEffect before joining its group; player members have no
			// such step.
			this.EnEntryInfo.Members[j].ApplyAdditiveEffect();
			this.monsterGroup.battleMembers[j] = this.EnEntryInfo.Members[j];
		}
		this.monsterGroup.Prepare();
		this.monsterGroup.autoBattle = true;
		this.monsterGroup.On_EndAttack = new Func<bool, IEnumerator>(this.MonsterTurnEnd);
		this.monsterGroup.groupType = TurnGroup.Monster;
		this.monsterGroup.matchGroup = this.playerGroup;
		this.monsterGroup.formation = this.EnEntryInfo.Formation;
		// SetGroupData runs last, after both groups know their matchGroup and formation.
		this.playerGroup.SetGroupData();
		this.monsterGroup.SetGroupData();
	}

	/// <summary>
	/// Enemy objects are destroyed after a 4 second delay and their entries set to null. EtcObjects
	/// are destroyed at once and the shared list is cleared, so the next battle starts with it
	/// empty.
	/// </summary>
	private void ReleaseBattleGroup()
	{
		for (int i = 0; i < this.EnEntryInfo.Members.Count; i++)
		{
			if (this.EnEntryInfo.Members[i] != null)
			{
				this.EnEntryInfo.Members[i].StopAllCoroutines();
				UnityEngine.Object.Destroy(this.EnEntryInfo.Members[i].gameObject, 4f);
				this.EnEntryInfo.Members[i] = null;
			}
		}
		for (int j = 0; j < BattleManager.EtcObjects.Count; j++)
		{
			UnityEngine.Object.Destroy(BattleManager.EtcObjects[j]);
		}
		BattleManager.EtcObjects.Clear();
		this.playerGroup.Finish(true);
		this.monsterGroup.Finish(true);
	}

	/// <summary>
	/// Empty slots are skipped; the slot index becomes the position passed to BattleReady.
	/// </summary>
	private void PlayerBattleBatch()
	{
		for (int i = 0; i < this.playerGroup.battleMembers.Length; i++)
		{
			if (this.playerGroup.battleMembers[i] != null)
			{
				this.playerGroup.battleMembers[i].BattleReady(i, this.leftDummy, this.rightDummy);
				this.playerGroup.battleMembers[i].BattleStand();
			}
		}
	}

	/// <summary>
	/// Brings an actor into slot idx during the battle. Its death, out and provoke state are reset,
	/// it joins entryMembers, group data is rebuilt, and it walks to its battle position. Any actor
	/// already in that slot is replaced.
	/// </summary>
	public void AddPlayerTeam(CActor actor, int idx)
	{
		actor.UpdateWhenOffscreen(true);
		actor.HeadUpStatus(true);
		actor.ShowIndicate(false);
		actor.Status.IsDie = false;
		actor.IsOut = false;
		actor.ProvokeTarget = null;
		this.playerGroup.entryMembers.Add(actor);
		this.playerGroup.SetGroupData();
		actor.BattleReady(idx, this.leftDummy, this.rightDummy);
		actor.BattleStand();
		actor.GoToBattlePos();
		this.playerGroup.battleMembers[idx] = actor;
	}

	private void MonsterBattleBatch()
	{
		for (int i = 0; i < this.monsterGroup.battleMembers.Length; i++)
		{
			if (this.monsterGroup.battleMembers[i] != null)
			{
				this.monsterGroup.battleMembers[i].BattleReady(i, this.leftDummy, this.rightDummy);
				this.monsterGroup.battleMembers[i].BattleStand();
				// Monsters have partySlot cleared; player members keep theirs.
				this.monsterGroup.battleMembers[i].partySlot = null;
			}
		}
	}

	private IEnumerator SEQ_StartBattle_Step1()
	{
		yield return new WaitForSeconds(0.5f);
		yield break;
	}

	/// <summary>
	/// Marks every player slot except the last as dead and hides it, so only the last member walks
	/// in. With four slots, for example, slots 0 to 2 are hidden and slot 3 enters alone. Each of
	/// those slots must hold an actor here. The coroutine ends once both groups are turn-ready,
	/// without starting a turn.
	/// </summary>
	private IEnumerator SEQ_StartBattle_Step2()
	{
		for (int i = 0; i < this.playerGroup.battleMembers.Length - 1; i++)
		{
			this.playerGroup.battleMembers[i].Status.IsDie = true;
			this.playerGroup.battleMembers[i].SetActive(false);
		}
		yield return new WaitForSeconds(0.2f);
		this.playerGroup.GoToBattlePos();
		this.monsterGroup.GoToBattlePos();
		while (!this.playerGroup.IsTurnReady() || !this.monsterGroup.IsTurnReady())
		{
			yield return null;
		}
		yield return null;
		yield break;
	}

	public void StartBattle_Step3()
	{
		base.StartCoroutine(this.AddPlayerTeam());
	}

	private IEnumerator AddPlayerTeam()
	{
		// Reverses the hiding done in SEQ_StartBattle_Step2 over the same range of slots, then
		// waits for turn-ready and a fixed two seconds.
		for (int i = 0; i < this.playerGroup.battleMembers.Length - 1; i++)
		{
			this.playerGroup.battleMembers[i].Status.IsDie = false;
			this.playerGroup.battleMembers[i].SetActive(true);
			this.playerGroup.battleMembers[i].GoToBattlePos();
		}
		while (!this.playerGroup.IsTurnReady())
		{
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		base.StartCoroutine(this.SEQ_StartBattle_Step3());
		yield break;
	}

	private IEnumerator SEQ_StartBattle_Step3()
	{
		yield return new WaitForFixedUpdate();
		DungeonParty partyPanel = NGUIScene.GetPanel("DungeonParty") as DungeonParty;
		if (partyPanel != null)
		{
			partyPanel.gameObject.SetActive(true);
			partyPanel.ActivateSlots();
		}
		this.isBattleTimeCounter = false;
		base.StartCoroutine(this.AutoStartPlayerTurn());
		yield break;
	}

	/// <summary>
	/// Turns off input and the turn indicator, waits one frame, then hands off to
	/// SEQ_EndBattle_Step2.
	/// </summary>
	private IEnumerator SEQ_EndBattle_Step1()
	{
		this.autoBattle = false;
		this.battleSpeed = 1f;
		this.isBattleTimeCounter = false;
		DungeonParty partyPanel = NGUIScene.GetPanel("DungeonParty") as DungeonParty;
		if (partyPanel != null)
		{
			partyPanel.DeactivateSlots();
		}
		DungeonPanel dungeonPanel = NGUIScene.GetPanel("DungeonPanel") as DungeonPanel;
		if (dungeonPanel.turnIndicate.activeSelf)
		{
			TELSAVAN.Log("Battle TurnIndicate is True");
		}
		dungeonPanel.turnIndicate.SetActive(false);
		dungeonPanel.isBattleUI = false;
		yield return null;
		base.StartCoroutine(this.SEQ_EndBattle_Step2());
		yield break;
	}

	private IEnumerator SEQ_EndBattle_Step2()
	{
		this.playerGroup.EndBattle();
		this.monsterGroup.EndBattle();
		this.On_EndBattleFade();
		yield return null;
		yield break;
	}

	/// <summary>
	/// Starts both groups and advances the tutorial one step; after one frame the player always
	/// takes the first turn.
	/// </summary>
	private IEnumerator AutoStartPlayerTurn()
	{
		this.playerGroup.StartBattle();
		this.monsterGroup.StartBattle();
		TutorialManager.OnNextStep(true);
		yield return null;
		this.TurnStart(TurnGroup.Player);
		yield break;
	}

	/// <summary>
	/// Any value other than Player, Match included, starts the monster turn.
	/// </summary>
	private void TurnStart(TurnGroup turn)
	{
		if (turn == TurnGroup.Player)
		{
			base.StartCoroutine(this.PlayerTurnStart());
		}
		else
		{
			base.StartCoroutine(this.MonsterTurnStart());
		}
	}

	private IEnumerator PlayerTurnStart()
	{
		this.playerGroup.StartTurn();
		// With a delay of 0, SEQ_StartTurn finishes without waiting, so the attack starts in the
		// same frame.
		yield return base.StartCoroutine(this.SEQ_StartTurn(0f));
		TELSAVAN.Log("Player TURN START");
		// StartAttack is not awaited; the turn continues when the group calls On_EndAttack, which
		// is PlayerTurnEnd.
		base.StartCoroutine(this.playerGroup.StartAttack());
		yield break;
	}

	/// <summary>
	/// When isResult is true, the battle is decided and ends; otherwise the monster turn follows.
	/// </summary>
	private IEnumerator PlayerTurnEnd(bool isResult)
	{
		this.playerGroup.EndTurn();
		yield return base.StartCoroutine(this.SEQ_EndTurn(0f));
		TELSAVAN.Log("Player TURN END");
		if (isResult)
		{
			base.StartCoroutine(this.SEQ_EndBattle_Step1());
		}
		else
		{
			this.TurnStart(TurnGroup.Match);
		}
		yield break;
	}

	private IEnumerator MonsterTurnStart()
	{
		this.monsterGroup.StartTurn();
		yield return base.StartCoroutine(this.SEQ_StartTurn(0f));
		TELSAVAN.Log("Match TURN START");
		base.StartCoroutine(this.monsterGroup.StartAttack());
		yield break;
	}

	/// <summary>
	/// Mirrors PlayerTurnEnd: a decided battle ends, otherwise the player turn comes next.
	/// </summary>
	private IEnumerator MonsterTurnEnd(bool isResult)
	{
		this.monsterGroup.EndTurn();
		yield return base.StartCoroutine(this.SEQ_EndTurn(0f));
		TELSAVAN.Log("Match TURN END");
		if (isResult)
		{
			base.StartCoroutine(this.SEQ_EndBattle_Step1());
		}
		else
		{
			this.TurnStart(TurnGroup.Player);
		}
		yield break;
	}

	/// <summary>
	/// Waits only when delayTime is positive; zero or a negative value returns at once.
	/// </summary>
	private IEnumerator SEQ_StartTurn(float delayTime)
	{
		if (delayTime > 0f)
		{
			yield return new WaitForSeconds(delayTime);
		}
		yield break;
	}

	private IEnumerator SEQ_EndTurn(float delayTime)
	{
		if (delayTime > 0f)
		{
			yield return new WaitForSeconds(delayTime);
		}
		yield break;
	}
}
