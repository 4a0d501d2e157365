/*
 * Renders one purchasable product row and handles its purchase. setData writes the price and
 * currency icon, then branches on productID to set the icon, count and bonus labels. For a running
 * buff or an active monthly card it swaps the product icon for the equip overlay with remaining
 * time. After that it builds the event banner for Cash products with events, sets the sale and
 * event marks, and writes event bonus text for non-cash products. OnClickBuy passes _priceInfo to
 * BuyingUtill.BuyProduct with OnBuyEnd as callback. OnBuyEnd updates the row or asks PopShop to
 * refresh, so setData must run before any click.
 */
using UnityEngine;

public class BtnProduct : MonoBehaviour
{
	public UISprite _sprMarkNew ;
	public UISprite _sprMarkSale ;
	public UISprite _sprMarkEvent ;
	public UISprite _sprMarkLimited ;
	public UISprite _sprProductIcon ;
	public UISprite _sprCurruncy ;
	public UILabel _lblBonus ;
	public UILabel _lblCount ;
	public UILabel _lblPrice ;
	public UILabel _lblRemain ;
	/// <summary>
	/// Overlay holding front and back icons; it replaces _sprProductIcon while a buff is running or
	/// a monthly card is active.
	/// </summary>
	public UIWidget _equip;
	public UISprite _equipApply;
	public UISprite _equipIconFront;
	public UISprite _equipIconBack;

	/// <summary>
	/// The banner and its two grids are filled only by MakeEventBanner: icons go into
	/// _EventItemGrid and plus signs into _EventPlusGrid.
	/// </summary>
	public UISprite _EventBanner ;
	public UIGrid _EventItemGrid ;
	public UIGrid _EventPlusGrid ;

	public UILabel _lblEventTitle ;

    public UILabel _lblDesc ;
    
