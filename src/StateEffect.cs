/*
 * Builds and runs battle status effects that one actor places on another, as buffs that help or
 * debuffs that hinder. CStateEffect.Create picks a subclass from the id string. The base
 * constructor copies table data and values from the caster's current skill level, and for debuffs
 * it rolls a level-based chance. Create then blocks debuffs on immune targets, and blocks Sleep
 * and Stun on enemy targets in guild raids, returning null whenever the effect has failed. A
 * returned effect exposes ApplyOnEffect, the turn, attack and hit event methods, TurnCount and
 * DropOnEffect, which call protected On...Effect hooks that subclasses override. Stat effects
 * store the amount they changed so the end hook can reverse exactly that amount.
 */
using System.Collections.Generic;
using UnityEngine;

#region Class

/// <summary>
/// Base type for every status effect, holding the caster, the target, table values and spawned
/// visuals. Subclasses override only the hooks they need, and the defaults do nothing.
/// </summary>
public class CStateEffect
{
	// actor
	public CActor castActor;			// 사용자
	public CActor destActor;			// 대상

	/// <summary>
	/// Visual key entries copied from the table row; GetKeyInfo looks up entries keyed "apply",
	/// "start" or "turn" here.
	/// </summary>
	protected List<KeyInfo> KeyList;
	public string Type;					// Buff or Debuff
	public string Id;					// StateEffect id
	public int StunRate;                // 상태 확률 0 확률이 100 이면, 한턴동만 상태를 압박한다 +턴 되는 것에 확률이 생긴다 ( 100-75-56-42...)달라지기때문에
	/// <summary>
	/// Remaining turns, which TurnCount decrements. Buffs take Stun_Turn as is and debuffs take
	/// Stun_Turn + 1; Heal forces 0, and Barrier drops it to 0 when broken.
	/// </summary>
	public int StunTurn;				// 상태 지속 턴

	#region Effect Value
	/// <summary>
	/// When this equals 1, the stat and barrier effects add a skill-level scaling term to
	/// EffectValue1.
	/// </summary>
	public int Grow;
	public int EffectValue1;			// 효과량 1
	public int EffectValue2;			// 효과량 2
	#endregion //Effect Value

	#region Event
	public string EventType;			// NONE, HIT, ATK, TURN
	#endregion //Event

	public int Rate;
	public int Range;
	public bool Self;

	#region UI
	public string AnimClip;
	public string EffectClip;
	public string SoundClip;
	public string Icon;
	#endregion

	public bool IsCantSkill;
    public bool IsTurnPass;
    public bool IsInstantly;
	/// <summary>
	/// Visual objects spawned for this effect, created non-null so the subclasses can add to it
	/// without checks; RemoveEffectObjs destroys and empties it.
	/// </summary>
	protected List<GameObject> effectObjs = new List<GameObject>();

	/// <summary>
	/// Set by the constructor or by Create; Create discards any effect left in Failed.
	/// </summary>
	protected EffectState effectState;
	public float DrainHP;
	/// <summary>
	/// Amount this effect added to or removed from a target stat, saved at start so the end hook
	/// undoes the same amount even if the base stat changes meanwhile.
	/// </summary>
	protected int _ATK;
	protected int _DEF;
	protected float _EVADE;
	protected float _CRI;
	protected int _CRIDG;

