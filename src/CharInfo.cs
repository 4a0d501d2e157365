/*
 * Fills a character info panel with name, class and level, grade stars, six stat labels, six
 * equipment slots and skills, taken either from a live CActor or from a MonsterAllyInfo record
 * that has no actor. The SetData overloads store their source in _actor or _monInfo and then call
 * SetBasicData, SetStat, SetEquipSlot and the skill fill in turn. Those methods read the fields
 * rather than parameters, so the field must be set first. Whenever _actor is non-null it wins over
 * _monInfo. SetStat(JSONObject) previews a stat set merged with the actor's current bonuses, and
 * the onClick handlers open the equipment list for one slot.
 */
using UnityEngine;
using System.Collections.Generic;


public class CharInfo : MonoBehaviour
{
	public UISprite _sprClass;
	public UILabel _labelName;
	public UILabel _labelClassLevel;
	public UILabel _labelScouter;
	/// <summary>
	/// Both SetStat overloads write these in a fixed order: attack, defence, HP, evade, critical,
	/// critical damage.
	/// </summary>
	public UILabel[] _attr = new UILabel[6];

	/// <summary>
	/// Indexed by UI_Utill.Slot cast to int, so the array order must match that enum.
	/// </summary>
	public InvenItemInfo[] _attachedItems = new InvenItemInfo[6];
	/// <summary>
	/// Only one skill display is filled: _skillList if set, else _skillIcons when its first entry
	/// is non-null, else _skillSlots when its first entry is non-null.
	/// </summary>
	public SkillIcon[] _skillIcons = new SkillIcon[4];
	public CharSkillSlot[] _skillSlots = new CharSkillSlot[4];
	/// <summary>
	/// A null first element means the panel has no star row and stars are skipped. Otherwise star i
	/// is shown when i is below the grade, so grade 3 shows stars 0 to 2 and hides 3 to 5.
	/// </summary>
	public UISprite[] _stars = new UISprite[6];
	public SkillList _skillList;

	[HideInInspector]
	public bool _isShow = true;
	[HideInInspector]
	public CActor _actor;
	private AllyMonster _allyMon;
	/// <summary>
	/// Read only while _actor is null; SetData(MonsterAllyInfo) sets it without clearing _actor.
	/// </summary>
	private MonsterAllyInfo _monInfo;
	
