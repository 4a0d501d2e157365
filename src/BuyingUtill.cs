/*
 * Drives a store purchase from confirmation to result through static state. BuyProduct and
 * BuyProductNoPop store the price info, the extra parameter and the end callback in static fields.
 * BuyProduct then shows a confirmation whose OK calls onBuyOk, while BuyProductNoPop calls onBuyOk
 * at once. onBuyOk sends CrystalBuy through the platform in-app payment, answered by OnBuyCrystal,
 * and sends every other product to the web server, answered by RecvBuy. The fields are shared, so
 * a second purchase started before the first answer arrives replaces the state that the first
 * answer's handler reads.
 */
using UnityEngine;
using System;

public class BuyingUtill : MonoBehaviour {

    /// <summary>
    /// Extra request parameter, passed as the third argument of REQ_ProductBuy; for gold and EXP
    /// buffs it is the item ID set by BuyProduct(ProductInfo).
    /// </summary>
    static string _param = string.Empty;

    /// <summary>
    /// Price info of the purchase in progress. onBuyOk and both result handlers read it, so it must
    /// stay set until the answer returns.
    /// </summary>
    static ProductPriceInfo _priceInfo;
    /// <summary>
    /// Only RecvBuy calls this, on both failure and success; OnBuyCrystal never does.
    /// </summary>
    static System.Action<int, JSONObject> _onEndCallback;