	public CStateEffect(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo)
	{
		this.castActor = castActor;
		this.destActor = destActor;

		// When the table has no row for the id, every table field keeps its default and the state
		// becomes Failed, so Create returns null.
		StateEffectInfo pStateEffect = StateEffectData.GetData(id);

		if (pStateEffect != null)
		{
			this.Type = pStateEffect.Type;
			this.Id = pStateEffect.Id;

			// effect value
			this.Grow = aseInfo.Grow;
			this.EffectValue1 = aseInfo.EffectValue1;
			this.EffectValue2 = aseInfo.EffectValue2;

			this.Rate = aseInfo.Rate;
			this.Range = aseInfo.Range;
			this.Self = aseInfo.Self;

			// effect clip
			this.AnimClip = pStateEffect.Animclip;

			this.KeyList = pStateEffect.KeyList;

			this.Icon = HeadUpIconData.GetData(pStateEffect.Id);

			// set stun turn
            var _skillItem = castActor.pUseSkill;
            ActiveSkillLvInfo _skillLvInfo = _skillItem.ActiveLvInfo;
			if (_skillLvInfo != null)
			{
				if (this.Type == "Buff")
				{
					this.StunTurn = _skillLvInfo.Stun_Turn;
                    this.effectState = EffectState.StartEffect;
                }
                else if (this.Type == "Debuff")
				{
					// Debuffs last one turn longer than the table value; buffs use it unchanged.
					this.StunTurn = _skillLvInfo.Stun_Turn + 1;
                    float _diff = 0.0f;
                    float _rate_value = _skillLvInfo.Rate_Value;
                    // The level gap is the target's level minus (SkillLv + OpenLv - 1). For
                    // example, target level 20, SkillLv 5 and OpenLv 10 give 20 - 14 = 6; with
                    // Rate_Value 10 the chance is 100 - 60 = 40, so the roll must not exceed 40. A
                    // gap below 1 always starts the debuff.
                    _diff = (destActor.Status.LV - (_skillItem.SkillLv + _skillItem.OpenLv - 1));
                    if (_diff >= 1.0f)
                    {
                        float _chance = 100.0f - _diff * _rate_value;
                        int _randNum = Utils.RandomRange(1, 100);
                        if (_chance >= _randNum)
                            this.effectState = EffectState.StartEffect;
                        else
                            this.effectState = EffectState.Failed;
                    }
                    else
                        this.effectState = EffectState.StartEffect;
				}
				else
				{
					StunTurn = 0;
					TELSAVAN.Log("wrong type = " + Type);
				}

				// These flags are reset here; Sleep, Stun and Silence set theirs in their own
				// constructors, which run after this one, so their values win.
				IsCantSkill = false;
                IsTurnPass = false;
                IsInstantly = false;
				// Heal, Vampire and any id containing "Purify" are marked instant; in this file
				// the flag is only printed in the apply log.
				if (Id == "Heal" || Id == "Vampire" || Id.Contains("Purify"))
				{
                    IsInstantly = true;
                }
			}
			else
            {
				TELSAVAN.LogError("StateEffectInfo - ActiveSkillLvInfo is null! = " + id);
                this.effectState = EffectState.Failed;
            }
        }
		else
        {
			TELSAVAN.LogError("StateEffectInfo is null! = " + id);
            this.effectState = EffectState.Failed;
        }
	}

