/*
 * Fills a skill slot's NGUI labels and icon from a leader, active or passive skill record, and
 * opens or hides a skill info popup on long press and release. SetSkill and SetActorSkill send a
 * SkillItem to SetActive or SetPassive. Each setter stores the record, level and owner that
 * OnLongClick later passes to the popup. SetActive and SetPassive also work out the number shown
 * on the second description line from level-scaled table values.
 */
using UnityEngine;

public class BtnSkillSlot : MonoBehaviour
{
	public UILabel _titleLabel;

	public UISprite _icon;
	public UISprite _dimmed;

	public UISprite _attr;

	public UILabel _nameLabel;
	public UILabel _turnLabel;
	public UILabel _descLabel;
	public UILabel _desc2Label;

	public GameObject _activeEffect;


	//---------------------------------------------------
	// private
	private LeaderSkillInfo _leaderInfo;
	/// <summary>
	/// OnLongClick checks the leader record first, then the passive record before the active one.
	/// </summary>
	private PassiveSkillInfo _passInfo;
	private ActiveSkillInfo _actInfo;
	private int _lv = 1;
	private CActor _owner;

	public void OnClick()
	{
		TELSAVAN.Log("BtnSkillSlot OnClick");
	}

	public void OnLongClick()
	{
		TELSAVAN.Log("BtnSkillSlot OnLongClick");
		if (_leaderInfo != null)
		{
			InstantSkillInfo.pop(_leaderInfo, _lv, _owner, this);
		}
		if (_passInfo != null)
		{
			InstantSkillInfo.pop(_passInfo, _lv, _owner, this);
		}
		else if (_actInfo != null)
		{
			InstantSkillInfo.pop(_actInfo, _lv, _owner, this);
		}
	}

	public void OnUnClick()
	{
		TELSAVAN.Log("BtnSkillSlot OnUnClick");
		InstantSkillInfo.hide();
	}

