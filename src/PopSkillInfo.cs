/*
 * Shows the details of one skill for an actor and reuses an open instance if there is one. pop
 * creates or finds the popup and calls SetData, which passes the passive or active info and the
 * skill level to the InstantSkillInfo view. Closing runs a camera step, and destruction dispatches
 * ItemInfoPopClose.
 */
using System;
using UnityEngine;

public class PopSkillInfo : MonoBehaviour
{
    public UILabel _lblTitle;
    public UISprite _sprBg;
    public InstantSkillInfo _skillInfo;

    public static PopSkillInfo pop(SkillItem itm, CActor actor, string title)
    {
        PopSkillInfo ret;

        var result = UI_Utill.GetComponentFromRoot<PopSkillInfo>(false);
        if (result == null)
        {
            var childObj = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopSkillInfo", true);
            ret = childObj.GetComponent<PopSkillInfo>();
        }
        else
        {
            ret = result;
        }

        ret.SetData(itm, actor, title);

        return ret;
    }

    private void Start()
    {
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1.0f);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
        EventManager.dispatchEvent("ItemInfoPopClose", null);
    }

    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");

		// The back key also routes here; the camera sequence starts before the popup is destroyed.
		CNPC.CameraSequence( CNPC.PCameraStep.Step2_r , null, true);
        NGUITools.Destroy(this.gameObject);
    }

    public void SetData(SkillItem itemInfo, CActor actor , string str )
    {
        if (_lblTitle != null)
        {
            _lblTitle.text = str;
        }

        // Only the Passive and Active types fill the view; any other type leaves the earlier
        // content showing.
        if (itemInfo.SkillType == "Passive")
        {
            _skillInfo.SetData(itemInfo.PassiveInfo, itemInfo.SkillLv, actor);
        }else if (itemInfo.SkillType == "Active")
        {
            _skillInfo.SetData(itemInfo.ActiveInfo, itemInfo.SkillLv, actor);
        }
    }
}