	/// <summary>
	/// Factory that maps an id to its subclass. An unknown id logs an error and returns null, as
	/// does any effect whose state ends in Failed.
	/// </summary>
	public static CStateEffect Create(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo)
    {
        CStateEffect cStateEff = null;

        switch (id)
        {
            // Buff
            case "Heal":        	cStateEff = new Buff_Heal(id, castActor, destActor, aseInfo);				break; // 힐
            case "Cure":        	cStateEff = new Buff_Cure(id, castActor, destActor, aseInfo);				break; // 지속적인 체력 회복
            case "AttackUp":    	cStateEff = new Buff_AttackUp(id, castActor, destActor, aseInfo);			break; // 공격력 상승
            case "DefenceUp":   	cStateEff = new Buff_DefenceUp(id, castActor, destActor, aseInfo);			break; // 방어력 상승
            case "EvadeUp":     	cStateEff = new Buff_EvadeUp(id, castActor, destActor, aseInfo);			break; // 회피율 상승
            case "CriUp":       	cStateEff = new Buff_CriUp(id, castActor, destActor, aseInfo);				break; // 치명타 상승
            case "DrainHp":     	cStateEff = new Buff_DrainHp(id, castActor, destActor, aseInfo);			break; // 흡혈
            case "Vampire":			cStateEff = new Buff_Vampire(id, castActor, destActor, aseInfo);			break; // 생명 나누기
            case "PurifyDebuff":    cStateEff = new Buff_PurifyDebuff(id, castActor, destActor, aseInfo);		break; // 정화 BUFF
            case "Barrier":			cStateEff = new Buff_Barrier(id, castActor, destActor, aseInfo);			break; // 방어막 생성
			// Debuff
			case "AttackDown":      cStateEff = new Debuff_AttackDown(id, castActor, destActor, aseInfo);		break; // 공격력 감소
			case "DefenceDown":     cStateEff = new Debuff_DefenceDown(id, castActor, destActor, aseInfo);		break; // 방어력 감소
			case "EvadeDown":       cStateEff = new Debuff_EvadeDown(id, castActor, destActor, aseInfo);		break; // 회피율 감소
			case "CriDown":         cStateEff = new Debuff_CriDown(id, castActor, destActor, aseInfo);			break; // 치명타 감소

			case "Bleeding":        cStateEff = new Debuff_Bleeding(id, castActor, destActor, aseInfo);			break; // 출혈
			case "Poison":          cStateEff = new Debuff_Poison(id, castActor, destActor, aseInfo);			break; // 독
			case "Sleep":           cStateEff = new Debuff_Sleep(id, castActor, destActor, aseInfo);			break; // 수면
			case "Stun":            cStateEff = new Debuff_Stun(id, castActor, destActor, aseInfo);				break; // 기절
			case "Silence":         cStateEff = new Debuff_Silence(id, castActor, destActor, aseInfo);			break; // 침묵
			case "PurifyBuff":		cStateEff = new Debuff_PurifyBuff(id, castActor, destActor, aseInfo);		break; // 정화 DEBUFF
			case "HealDec":			cStateEff = new Debuff_HealDec(id, castActor, destActor, aseInfo);			break; // 힐 효과 감소
			case "Provoke":			cStateEff = new Debuff_Provoke(id, castActor, destActor, aseInfo);			break; // 도발

            default: TELSAVAN.LogError("Wrong StateEffect!!! = " + id); break;
        }

		if (cStateEff != null)
		{
			// Immunity checks apply only to debuffs; buffs always pass this stage.
			if (cStateEff.Type == "Debuff")
			{
				if (destActor.PassiveEffect_IsImmune(CPassiveEffect.EffectType.SeImmune))
				{
					cStateEff.effectState = EffectState.Failed;
					destActor.HitLabelEffect("immune");
				}
				else if (BattleManager.CurBattleType == "GuildRaid")
				{
					// PVP 상대에게 수면, 기절은 효과 없음
					if ((destActor.Status.IFF == IFFType.Enemy) && ((id == "Sleep") || (id == "Stun")))
					{
						cStateEff.effectState = EffectState.Failed;
						destActor.HitLabelEffect("immune");
					}
				}
			}

			// Folding failure into null means callers get either a usable effect or nothing,
			// whether the failure came from the table, the level roll or immunity.
			if (cStateEff.effectState == EffectState.Failed)
				cStateEff = null;
		}

        return cStateEff;
    }

	/// <summary>
	/// Decrements first and returns the new value. StunTurn 3 gives 2, then 1, then 0, and Heal,
	/// which starts at 0, gives -1 on its first call.
	/// </summary>
	public int TurnCount()
	{
		StunTurn--;

		return StunTurn;
	}

	#region Virtual
	
	/// <summary>
	/// Defaults return 0, meaning no change; Buff_Barrier and Debuff_HealDec override EventOnEffect
	/// to return their amounts.
	/// </summary>
	public virtual int HitOnStart(CActor attacker, int damage, bool isCri) { return 0; }
	public virtual int EventOnEffect(string etype, string fparam, string sparam) { return 0; }

	// 스테이트 적용될때. 스테이터스 등에 적용
	public virtual void ApplyOnEffect(CActor pActor)
	{
		TELSAVAN.LogWarning("ApplyOnEffect = " + this.Id +" (" + destActor.Status.NAME + " <= " + castActor.Status.NAME + ")  " + IsInstantly);

		CheckDestActor(pActor);

		// apply key ani & key effect
		destActor.AttachEffect_SE(GetKeyInfo("apply"), effectObjs);
		destActor.StateEffect_ShowLabel(StateEffectData.GetData(Id).Desc);

		OnStartEffect();
	}

