/*
 * Fills a monster detail panel with a portrait, name, class, attribute, description, six stat
 * labels and up to four skill icons. The data comes from a live CActor, an AllyMonster wrapping
 * one, or a MonsterAllyInfo table entry. Each SetData overload stores its source in thisMon and
 * monInfo, then calls SetBasicData, SetStat and a setSkillSlot overload in that order. The first
 * two branch on whether thisMon is set, and prefer actor values when it is. SetStat(JSONObject) is
 * a separate entry point that relies on thisMon from an earlier SetData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BookMonInfo : MonoBehaviour
{
	/// <summary>
	/// Actor being shown; null when a table entry is shown, which sends SetBasicData and SetStat to
	/// their table branches.
	/// </summary>
	private CActor thisMon;

	private AllyMonster allyMon;

	/// <summary>
	/// Table entry for the shown monster; every SetData overload sets it, and the actor overload
	/// looks it up by Status.ID.
	/// </summary>
	private MonsterAllyInfo monInfo;

	public InvenCharacter _charFrame;
	
	public UILabel _labelName;
	public UILabel _labelType;
	public UILabel _labelAttr;
	public UISprite _sprAttr;
	public UILabel _labelStat1;
	public UILabel _labelStat2;
	public UILabel _labelStat3;
	public UILabel _labelStat4;
    public UILabel _labelStat5;
	public UILabel _labelStat6;
	public UILabel _labelDesc;

	/// <summary>
	/// Four icon slots; both setSkillSlot overloads write only indexes 0 to 3.
	/// </summary>
	public SkillIcon[] _skillIcons = new SkillIcon[4];

	/// <summary>
	/// With a null argument this redraws the previously stored actor, so thisMon must already be
	/// set, because SetData reads _actor.Status.
	/// </summary>
	public void UpdateData(AllyMonster _allyMon)
	{
		if (_allyMon != null)
		{
			this.thisMon = _allyMon.Actor;
		}
		this.SetData(this.thisMon);
	}

	public void SetData(CActor _actor)
	{
		this.thisMon = _actor;
		// Needed even for actors, because SetBasicData reads Attr and Desc from monInfo in its
		// actor branch.
		this.monInfo = MonsterAllyData.GetData(_actor.Status.ID);
		this.SetBasicData();
		this.SetStat();
		this.setSkillSlot(this.thisMon.SkillItems);
	}

	public void SetData(AllyMonster _allyMon)
	{
		this.allyMon = _allyMon;
		this.SetData(this.allyMon.Actor);
	}

	public void SetData(MonsterAllyInfo _monInfo)
	{
		this.monInfo = _monInfo;
		// Clearing the actor sends the basic and stat display to the table branches, and the skill
		// icons get a null actor.
		this.thisMon = null;
		this.SetBasicData();
		this.SetStat();
		this.setSkillSlot(this.monInfo.SkillList);
	}

	public void SetBasicData()
	{
		if (this.thisMon != null)
		{
			this._charFrame.SetActor(this.thisMon, base.gameObject, "icon");
			UI_Utill.setTexture(this._sprAttr, "iconRune", UI_Utill.getAttrTextureName(this.thisMon, "rune"), true);
			this._labelName.text = this.thisMon.Status.NAME;
			this._labelType.text = UI_Utill.translateClass(this.thisMon.Status.CLASS);
			// Attribute and description come from the actor's ally table entry.
			this._labelAttr.text = UI_Utill.translateAttr(this.monInfo.Attr);
			this._labelDesc.text = this.monInfo.Desc;
		}
		else if (this.monInfo != null)
		{
			this._charFrame.SetMonsterAllyInfo(this.monInfo, base.gameObject, "icon");
			UI_Utill.setTexture(this._sprAttr, "iconRune", UI_Utill.getAttrTextureName(this.monInfo.Attr, "rune"), true);
			this._labelName.text = this.monInfo.Name;
			this._labelType.text = UI_Utill.translateClass(this.monInfo.Class);
			this._labelAttr.text = UI_Utill.translateAttr(this.monInfo.Attr);
			this._labelDesc.text = this.monInfo.Desc;
		}
	}

	public void SetStat()
	{
		if (this.thisMon != null)
		{
			this._labelStat1.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", new object[]
			{
				this.thisMon.Status.ATK.ToString()
			});
			this._labelStat2.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", new object[]
			{
				this.thisMon.Status.DEF.ToString()
			});
			this._labelStat3.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", new object[]
			{
				this.thisMon.Status.HP.ToString()
			});
			this._labelStat4.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "회피", new object[]
			{
				this.thisMon.Status.EVADE.ToString()
			});
			this._labelStat5.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타", new object[]
			{
				this.thisMon.Status.CRI.ToString()
			});
			this._labelStat6.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타 피해", new object[]
			{
				this.thisMon.Status.CRIDG.ToString()
			});
		}
		else if (this.monInfo != null)
		{
			// Table stats come from ClassStatData keyed by the entry's Stat value, not from the
			// entry itself.
			StatInfo data = ClassStatData.GetData(this.monInfo.Stat);
			this._labelStat1.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", new object[]
			{
				data.Attack.ToString()
			});
			this._labelStat2.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", new object[]
			{
				data.Defence.ToString()
			});
			this._labelStat3.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", new object[]
			{
				data.Hp.ToString()
			});
			this._labelStat4.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "회피", new object[]
			{
				data.Evade.ToString()
			});
			this._labelStat5.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타", new object[]
			{
				data.Cri.ToString()
			});
			this._labelStat6.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타 피해", new object[]
			{
				data.CriDmg.ToString()
			});
		}
	}

	/// <summary>
	/// Shows stats parsed from a JSON object, using the same six labels and format as SetStat().
	/// </summary>
	public void SetStat(JSONObject statData)
	{
		int grade = (int)statData["grade"].n;
		int attack = (int)statData["attack"].n;
		int defence = (int)statData["defence"].n;
		int hp = (int)statData["hp"].n;
		float evade = statData["evade"].f;
		float cri = statData["cri"].f;
		int criDmg = (int)statData["cri_dmg"].n;
		int battlePoint = (int)statData["battle_point"].n;
		// For an actor, each value is current status minus base stat plus the JSON value, so
		// existing bonuses carry over onto the new base; e.g. Status.ATK 150, Stat.ATK 100 and
		// JSON attack 120 display 170.
		if (this.thisMon != null)
		{
			attack = this.thisMon.Status.ATK - this.thisMon.Stat.ATK + attack;
			defence = this.thisMon.Status.DEF - this.thisMon.Stat.DEF + defence;
			hp = this.thisMon.Status.HP - this.thisMon.Stat.HP + hp;
			// Evade and cri are floats, so their labels can show fractional values.
			evade = this.thisMon.Status.EVADE - this.thisMon.Stat.EVADE + evade;
			cri = this.thisMon.Status.CRI - this.thisMon.Stat.CRI + cri;
			criDmg = this.thisMon.Status.CRIDG - this.thisMon.Stat.CRIDG + criDmg;
			battlePoint = this.thisMon.GetBattlePoint() - this.thisMon.Status.BattlePoint + battlePoint;
		}
		this._labelStat1.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", new object[]
		{
			attack.ToString()
		});
		this._labelStat2.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", new object[]
		{
			defence.ToString()
		});
		this._labelStat3.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", new object[]
		{
			hp.ToString()
		});
		this._labelStat4.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "회피", new object[]
		{
			evade.ToString()
		});
		this._labelStat5.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타", new object[]
		{
			cri.ToString()
		});
		this._labelStat6.text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "치명타 피해", new object[]
		{
			criDmg.ToString()
		});
	}

	public void setSkillSlot(List<SkillItem> skills)
	{
		// All four slots are emptied first, so slots left unfilled below stay blank.
		for (int i = 0; i < 4; i++)
		{
			this._skillIcons[i].SetEmpty();
		}
		int slot = 0;
		// Scans at most the first five skills and stops once four slots are filled or the list
		// ends. Only Active or Passive skills take a slot, so slot can trail j; e.g. types
		// Passive, Other, Active fill slots 0 and 1.
		for (int j = 0; j < 5 && slot < 4; j++)
		{
			if (j >= skills.Count)
			{
				break;
			}
			SkillItem skillitem = skills[j];
			if (skillitem.SkillType == "Active" || skillitem.SkillType == "Passive")
			{
				SkillIcon skillIcon = this._skillIcons[slot];
				skillIcon.SetSkillItem(skillitem, this.thisMon, base.gameObject);
				// A skill level of zero or below is still shown, but dimmed.
				if (skillitem.SkillLv <= 0)
				{
					skillIcon.SetDimmed(true);
				}
				slot++;
			}
		}
	}

	/// <summary>
	/// Table overload: it clears each icon texture, then puts skill j into slot j with no type
	/// filter, so the list must hold at most four entries.
	/// </summary>
	public void setSkillSlot(List<SkillInfo> skills)
	{
		for (int i = 0; i < 4; i++)
		{
			SkillIcon skillIcon = this._skillIcons[i];
			UI_Utill.setTexture(skillIcon._icon, null, string.Empty, true);
		}
		for (int j = 0; j < skills.Count; j++)
		{
			SkillInfo skilldata = skills[j];
			SkillIcon skillIcon = this._skillIcons[j];
			// Table skills have no level of their own and are shown at level 1.
			skillIcon.SetSkillItem(skilldata, 1, this.thisMon, base.gameObject);
		}
	}
}
