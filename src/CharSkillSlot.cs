/*
 * Drives one skill row: icon, name, level label, selection highlight and plus button. SetSkill
 * keeps the skill and actor so UpdateData can redraw with them. It also dims the icon at level 0,
 * grays the plus button when RedDotMgr reports no upgrade, and removes this object's red dot.
 * On_Click and OnClickPlus both open the skill list popup for the actor in the party manager's 3D
 * frame.
 */
using UnityEngine;

public class CharSkillSlot : MonoBehaviour
{
	public SkillIcon _icon;
	public UILabel _title;
	public UILabel _lblLimitLv;
	public UISprite _sprSelect;
	public UIButton _btnPlus;

	public void setSelected(bool isSelected)
	{
		if (_sprSelect == null)
			return;
		if (isSelected)
			_sprSelect.gameObject.SetActive(true);
		else
			_sprSelect.gameObject.SetActive(false);
	}

	[HideInInspector]
	public SkillItem _itm;
	[HideInInspector]
	public CActor _curActor;

	void Start ()
	{
	
	}

	/// <summary>
	/// _itm and _curActor keep their last values, so a later UpdateData redraws the previous skill.
	/// </summary>
	public void SetEmpty()
	{
		_icon.SetEmpty();
		_title.text = string.Empty;
		_lblLimitLv.text = string.Empty;
	}

	public void SetSkill(SkillItem itm, CActor curActor)
	{
		if (_sprSelect != null)
			_sprSelect.gameObject.SetActive(false);

		_curActor = curActor;
		_itm = itm;
		_title.text = itm.Name;
		_lblLimitLv.gameObject.SetActive(true);
		_lblLimitLv.text = " Lv : " + itm.SkillLv;
		bool isUpgradible = RedDotMgr.isSkillUpgradible(_curActor, _itm);
		
		_icon.SetSkillItem(itm, curActor, null);

		if (itm.SkillLv == 0)
		{
			_icon.SetDimmed(true);
		}
		else
		{
			_icon.SetDimmed(false);
		}

		UISprite spr = _btnPlus.GetComponent<UISprite>();
		if (!isUpgradible)
		{
			spr.GrayScale(true);
		}
		else
		{
			spr.GrayScale(false);
		}

		UIButtonLongClick longClick = _icon.GetComponent<UIButtonLongClick>();
		longClick.LongClickDelaySec = 0.01f;

        MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
    }
	public void UpdateData()
	{
		SetSkill(_itm, _curActor);
	}
	
	public void On_Click()
	{
		// Requires a PopPartyManager in the scene whose 3D frame holds an actor.
		PopPartyManager frame = UI_Utill.GetComponentFromRoot<PopPartyManager>(false);
        GameObject prefab = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopSkillList", true);
        PopSkillList popInfo = prefab.GetComponent<PopSkillList>();
        popInfo.SetData(frame._charFrame3D._actor);
    }

	public void OnIconClick()
	{
	}

	public void OnClickPlus()
	{
		PopPartyManager frame = UI_Utill.GetComponentFromRoot<PopPartyManager>(false);
		GameObject prefab = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopSkillList", true);
		PopSkillList popInfo = prefab.GetComponent<PopSkillList>();
		popInfo.SetData(frame._charFrame3D._actor);
	}
}
