/*
 * Computes a leader skill's bonus for one actor: the effect type picks a single stat, and its
 * bonus is that stat's current value scaled by a level-dependent percentage.
 */
using UnityEngine;

public class CLeaderEffect
{
	public float ATK;
	public float DEF;
	public float MaXHP;
	public float EVADE;
	public float CRI;
	public float CRIDG;

	public LeaderEffectInfo EffectInfo;
	public LeaderSkillInfo SkillInfo;

	public CLeaderEffect(CActor actor, LeaderEffectInfo einfo, LeaderSkillInfo sinfo, int lv)
	{
		EffectInfo = einfo;
		SkillInfo = sinfo;

		switch (einfo.Effect_Type)
		{
			case "Attack":
				// GetEffect_Value is a percent, so ATK 200 with a value of 15 gives 200 * 0.15 =
				// 30. Other bonus fields stay 0, and an unknown type only logs, leaving every
				// bonus at 0.
				ATK = actor.Status.ATK * (einfo.GetEffect_Value(lv) / 100f);
				break;
			case "Defence":
				DEF = actor.Status.DEF * (einfo.GetEffect_Value(lv) / 100f);
				break;
			case "Hp":
				MaXHP = actor.Status.MaxHP * (einfo.GetEffect_Value(lv) / 100f);
				break;
			case "Evade":
				EVADE = actor.Status.EVADE * (einfo.GetEffect_Value(lv) / 100f);
				break;
			case "Cri":
				CRI = actor.Status.CRI * (einfo.GetEffect_Value(lv) / 100f);
				break;
			default:
				TELSAVAN.LogError("wrong effect type = " + einfo.Effect_Type);
				break;
		}
	}
}
