/*
 * Runs a monster side's turn as chained coroutines. StartAttack plays AttackInOrder unless the
 * battle has timed out, then passes isResult to On_EndAttack. Each loop pass picks targets
 * automatically, starts the attacker's attack and waits for its action. The turn then finishes
 * with WaitForEndTurn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterGroup : BattleGroup
{
  public override IEnumerator StartAttack()
  {
    if (!BattleTimeOut) {
      yield return StartCoroutine(AttackInOrder());
    }

    if (On_EndAttack != null) {
      StartCoroutine(On_EndAttack(isResult));
    }
  }

  public override IEnumerator AttackInOrder()
  {
    UpdateStatAmpEffects();
    UpdateStateEffects();
    UpdatePassiveEffects();
    UpdateActionSkill();

    int count = EntryAttackMember();
    // With no entered members, the turn pauses one second and leaves without reaching
    // WaitForEndTurn.
    if (count == 0) {
      yield return new WaitForSeconds(1.0f);

      IsEntryResultEnd();
      yield break;
    }

    TurnOrderMark(attackOrderQueue.Peek());

    while (attackOrderQueue.Count > 0) {
      if (BattleTimeOut) {
        yield break;
      }

      if (IsDieOfAllMatchMembers()) {
        break;
      }

      yield return StartCoroutine(WaitForTargets());

      // A missing attacker or target ends the loop after a half-second pause and goes on to
      // WaitForEndTurn.
      if (attacker == null || target == null) {
        yield return new WaitForSeconds(0.5f);
        break;
      }

      attacker.TurnOnAttackStart(useSkill, target, targets, buffs, debuffs);

      yield return StartCoroutine(SkillAction(attacker, useSkill));
    }

    yield return StartCoroutine(WaitForEndTurn());
  }
  
  protected override IEnumerator WaitForTargets()
  {
    ClearTargetData();

    while (true) {

      // Polled once per frame until automatic selection reports done.
      if (WaitForTarget_Auto()) {
        break;
      }

      yield return null;
    }
  }
  
  protected override IEnumerator SkillAction(CActor _attacker, SkillItem _useSkill)
  {
    if (_useSkill.IsAction) {
      // background
      BackgroundEffect.EffectOnce(_attacker, 0.15f);

      _attacker.TurnOnActionStart();
      yield return new WaitForSeconds(0.8f);
    } else {
      _attacker.TurnOnActionStart();
      yield return new WaitForSeconds(0.8f);
    }
  }
}
