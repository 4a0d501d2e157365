/*
 * Sets up one main shop category button from a type string and routes its clicks to the shop
 * popup. setData fills the title, description, icon and banner. OnClick then finds PopShop and
 * picks the handler by comparing the shown title with the same translated keys, so the title is
 * the routing key. The titles for gold and consumables match no handler and get the not-ready
 * message.
 */
using UnityEngine;

public class BtnMain : MonoBehaviour
{
	public UISprite _sprProductIcon ;
	public UISprite _sprBanner ;
	public UILabel _lblTitle ;
	public UILabel _lblDesc ;
	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f) ;
	}
	
	

	public void setData(string type) {
		
		if(type == "event") {
			_sprBanner.gameObject.SetActive(false) ;

			_lblTitle.text = LocalizeManager.Translate("이벤트/할인상품");
			_lblDesc.text = LocalizeManager.Translate("오늘의 할인상품을 한눈에 볼수 있습니다.");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_event", true) ;
			
		}
		else if(type == "crystal"){	
			// The banner shows only while UserAccount.DoFirstBilling is false.
			if(UserAccount.DoFirstBilling == false)
				_sprBanner.gameObject.SetActive(true);
			else
				_sprBanner.gameObject.SetActive(false);

			_lblTitle.text = LocalizeManager.Translate("크리스탈");
			_lblDesc.text = LocalizeManager.Translate("크리스탈을 이용해 강력한 몬스터와 아이템을 구매하세요.");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_main_cristal", true) ;
		}
		else if(type == "stamina") {
			
			_sprBanner.gameObject.SetActive(false) ;
			_lblTitle.text = LocalizeManager.Translate("스테미너");
			_lblDesc.text = LocalizeManager.Translate("던전공략을 위한 스태미너를 채워드립니다.");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_stamina", true) ;
		}
		else if(type == "consumables") {
			
			_sprBanner.gameObject.SetActive(false) ;
			_lblTitle.text = LocalizeManager.Translate("소모품");
			_lblDesc.text = LocalizeManager.Translate("각종부스터 및 포션을 구매하세요.");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_buff", true) ;
		}
		else if(type == "vip") {
			_sprBanner.gameObject.SetActive(false) ;
			
			_lblTitle.text = LocalizeManager.Translate("VIP");
			// VIP shows no description and reuses the consumables icon.
			_lblDesc.text = string.Empty;

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_buff", true) ;
		}
		else if(type == "gold") {
			_sprBanner.gameObject.SetActive(false) ;
			
			_lblTitle.text = LocalizeManager.Translate("골드");
			_lblDesc.text = LocalizeManager.Translate("골드 구매 msg");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_goldbox", true) ;
		} else if (type == "costume") {
			_sprBanner.gameObject.SetActive(false);

			_lblTitle.text = LocalizeManager.Translate("코스튬");
			_lblDesc.text = LocalizeManager.Translate("Costume 구매 msg");

			UI_Utill.setTexture(_sprProductIcon, "pubAtlas", "icon_shop_main_costume", true);

			// Outside the scene named Lobby the costume icon is greyed, and OnClick ignores
			// costume clicks there too.
			if (Application.loadedLevelName != "Lobby")
				_sprProductIcon.GrayScale(true);
		}

	}

	//메인 아이템 클릭
	public void OnClick() {
		// The popup is looked up from the root on every click rather than cached.
		PopShop popShop = UI_Utill.GetComponentFromRoot<PopShop>(false);
		
		// Each key here must equal the one setData translated for that type, or the click falls
		// through to the not-ready message.
		if(_lblTitle.text == LocalizeManager.Translate("스테미너") )
		{
			popShop.OnClickStamina() ;

		}
		else if (_lblTitle.text == LocalizeManager.Translate("크리스탈"))
		{
			popShop.OnClickCrystal() ;
		}
		else if(_lblTitle.text == LocalizeManager.Translate("이벤트/할인상품"))
		{
			popShop.OnClickEvent() ;
		}
		else if(_lblTitle.text == LocalizeManager.Translate("VIP")) {
			popShop.OnClickVIP() ;
		}
		else if(_lblTitle.text == LocalizeManager.Translate("코스튬")) {
			if (Application.loadedLevelName == "Lobby")
				popShop.OnClickCostume();
		}
		else {
			// Reached for gold, consumables and any title not matched above.
			popMsgBox.Pop(LocalizeManager.Translate("준비중입니다."), popMsgBox.MT_NO_BTN) ;
		}
	}
}
