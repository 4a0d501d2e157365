/*
 * Popup that sells gold for crystals. SetData picks the price entry for the next purchase from the
 * remaining daily count and shows the price, amount and count. OnBuy opens popBuyingGoldConfirm
 * for one purchase and OnSerialBuy for the combined purchase. Each refreshes this popup through
 * SetData when the purchase returns rcode 0.
 */
using UnityEngine;
using System;

public class popBuyingGold : MonoBehaviour 
{
	public UILabel _msg;
	public UILabel _remainCount;
	public UILabel _price;
	public UILabel _amount;
	
	ProductPriceInfo _priceInfo;
		
	public static popBuyingGold Pop()
	{
        // Only one gold or stamina popup is created at a time. If either exists, the existing gold
        // popup is returned, which is null when only the stamina popup is open.
        if (UI_Utill.GetComponentFromRoot<popBuyingGold>() != null || UI_Utill.GetComponentFromRoot<popBuyingStamina>() != null)
        {
            return UI_Utill.GetComponentFromRoot<popBuyingGold>();
        }
		
		GameObject obj = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/popBuyingGold" );
		popBuyingGold pop = obj.GetComponent<popBuyingGold>();
		pop.SetData();
		return pop;
	}	
	
	void Awake()
	{
		PlayerControlManager.ActivateJoystick(false);
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
	}
	
	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnCancel);
	}	
	
	public void SetData()
	{
		int remainCnt = VIP_Manager.max_gold_buy_count - VIP_Manager.gold_buy_count;
		
		// The sub ID counts from the remaining purchases: a max of 20 with 5 bought gives
		// remainCnt 15 and "ProductGold_16". A sub ID with no product falls back to
		// "ProductGold_16".
		_priceInfo = ProductData.GetProductBySubID("ProductGold_" + (remainCnt+1).ToString());
		if(_priceInfo == null)	_priceInfo = ProductData.GetProductBySubID("ProductGold_16");

        _msg.text = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, \n{1} 골드를 획득합니다.", _priceInfo.Price, _priceInfo.Product[0].Count);
        _remainCount.text = LocalizeManager.Translate("오늘의 구매횟수 {0}/{1}", remainCnt, VIP_Manager.max_gold_buy_count);
	
		_price.text = _priceInfo.Price.ToString();
		_amount.text = _priceInfo.Product[0].Count.ToString();
	}
	
	public void OnBuy()
	{
        // When gold_buy_count is zero or less, a message box offers to open the crystal shop
        // instead of buying.
        if (VIP_Manager.gold_buy_count <= 0)
        {
            string msg = LocalizeManager.Translate("VIP 레벨을 올리면 구매 횟수가 증가 합니다.");

            popMsgBox popMsgbox = popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, o =>
            {
                PopShop.pop(false, "crystal");
            }, null);

            popMsgbox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
            popMsgbox.SetDimmedImg(true);

            return;
        }

        popBuyingGoldConfirm pop = popBuyingGoldConfirm.Pop();
        // Single purchase at the price chosen in SetData.
        pop.SetData(_priceInfo, (rcode, data) =>
        {
            if (rcode != 0)
                return;

            SetData();
        });
	}
    public void OnSerialBuy()
    {
        if (VIP_Manager.gold_buy_count <= 0)
        {
            string msg = LocalizeManager.Translate("VIP 레벨을 올리면 구매 횟수가 증가 합니다.");

            popMsgBox popMsgbox = popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, o =>
            {
                PopShop.pop(false, "crystal");
            }, null);
            popMsgbox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
            popMsgbox.SetDimmedImg(true);

            return;
        }
        popBuyingGoldConfirm pop = popBuyingGoldConfirm.Pop();
        // Combined purchase; its price and total are worked out by the confirm popup.
        pop.SetSerialData((rcode, data) =>
        {
            if (rcode != 0)
                return;

            SetData();
        });
    }
	public void OnCancel()
	{
		NGUITools.Destroy(gameObject);
	}

}
