/*
 * Runs the player side's turn as coroutines and picks automatic or touch-driven targeting each
 * frame from autoBattle. AttackInOrder marks the player turn and refreshes effects, then loops. In
 * each pass, WaitForTargets polls until an attacker, skill and target are fixed, the attacker
 * starts its attack, and SkillAction runs. Manual selection keeps its progress in tReady, bReady
 * and targetMembers, along with the static ReadyTargetAlly and SelectedSlot. A timeout is recorded
 * as a loss before On_EndAttack starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerGroup : BattleGroup
{
  /// <summary>
  /// Static copy of autoBattle, refreshed on every loop pass and selection frame, so a mode change
  /// mid-turn applies from the next frame.
  /// </summary>
  public static bool _autoBattle = false;

  private DungeonPanel dungeonPanel;

  public static bool ReadyTargetAlly { get; set; }
  public static CActor SelectedSlot { get; set; }

  public static bool DamageCheat = false;
  public static bool mark;
  public static bool indicate;

  private List<CActor> targetMembers;
  /// <summary>
  /// tReady marks skill targeting as prepared and bReady marks base-attack targeting, so each setup
  /// runs once per selection instead of every polled frame.
  /// </summary>
  private bool tReady;
  private bool bReady;

  void Update()
  {
    if (BattleManager.IsBattle && Input.GetKeyDown(KeyCode.P)) {
      DamageCheat = !DamageCheat;
    }
  }

  /// <summary>
  /// A timeout counts as a loss for this side and a win for matchGroup.
  /// </summary>
  protected void TimeOutResult()
  {
    isResult = true;
    battleResult = BattleResult.Lose;
    matchGroup.battleResult = BattleResult.Win;
  }

  public override IEnumerator StartAttack()
  {
    if (!BattleTimeOut) {
      yield return StartCoroutine(AttackInOrder());
    }

    // Also checked after AttackInOrder, so a timeout reached mid-turn still records its result
    // before On_EndAttack runs.
    if (BattleTimeOut) {
      TimeOutResult();
    }

    if (On_EndAttack != null) {
      StartCoroutine(On_EndAttack(isResult));
    }
  }
  
  public override IEnumerator AttackInOrder()
  {
    _autoBattle = autoBattle;
    // Stays true for the whole turn; ClearEndTurn sets it back to false.
    BattleManager.IsPlayerTurn = true;

    UpdateStateEffects();
    UpdatePassiveEffects();
    UpdateActionSkill();

    int count = EntryAttackMember();
    // With no entered members, the turn closes at once, clearing targeting and the indicator.
    if (count == 0) {
      yield return new WaitForSeconds(1.0f);

      IsEntryResultEnd();
      ClearEndTurn();
      yield break;
    }

    // 1명이상 있어야 실행
    TurnOrderMark(attackOrderQueue.Peek());

    while (attackOrderQueue.Count > 0) {
      _autoBattle = autoBattle;
      
      if (BattleTimeOut) {
        yield break;
      }

      if (IsDieOfAllMatchMembers()) {
        break;
      }

      yield return StartCoroutine(WaitForTargets());

      // WaitForTargets can stop on a timeout without choosing anything, so the turn stops here
      // before the attacker is used.
      if (BattleTimeOut) {
        yield break;
      }

      if (attacker == null || target == null) {
        yield return new WaitForSeconds(0.5f);
        break;
      }

      attacker.TurnOnAttackStart(useSkill, target, targets, buffs, debuffs);
      
      yield return StartCoroutine(SkillAction(attacker, useSkill));
    }

    TurnOrderMark(null);

    yield return StartCoroutine(WaitForEndTurn());
  }

  /// <summary>
  /// The turn indicator shows only in manual mode; WaitForTargets reapplies it every frame.
  /// </summary>
  void ShowTurnIndicate()
  {
    if (_autoBattle) {
      DungeonPanel.g_Inst.turnIndicate.SetActive(false);
    } else {
      DungeonPanel.g_Inst.turnIndicate.SetActive(true);
    }
  }

  protected override void ClearEndTurn()
  {
    DisableTargetting();

    DungeonPanel.g_Inst.turnIndicate.SetActive(false);

    BattleManager.IsPlayerTurn = false;
  }
  
  protected override IEnumerator WaitForTargets()
  {
    // Selection progress is reset so each member's choice starts from scratch.
    ReadyTargetAlly = false;
    SelectedSlot = null;
    tReady = false;
    bReady = false;
    targetMembers = null;

    ClearTargetData();

    while (true) {
      // Rereading autoBattle every frame lets the player switch modes while a choice is pending.
      _autoBattle = autoBattle;
      ShowTurnIndicate();

      if (BattleTimeOut) {
        break;
      }
      
      if (_autoBattle) {
        if (WaitForTarget_Auto()) {
          break;
        }
      } else {
        if (WaitForTarget_Manual()) {
          break;
        }
      }       

      yield return null;
    }
  }
  
  /// <summary>
  /// Returns true on every path, so automatic selection never waits a frame. A null attacker is
  /// left for AttackInOrder's null check to end the loop, and a missing skill is only logged.
  /// </summary>
  protected override bool WaitForTarget_Auto()
  {
    attacker = GetMemberByOrder();
    if (attacker == null) {
      return true;
    }

    DisableTargetting();

    useSkill = attacker.AutoUseSkill();
    if (useSkill != null) {
      // battle message
      OnUseAttackMember();
      GetAutoTargets(useSkill, attacker);
      
      return true;
    } else {
      TELSAVAN.LogError("AutoTarget - useSkill is null");
    }

    return true;
  }

  /// <summary>
  /// A clicked slot makes that member use its slot skill, routed by UseClass. With no click, the
  /// code falls through to the base attack of the next member in order. Returning false keeps
  /// WaitForTargets polling next frame.
  /// </summary>
  protected override bool WaitForTarget_Manual()
  {
    CActor member = GetSlotClickedMember();
    if (member != null) {
      // Leaving the base-attack path clears bReady, so that setup runs again if the player returns
      // to it.
      if (bReady) {
        bReady = false;
      }
      // use skill or buff or debuff
      attacker = member;
      attacker.DimmedSlot(true);

      useSkill = attacker.partySlot.GetSkill();
      switch (useSkill.UseClass) {
        case "SkillAttack":
          return SkillAttack();

        case "Buff":
          return SkillBuff();

        case "Debuff":
          return SkillDebuff();

        // An unknown UseClass is logged and polling continues.
        default:
          TELSAVAN.LogError("wrong UseClass = " + useSkill.UseClass);
          return false;
      }
    } else {
      // base attack
      if (tReady) {
        tReady = false;
      }
      return BaseAttack();
    }
  }

  /// <summary>
  /// Prepares skill targeting once per selection. Ally skills set ReadyTargetAlly and highlight
  /// allies; other skills highlight enemies and mark the attacker in the turn order.
  /// </summary>
  void TargetReady(IFFType targetType)
  {
    if (!tReady) {
      if (targetType == IFFType.Ally) {
        ReadyTargetAlly = true;

        targetMembers = GetTargetableList(IFFType.Ally);
        ReadySkillTargetAlly(targetMembers);
      } else {
        targetMembers = GetTargetableList(IFFType.Enemy);
        ReadySkillTargetEnemy(targetMembers);
        TurnOrderMark(attacker);
      }

      tReady = true;
    }
  }

  protected bool SkillAttack()
  {
    TargetReady(IFFType.Enemy);
    target = BattleManager.GetTouchTarget(IFFType.Enemy, targetMembers);
    // A touch that misses a living enemy cancels the skill, except in a tutorial battle. With no
    // touch, polling simply continues.
    if (target != null && !target.Status.IsDie) {
      OnSkillAttack();
      return true;
    } else {
      if (BattleManager.IsTouchPicked && !TutorialManager.TutorialBattle) {
        OnCancelAttack();
      }
      return false;
    }
  }

  protected bool SkillBuff()
  {
    ActiveSkillInfo activeSkillInfo = useSkill.ActiveInfo;
    // A skill with a self buff targets the attacker at once and plays no click sound.
    if (activeSkillInfo.GetSelfBuff() != null) {
      target = attacker;
      OnSkillAttack(false);
      return true;
    }

    TargetReady(IFFType.Ally);

    // SelectedSlot, when set, takes priority over a touch on an ally.
    if (SelectedSlot == null) {
      target = BattleManager.GetTouchTarget(IFFType.Ally, targetMembers);
    } else {
      target = SelectedSlot;
    }

    if (target != null && !target.Status.IsDie) {
      OnSkillAttack();
      return true;
    } else {
      if (BattleManager.IsTouchPicked) {
        OnCancelAttack();
      }
      return false;
    }
  }

  protected bool SkillDebuff()
  {
    TargetReady(IFFType.Enemy);
    target = BattleManager.GetTouchTarget(IFFType.Enemy, targetMembers);
    if (target != null && !target.Status.IsDie) {
      OnSkillAttack();
      return true;
    } else {
      // Unlike SkillAttack, a missed touch cancels here even in a tutorial battle.
      if (BattleManager.IsTouchPicked) {
        OnCancelAttack();
      }
      return false;
    }
  }

  protected bool BaseAttack()
  {
    // On the first pass only, the next member in order is taken and the enemies it may hit are
    // highlighted.
    if (!bReady) {
      attacker = GetMemberByOrder();
      if (attacker == null) {
        TELSAVAN.LogError("attacker is null");
        return true;
      }
      
      targetMembers = GetTargetableList(IFFType.Enemy);
      EnemyTargetting(targetMembers);
      TurnOrderMark(attacker);

      bReady = true;
    }

    // Target marks are refreshed every frame to follow WaitForAllReady.
    if (WaitForAllReady()) {
      TargetMark(targetMembers, true);
    } else {
      TargetMark(targetMembers, false);
    }

    target = BattleManager.GetTouchTarget(IFFType.Enemy, targetMembers);
    if (target != null && !target.Status.IsDie) {
      OnBaseAttack();
      return true;
    } else {
      // Outside a tutorial, a touch that picks no living enemy still commits the base attack.
      if (BattleManager.IsTouchPicked && !TutorialManager.TutorialBattle) {
        OnBaseAttack();
        return true;
      }
      return false;
    }
  }

  private void OnBaseAttack()
  {
    // A pending tutorial callback fires once and is then cleared.
    if (TutorialFocus.OnTutorialTouch != null) {
      TutorialFocus.OnTutorialTouch();

      TutorialFocus.OnTutorialTouch = null;
    }

    bReady = false;
    BattleManager.IsTouchPicked = false;

    // battle message
    OnUseAttackMember();

    useSkill = attacker.GetBaseAttack();
    GetManualTargets(useSkill, attacker);

    AudioLive.PlayClip("B_click", true);
  }

  private void OnSkillAttack(bool sound = true)
  {
    if (TutorialFocus.OnTutorialTouch != null) {
      TutorialFocus.OnTutorialTouch();

      TutorialFocus.OnTutorialTouch = null;
    }

    // battle message
    OnUseSkillMember(attacker);

    GetManualTargets(useSkill, attacker);
    if (sound) {
      AudioLive.PlayClip("B_click", true);
    }

    tReady = false;
    ReadyTargetAlly = false;
    SelectedSlot = null;
  }

  /// <summary>
  /// Undoes a skill selection: the attacker is undimmed, enemy targeting is restored, and tReady is
  /// cleared so TargetReady prepares again on the next try.
  /// </summary>
  private void OnCancelAttack()
  {
    BattleManager.IsTouchPicked = false;
    ReadyTargetAlly = false;
    SelectedSlot = null;
    tReady = false;

    attacker.DimmedSlot(false);
    attacker.partySlot.ShowWaitedEffect(false);
    EnemyTargetting(targetMembers);
  }
  
  protected override IEnumerator SkillAction(CActor _attacker, SkillItem _useSkill)
  {
    if (_useSkill.IsAction) {
      // background
      BackgroundEffect.EffectOnce(_attacker, 0.15f);

      _attacker.TurnOnActionStart();

      // Only automatic mode waits 0.8 seconds after the action starts; in manual mode the
      // coroutine ends at once.
      if (_autoBattle) {
        yield return new WaitForSeconds(0.8f);
      }
    } else {
      _attacker.TurnOnActionStart();

      if (_autoBattle) {
        yield return new WaitForSeconds(0.8f);
      }
    }
  }

  private IEnumerator AutoBattleDelay()
  {
    float t = 0f;
    float d = 0.8f;

    if (_autoBattle) {
      while (t < d) {
        t += Time.deltaTime;
        yield return null;
      }
    }
  }
}
