/*
 * Fills an ally monster detail panel and slides it in or out. SetData stores the AllyMonster,
 * looks up its table entry by the actor's status ID, and fills level, name, class, six stats, the
 * skill slot and the grade and rune sprites. UpdateInfo fetches the same ally again by UID and
 * refills the panel. Show and onTweenEnd drive the three position tweens and the caller's callback
 * as ActorInfo does, without the WaitPrgs calls.
 */
using UnityEngine;

public class MyAllyMonInfo : MonoBehaviour
{
    public UISprite _sprGrade;
    public UISprite _sprAttribute;
    public UILabel _labelName;
    public UILabel _labelLevel;
    public UILabel _labelCost;
    public UILabel _labelRuneType;
    public BtnSkillSlot _btnSkillSlot;

    /// <summary>
    /// Filled by SetStat with the default ToString of each value, unlike ActorInfo's one-decimal
    /// percent format.
    /// </summary>
    public UILabel[] _attr = new UILabel[6];

    public TweenPosition[] _showTween = new TweenPosition[3];

    AllyMonster _allyMoninfo;

    [HideInInspector]
    public bool _isShow = true;

    System.Action _onTweenEnd;
    EventDelegate _tweenEnd;

    void Start()
    {
    }

    void Update()
    {
    }

    void OnDestroy()
    {
    }

    public void UpdateInfo()
    {
        // Needs an earlier SetData, since the UID comes from the stored ally. _allyMoninfo is
        // overwritten before SetData, which returns early on null.
        _allyMoninfo = PlayerAllyMonList.GetMon(_allyMoninfo.UID, false);
        SetData(_allyMoninfo);
    }

    public void SetStat(CActor actor)
    {
        _attr[0].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "공격력", actor.Status.ATK.ToString());
        _attr[1].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "방어력", actor.Status.DEF.ToString());
        _attr[2].text = LocalizeManager.Format("[ff9900]{0}[-] {1}", "체력", actor.Status.HP.ToString());
        _attr[3].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "회피", actor.Status.EVADE.ToString());
        _attr[4].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타", actor.Status.CRI.ToString());
        _attr[5].text = LocalizeManager.Format("[ff9900]{0}[-] \n{1}", "치명타 피해", actor.Status.CRIDG.ToString());
    }

    public void SetData(AllyMonster allyMon)
    {
        // A null ally leaves the panel as it was.
        if (allyMon == null) return;
        _allyMoninfo = allyMon;

        CActor actor = _allyMoninfo.Actor;
        MonsterAllyInfo info = MonsterAllyData.GetData(actor.Status.ID);

        // Level 10 with a MaxLV of 30 reads Lv.10(MaxLv.30).
        _labelLevel.text = "Lv." + _allyMoninfo.LV + "(MaxLv." + actor.Status.MaxLV + ")";
        _labelCost.text = string.Empty;
        _labelName.text = info.Name;
        // The ally's level is written onto the actor status before SetStat reads it.
        actor.Status.LV = _allyMoninfo.LV;
        _labelRuneType.text = UI_Utill.translateClass(actor.Status.CLASS);
        SetStat(actor);

        _btnSkillSlot.SetActorSkill(actor, 1, LocalizeManager.Translate("스킬"));
        string attrTextureName = UI_Utill.getAttrTextureName(actor, "rune");

        // Grade 3 gives the sprite name star03; the atlas argument is null.
        UI_Utill.setTexture(_sprGrade, null, "star0" + _allyMoninfo.Grade, true);
        UI_Utill.setTexture(_sprAttribute, "iconRune", attrTextureName, true);
    }

    public void Show(bool isShow, System.Action OnTweenEnd, bool isSkip = false)
    {
        _isShow = isShow;
        if (!isSkip)
        {
            for (int i = 0; i < _showTween.Length; ++i)
            {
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

            // The callback is hooked on the last tween only; onTweenEnd calls it and removes the
            // delegate.
            _onTweenEnd = OnTweenEnd;
            _tweenEnd = new EventDelegate(onTweenEnd);
            _showTween[_showTween.Length - 1].AddOnFinished(_tweenEnd);
        }
        else
        {
            for (int i = 0; i < _showTween.Length; ++i)
            {
                if (isShow)
                {
                    // Skipping snaps each tween to its end pose and disables it; no callback is
                    // stored or called.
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
        if (_onTweenEnd != null)
        {
            _onTweenEnd();
        }

        // Removed after the callback runs, so a later Show doesn't find an old delegate still
        // attached.
        _showTween[_showTween.Length - 1].RemoveOnFinished(_tweenEnd);
        _tweenEnd = null;
        _onTweenEnd = null;
    }
}
