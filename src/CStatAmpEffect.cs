/*
 * Raises a target's attack over time. Whenever the turn count is a nonzero multiple of effectTurn,
 * ATK grows by effectValue percent of bkATK and a visual effect is attached. Other effect types do
 * nothing.
 */
using UnityEngine;

public class CStatAmpEffect
{
	CActor destActor;

	string effectType;
	int effectValue;
	int effectTurn;

	public CStatAmpEffect(CActor dest, string etype, int evalue, int turn)
	{
		destActor = dest;
		effectType = etype;
		effectValue = evalue;
		effectTurn = turn;
	}

	public void OnEffect(int turnCount)
	{
		// Turn 0 is skipped. With effectTurn 3, turns 3, 6 and 9 each add the bonus again, so the
		// increase keeps adding up. An effectTurn of 0 would throw on the modulo.
		if (turnCount == 0)
		{
			return;
		}
		if (turnCount % effectTurn == 0)
		{
			if (effectType == "AttackUp")
			{
				destActor.Status.ATK += (int)(destActor.bkATK * (effectValue / 100f));

				KeyInfo keyInfo = new KeyInfo();

				KeyEffectInfo keyEffectInfo = new KeyEffectInfo();

				keyEffectInfo.Effect = "Debuff_attack_01";

				keyEffectInfo.Dummy = "body";

				keyEffectInfo.Rot = false;

				keyEffectInfo.Attach = true;

				keyEffectInfo.Sound = string.Empty;

				keyEffectInfo.DestroyTime = 5f;

				keyInfo.Key = string.Empty;

				keyInfo.KeyEffectList.Add(keyEffectInfo);

				destActor.AttachEffect_SE(keyInfo);
			}
		}
	}
}
