/*
 * Shows a full-screen upgrade celebration popup for a skill, an item or a monster. pop
 * instantiates the prefab, and the caller then picks one Set… method. That method stores the close
 * callback, spawns an effect prefab offset to the side and enlarges its card or icon anchor. It
 * also stacks a dimmed backdrop panel (render queue from 2000, depth 99) beneath a content panel
 * (render queue from 4000, depth 150). The close button starts greyed and disabled, and a delayed
 * call re-enables it a few seconds later. Closing runs the callback and destroys the popup, and
 * OnDestroy returns any borrowed monster actor to the ally list.
 */
using UnityEngine;
using System;

public class UIEffect : MonoBehaviour
{
    public UIButton _btnClose;

    [HideInInspector]
    public Action _OnClose;

    /// <summary>
    /// Monster whose Actor is borrowed into the effect by SetLuckUp(AllyMonster); null for the
    /// other modes.
    /// </summary>
    AllyMonster _mon;

    public static UIEffect pop()
    {
        GameObject go = NGUIScene.AddChild("Prefabs/UI/UIEffect/UIEffect");
        UIEffect sc = go.GetComponent<UIEffect>();

        return sc;
    }

    void Awake()
    {
        // The back key runs the same close path as the button, including the callback.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }
    
    void Start()
    {
        // The Set… methods' delayed calls later undo both of these steps.
        _btnClose.GetComponent<UISprite>().GrayScale(true);
        _btnClose.isEnabled = false;
    }
    
    void OnDestroy()
    {
        
        // Puts the borrowed actor back under the PlayerAllyMonList singleton at its origin with
        // zero rotation, and hides it.
        if (_mon != null)
        {
            _mon.Actor.transform.parent = MonoSingleton<PlayerAllyMonList>.instance.transform;
            _mon.Actor.transform.localPosition = Vector3.zero;
            _mon.Actor.transform.eulerAngles = new Vector3(0, 0, 0);
            _mon.Actor.SetActive(false);
        }

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }
    

    public void OnClickClose()
    {
        // The callback runs before destruction, while the popup still exists.
        if (this._OnClose != null)
        {
            this._OnClose();
        }
        GameObject.Destroy(this.gameObject);
    }

    public void SetSkillUp(LeaderSkillItem skillItem, Action onClose = null)
    {
        // Leader skills always use the type "Leader".
        SetSkillUp(skillItem.Id, "Leader", skillItem.Level, onClose);
    }

    public void SetSkillUp(SkillItem skillItem, Action onClose = null)
    {
        SetSkillUp(skillItem.Id, skillItem.SkillType, skillItem.SkillLv, onClose);
    }

    public void SetSkillUp(string skillID, string type, int lv, Action onClose = null)
    {
        ItemBase skillInfo = null;

        // The type string chooses the data table; any value other than "Passive" or "Leader",
        // including null, is looked up as an active skill.
        if (type == "Passive")
        {
            skillInfo = PassiveSkillData.GetData(skillID);
        }
        else if (type == "Leader")
        {
            skillInfo = LeaderSkillData.GetData(skillID);
        }
        else
        {
            skillInfo = ActiveSkillData.GetData(skillID);
        }

        // An unknown id leaves the popup without an effect and with the close button disabled;
        // onClose is not stored, though the back key still closes the popup.
        if (skillInfo == null)
        {
            TELSAVAN.LogError("skillInfo==null : " + skillID);
            return;
        }
        this._OnClose = onClose;

        GameObject prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/efft_skill", typeof(GameObject));
        GameObject efft = NGUITools.AddChild(this.gameObject, prefabObj);
        efft.transform.localPosition = new Vector3(-2000f, 0f, 0f);

        GameObject iconBg = UI_Utill.findGameObjectRecursively(efft, "Bg_ICon");
        iconBg.transform.localScale = new Vector3(3f, 3f, 3f);
        UI_Utill.setRenderQ(efft, 4000);

        prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/effectDimmed", typeof(GameObject));
        GameObject child = NGUITools.AddChild(iconBg, prefabObj);
        // Separate panels make the dimmed backdrop render from queue 2000 beneath the icon at
        // 4000; depths 99 and 150 keep the same order among panels.
        UIPanel Panel = child.AddComponent<UIPanel>();
        Panel.depth = 99;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 2000;

        prefabObj = (GameObject)Resources.Load("Prefabs/UI/etc/SkillIcon", typeof(GameObject));
        child = NGUITools.AddChild(iconBg, prefabObj);
        Panel = child.AddComponent<UIPanel>();
        Panel.depth = 150;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 4000;

        SkillIcon icsn = child.GetComponent<SkillIcon>();
        // The icon is filled from the same id, level and type used to pick the data table.
        icsn.SetSkillByID(skillID, lv, null, type, this.gameObject);
        // Fades the icon in from alpha 0 to 1 over 6 seconds; UI_Tweener returns null and skips
        // the fade if the icon is inactive.
        UI_Tweener.TweenAlpha(child, 6f, 0f, 1f);

        // After the delay, line02 is hidden if present and the close button becomes usable; the
        // lambda reuses the captured child variable.
        DelayedCall.delayCall(this.gameObject, 3f, () =>
        {
            child = UI_Utill.findGameObjectRecursively(efft, "line02");
            if (child != null)
            {
                child.SetActive(false);
            }
            _btnClose.GetComponent<UISprite>().GrayScale(false);
            _btnClose.isEnabled = true;
        }
        );

    }
    

    /// <summary>
    /// Follows the skill layout, but the anchor is Card02 and the backdrop hangs under Field,
    /// tilted 20 degrees about x.
    /// </summary>
    public void SetItemUp(InvenItem itm, Action onClose = null)
    {
        this._OnClose = onClose;
        GameObject prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/efft_itemUp", typeof(GameObject));
        GameObject efft = NGUITools.AddChild(this.gameObject, prefabObj);
        efft.transform.localPosition = new Vector3(-1646f, 0f, 0f);

        GameObject card = UI_Utill.findGameObjectRecursively(efft, "Card02");
        card.transform.localScale = new Vector3(3f, 3f, 3f);
        UI_Utill.setRenderQ(efft, 4000);

        GameObject child = UI_Utill.findGameObjectRecursively(efft, "Field");
        prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/effectDimmed", typeof(GameObject));
        child = NGUITools.AddChild(child, prefabObj);
        child.transform.eulerAngles = new Vector3(20f, 0f, 0f);
        UIPanel Panel = child.AddComponent<UIPanel>();
        Panel.depth = 99;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 2000;

        prefabObj = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        child = NGUITools.AddChild(card.gameObject, prefabObj);
        InvenItemInfo itemInfo = child.GetComponent<InvenItemInfo>();
        Panel = child.AddComponent<UIPanel>();
        Panel.depth = 150;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 4000;

        // With a null item the slot keeps the prefab's look but still fades in.
        if (itm != null)
        {
            itemInfo.SetData(itm, this.gameObject, "icon");
            
        }
        UI_Tweener.TweenAlpha(child, 6f, 0f, 1f);

        // The item effect keeps the button locked for 5 units of delay, versus 3 for skills.
        DelayedCall.delayCall(this.gameObject, 5, () =>
        {
            _btnClose.GetComponent<UISprite>().GrayScale(false);
            _btnClose.isEnabled = true;
        }
        );

    }

    public void SetLuckUp(InvenItem itm, Action onClose = null)
    {
        this._OnClose = onClose;

        // The item form shows only the luck effect and backdrop; no item icon is added.
        GameObject prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/efft_luck", typeof(GameObject));
        GameObject efft = NGUITools.AddChild(this.gameObject, prefabObj);
        efft.transform.localPosition = new Vector3(-1646f, 0f, 0f);

        GameObject card = UI_Utill.findGameObjectRecursively(efft, "Card01");
        card.transform.localScale = new Vector3(3f, 3f, 3f);
        UI_Utill.setRenderQ(efft, 4000);

        GameObject child = UI_Utill.findGameObjectRecursively(efft, "Field");
        prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/effectDimmed", typeof(GameObject));
        child = NGUITools.AddChild(child, prefabObj);
        child.transform.eulerAngles = new Vector3(20f, 0f, 0f);
        UIPanel Panel = child.AddComponent<UIPanel>();
        Panel.depth = 99;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 2000;

        DelayedCall.delayCall(this.gameObject, 5f, () =>
        {
            child = UI_Utill.findGameObjectRecursively(efft, "line02");
            child.SetActive(false);
            _btnClose.GetComponent<UISprite>().GrayScale(false);
            _btnClose.isEnabled = true;
        }
        );

    }


    /// <summary>
    /// The actor is moved into the effect at its origin, turned 120 degrees about y and shown, and
    /// Card01 is hidden in its place; OnDestroy reverses the move.
    /// </summary>
    public void SetLuckUp(AllyMonster mon, Action onClose = null)
    {
        this._OnClose = onClose;
        _mon = mon;


        GameObject prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/efft_luck", typeof(GameObject));
        GameObject efft = NGUITools.AddChild(this.gameObject, prefabObj);
        efft.transform.localPosition = new Vector3(-1646f, 0f, 0f);


        _mon.Actor.transform.parent = efft.transform;
        _mon.Actor.transform.localPosition = Vector3.zero;
        _mon.Actor.transform.eulerAngles = new Vector3(0f, 120f, 0f);
        _mon.Actor.SetActive(true);

        GameObject child = UI_Utill.findGameObjectRecursively(efft, "Card01");
        child.SetActive(false);

        child = UI_Utill.findGameObjectRecursively(efft, "Field");
        prefabObj = (GameObject)Resources.Load("Prefabs/UI/UIEffect/effectDimmed", typeof(GameObject));
        child = NGUITools.AddChild(child, prefabObj);
        UIPanel Panel = child.AddComponent<UIPanel>();
        Panel.depth = 99;
        Panel.renderQueue = UIPanel.RenderQueue.StartAt;
        Panel.startingRenderQueue = 2000;


        DelayedCall.delayCall(this.gameObject, 5f, () =>
        {
            child = UI_Utill.findGameObjectRecursively(efft, "line02");
            child.SetActive(false);
            // Also hides EFa before enabling the close button.
            child = UI_Utill.findGameObjectRecursively(efft, "EFa");
            child.SetActive(false);
            _btnClose.GetComponent<UISprite>().GrayScale(false);
            _btnClose.isEnabled = true;
        }
        );

    }
}
