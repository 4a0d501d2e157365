/*
 * Fills a hero detail panel and slides it in or out. SetData stores the hero in _actor, then fills
 * the name, class icon and level, the six stat labels, the six equipment slots and up to four
 * skill icons, so the other fill methods read the _actor that SetData left. Show starts the three
 * position tweens forward or in reverse, or snaps them into place when asked to skip. On the
 * animated path, onTweenEnd runs when the last tween finishes, calls the caller's callback and
 * unhooks itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActorInfo : MonoBehaviour
{
    public UISprite _sprClass;
    public UILabel _labelName;
    public UILabel _labelClassLevel;
    public UILabel _labelGuild;
    public UIGrid _skillGrid;

    /// <summary>
    /// Filled by SetStat in the order ATK, DEF, HP, EVADE, CRI and critical damage.
    /// </summary>
    public UILabel[] _attr = new UILabel[6];

    /// <summary>
    /// Each slot widget is reached by casting a UI_Utill.Slot value to an index, so the Inspector
    /// order has to follow that enum.
    /// </summary>
    public InvenItemInfo[] _attachedItems = new InvenItemInfo[6];
    /// <summary>
    /// Show drives all three together; only the last one carries the finish delegate.
    /// </summary>
    public TweenPosition[] _showTween = new TweenPosition[3];
	/// <summary>
	/// setSkillSlot empties all four, then fills them from the front.
	/// </summary>
	public SkillIcon[] _skillIcons = new SkillIcon[4];
    CHero _actor;

    [HideInInspector]
    public bool _isShow = true;

    /// <summary>
    /// The caller's callback and the NGUI delegate that wraps onTweenEnd are both kept, so
    /// onTweenEnd can remove exactly the delegate it added.
    /// </summary>
    System.Action _onTweenEnd;
    EventDelegate _tweenEnd;

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetEquipSlot()
    {
        // _actor is read without a null check, so SetData must have set it before this runs.
        InvenItem invenArmor = _actor.GetEquipedItem(EquipSlot.Armor);
        InvenItem invenWeapon = _actor.GetEquipedItem(EquipSlot.Weapon);
        InvenItem invenEarRing = _actor.GetEquipedItem(EquipSlot.Earring);
        InvenItem invenNecklace = _actor.GetEquipedItem(EquipSlot.Necklace);
        InvenItem invenBreReace = _actor.GetEquipedItem(EquipSlot.Bracelet);
        InvenItem invenRing = _actor.GetEquipedItem(EquipSlot.Ring);

        // Each slot widget receives this tag: myInfo for the current player and friend for any
        // other hero.
        string where = string.Empty;
        if (_actor == PlayerHeros.Player)
        {
            where = "myInfo";
        }
        else
        {
            where = "friend";
        }

        // A slot is shown with its item when one is equipped and hidden otherwise, so a slot
        // emptied since the last call disappears.
        if (invenWeapon != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Weapon].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.Weapon].SetData(invenWeapon, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Weapon].gameObject, false);
        }

        if (invenArmor != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Armor].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.Armor].SetData(invenArmor, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Armor].gameObject, false);
        }

        if (invenEarRing != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.EarRing].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.EarRing].SetData(invenEarRing, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.EarRing].gameObject, false);
        }

        if (invenNecklace != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Necklace].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.Necklace].SetData(invenNecklace, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Necklace].gameObject, false);
        }

        if (invenBreReace != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.BreReace].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.BreReace].SetData(invenBreReace, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.BreReace].gameObject, false);
        }

        if (invenRing != null)
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Ring].gameObject, true);
            _attachedItems[(int)UI_Utill.Slot.Ring].SetData(invenRing, null, where);
        }
        else
        {
            NGUITools.SetActive(_attachedItems[(int)UI_Utill.Slot.Ring].gameObject, false);
        }

        // For any hero other than the player, every slot's cantEquip marker is turned off.
        if (_actor != PlayerHeros.Player)
        {
            for (int i = 0; i < _attachedItems.Length; ++i)
            {
                _attachedItems[i]._cantEquip.gameObject.SetActive(false);
            }
        }
    }

    public void SetBasicData()
    {
        if (_actor == null)
        {
            return;
        }

        // The class icon is the rune attribute texture from the iconRune atlas, and the guild
        // label is always cleared.
        UI_Utill.setTexture(_sprClass, "iconRune", UI_Utill.getAttrTextureName(_actor, "rune"), true);
        _labelName.text = _actor.Status.NAME;
        // At level 12 this reads " Lv.12 " followed by the translated class name.
        _labelClassLevel.text = " Lv." + _actor.Status.LV.ToString() + " " + UI_Utill.translateClass(_actor.Status.CLASS);
        _labelGuild.text = string.Empty;
    }

    public void setSkillSlot(List<SkillItem> skills)
    {
		// Emptying all four first keeps icons from an earlier hero from lingering when the new
		// list is shorter.
		for (int i = 0; i < 4; ++i) _skillIcons[i].SetEmpty();

        int index = 0;
        // Only the first five entries are checked, and filling stops after four icons. For types
        // Active, Leader, Passive, Active, Active, Passive, entries 0, 2, 3 and 4 fill icons 0 to
        // 3, and entry 5 is never read.
        for (int i = 0; i < 5 && index < 4; ++i)
        {
            if (i >= skills.Count)
                break;
            SkillItem skill = skills[i];
            if (skill.SkillType != "Active" && skill.SkillType != "Passive")
                continue;

			SkillIcon icon = _skillIcons[index];
            icon.SetSkillItem(skill, _actor, gameObject);
            // Skills at level 0 or below are still shown, but dimmed.
            if (skill.SkillLv <= 0)
                icon.SetDimmed(true);
            index++;
        }
    }

    public void SetStat(CActor actor)
    {
        CHero hero = actor as CHero;

        // The first three stats print as they are. The last three go on a second line with one
        // decimal place and a percent sign.
        _attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", actor.Status.ATK);
        _attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", actor.Status.DEF);
        _attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", actor.Status.HP);
        _attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}%", "회피율", actor.Status.EVADE.ToString("N1"));
        _attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}%", "치명타", actor.Status.CRI.ToString("N1"));
        // Shown as 150 plus CRIDG, so a CRIDG of 25 reads 175.0%.
        _attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}%", "치명타 피해", (150f + actor.Status.CRIDG).ToString("N1"));
    }

    public void SetData(CHero actor)
    {
        // Set first because the four fill calls below read _actor.
        _actor = actor;

        SetBasicData();
        SetStat(actor);
        SetEquipSlot();
        setSkillSlot(actor.SkillItems);
    }

    public void Show(bool isShow, System.Action OnTweenEnd, bool isSkip = false)
    {
        _isShow = isShow;
        if (!isSkip)
        {
            // Hiding calls WaitPrgs.show(false, false) before the tweens start. Showing calls
            // WaitPrgs.hide later, in onTweenEnd.
            if (!isShow)
            {
                WaitPrgs.show(false, false);
            }
            for (int i = 0; i < _showTween.Length; ++i)
            {
                // Re-enabled here because the skip path leaves every tween disabled.
                _showTween[i].enabled = true;
                if (isShow)
                {
                    _showTween[i].PlayForward();
                }
                else
                {
                    _showTween[i].PlayReverse();
                }
            }

            // The delegate goes on the last tween only, and onTweenEnd removes it after running
            // the callback.
            _onTweenEnd = OnTweenEnd;
            _tweenEnd = new EventDelegate(onTweenEnd);
            _showTween[_showTween.Length - 1].AddOnFinished(_tweenEnd);
        }
        else
        {
            // Skipping snaps each tween with no animation. Reverse, reset and forward leave it
            // sampled at its end pose in the requested direction, and disabling it stops further
            // updates. The callback is neither stored nor called.
            for (int i = 0; i < _showTween.Length; ++i)
            {
                if (isShow)
                {
                    _showTween[i].PlayReverse();
                    _showTween[i].ResetToBeginning();
                    _showTween[i].PlayForward();
                }
                else
                {
                    _showTween[i].PlayForward();
                    _showTween[i].ResetToBeginning();
                    _showTween[i].PlayReverse();
                }
                _showTween[i].enabled = false;
            }
        }
    }

    public void onTweenEnd()
    {
        if (_isShow)
        {
            WaitPrgs.hide();
        }
        if (_onTweenEnd != null)
        {
            _onTweenEnd();
        }

        // Removing the delegate after the callback leaves no stale delegate on the tween for a
        // later Show.
        _showTween[_showTween.Length - 1].RemoveOnFinished(_tweenEnd);
        _tweenEnd = null;
        _onTweenEnd = null;
    }

}
