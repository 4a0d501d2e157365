/*
 * Shows one shared skill tooltip built around a BtnSkillSlot. Every pop overload first calls
 * popUI, which creates the prefab on first use and activates it; when given a UI element, popUI
 * also places the tooltip by the mouse and fades it in. pop then fills it through the SetData
 * overload for the skill kind. Each SetData makes the background 197 or 150 high depending on
 * whether the slot's second description label is shown. OnDestroy clears the shared reference, so
 * the next pop builds a new tooltip.
 */
using UnityEngine;

public class InstantSkillInfo : MonoBehaviour {
	
	public BtnSkillSlot _btnSkill;
	public UISprite _sprBg;

	private static InstantSkillInfo _inst = null;

    public static InstantSkillInfo pop(LeaderSkillInfo skill, int lv, CActor _owner, UnityEngine.MonoBehaviour itmUI)
    {
        popUI(itmUI);
        _inst.SetData(skill, lv, _owner);

        return _inst;
    }

    public static InstantSkillInfo pop(ActiveSkillInfo skill, int lv, CActor _owner, UnityEngine.MonoBehaviour itmUI)
    {
        popUI(itmUI);
        _inst.SetData(skill, lv, _owner);

        return _inst;
    }

    public static InstantSkillInfo pop(PassiveSkillInfo skill, int lv, CActor _owner, UnityEngine.MonoBehaviour itmUI)
    {
        popUI(itmUI);
        _inst.SetData(skill, lv, _owner);

        return _inst;
    }


    public static InstantSkillInfo pop(SkillItem skill, CActor _owner, UnityEngine.MonoBehaviour itmUI)
    {
        popUI(itmUI);

        // Chosen by the SkillType string; any value other than "Passive" or "Active" shows the
        // popup with whatever content it held before.
        if (skill.SkillType == "Passive")
        {
            _inst.SetData(skill.PassiveInfo, skill.SkillLv, _owner);
        }
        else if (skill.SkillType == "Active")
        {
            _inst.SetData(skill.ActiveInfo, skill.SkillLv, _owner);
        }
        return _inst;
    }

    public static InstantSkillInfo popUI(UnityEngine.MonoBehaviour itmUI)
    {
        if (_inst == null)
        {
            GameObject inst = NGUIScene.AddChild("Prefabs/UI/etc/InstantSkillInfo", false);
            _inst = inst.GetComponent<InstantSkillInfo>();
        }

        _inst.gameObject.SetActive(true);
        // Without a UI element, the popup is shown at its last position and without a fade.
        if (itmUI != null)
        {
            Vector3 _pos = Vector3.zero;
            _pos = UI_Utill.GetMouseScreenPos();
            Vector3 localPos = _inst.transform.localPosition;

            // Same placement rule as the money popup: 190 units plus 65 per unit of the element's
            // scale, on the side toward the screen centre.
            if (_pos.x > 0.0f)
            {
                localPos.x = _pos.x - 190.0f - 65.0f * itmUI.transform.localScale.x;
            }
            else
            {
                localPos.x = _pos.x + 190.0f + 65.0f * itmUI.transform.localScale.x;
            }

            float _screenPos = 360.0f;
            // Half of the background height; for a 197 high background this gives 98, because the
            // widget height divides as an integer.
            float _height = _inst._sprBg.height / 2;
            float _targetPosTop = _pos.y + _height;
            float _targetPosBottom = _pos.y - _height;

            _pos.y += _height;
            localPos.y = _pos.y;

            if (_targetPosTop > _screenPos)
            {
                localPos.y = _screenPos;
            }
            if (_targetPosBottom < -_screenPos)
            {
                localPos.y = -_screenPos + _height * 2.0f;
            }
            _inst.transform.localPosition = localPos;

            UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0.0f, 1.0f, null);
        }

        return _inst;
    }

    public static void hide()
	{
		if(_inst != null) {
			_inst.gameObject.SetActive(false);
		}
	}
	
	public void init()
	{
	}
	
	void OnDestroy()
	{
		// Clears the shared reference when the popup is destroyed, so the next pop creates it
		// again.
		_inst = null;
	}

    public void SetData(SkillItem skill, CActor owner)
    {
        // Active info is used when both are set; when neither is set, the popup keeps its old
        // content.
        if (skill.ActiveInfo != null)
        {
            SetData(skill.ActiveInfo, skill.SkillLv, owner);
        }
        else if (skill.PassiveInfo != null)
        {
            SetData(skill.PassiveInfo, skill.SkillLv, owner);
        }
    }

    public void SetData(LeaderSkillInfo skill, int lv, CActor owner)
    {
        _btnSkill.SetLeader(skill, lv, owner, string.Empty);
        if (_sprBg != null)
        {
            if (_btnSkill._desc2Label != null && _btnSkill._desc2Label.gameObject.activeSelf)
            {
                _sprBg.height = 197;
            }
            else
            {
                _sprBg.height = 150;
            }
        }
    }

    public void SetData(ActiveSkillInfo skill, int lv, CActor owner)
    {
        _btnSkill.SetActive(skill, lv, owner, string.Empty);
        if (_sprBg != null)
        {
            if (_btnSkill._desc2Label != null && _btnSkill._desc2Label.gameObject.activeSelf)
            {
                _sprBg.height = 197;
            }
            else
            {
                _sprBg.height = 150;
            }
        }
    }


    public void SetData(PassiveSkillInfo skill, int lv, CActor owner)
    {
        _btnSkill.SetPassive(skill, lv, owner, string.Empty);
        if (_sprBg != null)
        {
            if (_btnSkill._desc2Label != null && _btnSkill._desc2Label.gameObject.activeSelf)
            {
                _sprBg.height = 197;
            }
            else
            {
                _sprBg.height = 150;
            }
        }
    }

}
