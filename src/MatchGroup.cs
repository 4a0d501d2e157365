/*
 * Runs one side's attack phase as Unity coroutines. StartAttack runs AttackInOrder unless the
 * battle has timed out, then passes isResult to the On_EndAttack callback if one is set. Each pass
 * of AttackInOrder's loop waits for automatic targeting, starts the attack and plays the skill
 * action, and the phase ends with WaitForEndTurn.
 */
using System.Collections;
using UnityEngine;

public class MatchGroup : BattleGroup
{
	public override IEnumerator StartAttack()
	{
		if (!BattleTimeOut)
		{
			yield return StartCoroutine(AttackInOrder());
		}

		if (On_EndAttack != null)
		{
			StartCoroutine(On_EndAttack(isResult));
		}
	}

	public override IEnumerator AttackInOrder()
	{
		UpdateStateEffects();
		UpdatePassiveEffects();
		UpdateActionSkill();

		// With no attackers entered, it waits one second and reports the result instead of running
		// turns.
		if (EntryAttackMember() == 0)
		{
			yield return new WaitForSeconds(1f);
			IsEntryResultEnd();
			yield break;
		}

		TurnOrderMark(attackOrderQueue.Peek());

		while (attackOrderQueue.Count > 0)
		{
			if (BattleTimeOut)
			{
				yield break;
			}

			if (IsDieOfAllMatchMembers())
			{
				break;
			}

			yield return StartCoroutine(WaitForTargets());

			// If targeting leaves no attacker or target, it pauses half a second and leaves the
			// loop; WaitForEndTurn still runs.
			if (attacker == null || target == null)
			{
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

		while (true)
		{
			if (WaitForTarget_Auto())
			{
				break;
			}

			yield return null;
		}
	}

	protected override IEnumerator SkillAction(CActor _attacker, SkillItem _useSkill)
	{
		if (_useSkill.IsAction)
		{
			BackgroundEffect.EffectOnce(_attacker, 0.15f);
			_attacker.TurnOnActionStart();
			yield return new WaitForSeconds(0.8f);
		}
		else
		{
			_attacker.TurnOnActionStart();
			yield return new WaitForSeconds(0.8f);
		}
	}
}
