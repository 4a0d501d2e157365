/*
 * Popup for cheering a guild member. pop creates a new instance on each call and passes it the
 * target id. setData fills the free, gold and crystal buttons from the current guild level's data.
 * Each button sends a cheer request of its own type. On rcode 0, OnRecv shows and applies the
 * reward, refreshes VIP data, counts one "Support" quest step and closes the popup.
 */
using System;
using UnityEngine;

public class PopGuildSupport : MonoBehaviour
{
    public UIButton _btnFree;
    public UIButton _btnGold;
    public UIButton _btnCrystal;


    public static PopGuildSupport pop(string targetID)
    {
        GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopGuildSupport", true);

        PopGuildSupport popSupport = go.GetComponent<PopGuildSupport>();

        popSupport.setData(targetID);


        return popSupport;
    }

    private string _targetID;

    #region UI 컨트롤

    void Start()
    {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
    }
    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
    }
    public void onClickClose()
    {
        Destroy(gameObject);
    }
    public void onClickFree()
    {
        ClientNet.webServer.REQ_GuildCheer(_targetID, "Free", OnRecv);
    }
    public void onClickGold()
    {
        ClientNet.webServer.REQ_GuildCheer(_targetID, "Gold", OnRecv);
    }
    public void onClickCrystal()
    {
        ClientNet.webServer.REQ_GuildCheer(_targetID, "Crystal", OnRecv);
    }

    private void OnRecv(int rcode, JSONObject data)
    {
        // On any nonzero code the popup stays open and nothing is applied.
        if (rcode != 0)
        {
            return;
        }

        popItemGetList.pop(data, LocalizeManager.Translate("응원 보상"));

        UI_Utill.RecvReward(data);

        // The reply's vip_info goes to VIP_Manager, the same source MemberSupport reads its cheer
        // counts from.
        VIP_Manager.RecvVipData(data["vip_info"], true);
        QuestManager.updateQuestEvent("Support", 1, string.Empty);

        onClickClose();
    }
    #endregion

    #region 데이터

    public void setData(string targetID)
    {
        _targetID = targetID;

        // Stamina and prices come from the current guild level's row. Free uses CheerStaminaFree,
        // while gold and crystal both use CheerStaminaPaid, priced at CheerGoldFree and
        // CheerGoldPaid respectively.
        GuildLevelInfo cInfo = GuildLevelInfoData.GetData(GuildManager._myGuildInfo.level);

        setButton(_btnFree.gameObject, "", cInfo.CheerStaminaFree, "무료");
        setButton(_btnGold.gameObject, "Gold", cInfo.CheerStaminaPaid, cInfo.CheerGoldFree.ToString());
        setButton(_btnCrystal.gameObject, "Crystal", cInfo.CheerStaminaPaid, cInfo.CheerGoldPaid.ToString());

    }

    private void setButton(GameObject btn, string PriceType, int staminaCount, string Price)
    {
        // Each part is looked up by child name in the button's hierarchy, so the prefab must keep
        // the names LabelTitle, LabelDesc, labelPrice, sprIcon and invenItem.
        UILabel BtnTitle = UI_Utill.findGameObjectRecursively(btn, "LabelTitle").GetComponent<UILabel>();
        UILabel BtnDesc = UI_Utill.findGameObjectRecursively(btn, "LabelDesc").GetComponent<UILabel>();
        UILabel BtnPrice = UI_Utill.findGameObjectRecursively(btn, "labelPrice").GetComponent<UILabel>();
        UISprite BtnIcon = UI_Utill.findGameObjectRecursively(btn, "sprIcon").GetComponent<UISprite>();
        InvenItemInfo Btn_invenItemInfo = UI_Utill.findGameObjectRecursively(btn, "invenItem").GetComponent<InvenItemInfo>();

        // Any PriceType other than "Crystal" or "Gold" gets the free title and icon; this includes
        // the empty string passed for the free button.
        if (PriceType == "Crystal")
        {
            BtnTitle.text = LocalizeManager.Translate("보석응원");
            UI_Utill.setTexture(BtnIcon, "pubAtlas", "icon_cristal", true);
        }
        else if (PriceType == "Gold")
        {
            BtnTitle.text = LocalizeManager.Translate("골드응원");
            UI_Utill.setTexture(BtnIcon, "pubAtlas", "icon_gold", true);
        }
        else
        {
            BtnTitle.text = LocalizeManager.Translate("무료응원");
            UI_Utill.setTexture(BtnIcon, "pubAtlas", "icon_friendspoint", true);
        }
        BtnPrice.text = Price;
        BtnDesc.text = LocalizeManager.Translate("스테미너 획득 : {0}", staminaCount);

        // Shows a stamina item with staminaCount as its amount.
        Btn_invenItemInfo.SetData("stamina", "stamina", staminaCount, gameObject);
    }
    #endregion
}
