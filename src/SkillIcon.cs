/*
 * Shows one skill icon and keeps the skill data behind it so that presses can open details. The
 * Set methods record the owner, level, event receiver and one of several skill references, then
 * draw the icon. OnLongClick shows the instant skill popup for the first reference that is set.
 * On_Click opens the skill list when the receiver is a CharInfo or ActorInfo.
 */
using UnityEngine;

public class SkillIcon : MonoBehaviour {
    // UI
    [SerializeField]
    public UISprite _icon = null;
    [SerializeField]
    public UISprite _bg = null;
    [SerializeField]
    public UILabel _lblBottom = null;
    [SerializeField]
    public UISprite _sprDimmed = null;
    [SerializeField]
    public UILabel _lblTitelLevel = null;
    [SerializeField]
    public UILabel _lblDesc = null;
   
    // button work
    [HideInInspector]
    public GameObject _evtReciever = null;

    // for PopSkillList
    [HideInInspector]
    public SkillItem _skill = null;
    /// <summary>
    /// Passed to InstantSkillInfo on long-press together with the stored skill.
    /// </summary>
    [HideInInspector]
    public CActor _owner = null;
    
    // else
    private LeaderSkillInfo _leaderInfo = null;
    private PassiveSkillInfo _passInfo = null;
    private ActiveSkillInfo _actInfo = null;
    /// <summary>
    /// Level passed to the instant info popup; it stays at 1 until a Set method stores another.
    /// </summary>
    private int _lv = 1;

	public void On_Click() {
        TELSAVAN.Log("SkillIcon OnClick");
        // evtReciever has to be CharInfo or ActorInfo
        if(_evtReciever == null)
            return;

        // A CharInfo receiver lists the skills of the actor in the party manager's 3D frame, so
        // that manager must be open under the UI root. An ActorInfo receiver lists the player's
        // skills.
        if(_evtReciever != null && _evtReciever.GetComponent<CharInfo>() != null)
        {
            var popParty = UI_Utill.GetComponentFromRoot<PopPartyManager>(false);
                
            var go = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopSkillList", true);
            var popSkillList = go.GetComponent<PopSkillList>();
            popSkillList.SetData(popParty._charFrame3D._actor);
        }
        else if(_evtReciever != null && _evtReciever.GetComponent<ActorInfo>() != null)
        {
            var og_go = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopSkillList", true);
            var og_popSkillList = og_go.GetComponent<PopSkillList>();
            og_popSkillList.SetData(PlayerHeros.Player);
        }
    }

    public void OnLongClick()
    {
        TELSAVAN.Log("SkillIcon OnLongClick");
		// The checks run in this order, so a stored SkillItem wins over the passive, active and
		// leader references.
		if (_skill != null)
		{
			InstantSkillInfo.pop(_skill, _owner, this);
		}
		else if (_passInfo != null)
		{
			InstantSkillInfo.pop(_passInfo, _lv, _owner, this);
		}
		else if (_actInfo != null)
		{
			InstantSkillInfo.pop(_actInfo, _lv, _owner, this);
		}
        else if(_leaderInfo != null) {
			InstantSkillInfo.pop(_leaderInfo, _lv, _owner, this);
        }
    }

    public void OnUnClick()
    {
        TELSAVAN.Log("SkillIcon OnUnClick");

        InstantSkillInfo.hide();
    }
    
    public void SetBottomString(string str) {

        if (_lblBottom == null)
            return;

        // An empty string hides the bottom label instead of showing blank text.
        if (str.Length == 0)
        {
            _lblBottom.gameObject.SetActive(false);
            return;
        }
        else
            _lblBottom.gameObject.SetActive(true);

        _lblBottom.text = str;
        
    }

    public void SetDimmed(bool isDimmed)
    {
        if (_sprDimmed != null)
        {

            if (isDimmed)
                _sprDimmed.gameObject.SetActive(true);
            else
                _sprDimmed.gameObject.SetActive(false);
        }
    }

    // 개인 스킬 정보 세팅
    public void SetSkillItem(SkillItem skill, CActor owner, GameObject evtReciever = null) {
        _owner = owner;
        _skill = skill;
        // The level comes from the SkillItem, and the event receiver is stored only through
        // SetActive or SetPassive. A type other than Active or Passive leaves the icon and the
        // receiver unchanged.
        _lv = _skill.SkillLv;

        if(skill.SkillType == "Active" && skill.ActiveInfo != null)
        {
            this.SetActive(skill.ActiveInfo, _lv, owner, evtReciever);
        }

        if(skill.SkillType == "Passive" && skill.PassiveInfo != null)
        {
            this.SetPassive(skill.PassiveInfo, _lv, owner, evtReciever);
        }
    }

    // 일반 스킬 정보 세팅
    public void SetSkillItem(SkillInfo skill, int lv, CActor owner, GameObject evtReciever = null) {
        _owner = owner;
        _lv = lv;
        // Any type other than Active is looked up as passive. An ID missing from the table leaves
        // the icon unchanged, and _skill is not cleared here.
        if(skill.SkillType == "Active") {
            var d = ActiveSkillData.GetData(skill.Id);
            if(d != null)
                this.SetActive(d, _lv, owner, evtReciever);
        } else {
            var d = PassiveSkillData.GetData(skill.Id);
            if(d != null)
                this.SetPassive(d, _lv, owner, evtReciever);
        }
    }
    
    public void SetEmpty() {
        SetDimmed(false);
        UI_Utill.setTexture(_icon, "iconSkill", "icon_skill_none");
    }

    public void SetSkillByID(string skillID, int lv, CActor owner, string skillType, GameObject evtReciever = null) {
        // The receiver is stored before the null check, so an empty slot still keeps it.
        _evtReciever = evtReciever;

		if (skillID == null) {
            SetEmpty();
            return;
        }

        _lv = lv;

        // Armor maps to passive data and Weapon maps to active data; any other type stores nothing
        // and leaves the icon unchanged.
        if(skillType == "Leader") {
            _leaderInfo = LeaderSkillData.GetData(skillID);
            this.SetLeaderSkill(_leaderInfo, _lv, owner, evtReciever);
        }
        else if(skillType == "Armor" || skillType == "Passive") {
            _passInfo = PassiveSkillData.GetData(skillID);
            this.SetPassive(_passInfo, _lv, owner, evtReciever);
        }
        else if(skillType == "Weapon" || skillType == "Active") {
            _actInfo = ActiveSkillData.GetData(skillID);
            this.SetActive(_actInfo, _lv, owner, evtReciever);
        }
    }

    public void SetActive(ActiveSkillInfo info, int lv, CActor owner, GameObject evtReciever = null) {
        _owner = owner;
        _evtReciever = evtReciever;
        // Only the passive reference is cleared, so a leader reference set earlier is kept.
        _passInfo = null;

        _actInfo = info;
        _lv = lv;
        UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);
    }

    public void SetPassive(PassiveSkillInfo info, int lv, CActor owner, GameObject evtReciever = null) {
        _owner = owner;
        _evtReciever = evtReciever;
        // Only the active reference is cleared here.
        _actInfo = null;

        _passInfo = info;
        _lv = lv;
        UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);
    }

    public void SetLeaderSkill(LeaderSkillInfo info, int lv, CActor owner, GameObject evtReciever = null) {
        _owner = owner;
        _evtReciever = evtReciever;

        // Only the active reference is cleared; OnLongClick checks passive before leader.
        _actInfo = null;
        _leaderInfo = info;
        _lv = lv;
        UI_Utill.setTexture(_icon, "iconSkill", info.Skill_Icon);
    }
}
