/*
 * Fills the monster tip panel from a MonsterAllyInfo and spawns the matching ally monster. The
 * monster is kept in the actor field, set active and moved to the Default layer.
 */
using UnityEngine;

public class TipMonInfo : MonoBehaviour {
    [SerializeField]
    public UILabel _labelName = null;
    [SerializeField]
    public UISprite _sprGrade = null;
    [SerializeField]
    public UILabel _labelType = null;
    [SerializeField]
    public UISprite _sprIcon = null;
    [SerializeField]
    public UILabel _labelDesc = null;
    
    CMonster actor = null;
    
    /// <summary>
    /// Width of one grade star in pixels; the grade sprite is sized to grade times this value, so
    /// grade 3 gives 102.
    /// </summary>
    int starwidth = 34;

    public void SetMonInfo(MonsterAllyInfo monInfo) {
        // A null info only logs an error and leaves the panel as it was.
        if(monInfo == null) {
            TELSAVAN.LogError("monInfo is null!!!");
            return;
        }
        _labelName.text = monInfo.Name;
        _sprGrade.width = monInfo.Grade * starwidth;
        _labelType.text = UI_Utill.translateClass(monInfo.Class);
        _sprIcon.spriteName = monInfo.Icon;
        _labelDesc.text = monInfo.Desc;

        actor = ActorManager.CreateAllyMonster(monInfo.Id, true);
        if(actor != null) {
            actor.SetActive(true);
            actor.ChangeLayerMask("Default");
        } else {
            TELSAVAN.Log("cant`t create monster!!! = " + monInfo.Id);
        }
    }
}
