/*
 * Popup that sells stamina for crystals. It works like the gold popup but buys directly. SetData
 * picks the price entry from the remaining daily count, and OnBuy calls BuyingUtill.BuyProduct and
 * refreshes the popup on rcode 0.
 */
using UnityEngine;
using System;

public class popBuyingStamina : MonoBehaviour 
{
	public UILabel _msg;
	public UILabel _remainCount;
	public UILabel _price;
	public UILabel _amount;
	
	ProductPriceInfo _priceInfo;
		
	public static popBuyingStamina Pop()
	{
        // Only one gold or stamina popup is created at a time. If either exists, the existing
        // stamina popup is returned, which is null when only the gold popup is open.
        if (UI_Utill.GetComponentFromRoot<popBuyingGold>() != null || UI_Utill.GetComponentFromRoot<popBuyingStamina>() != null)
        {
            return UI_Utill.GetComponentFromRoot<popBuyingStamina>();
        }
		
		GameObject obj = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/popBuyingStamina" );
		popBuyingStamina pop = obj.GetComponent<popBuyingStamina>();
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
		int remainCnt = VIP_Manager.max_stamina_buy_count - VIP_Manager.stamina_buy_count;
		
		// The sub ID is the remaining count plus one, as in the gold popup, and falls back to
		// "ProductStamina_16" when there is no match.
		_priceInfo = ProductData.GetProductBySubID("ProductStamina_" + (remainCnt+1).ToString());
		if(_priceInfo == null) _priceInfo = ProductData.GetProductBySubID("ProductStamina_16");

        _msg.text = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, \n스태미너 {1} 을 획득합니다.", _priceInfo.Price, _priceInfo.Product[0].Count);
        _remainCount.text = LocalizeManager.Translate("오늘의 구매횟수 {0}/{1}", remainCnt, VIP_Manager.max_stamina_buy_count);
		
		_price.text = _priceInfo.Price.ToString();
		_amount.text = _priceInfo.Product[0].Count.ToString();
	}
	
	public void OnBuy()
	{
        // When stamina_buy_count is zero or less, a message box offers to open the crystal shop
        // instead of buying.
        if (VIP_Manager.stamina_buy_count <= 0)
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

        // A nonzero rcode leaves the popup unchanged.
        BuyingUtill.BuyProduct(_priceInfo, string.Empty, (rcode, data) => {
			if( rcode != 0 )
				return;

			SetData();
		});
	}
	
	public void OnCancel()
	{
		NGUITools.Destroy(gameObject);
	}
}
