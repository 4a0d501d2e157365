/*
 * Confirmation popup for gold purchases. SetData prepares a single purchase at a given price.
 * SetSerialData prepares a combined purchase under "ProductGold_Combo", with a total shown from
 * FindInfoAndCount. OnBuy buys _priceInfo, calls the stored callback on success, opens
 * popBuyingGoldResult and closes this popup.
 */
using UnityEngine;
using System;

public class popBuyingGoldConfirm : MonoBehaviour 
{
	public UILabel _msg;
	public UILabel _price;
	public UILabel _amount;
	
    ProductPriceInfo          _priceInfo;
    /// <summary>
    /// Set only by SetSerialData; OnBuy uses its presence to choose the serial result view.
    /// </summary>
    ProductPriceInfo _serialPriceInfo;

    Action<int, JSONObject>     _onEndCallback;
	
	public static popBuyingGoldConfirm Pop()
	{
		GameObject obj = NGUIScene.AddChild( "Prefabs/UI/lobby/Shop/popBuyingGoldConfirm" );
		popBuyingGoldConfirm pop = obj.GetComponent<popBuyingGoldConfirm>();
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
	
	public void SetData(ProductPriceInfo priceInfo, Action<int, JSONObject> onEndCallback)
	{
		_onEndCallback = onEndCallback;
		_priceInfo = priceInfo;
		
		_msg.text = string.Empty;
		_price.text = _priceInfo.Price.ToString();
		_amount.text = _priceInfo.Product[0].Count.ToString();
	}

    /// <summary>
    /// When buyCount is 15 or more, price entry 15 is returned with a count of 10. Otherwise the
    /// entry at buyCount is returned, and nSameCount becomes the number of entries in the whole
    /// list with the same price, itself included. Example: if entries 3 to 5 cost 50 and no others
    /// do, buyCount 4 returns entry 4 with a count of 3.
    /// </summary>
    public ProductPriceInfo   FindInfoAndCount( int buyCount, ref int nSameCount )
    {
        ProductInfo info = ProductData.GetProduct("ProductGold");

        if (buyCount >= 15)
        {
            nSameCount = 10;
            return  info.PriceInfo[15];
        }

        nSameCount = 0;
        ProductPriceInfo retInfo = info.PriceInfo[buyCount];

        for (int i = 0; i < info.PriceInfo.Count;++i)
        {
            ProductPriceInfo cur = info.PriceInfo[i];
            if ( retInfo.Price == cur.Price )
            {
                ++nSameCount;
            }
        }

        return retInfo;
    }

    public void SetSerialData( Action<int,JSONObject> onEndCallback )
    {
        _onEndCallback = onEndCallback;
		
		_msg.text = LocalizeManager.Translate( "연속 구매 횟수 : {0}회", VIP_Manager.max_gold_buy_count - VIP_Manager.gold_buy_count );
		
		int remainCnt = VIP_Manager.max_gold_buy_count - VIP_Manager.gold_buy_count;
        int nCnt = 1;
		// The starting value of 1 is always overwritten by FindInfoAndCount.
		_serialPriceInfo = FindInfoAndCount(remainCnt,ref nCnt );

        // The shown totals multiply one entry by the count; a price of 50 with a count of 3 shows
        // 150.
        _price.text = ( _serialPriceInfo.Price * nCnt ).ToString();
        _amount.text = ( _serialPriceInfo.Product[0].Count * nCnt ).ToString();

		// The purchase itself is made with the combo product, not the entry used for the shown
		// totals.
		_priceInfo = ProductData.GetProductBySubID("ProductGold_Combo");
    }
	public void OnBuy()
	{
        // On a nonzero rcode nothing happens and the popup stays open.
        BuyingUtill.BuyProductNoPop(_priceInfo, string.Empty, (rcode, data) => {
			if( rcode != 0 )
				return;

			if( _onEndCallback != null )
				_onEndCallback(rcode,data);
			
			popBuyingGoldResult pop = popBuyingGoldResult.Pop();
            if (_serialPriceInfo != null)
            {
                pop.SetSerialData(data, _priceInfo,_serialPriceInfo);
            }
            else
            {
                pop.SetData(data, _priceInfo);
            }
			OnCancel();
		});
	}
	
	public void OnCancel()
	{
		NGUITools.Destroy(gameObject);
	}
}
