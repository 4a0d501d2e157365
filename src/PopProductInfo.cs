/*
 * Shows a package confirmation popup with one slot per product entry. pop loads the prefab and
 * calls setData, which sets the title and message, shows a wait indicator and builds the slots one
 * at a time, 0.02 seconds apart. The indicator hides once the grid holds one child per entry. OK
 * runs the stored callback and closes the popup, while Close and the back key only close it.
 */
using UnityEngine;

public class PopProductInfo : MonoBehaviour {

    public UIGrid _scrollGridList;

    public UILabel _lblTitle;
    public UILabel _lblMsg;

    private ProductPriceInfo _info;
    private System.Action<object> _OnOk;

    /// <summary>
    /// Each call creates a new instance; the popup is not shared.
    /// </summary>
    public static void pop(ProductPriceInfo info, System.Action<object> OnOk)
    {
        GameObject go = NGUIScene.AddChild("Prefabs/UI/lobby/Shop/PopProductInfo"); 
        PopProductInfo info_ = go.GetComponent<PopProductInfo>();
        info_.setData(info, OnOk);
    }

    // Use this for initialization
    void Start()
    {
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1.0f); 
        
        // The subscription is paired with the unsubscribe in OnDestroy, so closing through either
        // button also removes it.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }
    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }
    /// <summary>
    /// The callback receives null, which BuyingUtill.onBuyOk ignores.
    /// </summary>
    public void OnClickOk()
    {
        TELSAVAN.Log("OnClickOk");
        if (_OnOk != null)
            _OnOk(null);
        NGUITools.Destroy(this.gameObject);

    }
    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        NGUITools.Destroy(this.gameObject);
    }



    public void setData(ProductPriceInfo info, System.Action<object> OnOk)

    {
        _OnOk = OnOk;
        _info = info;

		_lblMsg.text = LocalizeManager.Translate("구매 하시겠습니까?");



		if (info.productID == "ProductStartPackage")
		{
			_lblTitle.text = LocalizeManager.Translate("스타터팩");
		}
		else
		{
			_lblTitle.text = info.Desc;
		}

        WaitPrgs.show();
        setProductSlot(0);
    }

    /// <summary>
    /// Adds the slot for Product[index], choosing the atlas, sprite and name by ProductType, and
    /// then schedules the next index. A Count of 0 shows no number. Other types take their icon and
    /// name from MaterialData by Id.
    /// </summary>
    void setProductSlot(int index)
    {
        GameObject go = (GameObject)Resources.Load("Prefabs/UI/lobby/Shop/ProductSlot", typeof(GameObject));
        go = NGUITools.AddChild(_scrollGridList.gameObject, go);
        ProductSlot slot = go.GetComponent<ProductSlot>();
        string txt = string.Empty;
        if (_info.Product[index].Count == 0)
        {
            txt = string.Empty;
        }
        else
        {
            txt = _info.Product[index].Count.ToString();
        }

        if (_info.Product[index].ProductType == "Inven")
        {
            slot.setData("iconMaterial", "Ticket_Inven", LocalizeManager.Translate("가방확장"), txt);            
        }
        else if (_info.Product[index].ProductType == "Potion")
        {
            slot.setData("pubAtlas", "icon_shop_potion", LocalizeManager.Translate("포션"), txt);            
        }
        else if (_info.Product[index].ProductType == "Buff")
        {
            // Integer division turns hours into whole days: 240 hours gives 10 and 30 hours gives
            // 1.
            txt = _info.Product[index].ExpireHour / 24 + LocalizeManager.Translate("일");
            // Only these two buff Ids set slot data.
            if (_info.Product[index].Id == "ExpBuff_10")
                slot.setData("pubAtlas", "icon_exp_booster", LocalizeManager.Translate("EXP부스터"), txt);
            if (_info.Product[index].Id == "GoldBuff_10")
                slot.setData("pubAtlas", "icon_gold_booster", LocalizeManager.Translate("버프"), txt);
        }
        else if (_info.Product[index].ProductType == "Stamina")
        {
            slot.setData("pubAtlas", "icon_shop_stamina", LocalizeManager.Translate("스태미나"), txt);            
        }
        else
        {
            MaterialInfo matInfo = MaterialData.GetData(_info.Product[index].Id);
            slot.setData("iconMaterial", matInfo.Icon, matInfo.Name, txt);
        }

        _scrollGridList.Reposition();
        // Completion is judged by the grid's child count, so the grid must start empty for the
        // chain to stop at the last entry.
        if (_info.Product.Count == _scrollGridList.transform.childCount)
        {
            WaitPrgs.hide();
        }
        else
        {
            DelayedCall.delayCall<int>(this.gameObject, 0.02f, setProductSlot, index + 1);
        }        
    }	
}
