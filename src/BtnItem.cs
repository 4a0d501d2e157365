/*
 * Fills one store slot from a server JSON record and lets the player buy it. setData stores the
 * store type and the record. It picks the currency icon from PriceType and the item icon and title
 * from ProductType, and shows the sold-out sprite when count is 0. OnClickBuy needs setData to
 * have run first. Inside a confirm dialog it rereads slot_num and Id from the stored record and
 * sends them with the store type. On a zero result code it marks the slot sold out and shows the
 * rewards. The sold-out sprite's active state is the only purchase lock.
 */
using UnityEngine;

public class BtnItem : MonoBehaviour
{
	public UISprite _sprSoldOut;
	public UISprite _sprCurruncy;
	public UILabel _lblPrice ;
	public UISprite _sprDisable ;
	
	public InvenItemInfo _itemIcon ;
	public UILabel _lblTitle ;
	
	[HideInInspector]
	public ItemBase _info ;
	[HideInInspector]
	public JSONObject _json ;
	[HideInInspector]
	public string _storeType ;
		
	

		

	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f) ;
	}
    
    //상점에 아이템 세팅
	public void setData(string storeType, JSONObject data) {
		

		_storeType = storeType ;
		_json = data ;
		// Numbers come through the JSON node's float field and are truncated to int.
		int slot_num = (int)_json["slot_num"].n;		
		string idStr = _json["Id"].str ;
		int count = (int)_json["count"].n ;
		string itemType = _json["ProductType"].str ;

		string priceType = (_json["PriceType"].str ) ;
		int price = (int)_json["Price"].n ;
		int expTime = (int)_json["ExpireHour"].n ;
		
		
		
		_lblPrice.text = price.ToString() ;
		
		// A PriceType matching none of these branches leaves the currency sprite as it was.
		if(priceType == "Crystal") {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_cristal", true) ;
		}
		else if(priceType == "Gold") {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_gold", true) ;
		}
		else if(priceType == "Friend") {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_friendspoint", true) ;
		}
		else if(priceType == "ArenaPoint") {
			UI_Utill.setTexture(_sprCurruncy, "Arena", "icon_coin", true) ;
		}
		else if(priceType == "CrusadePoint") {
			UI_Utill.setTexture(_sprCurruncy, "LobbyAtlas", "icon_cru_coin", true) ;
		}
		else if(priceType == "GuildCoin") {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_friendspoint", true) ;
		}
		
		
		if(itemType == "Potion") {
			_itemIcon.SetData( "Potion", "Potion", count, gameObject, "icon");
			_lblTitle.text = LocalizeManager.Translate("포션");
		}
		else if(itemType == "Stamina") {
			_itemIcon.SetData( "Stamina", "Stamina", count, gameObject, "icon");
			_lblTitle.text = LocalizeManager.Translate("스태미나");
		}
		else if(itemType == "Armor") {
			ArmorInfo ArmorInfo = ArmorData.GetData(idStr);
			_itemIcon.SetData(ArmorInfo, count, gameObject, "icon");
			_lblTitle.text = ArmorInfo.Name ;
		}
		else if(itemType == "Weapon") {
			WeaponInfo WeaponInfo = WeaponData.GetData(idStr);
			_itemIcon.SetData(WeaponInfo, count, gameObject, "icon");
			_lblTitle.text = WeaponInfo.Name ;
		}
		else if(itemType == "Accessory") {
			AccessoryInfo AccessoryInfo = AccessoryData.GetData(idStr);
			_itemIcon.SetData(AccessoryInfo, count, gameObject, "icon");
			_lblTitle.text = AccessoryInfo.Name ;
		}
		else {
			// Any ProductType not listed above is looked up as a material id.
			MaterialInfo MaterialInfo = MaterialData.GetData(idStr);
			_itemIcon.SetData(MaterialInfo, count, gameObject, "icon");
			_lblTitle.text = MaterialInfo.Name ;
		}

		// A zero count starts the slot in the sold-out state, which makes OnClickBuy return at
		// once.
		if(count == 0){
			_sprSoldOut.gameObject.SetActive(true);
		}
		else{
			_sprSoldOut.gameObject.SetActive(false);
		}
		
		_itemIcon.setBottomString("X" + count.ToString()) ;
    }

	//구매 클릭
	public void OnClickBuy() {
		if(_sprSoldOut.gameObject.activeSelf) {
			return ;
		}
		
		string message = LocalizeManager.Translate("구매 하시겠습니까?");

		popMsgBox.Pop(message, popMsgBox.MT_OK_CANCEL, delegate(object o) {
			int slot_num = (int)_json["slot_num"].n;		
			string idStr = _json["Id"].str ;
			ClientNet.webServer.REQ_StoreBuy(_storeType, slot_num, idStr, delegate(int rcode, JSONObject data) {
				// On a nonzero result nothing changes, so the slot stays buyable.
				if(rcode != 0) {
					return ;
				}
				
				// Setting the sold-out sprite locally blocks a second purchase of the same slot
				// without reloading the list.
				_sprSoldOut.gameObject.SetActive(true);	
				_itemIcon.setBottomString("0") ;
				popItemGetList.pop(data, LocalizeManager.Translate("구매완료"));

				UI_Utill.RecvReward(data);
			});
		});
	}

	public void OnLongClick() {
		
		_itemIcon.onLongClick() ;
	}

	public void OnUnClick() {
		
		_itemIcon.onUnClick() ;
	}
}
