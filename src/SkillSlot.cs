/*
 * Shows one skill in the skill list and raises its level on request. SetSkill draws the level and
 * either the unlock level or the upgrade price, and enables the plus button from
 * RedDotMgr.isSkillUpgradible. OnClickPlus sends an open request at level 0 and a level-up request
 * otherwise. onRecv applies a successful reply to the skill, gold, skill points and the screens
 * that depend on them. NotUse freezes the slot so later refreshes and clicks do nothing.
 */
using UnityEngine;

public class SkillSlot : MonoBehaviour
{
    public SkillIcon _icon;
    public UILabel _title;
    public UILabel _price;
    public UILabel _lblLimitLv;
    public UISprite _sprSelect;
    public UISprite _sprDis;
    public UIButton _btnPlus;

    [HideInInspector]
    public SkillItem _itm;

    [HideInInspector]
    public CActor _curActor;
    

    bool notUse = false;

    // Use this for initialization
    void Start()
    {


    }

    public void setSelected( bool isSelected )
    {
        if ( _sprSelect == null )
            return;
        if ( isSelected )
        {
            _sprSelect.gameObject.SetActive(true);
        }
        else
        {
            _sprSelect.gameObject.SetActive(false);
        }
            
    }

    /// <summary>
    /// Once notUse is set, UpdateData and OnClickPlus return early, so SetSkill never runs again to
    /// re-enable the button.
    /// </summary>
    public void NotUse()
    {
        notUse = true;
        UI_Utill.ButtonEnable(_btnPlus, false);
        _icon._icon.GrayScale(true);
    }

    public void SetSkill(SkillItem itm, CActor curActor)
    {
        if (_sprSelect != null)
        {
            _sprSelect.gameObject.SetActive(false);
        }

        _curActor = curActor;
        _itm = itm;

        if (_title != null)
        {
            _title.text = "Lv. " + itm.SkillLv;
        }
        _icon.SetSkillItem(itm, curActor);


        // Level 0 means the skill is not yet learned: the slot shows the opening level, hides the
        // price and dims the icon.
        if (itm.SkillLv == 0)
        { 
            _lblLimitLv.gameObject.SetActive(true);
            _lblLimitLv.text = LocalizeManager.Translate("{0}Lv 습득", _itm.OpenLv);
            _price.gameObject.SetActive(false);

            if (_sprDis != null)
            {
                _sprDis.gameObject.SetActive(true);
            }
            _icon.SetDimmed(true);
        }
        else
        {
            _lblLimitLv.gameObject.SetActive(false);
            _price.gameObject.SetActive(true);

            _price.text = RedDotMgr.SkillUpPrice(_itm).ToString();

            if (_sprDis != null)
            {
                _sprDis.gameObject.SetActive(false);
            }
            _icon.SetDimmed(false);

        }

        bool un = RedDotMgr.isSkillUpgradible(_curActor, _itm);

		if ( !un )
        {
            UI_Utill.ButtonEnable(_btnPlus, false);
        }
        else
        {
            UI_Utill.ButtonEnable(_btnPlus, true);
        }

        // The icon must carry a UIButtonLongClick component; otherwise GetComponent returns null
        // and this line throws.
        UIButtonLongClick ubLc = _icon.GetComponent<UIButtonLongClick>();
        ubLc.LongClickDelaySec = 0.01f;

        MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);
    }
    public void UpdateData()
    {
        if (notUse)
            return;

        SetSkill(_itm, _curActor);
    }

    public void On_Click()
    {
    }

    public void OnIconClick()
    {
    }
    public void OnClickPlus()
    {
        if (notUse)
            return;

        // The same upgradability check that SetSkill uses for the button is repeated at click
        // time.
        if (!RedDotMgr.isSkillUpgradible(_curActor, _itm))
            return;

        if (_itm.SkillLv == 0)
        {
            ClientNet.webServer.REQ_SkillOpen(_curActor, _icon._skill.Id, onRecv);
        }
        else
        {
            ClientNet.webServer.REQ_SkillUp(_curActor, _icon._skill.Id, onRecv);
        }
    }

    private void onRecv(int rcode, JSONObject data)
    {
        // A failed reply changes nothing.
        if (rcode != 0)
            return;

        // Gold is charged only for a level-up, at the old level's price. At level 3, the level-3
        // SkillUpPrice is deducted before the level becomes 4. Opening a skill from level 0 costs
        // no gold here.
        if (_itm.SkillLv != 0)
        {
            PlayerHeros.Gold -= RedDotMgr.SkillUpPrice(_itm);
        }

        _itm.UpdateSkillLv(_itm.SkillLv + 1);

        // Reaching level 1 means the skill was just opened, so the acquisition popup is shown.
        if (_itm.SkillLv == 1)
        {
            PopSkillInfo.pop(_itm, _curActor, LocalizeManager.Translate("스킬 획득"));
        }
        
        // Skill point fields are copied from the reply when present, and OnUseSkillPoint lets
        // SkillList refresh its label and buy button.
        if (data != null)
        {
            if (data.HasField("skill_point"))
            {
                PlayerHeros.SkillPoint = (int)data["skill_point"].n;
            }
            if (data.HasField("skill_point_prog_time"))
            {
                PlayerHeros.SkillPointProgTime = (int)data["skill_point_prog_time"].n;
            }

            EventManager.dispatchEvent("OnUseSkillPoint", null);

        }

        var partyUi = UI_Utill.GetComponentFromRoot<PopPartyManager>(false);
        if (partyUi != null)
        {
            partyUi._myHeroInfo.UpdateData(null);
        }
        // Red dots are refreshed for the skill list, lobby and party screens, each looked up from
        // the UI root.
        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopSkillList>(false));
        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopPartyManager>(false)); 




    }

}