	// 스테이트 끝날때. 스테이터스 등에서 제거
	public virtual void DropOnEffect()
	{
		TELSAVAN.LogWarning("DropOnEffect = " + this.Id + " (" + destActor.Status.NAME + ")");

		OnEndEffect();
		RemoveEffectObjs();

		destActor.BattleStand();
    }
    
    /// <summary>
    /// The turn, attack and hit entry points each run their hook and return an empty string; none
    /// of the subclasses here override the entry points themselves.
    /// </summary>
    public virtual string EventOnTurn(CActor actor)
    {
        OnTurnEffect();

        return string.Empty;
    }

	public virtual string EventOnAtk(CActor attacker, List<CActor> targets)
	{
		OnAtkEffect(attacker, targets);

		return string.Empty;
	}
	
    public virtual string EventOnHit(CActor attacker, CActor._HitDamage hitDamage)
    {
        OnHitEffect(attacker, hitDamage);

        return string.Empty;
    }
	
	protected virtual void OnStartEffect() { }
	protected virtual void OnTurnEffect() { }
	protected virtual void OnAtkEffect(CActor attacker, List<CActor> targets) { }
    protected virtual void OnHitEffect(CActor attacker, CActor._HitDamage hitDamage) { }
	protected virtual void OnEndEffect() { }
	#endregion

	public void Sound()
	{
		AudioLive.PlayClip(this.SoundClip, true );
	}

	/// <summary>
	/// Logs an error when the effect is applied to an actor other than the one it was built for.
	/// </summary>
	protected void CheckDestActor(CActor pActor)
	{
		if (destActor != pActor)
		{
			TELSAVAN.LogError("Wrong StateEffect Target!!! = " + Id + "(" + destActor.Status.ID + ", " + pActor.Status.ID + ")");
		}
	}