	/// <summary>
	/// Shows the title, a placeholder icon and a translated unknown text for name and description,
	/// and empties the turn label; stored skill records are left unchanged.
	/// </summary>
	public void SetUnkown(string title)
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = title;
		}

		UI_Utill.setTexture(_icon, "iconSkill", "icon_skill_none");
		if (_nameLabel != null)
		{
			_nameLabel.text = LocalizeManager.Translate("알 수 없음");
		}
		if (_descLabel != null)
		{
			_descLabel.text = LocalizeManager.Translate("알 수 없음");
		}
		if (_turnLabel != null)
		{
			_turnLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Hides the attribute sprite, then shows the actor's skill at the given index through
	/// SetSkill, which ignores a null entry.
	/// </summary>
	public void SetActorSkill(CActor actor, int index, string title)
	{
		if (_attr != null)
		{
			_attr.gameObject.SetActive(false);
		}

		SkillItem skill = actor.SkillItems[ index ];
		SetSkill(skill, title, actor);
	}

	//---------------------------------------------------------------------
	private float AttackValue(CActor owner, int lv)
	{
		if (owner == null)
		{
			return 0.0f;
		}

		StatInfo stat = null;
		float RateValue = 1.0f;
		// Heroes use their class stat row with suffix _1 and a rate of 1; any other owner is cast
		// to CMonster and takes its stat row and rate multiplier from its ally monster entry.
		if (owner is CHero)
		{
			// 이제 영웅 등급과 레벨에 따른 밸런스는 의미가 없어 졌다
			RateValue = 1.0f;
			stat = ClassStatData.GetData(owner.Status.CLASS + "_1");
		}
		else
		{
			CMonster mon = owner as CMonster;
			MonsterAllyInfo monInfo = MonsterAllyData.GetData(mon.Status.ID);
			RateValue = monInfo.StatValue;
			stat = ClassStatData.GetData(monInfo.Stat);
		}

		float conWeitht = 8.5f;
		float conWeitht2 = 0.5f;
		int grade = owner.Status.GRADE;

		// With VarAttack 30, Attack 100, grade 1, lv 10 and rate 1: (30/30+1)*10 = 20, *8.5 = 170,
		// +10 = 180, +100 = 280. Grade 2 adds half of VarAttack in the bracket: 2.5*10*8.5+10+100
		// = 322.5.
		float atkValue = lv * ((stat.VarAttack + (grade - 1) * (stat.VarAttack * conWeitht2)) / 30.0f + 1);
		atkValue *=  conWeitht;
		atkValue +=  lv;
		atkValue +=  stat.Attack;
		atkValue *= RateValue;		

		return atkValue;
	}

	public void SetLeader(LeaderSkillInfo info, int lv, CActor owner, string title)
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = title;
		}

		_owner = owner;

		_lv = lv;
		// Clearing the other records makes a later long press open the leader popup.
		_passInfo = null;
		_actInfo = null;

		_leaderInfo = info;

		UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);

		LeaderSkillInfo leaderInfo = LeaderSkillData.GetData(info.Id);

		if (_nameLabel != null)
		{
			_nameLabel.text = info.Name;
		}
		if (_descLabel != null)
		{
			_descLabel.text = info.DescStr(lv);
		}
		if (_desc2Label != null)
		{
			_desc2Label.text = string.Empty;
		}
	}

	public void SetActive(ActiveSkillInfo info, int lv, CActor owner, string title)
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = title;
		}

		_owner = owner;

		_lv = lv;
		_passInfo = null;
		_actInfo = info;

		UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);
		ActiveSkillLvInfo lvInfo = ActiveSkillLvData.GetData(info.Id);
		if (_nameLabel != null)
		{
			_nameLabel.text = info.Name;
			// A positive Turn is appended in parentheses with the translated turn word; zero or
			// less leaves the bare name.
			if (info.Turn > 0)
			{
				_nameLabel.text += "(" + info.Turn + LocalizeManager.Translate("턴") + ")";
			}
		}
		if (_descLabel != null)
		{
			if (lvInfo != null)
			{
				_descLabel.text = lvInfo.Desc;
			}
			else
			{
				_descLabel.text = info.Id + "레벨 정보 없음";
			}
		}
		if (_desc2Label != null)
		{
			if (lvInfo == null)
			{
				_desc2Label.gameObject.SetActive(false);
				return;
			}

			float growMax = 70.0f;
			// Linear growth over 70 levels: level 1 adds nothing, and each further level adds
			// (Damage_Rate - Damage)/69. With Damage 10, Damage_Rate 79, lv 11 and Use_Range 4,
			// plus is 10 and the value is (10+10)/4 = 5.0.
			float plus = (float)(lv - 1) * ((float)(lvInfo.Damage_Rate - lvInfo.Damage) / (growMax - 1));
			float rateValue = (lvInfo.Damage + plus) / lvInfo.Use_Range;

			float Result = rateValue;
			if (Result <= 0.0f)
			{
				_desc2Label.gameObject.SetActive(false);
			}
			else
			{
				if (string.IsNullOrEmpty(lvInfo.Desc2))
				{
					_desc2Label.gameObject.SetActive(false);
				}
				else
				{
					// 고정뎀은 스킬 레벨업에 따른 성장 수치를 추가로 추가시켜준다
					int initialDamage = 0;
					// The first state effect with Grow 1 gives a fixed base that replaces Damage
					// and keeps the same per-level growth. If there is none, or its value is not
					// positive, the damage-based value is shown.
					for (int i = 0; i < info.StateEffectList.Count; i++)
					{
						if (info.StateEffectList[i].Grow == 1)
						{
							initialDamage = info.StateEffectList[i].EffectValue1;
							break;
						}
					}
					if (initialDamage > 0)
					{
						float rateValue2 = (initialDamage + plus) / lvInfo.Use_Range;
						// Desc2 is a format string whose {0} receives the value with one decimal
						// place.
						_desc2Label.text = string.Format(lvInfo.Desc2, rateValue2.ToString("N1"));
					}
					else
					{
						_desc2Label.text = string.Format(lvInfo.Desc2, Result.ToString("N1"));
					}
					_desc2Label.gameObject.SetActive(true);
				}
			}
		}
	}

	public void SetPassive(PassiveSkillInfo info, int lv, CActor owner, string title)
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = title;
		}

		_owner = owner;

		_lv = lv;
		_actInfo = null;
		_passInfo = info;

		UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);

		// Passive level rows are looked up by id and level; active rows use the id only.
		PassiveSkillLvInfo lvInfo = PassiveSkillLvData.GetData(info.Id, lv);
		if (_nameLabel != null)
		{
			_nameLabel.text = info.Name;
		}
		if (_descLabel != null)
		{
			if (lvInfo != null)
			{
				_descLabel.text = lvInfo.Desc;
			}
			else
			{
				_descLabel.gameObject.SetActive(false);
			}
		}
		if (_desc2Label != null)
		{
			float GrowValue = SkillItem.GetGrowValue(info, lv);
			// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 shows as 2,
			// and 0.4 becomes 0, which hides the line.
			int Result = System.Convert.ToInt32(GrowValue);
			if (Result <= 0 || lvInfo == null)
			{
				_desc2Label.gameObject.SetActive(false);
			}
			else
			{
				if (string.IsNullOrEmpty(lvInfo.Desc2))
				{
					_desc2Label.gameObject.SetActive(false);
				}
				else
				{
					_desc2Label.text = string.Format(lvInfo.Desc2, Result);
					_desc2Label.gameObject.SetActive(true);
				}
			}
		}
	}

	public void SetSkill(SkillItem skill, string title, CActor owner)
	{
		if (skill == null)
		{
			return;
		}

		if (_titleLabel != null)
		{
			_titleLabel.text = title;
		}

		_owner = owner;
		// An active record wins over a passive one; a skill with neither updates only the title
		// and owner.
		if (skill.ActiveInfo != null)
		{
			_actInfo = skill.ActiveInfo;
			SetActive(_actInfo, skill.SkillLv, _owner, title);
		}
		else if (skill.PassiveInfo != null)
		{
			_passInfo = skill.PassiveInfo;
			SetPassive(_passInfo, skill.SkillLv, _owner, title);
		}
	}
}