	/// <summary>
	/// Each of the six slots ends in one of three states. An equipped item is shown with the tab
	/// name. An actor with nothing in the slot gets a cleared slot plus a plus mark chosen by slot
	/// name, class and level. With no actor the slot is only cleared.
	/// </summary>
	public void SetEquipSlot()
	{
		InvenItem armor = null;
		InvenItem weapon = null;
		InvenItem earring = null;
		InvenItem necklace = null;
		InvenItem bracelet = null;
		InvenItem ring = null;
		
		if (_actor != null)
		{
			armor = _actor.GetEquipedItem(EquipSlot.Armor);
			weapon = _actor.GetEquipedItem(EquipSlot.Weapon);
			earring = _actor.GetEquipedItem(EquipSlot.Earring);
			necklace = _actor.GetEquipedItem(EquipSlot.Necklace);
			bracelet = _actor.GetEquipedItem(EquipSlot.Bracelet);
			ring = _actor.GetEquipedItem(EquipSlot.Ring);
		}

		// Any actor other than the player, including a null one, is shown under the friend tab.
		string curTabName = "myInfo";
		if (_actor != PlayerHeros.Player)
			curTabName = "friend";

		if (weapon != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Weapon].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.Weapon].SetData(weapon, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.Weapon].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.Weapon].SetPlusMark("Weapon", _actor.Status.CLASS, _actor.Status.LV);
		} else
			_attachedItems[(int)UI_Utill.Slot.Weapon].SetEmpty();
		
		if (armor != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Armor].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.Armor].SetData(armor, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.Armor].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.Armor].SetPlusMark("Armor", _actor.Status.CLASS, _actor.Status.LV);
		} else
			_attachedItems[(int)UI_Utill.Slot.Armor].SetEmpty();
		
		if (earring != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.EarRing].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.EarRing].SetData(earring, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.EarRing].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.EarRing].SetPlusMark("Earring", _actor.Status.CLASS, _actor.Status.LV);
		}
		else
			_attachedItems[(int)UI_Utill.Slot.EarRing].SetEmpty();
			
		if (necklace != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Necklace].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.Necklace].SetData(necklace, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.Necklace].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.Necklace].SetPlusMark("Necklace", _actor.Status.CLASS, _actor.Status.LV);
		}
		else
			_attachedItems[(int)UI_Utill.Slot.Necklace].SetEmpty();
		

		if (bracelet != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.BreReace].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.BreReace].SetData(bracelet, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.BreReace].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.BreReace].SetPlusMark("Bracelet", _actor.Status.CLASS, _actor.Status.LV);
		}
		else
			_attachedItems[(int)UI_Utill.Slot.BreReace].SetEmpty();
		

		if (ring != null)
		{
			NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Ring].gameObject, true);
			_attachedItems[(int)UI_Utill.Slot.Ring].SetData(ring, null, curTabName);
		}
		else if (_actor != null)
		{
			_attachedItems[(int)UI_Utill.Slot.Ring].SetEmpty();
			_attachedItems[(int)UI_Utill.Slot.Ring].SetPlusMark("Ring", _actor.Status.CLASS, _actor.Status.LV);
		}
		else
			_attachedItems[(int)UI_Utill.Slot.Ring].SetEmpty();

		// For anyone but the player, including no actor, every slot's cannot-equip marker is
		// hidden after filling.
		if (_actor != PlayerHeros.Player)
		{
			for (int i = 0; i < _attachedItems.Length; ++i)
			{
				_attachedItems[i]._cantEquip.gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// With an actor, the rune texture, name, level with translated class, battle point and stars
	/// come from its Status. With only _monInfo, the class symbol, name and grade are used, the
	/// level reads "~" and the battle point label is blanked. With neither, the labels keep their
	/// old text.
	/// </summary>
	public void SetBasicData()
	{
		if (_actor != null)
		{
			UI_Utill.setTexture(_sprClass, "iconRune", UI_Utill.getAttrTextureName(_actor, "rune"));
			
			_labelName.text = _actor.Status.NAME;
			_labelClassLevel.text = " Lv." + _actor.Status.LV + " " + UI_Utill.translateClass(_actor.Status.CLASS);
			if (_labelScouter != null)
				_labelScouter.text = LocalizeManager.Format("{0} : {1}", "전투력", _actor.GetBattlePoint());
			
			if (_stars[0] != null)
			{
				for (int i = 0; i < _stars.Length; ++i)
				{
					if (i < _actor.Status.GRADE)
						_stars[i].gameObject.SetActive(true);
					else
						_stars[i].gameObject.SetActive(false);
				}
			}
		}
		else
		{
			if (_monInfo != null)
			{
				UI_Utill.setTexture(_sprClass, null, UI_Utill.getClassSymbolTexture(_monInfo.Class));
				
				_labelName.text = _monInfo.Name;
				_labelClassLevel.text = "~";
				if (_labelScouter != null)
					_labelScouter.text = string.Empty;

				if (_stars[0] != null)
				{
					for (int i = 0; i < _stars.Length; ++i)
					{
						if (i < _monInfo.Grade)
							_stars[i].gameObject.SetActive(true);
						else
							_stars[i].gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// An actor shows its live Status values, while a monster record without an actor shows 0 for
	/// every stat.
	/// </summary>
	public void SetStat()
	{
		if (_actor != null)
		{
			_attr[0].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "공격력", _actor.Status.ATK); // "ff520f"은 주황 색상을 의미
			_attr[1].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "방어력", _actor.Status.DEF); // "ff520f"은 주황 색상을 의미
			_attr[2].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "체력", _actor.Status.HP); // "ff520f"은 주황 색상을 의미
			_attr[3].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "회피", _actor.Status.EVADE.ToString()); // "ff520f"은 주황 색상을 의미
			_attr[4].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타", _actor.Status.CRI.ToString());
			_attr[5].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타 피해", _actor.Status.CRIDG.ToString());
		}
		else
		{
			if (_monInfo != null)
			{
				_attr[0].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "공격력", "0"); // "ff520f"은 주황 색상을 의미
				_attr[1].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "방어력", "0"); // "ff520f"은 주황 색상을 의미
				_attr[2].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "체력", "0"); // "ff520f"은 주황 색상을 의미
				_attr[3].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "회피", "0"); // "ff520f"은 주황 색상을 의미
				_attr[4].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타", "0");
				_attr[5].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타 피해", "0");
			}
		}
	}
	
	/// <summary>
	/// A null argument keeps the previous _actor and simply redraws it.
	/// </summary>
	public void UpdateData(AllyMonster actor)
	{
		if (actor != null)
			_actor = actor.Actor;
		
		SetData(_actor);
	}

	/// <summary>
	/// A SkillList is cleared and rebuilt from the actor; otherwise the actor's SkillItems go to
	/// the icon or slot array.
	/// </summary>
	public void SetData(CActor actor)
	{
		_actor = actor;
		
		SetBasicData();
		SetStat();
		SetEquipSlot();
		if (_skillList != null)
		{
			_skillList.RemoveAll();
			_skillList.SetData(actor);
		}
		else
		{
			if (_skillIcons[0] != null)
			{
				setSkillIcon(actor.SkillItems);
			}
			else if (_skillSlots[0] != null)
			{
				setSkillSlot(actor.SkillItems);
			}
		}
	}

	public void SetData(AllyMonster allyMon)
	{
		_allyMon = allyMon;
		SetData(allyMon.Actor);
	}

	/// <summary>
	/// Because _actor is not cleared, an actor set by an earlier call is still shown instead of
	/// monInfo. Skills from monInfo.SkillList reach only _skillIcons.
	/// </summary>
	public void SetData(MonsterAllyInfo monInfo)
	{
		_monInfo = monInfo;
		
		SetBasicData();
		SetStat();
		SetEquipSlot();
		if (_skillIcons[0] != null)
		{
			setSkillIcon(monInfo.SkillList);
		}
	}

	// 재료 예약 보기에서 사용.
	public void SetStat(JSONObject statData)
	{
		// Attack, defence, HP, crit damage and battle point are truncated to int; evade and crit
		// stay float.
		int grade = (int)statData["grade"].n;
		int atk = (int)statData["attack"].n;
		int def = (int)statData["defence"].n;
		int hp = (int)statData["hp"].n; // 랜덤으로 잡힌 체력
		float evade = statData["evade"].f; // 회피
		float cri = statData["cri"].f; // 치명타
		int criDmg = (int)statData["cri_dmg"].n; // 치명타 피해
		int battlePoint = (int)statData["battle_point"].n;
		// For an actor, the JSON value takes the place of the base Stat while the bonus Status
		// minus Stat is kept. For example, Status.ATK 150, Stat.ATK 100 and JSON attack 120 give
		// 150 - 100 + 120 = 170. Without an actor the raw JSON values are shown.
		if (_actor != null)
		{
			atk = _actor.Status.ATK - _actor.Stat.ATK + atk;
			def = _actor.Status.DEF - _actor.Stat.DEF + def;
			hp = _actor.Status.HP - _actor.Stat.HP + hp;
			evade = _actor.Status.EVADE - _actor.Stat.EVADE + evade;	// 이미 합쳐진 스탯이 들어있으므로 부풀려지지 않게 원래 스탯은 빼준다.
			cri = _actor.Status.CRI - _actor.Stat.CRI + cri;	// 이미 합쳐진 스탯이 들어있으므로 부풀려지지 않게 원래 스탯은 빼준다.
			criDmg = _actor.Status.CRIDG - _actor.Stat.CRIDG + criDmg;	// 이미 합쳐진 스탯이 들어있으므로 부풀려지지 않게 원래 스탯은 빼준다.
			battlePoint = _actor.GetBattlePoint() - _actor.Status.BattlePoint + battlePoint;	// 이미 장착해제된 스탯이 들어있으므로 부풀려지지 않게 원래 스탯은 빼준다.
		}
		_attr[0].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "공격력", atk.ToString()); // "ff520f"은 주황 색상을 의미
		_attr[1].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "방어력", def.ToString()); // "ff520f"은 주황 색상을 의미
		_attr[2].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "체력", hp.ToString()); // "ff520f"은 주황 색상을 의미
		_attr[3].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "회피", evade.ToString()); // "ff520f"은 주황 색상을 의미
		_attr[4].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타", cri.ToString());
		_attr[5].text = LocalizeManager.Format("[ff520f]{0}[-] {1}", "치명타 피해", criDmg.ToString());
	}
	
	public void setSkillSlot(List<SkillItem> skills)
	{
		// All four slots are emptied first, so skills from a previously shown actor do not remain.
		for (int i = 0; i < 4; ++i)
			_skillSlots[i]._icon.SetEmpty();

		int skillIdx = 0;
		// Only the first five skills are looked at, and only Active and Passive ones take a slot,
		// up to the four slots.
		for (int i = 0; i < 5 && skillIdx < 4; ++i)
		{
			// Stops early when the actor has fewer than five skills.
			if (i >= skills.Count)
				break;
			
			SkillItem si = skills[i];
			if (si.SkillType == "Active" || si.SkillType == "Passive")
			{
				CharSkillSlot icon = _skillSlots[skillIdx];
				icon.SetSkill(si, _actor);

				skillIdx++;
			}
		}
	}
	// 배치된 몬스터, 히어로가 보유한 스킬을 꾸며줌 - CActor
	public void setSkillIcon(List<SkillItem> skills)
	{
		for (int i = 0; i < 4; ++i)
		{
			SkillIcon icon = _skillIcons[i];
			icon.SetEmpty();
		}
		
		int skillIdx = 0;
		// Same selection as setSkillSlot. For example, types Active, other, Passive, Active,
		// Active, Passive fill icons with skills 0, 2, 3 and 4, and the sixth skill is never
		// examined.
		for (int i = 0; i < 5 && skillIdx < 4; ++i)
		{
			if (i >= skills.Count)
				break;
			
			SkillItem si = skills[i];
			if (si.SkillType == "Active" || si.SkillType == "Passive")
			{
				SkillIcon icon = _skillIcons[skillIdx];
				icon.SetSkillItem(si, _actor, gameObject);
				// A skill at level 0 or below is still shown, but dimmed.
				if (si.SkillLv <= 0)
				{
					icon.SetDimmed(true);
				}

				skillIdx++;
			}
		}
	}

	// 몬스터 예약 보기에서 사용
	public void setSkillIcon(List<SkillInfo> skills)
	{
		// The textures of all four icons are cleared, then each SkillInfo is shown at level 1 in
		// list order, with no type filter.
		for (int i = 0; i < 4; ++i)
		{
			SkillIcon icon = _skillIcons[i];
			UI_Utill.setTexture(icon._icon, null, string.Empty);
		}
		
		for (int i = 0; i < skills.Count; ++i)
		{
			SkillInfo si = skills[i];
			SkillIcon icon = _skillIcons[i];
			icon.SetSkillItem(si, 1, _actor, gameObject);
		}
	}
	
	public void onClickArmor()
	{
		// Nothing happens with no actor or for a hero who is not the player; other actors open the
		// item list for this slot name and their class.
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;

		PopItemInfoAndList.pop("Armor", _actor.Status.CLASS, _actor);
	}
	
	public void onClickWeapon()
	{
		// Same guard as onClickArmor; the remaining handlers differ only in the slot name they
		// pass.
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;

		PopItemInfoAndList.pop("Weapon", _actor.Status.CLASS, _actor);
	}
	
	public void onClickEarring()
	{
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;
		
		PopItemInfoAndList.pop("Earring", _actor.Status.CLASS, _actor);
	}
	
	public void onClickNecklace()
	{
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;
		
		PopItemInfoAndList.pop("Necklace", _actor.Status.CLASS, _actor);
	}

	public void onClickBracelet()
	{
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;
		
		PopItemInfoAndList.pop("Bracelet", _actor.Status.CLASS, _actor);
	}

	public void onClickRing()
	{
		if (_actor == null || (_actor is CHero && _actor != PlayerHeros.Player))
			return;
		
		PopItemInfoAndList.pop("Ring", _actor.Status.CLASS, _actor);
	}
}