    /// <summary>
    /// Set by setData and read by every later click and callback.
    /// </summary>
    ProductPriceInfo _priceInfo ;
	ProductInfo _productInfo ;
	
	
	
	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f) ;
	}


	/// <summary>
	/// The sold-out text written into _lblRemain is what OnClickBuy compares against, so this label
	/// doubles as the sold-out flag.
	/// </summary>
	public void setSoldOut() {
		_lblPrice.text = string.Empty;
		_sprCurruncy.gameObject.SetActive(false);
		_lblRemain.text = LocalizeManager.Translate("품절");
	}

	//상품 정보 세팅
	public void setData(ProductInfo productInfo, ProductPriceInfo priceInfo, int level) {
		_productInfo = productInfo ;
		_priceInfo = priceInfo ;
 
		float originalPrice = _priceInfo.Price ;
	
		//판매가격
		_lblPrice.text = originalPrice.ToString() ;

		//가격 유형에 따른 아이콘 표시 수정
		if( _priceInfo.PriceType == "Cash" ) {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_cash", true) ;
		}
		else if(_priceInfo.PriceType == "Crystal" ) {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_cristal", true) ;
		}
		else if(_priceInfo.PriceType == "Gold" ) {
			UI_Utill.setTexture(_sprCurruncy, "pubAtlas", "icon_gold2", true) ;
		}
		else if(_priceInfo.PriceType == "Friend" 
		        || _priceInfo.PriceType == "FriendFree") {
			UI_Utill.setTexture(_sprCurruncy, "LobbyAtlas", "icon_friendship", true) ;
		}
		
		// The labels are emptied first so each branch below starts from blank text, and the buff
		// branches can append to _lblBonus with +=.
		_lblBonus.text = string.Empty ;
		_lblDesc.text = string.Empty;
		_lblCount.text = string.Empty ;
		_lblRemain.text = string.Empty;

        //상품 아이디 별 이펙트 추가
		if(_priceInfo.productID == "ProductStartPackage") {
			_sprMarkLimited.gameObject.SetActive(true) ;
			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_starter", true) ;
			_lblCount.text = LocalizeManager.Translate("스타터팩");
			_lblBonus.text = LocalizeManager.Translate("{0}인 {1}회만 구매가능");
		}
		else if(_priceInfo.productID == "ProductOneDayPackage") {
			_sprMarkLimited.gameObject.SetActive(true) ;
			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_limited_sale", true) ;
			_lblCount.text = _priceInfo.Desc;
			_lblBonus.text = LocalizeManager.Translate("{0}일 {1}회만 구매가능", 1, 1);
		}
		else if(_priceInfo.productID == "ProductVIPBuff") {
			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_pub_vipbuff", true) ;
			_lblCount.text = _priceInfo.Desc;

			// The buff lookup uses the first ItemId, so this product needs at least one.
			UsingBuffInfo buff = BuffManager.GetBuffinfo(_productInfo.ItemId[0]) ;
			
			if(buff != null) {
				_equip.gameObject.SetActive(true);
				_equipApply.gameObject.SetActive(true);
				_sprProductIcon.gameObject.SetActive(false);
				UI_Utill.setTexture(_equipIconFront, "pubAtlas", "icon_pub_vipbuff", true);
				UI_Utill.setTexture(_equipIconBack, "pubAtlas", "icon_pub_vipbuff", true);
				
				// prog_time is split as seconds: 5400 gives 1 hour and 30 minutes, and only "1
				// hour" is shown; 1500 gives 0 hours and 25 minutes, so the minutes text is used
				// instead.
				int duration_hour = buff.prog_time/3600 ;
				int duration_min = (buff.prog_time%3600)/60 ;
				int duration_day = duration_hour/24;
				string durationString = string.Empty;
				if(duration_hour == 0)
				{
					durationString = LocalizeManager.Translate("[ff0066]({0}분 남음)[-]", duration_min);
				}else
				{
					durationString = LocalizeManager.Translate("[ff0066]({0}시간 남음)[-]", duration_hour);
				}
				
				_lblBonus.text += "\n" + durationString ;
			}
			else {
                _equip.gameObject.SetActive(false);
			}
		}
		//크리스탈 구매 특별 이벤트 있는 아이템 별 초기화
		else if(_priceInfo.productID == "CrystalBuy") {
			// SubId StartPackage is checked before DayCount, so a start package never takes the
			// monthly card path.
			if(_priceInfo.SubId == "StartPackage") {
				
				
				_sprMarkLimited.gameObject.SetActive(true) ;
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_starter", true) ;
				_lblCount.text = "1200 Crystals";
				_lblBonus.text = LocalizeManager.Translate("{0}인 {1}회만 구매가능");

			}
			else if(_priceInfo.DayCount > 0) {
				_lblDesc.gameObject.SetActive(true);
				// While PlayerHeros._d_day is above zero the card is already owned: the price and
				// currency are hidden and the overlay shows the days left.
				if(PlayerHeros._d_day > 0) {
					_lblPrice.text = string.Empty;
					_sprCurruncy.gameObject.SetActive(false);
					
					_equip.gameObject.SetActive(true);
					_sprProductIcon.gameObject.SetActive(false);
					UI_Utill.setTexture(_equipIconFront, "LocalizeUI", "icon_30card", true);
					UI_Utill.setTexture(_equipIconBack, "LocalizeUI", "icon_30card", true);
					// Both overlay icons are moved onto the product icon's spot so the card
					// appears where the icon was.
					_equipIconFront.gameObject.transform.localPosition = _sprProductIcon.gameObject.transform.localPosition;
					_equipIconBack.gameObject.transform.localPosition = _sprProductIcon.gameObject.transform.localPosition;
					
					string dDay = LocalizeManager.Translate("[ff0066]{0}일 남음[-]", PlayerHeros._d_day);
					_lblRemain.text += dDay;
					_lblCount.text = LocalizeManager.Translate("월간 카드 {0}일", _priceInfo.DayCount);
					_lblBonus.text = LocalizeManager.Translate("상품은 매일 우편함을 통해 지급됩니다.");
				}else
				{
					_sprCurruncy.gameObject.SetActive(true);
					UI_Utill.setTexture(_sprProductIcon, "LocalizeUI", "icon_30card", true) ;
					// The third value is the total over the period: DayCount 30 with
					// Product[0].Count 100 gives 3000.
					_lblDesc.text = LocalizeManager.Translate("{0}일 동안 매일 {1}개씩 보석 지급 \n(최대 {2}개 보석획득)", _priceInfo.DayCount, _priceInfo.Product[0].Count, _priceInfo.DayCount * _priceInfo.Product[0].Count);
				}
			}
			else {
				// The icon name is built from level+1: level 0 gives icon_shop_cristal01 and level
				// 2 gives icon_shop_cristal03.
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_cristal0"+ (level+1), true) ;
				_lblCount.text = BuyingUtill.GetProductCountStr(_priceInfo) ;
				
				_equip.gameObject.SetActive(false) ;
			}
		}
		//골드 구매
		else if(_priceInfo.productID == "ProductGold") {
			_equip.gameObject.SetActive(false);

			if( _priceInfo.Product[0].Count != 0)
			{
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_goldbox", true) ;
            }
			else
			{
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_goldbox", true) ;
			}
            
            _lblCount.text = BuyingUtill.GetProductCountStr(_priceInfo) ;
			// With purchases left the bonus shows remaining over maximum, for example 3/5; at zero
			// or below it shows the exhausted text.
			if(VIP_Manager.gold_buy_count <= 0) {
				_lblBonus.text = LocalizeManager.Translate("({0})", LocalizeManager.Translate("구매회수 소진"));
			} else {
				_lblBonus.text = LocalizeManager.Translate("({0} {1}/{2})",LocalizeManager.Translate("구매가능"),VIP_Manager.gold_buy_count,VIP_Manager.max_gold_buy_count );
			}
		}
		//스태미나 구매
		else if(_priceInfo.productID == "ProductStamina") {
			_equip.gameObject.SetActive(false);
			
			// The icon is chosen by the first product's count: 50 and 100 have their own icons,
			// and any other count uses the last one.
			if(_priceInfo.Product[0].Count == 50) {
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_charge_stamina01", true) ;
			}
			else if(_priceInfo.Product[0].Count == 100) {
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_charge_stamina03", true) ;
			}
			else {
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_charge_stamina04", true) ;
			}
			
			_lblCount.text = BuyingUtill.GetProductCountStr(_priceInfo) ;

			if(VIP_Manager.stamina_buy_count <= 0) {
				_lblBonus.text = LocalizeManager.Translate("({0})", LocalizeManager.Translate("구매회수 소진"));
			} else {
				_lblBonus.text = LocalizeManager.Translate("({0} {1}/{2})",LocalizeManager.Translate("구매가능"),VIP_Manager.stamina_buy_count,VIP_Manager.max_stamina_buy_count );
			}
		}
		else if(_priceInfo.productID == "ProductPotion") {
			_equip.gameObject.SetActive(false);
			
			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_potion", true) ;
			
			_lblCount.text = BuyingUtill.GetProductCountStr(_priceInfo) ;
			// Shows the potions held at the time setData runs; OnBuyEnd rewrites this after a
			// potion purchase.
			_lblBonus.text = LocalizeManager.Translate("현재 소지량 : {0}", PlayerHeros.CurPotion);
		}
		else if(_priceInfo.productID == "ProductGoldBuff" || _priceInfo.productID == "ProductExpBuff") {
			if(_priceInfo.productID == "ProductGoldBuff") {
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_gold_booster", true) ;
				_lblCount.text = LocalizeManager.Translate("골드부스터");
			}
			else {
				UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_exp_booster", true) ;
				_lblCount.text = LocalizeManager.Translate("경험치부스터");
			}

            //버프 정보는 BuffInfoListData에 id카드를 읽어서 버프 description(즉 버프설명이 적혀져있다.)
			for(int i=0; i<_productInfo.ItemId.Count; ++i) {
				if(_lblBonus.text.Length > 0) {
					_lblBonus.text += "\n";
				}
				BuffInfo buffInfo = BuffInfoListData.GetData(_productInfo.ItemId[i]);
				
				if(buffInfo != null) {
					_lblBonus.text += buffInfo.DescInfo ;
				}
			}
			
			// The overlay reflects only the buff of the first ItemId; its remaining time is
			// formatted the same way as in the VIP branch.
			UsingBuffInfo buff = BuffManager.GetBuffinfo(_productInfo.ItemId[0]) ;
			
			if(buff != null) {
				_equip.gameObject.SetActive(true);
				_sprProductIcon.gameObject.SetActive(false);

				if(_priceInfo.productID == "ProductGoldBuff") {
					UI_Utill.setTexture(_equipIconFront, "pubAtlas", "icon_gold_booster", true);
					UI_Utill.setTexture(_equipIconBack, "pubAtlas", "icon_gold_booster_on", true);
				}
				else if(_priceInfo.productID == "ProductExpBuff") {
					UI_Utill.setTexture(_equipIconFront, "pubAtlas", "icon_exp_booster", true);
					UI_Utill.setTexture(_equipIconBack, "pubAtlas", "icon_exp_booster_on", true);
				}
				
				int duration_hour = buff.prog_time/3600 ;
				int duration_min = (buff.prog_time%3600)/60 ;
				int duration_day = duration_hour/24;
				string durationString = string.Empty;
				if(duration_hour == 0)
				{
					durationString = LocalizeManager.Translate("[ff0066]({0}분 남음)[-]", duration_min);
				}
				else
				{
					durationString = LocalizeManager.Translate("[ff0066]({0}시간 남음)[-]", duration_hour);
				}
				
				_lblBonus.text += "\n" + durationString ;
			}
			else {
                _equip.gameObject.SetActive(false) ;
			}
		}
		
		//캐쉬 구매인 경우에는 이벤트도 많기 때문에 이벤트 배너를 붙여서 구매하도록 하고,
		//캐쉬 구매가 아닌 경우 아래의 bonus 정보에 해당 이벤트 정보를 표시한다.
		//캐쉬구매 이벤드는 배너로 표시하도록 하여 좀더 눈에 잘 띄게 만듬...
		if(_priceInfo.PriceType == "Cash" && _priceInfo.Event.Count > 0 ) {
			MakeEventBanner() ;
		}
		else {
			_EventBanner.gameObject.SetActive(false) ;
		}
		
		//할인율 표시
		if(_priceInfo.Sale > 0) {
			_sprMarkSale.gameObject.SetActive(true) ;
			_sprMarkEvent.gameObject.SetActive(false) ;
		}
		else {
			_sprMarkSale.gameObject.SetActive(false) ;
			if(_priceInfo.Event.Count > 0 || _priceInfo.DayCount > 0) {
				_sprMarkEvent.gameObject.SetActive(true) ;
			}
			else {
				_sprMarkEvent.gameObject.SetActive(false) ;
			}
		}
		
		//캐쉬 구매 뿐만 아니라 다른 화폐로도 진행되는 이벤트도 존재한다.
		if(_priceInfo.productID != "ProductPotion" 
		   && _priceInfo.productID != "ProductGoldBuff" 
		   && _priceInfo.productID != "ProductExpBuff"
		   && _priceInfo.PriceType != "Cash"
		   && _priceInfo.Event.Count > 0) {

			string bonusText = string.Empty;

            for (int i = 0; i < _priceInfo.Event.Count; ++i)
            {
				// Events are joined by newlines, and an event of an unhandled type still adds its
				// separator.
				if(i > 0) {
					bonusText += "\n";
				}
				// When EventType is set it names the reward kind; otherwise the Id is read as the
				// kind, and only Gold and Crystal are handled there.
				if(!string.IsNullOrEmpty(_priceInfo.Event[i].EventType)) {
					if(_priceInfo.Event[i].EventType == "Gold") {
						bonusText += "+" + LocalizeManager.Translate("골드") + " " + _priceInfo.Event[i].Count.ToString();
					}
					else if(_priceInfo.Event[i].EventType == "Crystal") {
						bonusText += "+" + LocalizeManager.Translate("크리스탈") + " " + _priceInfo.Event[i].Count.ToString();
					}
					else if(_priceInfo.Event[i].EventType == "Stamina") {
						bonusText += "+" + LocalizeManager.Translate("스태미나") + " " + _priceInfo.Event[i].Count.ToString();
					}
					else if(_priceInfo.Event[i].EventType == "Material") {
						MaterialInfo mInfo = MaterialData.GetData(_priceInfo.Event[i].Id);
						// A material id with no MaterialData entry adds no text.
						if (mInfo != null)
							bonusText += "+" + mInfo.Name + " " + _priceInfo.Event[i].Count.ToString();
					}
				}
				else {
					if(_priceInfo.Event[i].Id == "Gold") {
						bonusText += "+" + LocalizeManager.Translate("골드") + " " + _priceInfo.Event[i].Count.ToString();
					}
					else if(_priceInfo.Event[i].Id == "Crystal") {
						bonusText += "+" + LocalizeManager.Translate("크리스탈") + " " + _priceInfo.Event[i].Count.ToString();
					}
				}
				
			}
			
			_lblBonus.text = bonusText ;
		}
	}
	

	//구입 버튼 클릭
	public void OnClickBuy() {
		// The start package is refused here once UserAccount.DoStartPackage is set, before any
		// sold-out check.
		if(UserAccount.DoStartPackage && _priceInfo.productID == "CrystalBuy" && _priceInfo.SubId == "StartPackage")
		{
		    popMsgBox.Pop("You can not buy anymore.", popMsgBox.MT_NO_BTN);
		    return;
		}

		// Relies on setSoldOut having written exactly this translated text.
		if(_lblRemain.text == LocalizeManager.Translate("품절")) {
			return;
		}

		// Buff products pass their first ItemId to the purchase, and all others pass an empty
		// string.
		if(_priceInfo.productID == "ProductGoldBuff" || _priceInfo.productID == "ProductExpBuff") {
			BuyingUtill.BuyProduct(_priceInfo, _productInfo.ItemId[0], new System.Action<int,JSONObject>(OnBuyEnd));
		}
		else {
			BuyingUtill.BuyProduct(_priceInfo, string.Empty, new System.Action<int,JSONObject>(OnBuyEnd));
		}
	}
	
	
	//구매완료
	void OnBuyEnd(int rcode, JSONObject data) {
		// Any nonzero result code leaves the row as it was.
		if(rcode != 0) {
			return ;
		}
		
		
		// A bought start package removes its own row and the shop repositions the rest. A one-day
		// package is marked sold out, and stamina reopens the stamina list so the purchase counts
		// refresh.
		if(_priceInfo.productID == "ProductStartPackage") {
			NGUITools.Destroy(gameObject) ;
			PopShop popShop = UI_Utill.GetComponentFromRoot<PopShop>(false) ;
			popShop.Reposition() ;
		}
		else if(_priceInfo.productID == "ProductOneDayPackage") {
			setSoldOut();
		} else if (_priceInfo.productID == "ProductStamina") {
            PopShop popShop = UI_Utill.GetComponentFromRoot<PopShop>(false);
            popShop.OnClickStamina();
        }
		
		// The potion label is refreshed from PlayerHeros.CurPotion only when the response carries
		// a potion field.
		if(data.HasField("potion") && _priceInfo.productID == "ProductPotion") {
			_lblBonus.text = LocalizeManager.Translate("현재 소지량 : {0}", PlayerHeros.CurPotion);
		}
		
		// A response with buff_info makes the parent PopShop reopen the VIP list, which rebuilds
		// the buff rows and their remaining times.
		if(data.HasField("buff_info")) {
			PopShop popShop = UI_Utill.GetComponentToParent<PopShop>(gameObject, false) ;
			popShop.OnClickVIP() ;
		}
	}
	
	public void OnLongClick() {
	}
	
	public void OnUnClick() {
	}
	
	
	
	
	//이벤트 배너 아이템 아이콘 생성
	UISprite AddItemSprite(GameObject ItemTemplate) {
		
		// Clones the hidden template and activates it, then parents it under _EventItemGrid and
		// returns its sprite. The local transform is reset because assigning transform.parent
		// keeps the world pose, which would leave an offset inside the grid.
		GameObject itemSprite = Instantiate(ItemTemplate) as GameObject ;
		itemSprite.gameObject.SetActive(true) ;
		UISprite iconSprite = itemSprite.GetComponent<UISprite>() ;
		
		Transform tr = itemSprite.gameObject.transform ;
		tr.parent = _EventItemGrid.gameObject.transform ;
		tr.localPosition = Vector3.zero ;
		tr.localRotation = Quaternion.identity ;
		tr.localScale = Vector3.one ;
		itemSprite.gameObject.layer = _EventItemGrid.gameObject.layer ;
		
		return iconSprite ;
	}
	
	
	//이벤트 배너 생성
	void MakeEventBanner() {
		
		
		// Start packages get a fixed title; all other rows use the translated event bonus title.
		if(_priceInfo.SubId == "StartPackage") {
			_lblEventTitle.text = "Items will be sent to the mail!" ;
		}
		else {
			_lblEventTitle.text = LocalizeManager.Translate("이벤트 보너스") ;
		}
		
		// Only these three exact prices get a colored title, and every other price is white.
		if(_priceInfo.Price == 110000){
			_lblEventTitle.color = new Color(1f,0.34117648f,0.050980393f);
		}else if(_priceInfo.Price == 55000){
			_lblEventTitle.color = new Color(0.9882353f,1f,0.050980393f);
		}else if(_priceInfo.Price == 33000){
			_lblEventTitle.color = new Color(0.19607843f,0.99607843f,0.9098039f);
		}else{
			_lblEventTitle.color = Color.white;
		}
		
		// The product icon and count label are pushed to fixed heights to make room for the
		// banner.
		Vector3 pos = _sprProductIcon.transform.localPosition;
		pos.y = -10f;
		_sprProductIcon.transform.localPosition = pos;
		
		pos = _lblCount.transform.localPosition;
		pos.y = -18f;
		_lblCount.transform.localPosition = pos;
		
		_EventBanner.gameObject.SetActive(true) ;
	
		// The templates are found by name anywhere under this row. They are hidden and reparented
		// to the row itself so that only clones sit in the grids.
		GameObject templateIcon = UI_Utill.findGameObjectRecursively(gameObject, "templateIcon") ;
		GameObject templatePlus = UI_Utill.findGameObjectRecursively(gameObject, "templateLabelPlus") ;
		
		templateIcon.gameObject.SetActive(false);
		templateIcon.transform.parent = transform;
		templatePlus.gameObject.SetActive(false);
		templatePlus.transform.parent = transform;
		
		// Any Core material sets this flag, and all of them together become a single bundle icon
		// added after the loop.
		bool additionalCore = false;
		
		int itemCount = 0 ;
		
		
		//강화석 묶음 표시용 라벨
		UILabel additionalLabelReff = null ;
		
		for(int i=0; i<_priceInfo.Event.Count; i++) {

			// Events with an empty EventType are skipped, and the lowercase comparison makes the
			// type match case-insensitive.
			if(!string.IsNullOrEmpty(_priceInfo.Event[i].EventType)) {

				string category = _priceInfo.Event[i].EventType.ToLower() ;
				
				if(category == "gold") {
					
					itemCount++;
					
					UISprite iconSprite = AddItemSprite(templateIcon) ;
					UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
					lblCount.text = _priceInfo.Event[i].Count.ToString() ;
					UI_Utill.setTexture(iconSprite, "invenAtlas", "icon_gold2", true) ;
				}
				else if(category == "roulettecoin") {
					
					itemCount++;
					
					UISprite iconSprite = AddItemSprite(templateIcon) ;
					UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
					lblCount.text = _priceInfo.Event[i].Count.ToString() ;
					UI_Utill.setTexture(iconSprite, "LobbyAtlas", "icon_roulette_coin", true) ;
				}
				else if(category == "crystal") {
					
					itemCount++;
					
					UISprite iconSprite = AddItemSprite(templateIcon) ;
					UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
					lblCount.text = _priceInfo.Event[i].Count.ToString() ;
					UI_Utill.setTexture(iconSprite, "LobbyAtlas", "icon_cristal", true) ;
				}
				
				else if(category == "potion") {
					
					itemCount++;
					
					UISprite iconSprite = AddItemSprite(templateIcon) ;
					UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
					lblCount.text = _priceInfo.Event[i].Count.ToString() ;
					UI_Utill.setTexture(iconSprite, "Dungeon_Atlas", "icon_hp_potion 1", true) ;
				}
				else if(category == "stamina") {
					
					itemCount++;
					
					UISprite iconSprite = AddItemSprite(templateIcon) ;
					UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
					lblCount.text = _priceInfo.Event[i].Count.ToString() ;
					UI_Utill.setTexture(iconSprite, "pubAtlas", "icon_shop_stamina", true) ;
				}
				
				else if(category == "material") {
					
					if(_priceInfo.Event[i].Id.EndsWith("Core")) {
						additionalCore = true;
					}
					else {
						// Looked up only for its icon name in the non-stone branch below.
						MaterialInfo info = MaterialData.GetData(_priceInfo.Event[i].Id) ;

						//강화석은 하나의 묶음 아이콘으로 합산 표시
						if (_priceInfo.Event[i].Id.Contains("Stone_Reinforce_"))
						{
							if (additionalLabelReff == null)
							{
								itemCount++;

								UISprite iconSprite = AddItemSprite(templateIcon);
								UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false);
								lblCount.text = _priceInfo.Event[i].Count.ToString();

								additionalLabelReff = lblCount;
								UI_Utill.setTexture(iconSprite, "pubAtlas", "Stone_Reinforce_set", true);
							}
							else
							{
								// The running total is kept in the label text itself: counts 5 and
								// then 3 show 5 and then 8.
								int temp = int.Parse(additionalLabelReff.text) + _priceInfo.Event[i].Count;
								additionalLabelReff.text = temp.ToString();
							}
						}
						else
						{
							itemCount++;

							UISprite iconSprite = AddItemSprite(templateIcon);
							UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false);
							lblCount.text = _priceInfo.Event[i].Count.ToString();
							UI_Utill.setTexture(iconSprite, "iconMaterial", info.Icon, true);
						}
					}
				}
			}
		}
		
		// The bundle always shows the fixed count 10, whatever the Core event counts were.
		if(additionalCore) {
			itemCount++;
			
			UISprite iconSprite = AddItemSprite(templateIcon) ;
			UILabel lblCount = UI_Utill.GetComponentRecursively<UILabel>(iconSprite.gameObject, false) ;
			lblCount.text = "10" ;
			UI_Utill.setTexture(iconSprite, "pubAtlas", "core_bundle", true) ;
		}
		
		_EventItemGrid.Reposition() ;
		
		// One plus sign goes between each pair of icons: 3 icons give 2 plus labels, while 0 or 1
		// icon gives none.
		for(int i=0; i<itemCount-1; i++) {
			
			GameObject label = Instantiate(templatePlus) as GameObject ;
			label.gameObject.SetActive(true) ;
			
			Transform tr = label.gameObject.transform ;
			tr.parent = _EventPlusGrid.gameObject.transform ;
			tr.localPosition = Vector3.zero ;
			tr.localRotation = Quaternion.identity ;
			tr.localScale = Vector3.one ;
			// Clones take the item grid's layer so both grids render together.
			label.gameObject.layer = _EventItemGrid.gameObject.layer ;
		}
		
		
		_EventPlusGrid.Reposition() ;
		
	}
}
