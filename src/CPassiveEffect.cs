/*
 * Models one passive effect that a caster places on a target actor. The constructor stores the
 * event type, the icon and a turn counter. ApplyOnEffect turns the Effect_Type string into
 * EffectType flags, and either a stored percentage or stat bonuses written into the target's
 * Status. During damage calculation, ExecOnEffect adjusts incoming damage, and OnDrainHP must run
 * before ExecOnAtkEffect so the drain amount is set before it heals. DropOnEffect undoes
 * turn-limit and stat changes and destroys spawned objects, using state that ApplyOnEffect left on
 * the same instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CPassiveEffect
{
	/// <summary>
	/// Bit flags let one effect hold several kinds at once, as Al_Immune sets all three immunity
	/// bits.
	/// </summary>
	[Flags]
	public enum EffectType
	{
		None = 0,
		SeImmune = 1 << 0,
		SpImmune = 1 << 1,
		PhImmune = 1 << 2,
		TurnDec = 1 << 3,
		AoeDec = 1 << 4,
		DrainHP = 1 << 5,
		Barrier = 1 << 6,
		Heal = 1 << 7,
		StatUp = 1 << 8,
	}

	/// <summary>
	/// Amounts added to the target's Status by SetStatUp and kept so DropOnEffect can subtract
	/// them. Only the field for the chosen stat becomes nonzero.
	/// </summary>
	protected float _ATK;
	protected float _DEF;
	protected float _MAXHP;
	protected float _EVADE;
	protected float _CRI;
	protected float _CRIDG;

	protected string EffectClip;
	protected string SoundClip;

	//For Binding Label
	public string EffType = string.Empty;

	//For Event Type Check
	public string ChkType = string.Empty;

	//Icon
	public string Icon = string.Empty;

	//Classes
	CActor castActor, destActor;
	public PassiveEffectInfo EffectInfo;
	public SkillItem SkillInfo;

	//Contain clone effectObj
	protected List<GameObject> effectObjs = new List<GameObject>();

	//sync to passiveinfo
	public int Turn;
	/// <summary>
	/// Percentage used by every effect kind, set by SetGrowEffectValue or SetStatUp before anything
	/// reads it.
	/// </summary>
	protected int EffectValue;
	//Class for specific value
	public float DrainHP = 0;
	protected EffectType effectType;

	/// <summary>
	/// Amount taken off the action skill's MaxTurn, remembered so that removal adds back exactly
	/// that amount.
	/// </summary>
	int TurnDec;

	public CPassiveEffect(CActor cast, CActor dest, PassiveEffectInfo peInfo)
	{
		//What actor sent the buff to destActor
		castActor = cast;

		//This buff goes to who
		destActor = dest;

		if (peInfo != null)
		{
			EffectInfo = peInfo;

			EffType = EffectInfo.Effect_Type;

			ChkType = EffectInfo.Event_Type;

			//TurnCount will subtract - 1 right away.
			Turn = EffectInfo.Event_Turn + 1;

			if (peInfo.pSkill != null)
			{
				SkillInfo = peInfo.pSkill;

				Icon = HeadUpIconData.GetData(peInfo.Effect_Type);
			}
		}
		else
		{
			TELSAVAN.LogError("PassiveEffectInfo is null");
		}
	}

	/// <summary>
	/// True only when every bit of etype is set, so a combined query such as all three immunities
	/// needs each one. A query of None always matches.
	/// </summary>
	public bool CurEffectType(EffectType etype)
	{
		if ((effectType & etype) == etype)
		{
			return true;
		}

		return false;
	}

	public static CPassiveEffect Create(CActor cast, CActor dest, PassiveEffectInfo peInfo)
	{
		CPassiveEffect data = new CPassiveEffect(cast, dest, peInfo);
		return data;
	}

	public int TurnCount()
	{
		// Turn starts at Event_Turn + 1, so for Event_Turn 3 the calls return 3, 2, 1, 0.
		Turn--;

		return Turn;
	}

	public void Sound()
	{
		AudioLive.PlayClip(SoundClip, true);
	}

	public void SetGrowEffectValue(string growType, EffectType _effectType)
	{
		effectType = _effectType;

		// With an attached skill whose grow type matches, the value rises with level: base 10,
		// GrowValue 2.5 at SkillLv 3 gives 10 + (int)(2 * 2.5) = 15. Otherwise the base value is
		// used.
		if (SkillInfo != null && SkillInfo.PassiveLvInfo.Grow_Type == growType)
		{
			EffectValue = EffectInfo.Effect_Value + (int)((SkillInfo.SkillLv - 1) * SkillInfo.PassiveLvInfo.GrowValue);
		}
		else
		{
			EffectValue = EffectInfo.Effect_Value;
		}
	}

	public void SetTurnDec(bool apply)
	{
		SkillItem dact = destActor.GetActionSkill();

		// Applying lowers MaxTurn and pulls CurTurn down to it: MaxTurn 5, CurTurn 5 and value 2
		// give MaxTurn 3 and CurTurn 3. Removing restores only MaxTurn and leaves CurTurn as it
		// is.
		if (apply)
		{
			TurnDec = EffectValue;
			dact.MaxTurn -= TurnDec;
			if (dact.CurTurn >= dact.MaxTurn)
			{
				dact.CurTurn = dact.MaxTurn;
			}
		}
		else
		{
			dact.MaxTurn += TurnDec;
		}
	}

	public void SetStatUp(string etype)
	{
		effectType = EffectType.StatUp;
		EffectValue = EffectInfo.Effect_Value;
		//A way to increase Passive-value from Skill Level
		float sValue = SkillInfo != null ? (SkillInfo.SkillLv - 1) * EffectInfo.GrowValue : 0f;

		// Each case takes a percentage of the target's bk stat, adds the level bonus sValue and
		// adds the sum to Status. For bkATK 500, value 10 and sValue 4, that is 54. ATK, DEF,
		// MaxHP and CRIDG are truncated to int, while EVADE and CRI stay float. An unmatched etype
		// changes no stat.
		switch (etype)
		{
			case "AttackUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("공격력 상승"));
				//Calculate bkATK, EffectValue is percent
				_ATK = destActor.bkATK * (EffectValue / 100f) + sValue;
				destActor.Status.ATK += (int)_ATK;
				break;
			case "DefenceUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("방어력 상승"));
				_DEF = destActor.bkDEF * (EffectValue / 100f) + sValue;
				destActor.Status.DEF += (int)_DEF;
				break;
			case "MaxHpUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("최대체력 증가"));
				_MAXHP = destActor.bkMaXHP * (EffectValue / 100f) + sValue;
				destActor.Status.MaxHP += (int)_MAXHP;
				break;
			case "EvadeUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("회피 상승"));
				_EVADE = destActor.bkEVADE * (EffectValue / 100f) + sValue;
				destActor.Status.EVADE += _EVADE;
				break;
			case "CriUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("크리 상승"));
				_CRI = destActor.bkCRI * (EffectValue / 100f) + sValue;
				destActor.Status.CRI += _CRI;
				break;
			case "CriDmgUp":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("크리데미지 상승"));
				_CRIDG = destActor.bkCRIDG * (EffectValue / 100f) + sValue;
				destActor.Status.CRIDG += (int)_CRIDG;
				break;
		}
	}

	//Called when before or afterCalculate 
	public virtual void ApplyOnEffect()
	{
		string efftype = EffectInfo.Effect_Type;

		// Immunity cases set effectType directly. Growth cases go through SetGrowEffectValue, and
		// Cool_Dec must do so before SetTurnDec(true) reads EffectValue.
		switch (efftype)
		{
			case "St_Immune":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("상태이상 면역"));
				effectType = EffectType.SeImmune;
				break;
			case "Sp_Immune":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("마법 면역"));
				effectType = EffectType.SpImmune;
				break;
			case "Ph_Immune":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("물리 면역"));
				effectType = EffectType.PhImmune;
				break;
			case "Al_Immune":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("모든데미지 면역"));
				effectType = EffectType.SeImmune | EffectType.SpImmune | EffectType.PhImmune;
				break;
			case "Cool_Dec":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("턴 감소"));
				SetGrowEffectValue("Cool_Dec", EffectType.TurnDec);
				SetTurnDec(true);
				break;
			case "Aoe_Dec":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("광역공격 데미지 감소"));
				SetGrowEffectValue("Aoe_Dec", EffectType.AoeDec);
				break;
			case "DrainHP":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("흡혈"));
				SetGrowEffectValue("DrainHP", EffectType.DrainHP);
				break;
			case "Barrier":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("보호막"));
				SetGrowEffectValue("Barrier", EffectType.Barrier);
				break;
			case "Heal":
				destActor.PassiveEffect_ShowLabel(LocalizeManager.Translate("치유"));
				SetGrowEffectValue("Heal", EffectType.Heal);
				break;
			case "AttackUp":
			case "DefenceUp":
			case "MaxHpUp":
			case "EvadeUp":
			case "CriUp":
			case "CriDmgUp":
				SetStatUp(efftype);
				break;
			default:
				TELSAVAN.LogError("wrong effect type = " + efftype);
				break;
		}
	}

	//Called when before or afterCalculate 
	public virtual void DropOnEffect()
	{
		// These tests use equality, which fits the single value ApplyOnEffect assigns for these
		// types. All six stored amounts are subtracted, but after one SetStatUp call only one of
		// them is nonzero.
		if (effectType == EffectType.TurnDec)
		{
			SetTurnDec(false);
		}

		if (effectType == EffectType.StatUp)
		{
			destActor.Status.ATK -= (int)_ATK;
			destActor.Status.DEF -= (int)_DEF;
			destActor.Status.MaxHP -= (int)_MAXHP;
			destActor.Status.EVADE -= _EVADE;
			destActor.Status.CRI -= _CRI;
			destActor.Status.CRIDG -= (int)_CRIDG;
		}

		RemoveEffectObjs();
	}

	protected void RemoveEffectObjs()
	{
		// Destroys each non-null spawned object, then empties the list so a later call does
		// nothing.
		if (effectObjs != null)
		{
			for (int i = 0; i < effectObjs.Count; ++i)
			{
				if (effectObjs[i] != null)
				{
					MonoBehaviour.Destroy(effectObjs[i]);
				}
			}
			effectObjs.Clear();
		}
	}

	/// <summary>
	/// Called when Calculating in CActor, return attack damage
	/// </summary>
	public int ExecOnEffect(string attackType, int _atkDamage)
	{
		// Returns the damage to apply, or -1 when the damage is fully blocked. Branches run in
		// order, so an AoeDec effect never reaches the immunity checks. With value 30, a hit of
		// 100 becomes 100 - 30 = 70. The last branch needs all three immunity bits and an empty
		// attack type.
		int Value = _atkDamage;

		if (CurEffectType(EffectType.AoeDec))
		{
			Value -= (int)(_atkDamage * (EffectValue / 100f));
		}
		else if (CurEffectType(EffectType.SpImmune) && attackType == "Spell")
		{
			Value = -1;
		}
		else if (CurEffectType(EffectType.PhImmune) && attackType == "Physical")
		{
			Value = -1;
		}
		else if (CurEffectType(EffectType.SeImmune | EffectType.SpImmune | EffectType.PhImmune) && attackType == string.Empty)
		{
			Value = -1;		
		}

		return Value;
	}

	public void ExecOnAtkEffect()
	{
		if (CurEffectType(EffectType.DrainHP))
		{
			// Heals the target by the amount OnDrainHP last stored, truncated to int, then
			// attaches a one-off visual and sound effect at its feet.
			destActor.HitHealEffect((int)DrainHP, false, false);
			TELSAVAN.LogWarning("Passive_DrainHp = " + DrainHP);

			KeyInfo keyInfo = new KeyInfo();

			KeyEffectInfo keyEffectInfo = new KeyEffectInfo();

			keyEffectInfo.Effect = "Debuff_heal_01";

			keyEffectInfo.Dummy = "foot";

			keyEffectInfo.Rot = false;

			keyEffectInfo.Attach = true;

			keyEffectInfo.Sound = "C_Battle_OneSword_00";

			keyEffectInfo.DestroyTime = 5f;

			keyInfo.Key = string.Empty;

			keyInfo.KeyEffectList.Add(keyEffectInfo);

			destActor.AttachEffect_SE(keyInfo);
		}
	}

	public void OnDrainHP()
	{
		// The drain is a percent of the target's current ATK: ATK 300 with value 20 stores 60.
		if (CurEffectType(EffectType.DrainHP))
		{
			//Put attackDamage into DrainHP
			DrainHP = (int)(destActor.Status.ATK * (EffectValue / 100f));
		}
	}

}
