/*
 * Runs the shop window. pop reuses an open instance or loads a small or large prefab, stops the
 * player and can jump straight to a tab. Each tab handler clears the grid, switches the header
 * marks, fills the grid from ProductData and repositions it after a short delay. The back button
 * rebuilds the main menu of four category buttons. Reposition fits the scroll clip to the buttons
 * only on the main menu and uses the width recorded in Start everywhere else.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopShop : MonoBehaviour {
    public UIButton _btnBack;
    
    public UISprite _sprMarkMain;
    public UISprite _sprMarkCrystal;
    public UISprite _sprMarkStamina;
    public UISprite _sprMarkCosume;
    public UISprite _sprMarkVIP;
    public UISprite _sprMarkEvent;

    public UISprite _sprMarkCostume;

    public UISprite _sprDimmed;

    public UIScrollView _scrollView;
    public UIGrid _gridProduct;

    public UILabel _lblNoSale;

    /// <summary>
    /// Cell width applied by Reposition. Every slot added overwrites it, so the last slot's width
    /// wins, and with no slot added the previous value stays.
    /// </summary>
    float gridWidth;
    /// <summary>
    /// Slots added for the current view. Its count decides the no-sale label in OnClickEvent, and
    /// RemoveSlot clears it.
    /// </summary>
    private List<GameObject> _scollObjs = new List<GameObject>();

    /// <summary>
    /// Full clip width, read in Start before Reposition narrows the panel on the main menu.
    /// </summary>
    float originalClipWidth;
    /// <summary>
    /// Set by pop after it opens a tab, so that Start does not replace the tab with the main menu.
    /// </summary>
    [HideInInspector]
    public bool IsDirectSelect = false;
    /// <summary>
    /// True only while the main menu is shown, which makes Reposition shrink the clip to the
    /// buttons.
    /// </summary>
    bool isShopMain = false;

    /// <summary>
    /// For an existing instance the small flag no longer picks the prefab, but it still hides the
    /// dimmed sprite. Type matching ignores case, and an unknown type leaves the current view. On a
    /// new instance the tab handler runs before Start, and IsDirectSelect then keeps Start from
    /// showing the main menu.
    /// </summary>
    public static void pop(bool small = false, string type = "")
    {
        GameObject goMenu = null;
        
        PopShop Inst = UI_Utill.GetComponentFromRoot<PopShop>();

        if (Inst == null)
        {
            if (small)
            {
                goMenu = NGUIScene.AddChild("Prefabs/UI/lobby/Shop/PopShop_s");
            }
            else
            {
                goMenu = NGUIScene.AddChild("Prefabs/UI/lobby/Shop/PopShop_b", true);
            }
            Inst = goMenu.GetComponent<PopShop>();
        }

		PlayerHeros.Player.FieldStand ();

        if (small)
        {
            Inst._sprDimmed.gameObject.SetActive(false);
        }

        type = type.ToLower();

        if (type == "crystal")
        {
            Inst.OnClickCrystal();
            Inst.IsDirectSelect = true;
        }
        else if (type == "stamina")
        {
            Inst.OnClickStamina();
            Inst.IsDirectSelect = true;
        }
        else if (type == "event")
        {
            Inst.OnClickEvent();
            Inst.IsDirectSelect = true;
        }
    }

    // Use this for initialization
    void Start () {
		AnalyticsManager.Get().SendView("PopShop");
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1.0f);        

        PlayerControlManager.ActivateJoystick(false);

        // The panel width is saved before any Reposition call can narrow it, because tabs restore
        // this value.
        Vector4 r = _scrollView.panel.baseClipRegion;
        originalClipWidth = r.z;

        if (!IsDirectSelect)
        {
            OnClickBackBtn();
        }
	}

    void OnDestroy()
    {
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackKey);
    }

    /// <summary>
    /// Rebuilds the main menu: it clears the grid, hides the back button and every mark except the
    /// main one, and adds four BtnMain buttons in the order event, crystal, stamina, vip.
    /// </summary>
    public void OnClickBackBtn()
    {
        isShopMain = true;
        RemoveSlot();

        _lblNoSale.gameObject.SetActive(false);

        _btnBack.gameObject.SetActive(false);
        _sprMarkMain.gameObject.SetActive(true);
        _sprMarkCrystal.gameObject.SetActive(false);
        _sprMarkStamina.gameObject.SetActive(false);
        _sprMarkCosume.gameObject.SetActive(false);
        _sprMarkVIP.gameObject.SetActive(false);
        _sprMarkEvent.gameObject.SetActive(false);
        _sprMarkCostume.gameObject.SetActive(false);

        UI_Tweener.TweenAlpha(_sprMarkMain.gameObject, 0.7f, 0, 1.0f); 

        _gridProduct.gameObject.SetActive(true);
        GameObject slot = (GameObject)Resources.Load("Prefabs/UI/lobby/Shop/BtnMain", typeof(GameObject));
        GameObject go = NGUITools.AddChild(_gridProduct.gameObject, slot); 
        
        BtnMain btn = go.GetComponent<BtnMain>();
        btn.setData("event");

        _scollObjs.Add(go);

        go = NGUITools.AddChild(_gridProduct.gameObject, slot); 
        btn = go.GetComponent<BtnMain>();
        btn.setData("crystal");
        _scollObjs.Add(go);

        go = NGUITools.AddChild(_gridProduct.gameObject, slot); 
        btn = go.GetComponent<BtnMain>();
        btn.setData("stamina");
        _scollObjs.Add(go);

        go = NGUITools.AddChild(_gridProduct.gameObject, slot); 
        btn = go.GetComponent<BtnMain>();
        btn.setData("vip");
        _scollObjs.Add(go);

        gridWidth = go.GetComponent<UIWidget>().width;

        // Layout waits 0.02 seconds because RemoveSlot's destroys are deferred to the end of the
        // frame, and until then the grid still counts the old slots among its children.
        DelayedCall.delayCall(this.gameObject, 0.02f, Reposition);
    }

    /// <summary>
    /// On the main menu with four buttons of width 200 and a clip softness x of 10, the clip
    /// becomes 4 × 200 + 2 × 10 = 820, capped at originalClipWidth. On tabs the full width is used.
    /// Afterwards the scroll view returns to its start.
    /// </summary>
    public void Reposition()
    {
        _gridProduct.cellWidth = gridWidth;
        _gridProduct.Reposition();

        float subWidth;
        if (isShopMain)
        {
            subWidth = _gridProduct.cellWidth * _gridProduct.transform.childCount;
            subWidth += _scrollView.panel.clipSoftness.x * 2;
            if (subWidth > originalClipWidth)
            {
                subWidth = originalClipWidth;
            }
        }
        else
        {
            subWidth = originalClipWidth;
        }

        Vector4 r = _scrollView.panel.baseClipRegion;
        r.z = subWidth;
        _scrollView.panel.baseClipRegion = r;

        _scrollView.ResetPosition();
        _scrollView.SetDragAmount(0, 0, false);
        _scrollView.UpdateScrollbars();
    }

    /// <summary>
    /// In the lobby while CNPC.talkto is set, closing waits for a fade to black; elsewhere it
    /// closes at once. An open chat window closes in both cases.
    /// </summary>
    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        if (Application.loadedLevelName == "Lobby" && CNPC.talkto == true)
        {
            AutoFade.StartFade(Color.black, On_Close);
        }
        else
        {
            On_Close();
        }
		if (ChatObject.IsOpened) {
			ChatObject.CloseChat();
		}
    }

    /// <summary>
    /// Destroys the item-info and batch-sell popups along with the shop and turns the main camera
    /// back on. In the lobby during an NPC conversation it also ends the dialog and reopens
    /// LobbyMain with all items shown.
    /// </summary>
    private void On_Close()
    {
        UI_Utill.Destroy<PopItemInfo>();
        UI_Utill.Destroy<PopBatchSell>();
        NGUITools.Destroy(this.gameObject);

        PlayerControlManager.EnableMainCamera(true);

        if (Application.loadedLevelName == "Lobby" && CNPC.talkto == true)
        {
            PlayerHeros.Player.On_CloseDialog();

            LobbyMain Lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");

            if (Lobby != null)
            {
                Lobby.Open();
                Lobby.HideItem((int)LobbyMain.HideType.SHOW_ALL);
            }
        }
    }

    /// <summary>
    /// Destroys each active grid child and leaves inactive children in place. Unity runs the
    /// destroys at the end of the frame, so the children still count until then.
    /// </summary>
    void RemoveSlot()
    {
        for (int i = 0; i < _gridProduct.transform.childCount;i++)
        {
            GameObject go = _gridProduct.transform.GetChild(i).gameObject;
            if (go != null && go.activeSelf)
            {
                UnityEngine.Object.Destroy(go.gameObject);
            }
        }
        _scollObjs.Clear();
    }

    /// <summary>
    /// Lists only the CrystalBuy, stamina and potion entries that have a sale, an event or a day
    /// count.
    /// </summary>
    public void OnClickEvent()
    {
        _sprMarkMain.gameObject.SetActive(false);
        _sprMarkCrystal.gameObject.SetActive(false);
        _sprMarkStamina.gameObject.SetActive(false);
        _sprMarkCosume.gameObject.SetActive(false);
        _sprMarkVIP.gameObject.SetActive(false);
        _sprMarkEvent.gameObject.SetActive(true);
        _sprMarkCostume.gameObject.SetActive(false);

        RemoveSlot();

		SetProduct("CrystalBuy", true);
        SetProduct("ProductStamina", true);
        SetProduct("ProductPotion", true);
        DelayedCall.delayCall(this.gameObject, 0.02f, Reposition);

        // SetProduct fills _scollObjs synchronously, so the count is already final here even
        // though the layout is delayed.
        if (_scollObjs.Count == 0)
        {
            _lblNoSale.gameObject.SetActive(true);
        }
        else
        {
            _lblNoSale.gameObject.SetActive(false);
        }
        isShopMain = false;
    }

    /// <summary>
    /// Lists the product whose item ID is VIPBuff, with every price entry shown.
    /// </summary>
    public void OnClickVIP()
    {
        _sprMarkMain.gameObject.SetActive(false);
        _sprMarkCrystal.gameObject.SetActive(false);
        _sprMarkStamina.gameObject.SetActive(false);
        _sprMarkCosume.gameObject.SetActive(false);
        _sprMarkVIP.gameObject.SetActive(true);
        _sprMarkEvent.gameObject.SetActive(false);
        _sprMarkCostume.gameObject.SetActive(false);
        _lblNoSale.gameObject.SetActive(false);

        RemoveSlot();
        SetProductByID("VIPBuff");
        DelayedCall.delayCall(this.gameObject, 0.02f, Reposition);
        isShopMain = false;
    }

    public void OnClickCostume()
    {
        Object.Destroy(this.gameObject);
        LobbyMain.GoCostume();
    }

    /// <summary>
    /// The marks switch at once, but the grid is cleared and filled only after the crystal data
    /// request succeeds. On a nonzero code the old grid stays and isShopMain keeps its value.
    /// </summary>
    public void OnClickCrystal()
    {
        _sprMarkMain.gameObject.SetActive(false);
        _sprMarkCrystal.gameObject.SetActive(true);
        _sprMarkStamina.gameObject.SetActive(false);
        _sprMarkCosume.gameObject.SetActive(false);
        _sprMarkVIP.gameObject.SetActive(false);
        _sprMarkEvent.gameObject.SetActive(false);
        _sprMarkCostume.gameObject.SetActive(false);
        _lblNoSale.gameObject.SetActive(false);

        ClientNet.webServer.REQ_CrystalDataLoad((rcode, data) =>
        {
            if (rcode != 0)
            {
                return;
            }
            // Crystal data is refreshed before SetProduct reads CrystalBuy from ProductData.
            ProductData.UpdateCrystal(data);

            UI_Tweener.TweenAlpha(_sprMarkCrystal.gameObject, 0.7f, 0, 1.0f);  
            RemoveSlot();

            SetProduct("CrystalBuy");
            DelayedCall.delayCall(this.gameObject, 0.02f, Reposition);
            isShopMain = false;
        });
        
    }

    public void OnClickStamina()
    {
        _sprMarkMain.gameObject.SetActive(false);
        _sprMarkCrystal.gameObject.SetActive(false);
        _sprMarkStamina.gameObject.SetActive(true);
        _sprMarkCosume.gameObject.SetActive(false);
        _sprMarkVIP.gameObject.SetActive(false);
        _sprMarkEvent.gameObject.SetActive(false);
        _sprMarkCostume.gameObject.SetActive(false);
        _lblNoSale.gameObject.SetActive(false);

        // Unlike the crystal tab, the stamina tab fills its grid right away with no server
        // request.
        UI_Tweener.TweenAlpha(_sprMarkStamina.gameObject, 0.7f, 0, 1.0f);  

        RemoveSlot();
		SetProduct("ProductStamina");
		// This tab repositions on a fixed-update call instead of after 0.02 seconds.
		DelayedCall.onFixedUpdateCall(this.gameObject, Reposition);
        isShopMain = false;
    }

    /// <summary>
    /// Adds one slot for the first price of ProductStartPackage, with index 0.
    /// </summary>
    void SetStarterPackProduct()
    {
        GameObject slot = (GameObject)Resources.Load("Prefabs/UI/lobby/Shop/BtnProduct", typeof(GameObject));
        
        ProductInfo info = ProductData.GetProduct("ProductStartPackage");
		GameObject  go = NGUITools.AddChild(_gridProduct.gameObject, slot);
        BtnProduct slotInfo = go.GetComponent<BtnProduct>();
		slotInfo.setData(info, info.PriceInfo[0], 0);
        _scollObjs.Add(go);
    }
    /// <summary>
    /// Adds one slot per entry of data["one_day_package"]["product"], resolving each product_sub_id
    /// to its price info and product. A slot is marked sold out when its product_buy is true.
    /// </summary>
    void SetOneDayProduct(JSONObject data)
    {
        GameObject slot = (GameObject)Resources.Load("Prefabs/UI/lobby/Shop/BtnProduct", typeof(GameObject));
        
        //한정권 종류
        JSONObject package_array = data["one_day_package"];
        JSONObject product = package_array["product"];

        for (int i = 0; i < product.Count; ++i)
        {
            string sub_id = product[i]["product_sub_id"].str;
            bool product_buy = product[i]["product_buy"].b; // 구매 여부

            ProductPriceInfo priceInfo = ProductData.GetProductBySubID(sub_id);
            ProductInfo info = ProductData.GetProduct(priceInfo.productID);
            GameObject go = NGUITools.AddChild(_gridProduct.gameObject, slot);
            BtnProduct slotInfo = go.GetComponent<BtnProduct>();
            slotInfo.setData(info, priceInfo, 0);

            if (product_buy)// 한정권을 구매 했을 경우
            {
                // 구매불가 처리
                slotInfo.setSoldOut();
            }

            _scollObjs.Add(go);
        }
    }
	void SetProduct(string productID, bool onlyEventOrSale = false)
    {
        ProductInfo info = ProductData.GetProduct(productID);

        SetProduct(info, onlyEventOrSale);
    }
	/// <summary>
	/// Adds a BtnProduct slot for each price info. With onlyEventOrSale set, it skips entries that
	/// have no sale, no event and no day count. It also skips the CrystalBuy StartPackage once
	/// DoStartPackage is true. Also shows the back button, so the back key returns to the main
	/// menu.
	/// </summary>
	void SetProduct(ProductInfo info, bool onlyEventOrSale = false)
    {
        _btnBack.gameObject.SetActive(true);
        _gridProduct.gameObject.SetActive(true);

		int debugIndex = 0;
        GameObject slot = (GameObject)Resources.Load("Prefabs/UI/lobby/Shop/BtnProduct", typeof(GameObject));
        for (int i = 0; i < info.PriceInfo.Count; i++)
        {
            
            ProductPriceInfo priceInfo = info.PriceInfo[i];
            if (onlyEventOrSale && priceInfo.Sale == 0 && priceInfo.Event.Count == 0 && priceInfo.DayCount == 0)
            {
                continue;
            }

            if (priceInfo.productID == "CrystalBuy" && priceInfo.SubId == "StartPackage" && UserAccount.DoStartPackage)
            {
                continue;
            }
            GameObject go = NGUITools.AddChild(_gridProduct.gameObject, slot); 
            BtnProduct btn = go.GetComponent<BtnProduct>();
			btn.setData(info, priceInfo, debugIndex);

            // Only DayCount 0 entries advance the index, so prices with DayCount 0, 3, 0 get the
            // indexes 0, 1, 1.
            if (priceInfo.DayCount == 0)
            {
                ++debugIndex;
            }

            _scollObjs.Add(go);
            gridWidth = go.GetComponent<UIWidget>().width;
        }        
    }

	/// <summary>
	/// Fills the grid from every product of the given type, in the order ProductData returns them.
	/// </summary>
	void SetProductByType(string type, bool onlyEventOrSale = false)
    {
        _btnBack.gameObject.SetActive(true);
        _gridProduct.gameObject.SetActive(true);

        List<ProductInfo> infos = ProductData.GetProductByType(type);
        for (int j = 0; j < infos.Count; j++)
        {
            ProductInfo info = infos[j];
			SetProduct(info, onlyEventOrSale);
        }        
    }
    
    void SetProductByID(string id, bool onlyEventOrSale = false)
    {
        _btnBack.gameObject.SetActive(true);
        _gridProduct.gameObject.SetActive(true);

        ProductInfo info = ProductData.GetProductByItemID(id);
		SetProduct(info, onlyEventOrSale);
    }

    /// <summary>
    /// While the back button is visible, which is on any tab, the back key returns to the main
    /// menu; on the main menu it closes the shop.
    /// </summary>
    public void OnClickBackKey()
    {
        if (_btnBack.gameObject.activeSelf)
        {
            OnClickBackBtn();
        }
        else
        {
            OnClickClose();
        }
    }
}