	/// <summary>
	/// Returns the first entry whose Key equals type. It returns null when the list is null or
	/// nothing matches, and entries with a null or empty key are skipped.
	/// </summary>
	protected KeyInfo GetKeyInfo(string type)
	{
		if (KeyList == null)
		{
			return null;
		}

		for (int i = 0; i < KeyList.Count; ++i)
		{
			if (!string.IsNullOrEmpty(KeyList[i].Key) && KeyList[i].Key == type)
			{
				return KeyList[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Entries already destroyed elsewhere compare equal to null under Unity's object equality and
	/// are skipped. The list is cleared afterwards so the next visuals start fresh.
	/// </summary>
	protected void RemoveEffectObjs()
	{
		if (effectObjs != null)
		{
			for (int i = 0; i < effectObjs.Count; ++i)
			{
				if (effectObjs[i] != null)
				{
					Object.Destroy(effectObjs[i]);
				}
			}
			effectObjs.Clear();
		}
	}
}

//------------------------------------------------------------
// Buff
//------------------------------------------------------------

public class Buff_Heal : CStateEffect
{
	/// <summary>
	/// An instant heal: StunTurn is forced to 0, so the effect holds no turns after applying.
	/// </summary>
	public Buff_Heal(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
		this.StunRate = 100;
		this.StunTurn = 0;
	}

	protected override void OnStartEffect()
	{
		// Dead targets get no heal and no start visual.
		if (destActor.Status.IsDie)
		{
			return;
		}

		if (castActor.pUseSkill == null)
    	{
    		TELSAVAN.LogError("Heal castActor.pUseSkill is null");	
    	}

		float healHp = 0.0f;
		float skillDamage = 0.0f;
		int skillLv = castActor.pUseSkill.SkillLv;
		int skillOpenLv = castActor.pUseSkill.OpenLv;
		int tagetCount = 0;
		var SKILL_LV = castActor.pUseSkill.ActiveLvInfo;
		// The divisor is the caster's current target count when Count_Check is set; otherwise it
		// is the skill's Use_Range.
		if (SKILL_LV.Count_Check)
			tagetCount = castActor.TargetCount;
		else
			tagetCount = SKILL_LV.Use_Range;

		skillDamage = castActor.GetSkillLvAtk(castActor, skillLv, skillOpenLv, SKILL_LV.Damage, SKILL_LV.Damage_Rate);
		// The heal is split evenly across targets. For example, skillDamage 1000 with EffectValue1
		// 50 and 4 targets gives 1000 * 0.5 / 4 = 125, truncated to an integer when it is applied.
		healHp = skillDamage * (EffectValue1 / 100f) / tagetCount;

		destActor.HitHealEffect((int)healHp);

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}
}
   
public class Buff_Cure : CStateEffect
{
	public Buff_Cure(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Each turn heals from the caster's current ATK, so later changes to the caster's ATK change
	/// the healing.
	/// </summary>
	protected override void OnTurnEffect()
	{
		if (destActor.Status.IsDie)
		{
			return;
		}

		// The crit roll compares the caster's CRI against a 1 to 100 roll, so CRI works as a
		// percent chance. Crit damage starts at 150 plus the caster's CRIDG.
		bool isCri = false;
		int healValue = 0;

		// 스테이터스의 치고 정두
		int CRIDG = 150 + castActor.Status.CRIDG;

		// 스테이터스의 치확 정도
		float CRIratio = castActor.Status.CRI;

		// 치확와 치명 정도가 주어지면 치명적중이 토르(true)로 나오는 형태
		if (CRIratio >= Utils.RandomRange(1, 100))
			isCri = true;

		if (isCri)
		{
			// 치명타 발생시 증가치
			TELSAVAN.LogWarning("Cure Cri = " + castActor.Status.CRI);

			// 치명당시 체력회복량
			int hpValue = castActor.Status.ATK + (int)(castActor.Status.ATK * ((CRIDG / 100f) - 1));

			// 회복하는값 + 치명당시 체력회복량의 일%
			healValue = healValue + (int)(hpValue * (EffectValue1 / 100f));
		}
		else
		{
			// 회복하는값
			healValue = (int)(castActor.Status.ATK * (EffectValue1 / 100f));
		}

		destActor.HitHealEffect(healValue, isCri);

		// Last turn's visuals are destroyed before new ones attach, so they do not pile up over
		// turns.
		RemoveEffectObjs();
		destActor.AttachEffect_SE(GetKeyInfo("turn"), effectObjs);
	}
}

public class Buff_AttackUp : CStateEffect
{
	public Buff_AttackUp(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		// At Grow 1 the percent rises linearly with skill level. For example, SkillLv 11 with
		// Damage 10 and Damage_Rate 79 adds 10 * (69 / 69) = 10, so EffectValue1 20 becomes 30% of
		// bkATK; a bkATK of 500 gives +150. At level 70 the added term equals Damage_Rate -
		// Damage.
		if(this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;
			
			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			// 공격력 상승
			_ATK = (int)(destActor.bkATK * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			// 공격력 상승
			_ATK = (int)(destActor.bkATK * (EffectValue1 / 100f));
		}

		// The saved _ATK is subtracted again in OnEndEffect, keeping the add and the remove
		// symmetric.
		destActor.Status.ATK += _ATK;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.ATK -= _ATK;
	}
}

public class Buff_DefenceUp : CStateEffect
{
	public Buff_DefenceUp(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		// Same level scaling as Buff_AttackUp, applied to the target's base DEF.
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_DEF = (int)(destActor.bkDEF * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_DEF = (int)(destActor.bkDEF * (EffectValue1 / 100f));
		}

		destActor.Status.DEF += _DEF;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.DEF -= _DEF;
	}
}

public class Buff_EvadeUp : CStateEffect
{
	public Buff_EvadeUp(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			// The bonus is truncated to a whole number before it is stored in the float field, so
			// fractional evade is dropped.
			_EVADE = (int)(destActor.bkEVADE * ((EffectValue1 + skillDamage) / 100.0f));
		}
		else
		{
			_EVADE = (int)(destActor.bkEVADE * (EffectValue1 / 100f));
		}

		destActor.Status.EVADE += _EVADE;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.EVADE -= _EVADE;
	}
}

public class Buff_CriUp : CStateEffect
{
	public Buff_CriUp(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		// Same level scaling as Buff_AttackUp, applied to base CRI and truncated to a whole
		// number.
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_CRI = (int)(destActor.bkCRI * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_CRI = (int)(destActor.bkCRI * (EffectValue1 / 100f));
		}

		destActor.Status.CRI += _CRI;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.CRI -= _CRI;
	}
}

public class Buff_DrainHp : CStateEffect
{
	public Buff_DrainHp(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Heals the holder on its attacks by the DrainHP amount held on the actor rather than
	/// computing it here, then refreshes the "turn" visual.
	/// </summary>
	protected override void OnAtkEffect(CActor attacker, List<CActor> targets)
	{
		int hp = destActor.DrainHP; // 한명한명 Hitup에서 하기위해

		destActor.HitHealEffect(hp);

		RemoveEffectObjs();
		destActor.AttachEffect_SE(GetKeyInfo("turn"), effectObjs);
	}
}

public class Buff_Vampire : CStateEffect
{
	public Buff_Vampire(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Reused on every start; GetTargetMembers clears and refills it.
	/// </summary>
	List<CActor> destMembers = new List<CActor>();

	protected override void OnStartEffect()
	{
		// The heal is a share of the caster's AtkDamage, given to the caster and its picked allies
		// rather than to destActor.
		float hp = castActor.AtkDamage * (EffectValue1 / 100f);

		GetTargetMembers(castActor.GetAllyMembers(), this.Range);

		for (int i = 0; i < destMembers.Count; ++i)
		{
			destMembers[i].HitHealEffect((int)hp);
			destMembers[i].AttachEffect_SE(GetKeyInfo("start"), effectObjs);
		}
	}

	/// <summary>
	/// The caster is always added first, then living, non-null allies in array order while the
	/// count is below use_range. Range 3 means the caster plus two allies, and Range 0 or 1 means
	/// the caster alone.
	/// </summary>
	private List<CActor> GetTargetMembers(CActor[] members, int use_range)
	{
		destMembers.Clear();
		destMembers.Add(castActor);

		for (int i = 0; i < members.Length; ++i)
		{
			if (members[i] != null && members[i] != castActor && members[i].Status.IsDie == false && destMembers.Count < use_range)
			{
				destMembers.Add(members[i]);
			}
		}

		return destMembers;
	}
}

public class Buff_PurifyDebuff : CStateEffect
{
	public Buff_PurifyDebuff(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Removes every Debuff-type effect from a living target.
	/// </summary>
	protected override void OnStartEffect()
	{
		if (destActor.Status.IsDie)
		{
			return;
		}

		destActor.ClearStateEffects("Debuff");

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}
}

public class Buff_Barrier : CStateEffect
{
	private int barrier;

	/// <summary>
	/// The barrier size is fixed when the effect is built, from MaxHP at that moment. For example,
	/// MaxHP 2000 with EffectValue1 25 gives 500.
	/// </summary>
	public Buff_Barrier(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
		if(this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;
			
			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			// 방어막 생성
			barrier = (int)(destActor.Status.MaxHP * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			// 방어막 생성
			barrier = (int)(destActor.Status.MaxHP * (EffectValue1 / 100f));
		}
	}

	protected override void OnStartEffect()
	{
		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	/// <summary>
	/// Handles only "Barrier" events, where fparam is the incoming damage as numeric text. It
	/// returns the damage left over once the barrier is used up: a barrier of 500 hit for 700 drops
	/// to -200 and returns 200. Other event types return 0.
	/// </summary>
	public override int EventOnEffect(string etype, string fparam = "", string sparam = "")
	{
		int remainDamage = 0;

		if (etype == "Barrier")
		{
			int damage = System.Convert.ToInt32(fparam);

			barrier -= damage;

			if (barrier >= 0)
			{
				remainDamage = 0;
			}
			else
			{
				remainDamage = barrier * -1;
			}
		}

		return remainDamage;
	}

	/// <summary>
	/// After a hit has broken the barrier, it is set to 0, its turns are ended by zeroing StunTurn,
	/// and its visuals are removed.
	/// </summary>
	protected override void OnHitEffect(CActor attacker, CActor._HitDamage hitDamage)
	{
		if (barrier < 0)
		{
			barrier = 0;
			StunTurn = 0;
			RemoveEffectObjs();
		}
		else
		{
			
		}
	}
}

//------------------------------------------------------------

//------------------------------------------------------------
// Debuff
//------------------------------------------------------------
public class Debuff_AttackDown : CStateEffect
{
	public Debuff_AttackDown(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Mirror of Buff_AttackUp: the same scaled amount is subtracted at start and added back at the
	/// end.
	/// </summary>
	protected override void OnStartEffect()
	{
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_ATK = (int)(destActor.bkATK * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_ATK = (int)(destActor.bkATK * (EffectValue1 / 100f));
		}

		destActor.Status.ATK -= _ATK;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}
	
	protected override void OnEndEffect()
	{
		destActor.Status.ATK += _ATK;
	}
}

public class Debuff_DefenceDown : CStateEffect
{
	public Debuff_DefenceDown(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Mirror of Buff_DefenceUp, lowering DEF by the saved amount until the end hook restores it.
	/// </summary>
	protected override void OnStartEffect()
	{
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_DEF = (int)(destActor.bkDEF * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_DEF = (int)(destActor.bkDEF * (EffectValue1 / 100f));
		}

		destActor.Status.DEF -= _DEF;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.DEF += _DEF;
	}
}

public class Debuff_EvadeDown : CStateEffect
{
	public Debuff_EvadeDown(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Mirror of Buff_EvadeUp, including the truncation to a whole number.
	/// </summary>
	protected override void OnStartEffect()
	{
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_EVADE = (int)(destActor.bkEVADE * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_EVADE = (int)(destActor.bkEVADE * (EffectValue1 / 100f));
		}

		destActor.Status.EVADE -= _EVADE;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.Status.EVADE += _EVADE;
	}
}

public class Debuff_CriDown : CStateEffect
{
	public Debuff_CriDown(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Mirror of Buff_CriUp, lowering CRI by the saved amount.
	/// </summary>
	protected override void OnStartEffect()
	{
		if (this.Grow == 1)
		{
			// 스킬레벨
			int skillLv = castActor.pUseSkill.SkillLv;
			ActiveSkillLvInfo SKILL_LV = castActor.pUseSkill.ActiveLvInfo;

			// 레벨1~70일때 올라가는 계수
			float skillDamage = (skillLv - 1) * ((SKILL_LV.Damage_Rate - SKILL_LV.Damage) / 69.0f);

			_CRI = (int)(destActor.bkCRI * ((EffectValue1 + skillDamage) / 100f));
		}
		else
		{
			_CRI = (int)(destActor.bkCRI * (EffectValue1 / 100f));
		}

		destActor.Status.CRI -= _CRI;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}
	
	protected override void OnEndEffect()
	{
		destActor.Status.CRI += _CRI;
	}
}

public class Debuff_Bleeding : CStateEffect
{
	// 받은 데미지 HP의 EffectValue1 퍼센트
	private int hitDamage;

	public Debuff_Bleeding(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		hitDamage = destActor.HitDamage;
	}

	/// <summary>
	/// Immunity is checked again each turn, so gaining immunity later stops the ticks. For example,
	/// a snapshot of 400 with EffectValue1 25 deals 100 each turn.
	/// </summary>
	protected override void OnTurnEffect()
	{
		if (destActor.PassiveEffect_IsImmune(CPassiveEffect.EffectType.SeImmune))
		{
			destActor.HitLabelEffect("immune");
			return;
		}

		int beforeHp = destActor.Status.HP;
		int damage = (int)(hitDamage * (EffectValue1 / 100f));

		destActor.HitDamageEffect(damage);

		// A tick that takes HP to 0 or below runs the death path and skips refreshing the visuals.
		if (destActor.Status.HP <= 0)
			destActor.TurnOnHitDie();
		else
		{
			RemoveEffectObjs();
			destActor.AttachEffect_SE(GetKeyInfo("turn"), effectObjs);
		}
	}
}

public class Debuff_Poison : CStateEffect
{
	public Debuff_Poison(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Ticks for a percent of MaxHP, independent of the hit that applied it. For example, MaxHP
	/// 3000 with EffectValue1 5 deals 150 per turn.
	/// </summary>
	protected override void OnTurnEffect()
	{
		if (destActor.PassiveEffect_IsImmune(CPassiveEffect.EffectType.SeImmune))
		{
			destActor.HitLabelEffect("immune");
			return;
		}

		int beforeHp = destActor.Status.HP;
		int damage = (int)(destActor.Status.MaxHP * (EffectValue1 / 100f));
		
		destActor.HitDamageEffect(damage);

		if (destActor.Status.HP <= 0)
			destActor.TurnOnHitDie();
		else
		{
			RemoveEffectObjs();
			destActor.AttachEffect_SE(GetKeyInfo("turn"), effectObjs);
		}
	}
}

public class Debuff_Sleep : CStateEffect
{
	public Debuff_Sleep(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
		// Blocks skills and also passes the turn; Silence sets only the skill block.
		this.IsCantSkill = true;
        this.IsTurnPass = true;
    }

	protected override void OnStartEffect()
	{
		// Old visuals are cleared first so that the reaction object and the start visual are the
		// only ones tracked.
		RemoveEffectObjs();

		GameObject obj = destActor.Reaction_StateEffect("Sleep", AnimClip, EffectClip);
		if (obj != null)
		{
			effectObjs.Add(obj);
		}
		
		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);

		// Visuals on boss targets are scaled to 1.5 on all axes.
		if (destActor.Status.IsBOSS)
		{
			for (int i = 0; i < effectObjs.Count; ++i)
			{
				effectObjs[i].transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			}
		}
	}
}
	
public class Debuff_Stun : CStateEffect
{
	public Debuff_Stun(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
		this.IsCantSkill = true;
        this.IsTurnPass = true;
    }

	protected override void OnStartEffect()
	{
		RemoveEffectObjs();

		GameObject obj = destActor.Reaction_StateEffect("Stun", AnimClip, EffectClip);
		if (obj != null)
		{
			effectObjs.Add(obj);
		}
		
		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);

		// Same boss scaling as Sleep, but with null entries skipped.
		if (destActor.Status.IsBOSS)
		{
			for (int i = 0; i < effectObjs.Count; ++i)
			{
				if (effectObjs[i] != null)
				{
					effectObjs[i].transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
				}
			}
		}
	}
}

public class Debuff_Silence : CStateEffect
{
	public Debuff_Silence(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
		this.IsCantSkill = true;
        this.IsTurnPass = false;
	}
}

public class Debuff_Provoke : CStateEffect
{
	public Debuff_Provoke(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		// Points the target at the caster until the end hook clears it to null.
		destActor.ProvokeTarget = castActor;

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}

	protected override void OnEndEffect()
	{
		destActor.ProvokeTarget = null;
	}
}

public class Debuff_PurifyBuff : CStateEffect
{
	public Debuff_PurifyBuff(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	protected override void OnStartEffect()
	{
		if (destActor.Status.IsDie)
		{
			return;
		}

		// Strips every Buff-type effect from a living target.
		destActor.ClearStateEffects("Buff");

		destActor.AttachEffect_SE(GetKeyInfo("start"), effectObjs);
	}
}

public class Debuff_HealDec : CStateEffect
{
	public Debuff_HealDec(string id, CActor castActor, CActor destActor, ActiveStateEffectInfo aseInfo) : base(id, castActor, destActor, aseInfo)
	{
	}

	/// <summary>
	/// Returns the amount to subtract, not the reduced heal. For example, a heal of 300 with
	/// EffectValue1 40 returns 120. Event types other than "HealDec" return 0.
	/// </summary>
	public override int EventOnEffect(string etype, string fparam = "", string sparam = "")
	{
		int healDecValue = 0;

		if (etype == "HealDec")
		{
			int healValue = System.Convert.ToInt32(fparam);
			int decValue = EffectValue1;

			healDecValue = (int)(healValue * (decValue / 100f));
		}

		return healDecValue;
	}
}
//------------------------------------------------------------
#endregion