    /// <summary>
    /// Builds one text per product entry, with the format chosen by productID, and joins the texts
    /// with newlines. A CrystalBuy entry of 300 becomes the translated "{0} + {1}개" with 270 and
    /// 30, while an unlisted count such as 500 becomes "500 Crystals". An unknown productID adds no
    /// text but still gets separators, and a null priceInfo returns an empty string.
    /// </summary>
    public static string GetProductCountStr(ProductPriceInfo priceInfo)
    {
        string result = string.Empty;
        if (priceInfo != null)
        {
            for (int i = 0; i < priceInfo.Product.Count; i++)
            {
                if (priceInfo.productID == "CrystalBuy")
                {
                    if (priceInfo.Product[i].Count == 300)
                    {
                        result += LocalizeManager.Translate("{0} + {1}개", 270, 30);
                    }
                    else if (priceInfo.Product[i].Count == 520)
                    {
                        result += LocalizeManager.Translate("{0} + {1}개", 450, 70);
                    }
                    else if (priceInfo.Product[i].Count == 1100)
                    {
                        result += LocalizeManager.Translate("{0} + {1}개", 900, 200);
                    }
                    else
                    {
                        result += priceInfo.Product[i].Count.ToString() + " Crystals";
                    }
                }
                else if (priceInfo.productID == "ProductPotion")
                {
                    result += LocalizeManager.Translate("{0} 개", priceInfo.Product[i].Count);
                }
                else if (priceInfo.productID == "ProductStamina")
                {
                    // A stamina count of 0 uses the fixed "Max 충전" key instead of the numeric
                    // format.
                    if (priceInfo.Product[i].Count == 0)
                    {
                        result += LocalizeManager.Translate("Max 충전");
                    }
                    else
                    {
                        result += LocalizeManager.Translate("{0} 충전", priceInfo.Product[i].Count);
                    }
                }
                else if (priceInfo.productID == "ProductGold")
                {
                    result += LocalizeManager.Translate("{0} 충전", priceInfo.Product[i].Count);
                }
                
                // The newline goes only between entries, so a single entry gets no trailing line
                // break.
                if( i < priceInfo.Product.Count - 1 )
                {
                    result += "\n";
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Only the first price info is bought. Gold and EXP buffs also pass the first item ID, which
    /// the confirmation step uses to look up the buff.
    /// </summary>
    public static void BuyProduct(ProductInfo productInfo, System.Action<int, JSONObject> onEndCallback)
    {
        ProductPriceInfo priceInfo = productInfo.PriceInfo[0];
        if (priceInfo.productID == "ProductGoldBuff" || priceInfo.productID == "ProductExpBuff")
        {
            BuyProduct(priceInfo, productInfo.ItemId[0], onEndCallback);
        }
        else
        {
            BuyProduct(priceInfo, string.Empty, onEndCallback);
        }
    }

    /// <summary>
    /// Skips every confirmation and sends the request at once. With the default null callback,
    /// RecvBuy reports its result to no one.
    /// </summary>
    public static void BuyProductNoPop(ProductPriceInfo priceInfo, string param = "", System.Action<int, JSONObject> onEndCallback = null)
    {
        _priceInfo = priceInfo;
        _onEndCallback = onEndCallback;
        _param = param;
        onBuyOk(null);
    }

    /// <summary>
    /// Picks the confirmation text by productID and shows an OK/Cancel box that calls onBuyOk.
    /// Start and one-day packages open PopProductInfo instead, and its OK button calls onBuyOk.
    /// </summary>
    public static void BuyProduct(ProductPriceInfo priceInfo, string param = "", System.Action<int, JSONObject> onEndCallback = null)
    {
        _onEndCallback = onEndCallback;
        _param = param;
        string gemCountMsg = string.Empty;
        _priceInfo = priceInfo;
        if (priceInfo != null)
        {
            if (priceInfo.productID == "ProductStartPackage" || priceInfo.productID == "ProductOneDayPackage")
            {
                PopProductInfo.pop(priceInfo, onBuyOk);
                return;
	        }

            string strMsg = LocalizeManager.Translate("구매 하시겠습니까");
            if (priceInfo.productID == "CrystalBuy")
            {
                // A day-count crystal purchase while PlayerHeros._d_day is positive returns with
                // no popup and no request.
                if (priceInfo.DayCount > 0 && PlayerHeros._d_day > 0)
                {
                    return;
                }
                if (priceInfo.SubId == "StartPackage")
                {
                    gemCountMsg = "1200 Crystals + 200000 Gold + R-coin 20 + Leader skill core x10" + "\n" + strMsg;
                }
                else
                {
                    // A positive DayCount picks the day-count text. Otherwise the text lists the
                    // item counts from GetProductCountStr.
                    if (priceInfo.DayCount > 0)
                    {
                        //1일 결제
                        gemCountMsg = string.Format("{0} \n{1}", LocalizeManager.Translate("크리스탈 {0}일결제", priceInfo.DayCount), strMsg);
                    }
                    else
                    {
                        gemCountMsg = string.Format("{0} {1} \n{2}", LocalizeManager.Translate("크리스탈"), GetProductCountStr(priceInfo), strMsg);
                    }
                }
            }
            else if (priceInfo.productID == "ProductStamina")
            {
                gemCountMsg = string.Format("{0} {1} \n{2}", LocalizeManager.Translate("스태미너"), GetProductCountStr(priceInfo), strMsg);
            }
            else if (priceInfo.productID == "ProductGoldBuff" || priceInfo.productID == "ProductExpBuff")
            {
                UsingBuffInfo info = BuffManager.GetBuffinfo(param);
				gemCountMsg = strMsg;
            }
            else if (priceInfo.productID == "ProductVIPBuff")
            {
                gemCountMsg = LocalizeManager.Translate("buying vip buff", priceInfo.ExpireHour);
            }
            else
            {
                gemCountMsg = strMsg;
            }
        }


        // With a null priceInfo the message is empty but the box still appears, and onBuyOk then
        // does nothing. onBuyOk ignores the object the box hands back and reads _priceInfo
        // instead.
        popMsgBox widght = popMsgBox.Pop(gemCountMsg, popMsgBox.MT_OK_CANCEL, onBuyOk, null, priceInfo);
        widght.SetDimmedImg(true);
    }

    /// <summary>
    /// CrystalBuy goes through the platform IAP with its store code and a fixed argument of 100,
    /// answered through OnBuyCrystalObj. Other products send productID, SubId and _param to the web
    /// server, answered by RecvBuy.
    /// </summary>
    public static void onBuyOk(object o)
    {
        if (_priceInfo != null)
        {
            if (_priceInfo.productID == "CrystalBuy")
            {
                PlatformServiceInst.GetIAP().RequestPayment(_priceInfo, _priceInfo.StoreCode, 100, OnBuyCrystalObj);
            }
            else
            {
                ClientNet.webServer.REQ_ProductBuy(_priceInfo.productID, _priceInfo.SubId, _param, RecvBuy);
            }
        }
    }

    /// <summary>
    /// Adapts the IAP callback's object payload; a payload that is not a JSONObject arrives as
    /// null.
    /// </summary>
    public static void OnBuyCrystalObj(int rcode, object kData)
    {
        OnBuyCrystal(rcode, kData as JSONObject);
    }
    /// <summary>
    /// Code 0 applies rewards, the StartPackage flag, buffs and VIP data, refreshes the lobby VIP
    /// button, shows a message and reports the price to analytics in USD. Codes 1 and 2 each show
    /// their own localized message, and any other code does nothing.
    /// </summary>
    public static void OnBuyCrystal(int rcode, JSONObject kData)
    {
        if (rcode == 0)
        {
            UI_Utill.RecvReward(kData, string.Empty);
            
            // Setting DoStartPackage makes PopShop.SetProduct skip the CrystalBuy StartPackage
            // entry from now on.
            if (_priceInfo.SubId == "StartPackage")
            {
                UserAccount.DoStartPackage = true;
            }
			
            if(kData.HasField("buff_info"))
            {
                JSONObject _buffs = kData["buff_info"];
                for (int i = 0; i < _buffs.Count; i++)
                {
                    BuffManager.AddOrUpdate(_buffs[i]);
                }
            }
            
            VIP_Manager.RecvVipData(kData["vip_info"], true);
            LobbyMain lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>();
            if (lobbyMain != null)
            {
                lobbyMain.SetVIP_Btn();
            }

            popMsgBox.Pop(LocalizeManager.Translate("결제 성공"), popMsgBox.MT_OK);
			AnalyticsManager.Get().Purchase(_priceInfo.Price, 1,_priceInfo.StoreCode,_priceInfo.StoreCode,"USD");
        }
        else if (rcode == 1)
        {
            popMsgBox.Pop(LocalizeManager.Translate("결제 실패"), popMsgBox.MT_OK);
        }
        else if (rcode == 2)
        {
            popMsgBox.Pop(LocalizeManager.Translate("결제 취소"), popMsgBox.MT_OK);
        }        
    }
    /// <summary>
    /// A nonzero code goes straight to the end callback, with no popup and no state change.
    /// </summary>
    private static void RecvBuy(int rcode, JSONObject data)
    {
        if (rcode != 0)
        {
            if (_onEndCallback != null)
            {
                _onEndCallback(rcode, data);
            }
            return;
        }
        // A start package can arrive either as a CrystalBuy SubId or as the ProductStartPackage
        // ID, and both mark the same flag.
        if (_priceInfo.SubId == "StartPackage")
        {
            UserAccount.DoStartPackage = true;
        }
        if (_priceInfo.productID == "ProductStartPackage")
        {
            UserAccount.DoStartPackage = true;
        }

        // Computed before RecvReward handles the same data. For example, a returned crystal of
        // 1500 against 1200 held gives 300.
        int GemCount = 0;
        if (data.HasField("crystal"))
        {
            int temp = (int)data["crystal"].n;
            GemCount = temp - PlayerHeros.Crystal;
        }

        UI_Utill.RecvReward(data, string.Empty);

        if (data.HasField("buff_info"))
        {
            JSONObject _buffs = data["buff_info"];
            for (int i = 0; i < _buffs.Count; i++)
            {
                BuffManager.AddOrUpdate(_buffs[i]);
            }
        }

        // max_inven replaces the inventory cap outright rather than adding to it.
        if (data.HasField("max_inven"))
        {
            int maxInven = (int)data["max_inven"].n;
            PlayerHeros.MaxInvenItem = maxInven;
        }

        VIP_Manager.RecvVipData(data["vip_info"], true);

        
        // Gold purchases show no completion message. Stamina and every other product show the same
        // one.
        if (_priceInfo.productID == "ProductStamina")
        {
            popMsgBox.Pop(LocalizeManager.Translate("정상적으로 구매가 완료되었습니다."), popMsgBox.MT_OK);
        }
        else if (_priceInfo.productID == "ProductGold")
        {
        }
        else
        {
            popMsgBox.Pop(LocalizeManager.Translate("정상적으로 구매가 완료되었습니다."), popMsgBox.MT_OK);
        }

        // The callback runs after the state updates and the popup, so it sees the new buffs, VIP
        // data and inventory cap.
        if (_onEndCallback != null)
        {
            _onEndCallback(rcode, data);
        }        
    }
}
