/*
 * Confirmation popup for refreshing a shop. Pop creates it and looks up the refresh product, and
 * SetData shows that product's price and a currency icon. OnOK sends the reset request, closes at
 * once, and refreshes the shop item list when the reply arrives. Cancel and the back key close
 * without a request.
 */
using UnityEngine;

public class popShopRefresh : Panel
{
	public UILabel _lblTitle;
	public UILabel _lblDesc;
	public UILabel _lblPayType;
	public UISprite _sprPayIcon;
	public UILabel _lblPayCount;

	string _storeType;
	ProductPriceInfo _pInfo;

	public static popShopRefresh Pop(string storeType)
	{
		GameObject objPop = NGUIScene.AddChild("Prefabs/UI/lobby/Shop/popShopRefresh");
		popShopRefresh pop = objPop.GetComponent<popShopRefresh>();
		pop.SetData(storeType);
		return pop;
	}

	void Awake()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, new System.Action( OnCancel ) );
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup , new System.Action ( OnCancel ) );
	}

	/// <summary>
	/// Close destroys the popup instead of running the base Panel close.
	/// </summary>
	public override void Close()
	{
		NGUITools.Destroy(gameObject);
	}

	public void SetData (string storeType)
	{
		_storeType = storeType;

		int refreshCount = 0;

		// refreshCount is fixed at zero, so the lookup always uses sub ID ProductResetStore_1.
		_pInfo = ProductData.GetProductBySubID("ProductResetStore_" + (refreshCount + 1));
		_lblPayCount.text = _pInfo.Price.ToString();
		// Price types are matched case-insensitively; an unrecognised type leaves the icon
		// unchanged.
		if (_pInfo.PriceType.ToLower() == "gold")
		{
			_sprPayIcon.setTexture("invenAtlas", "icon_gold2", true);
		}
		else if (_pInfo.PriceType.ToLower() == "crystal")
		{
			_sprPayIcon.setTexture("LobbyAtlas", "icon_cristal", true);
		}
		else if (_pInfo.PriceType.ToLower() == "potion")
		{
			_sprPayIcon.setTexture("Dungeon_Atlas", "icon_hp_potion 1", true);
		}
		else if (_pInfo.PriceType.ToLower() == "friend" || _pInfo.PriceType.ToLower() == "friend_point" || _pInfo.PriceType.ToLower() == "friend_ship")
		{
			_sprPayIcon.setTexture("LobbyAtlas", "icon_friendship", true);
		}
	}

	public void OnOK()
	{
		ClientNet.webServer.REQ_StoreReset(_storeType, _pInfo.SubId, (int rcode, JSONObject data)=>
		{
			// The VIP data and the shop list are updated only on a zero result code.
			if(rcode != 0) return;
			VIP_Manager.RecvVipData(data["vip_info"]);
			PopShopItem popShopItem = UI_Utill.GetComponentFromRoot<PopShopItem>();
			popShopItem.SetData(_storeType, data);
		});

		// The popup closes before the reply arrives, so the callback relies only on the stored
		// store type and the shop found from the root.
		Close();
	}

	public void OnCancel()
	{
		Close();
	}
}
