/*
 * Drives the item upgrade popup in two modes: reinforcing an owned equipment item and composing an
 * item from materials. SetUpgradeItemData (through SetUpgradeInfoData) or SetComposeItemData
 * rebuilds the material icons, owned/needed labels and connector lines, and records _isGoldOK and
 * _isMaterailOK. The click handlers check those flags before handing off to PopItemUpgrade. Static
 * helpers map core materials to their items and test whether an item can be composed or upgraded
 * with the current gold and inventory. isComposible recurses into short materials that can
 * themselves be composed.
 */
using UnityEngine;

public class ItemUpgrade : MonoBehaviour {
	public UILabel _priceUpgrade;
	public UILabel _descUpgrade;
	public UILabel _priceCompose;
	public UILabel _descCompose;

	public InvenItemInfo _itemIcon;

	public UIGrid _gridHorizontal;
	public UIGrid _gridVertical;
	public UIGrid _gridMaterialItem;
	public UIGrid _gridLabelCount;

	public UISprite _sprHorizontalLineTemplate;
	public UISprite _sprVerticalLineTemplate;
	public UILabel _labelMatCountTemplate;

	public UIWidget _btnsReinforce;
	public UIWidget _btnsCompose;

	public UIWidget _composeWidget;

	/// <summary>
	/// _item is set only by SetUpgradeItemData, while _itemInfo is set by every setup method and is
	/// what OnClickCompose passes on.
	/// </summary>
	InvenItem		_item;
	ItemBase		_itemInfo;
	/// <summary>
	/// Written by the two setup methods and read by the click handlers; they start true, so a click
	/// before any setup passes both checks.
	/// </summary>
	bool			_isMaterailOK = true;
	bool			_isGoldOK = true;

	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0, 1, null );

		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		// Only greys out the button here; the click itself is gated by the IsOpen check in
		// OnClickReinforce.
		if(LevelLimitData.IsOpen("ReinforceItem", false) == false)
		{
			UISprite sprite = UI_Utill.findGameObjectRecursively(this.gameObject, "btnReinforce").GetComponent<UISprite>();
			sprite.GrayScale(true);
		}
	}

	/// <summary>
	/// Unsubscribes the handler registered in Start, so the back key no longer reaches this
	/// destroyed popup, then lets an open PopItemInfo refresh.
	/// </summary>
	void OnDestroy () {
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

		PopItemInfo popItemInfo = UI_Utill.GetComponentFromRoot<PopItemInfo>();
		if ( popItemInfo != null ) {
			popItemInfo.UpdateAfterActive();
		}
	}

	public void OnClickReinforce () {
		TELSAVAN.Log("OnClickReinforce");

		if(!LevelLimitData.IsOpen("ReinforceItem", true)) {
			return;
		}

		// A material shortage is reported before a gold shortage.
		if ( _isMaterailOK == false ) {
			popMsgBox popup = popMsgBox.Pop(LocalizeManager.Translate("재료가 부족합니다."), "MT_OK", null, null, null);
			return;
		}

		// 돈 남아있는지 먼저 체크해준다.
		if ( _isGoldOK == false ) {
			popMsgBox.Pop(LocalizeManager.Translate("골드가 부족합니다."), "MT_OK", null, null, null);
			return;
		}

		PopItemUpgrade popUp = UI_Utill.GetComponentFromRoot<PopItemUpgrade>();
		popUp.ReinforceItem(_item);
	}

	/// <summary>
	/// Passes straight to PopItemUpgrade without the level, material or gold checks used by
	/// OnClickReinforce.
	/// </summary>
	public void OnClickPayedReinforce () {
		TELSAVAN.Log("OnClickPayedReinforce");

		PopItemUpgrade popUp = UI_Utill.GetComponentFromRoot<PopItemUpgrade>();
		popUp.PayedReinforce(_item);
	}

	public void OnClickCompose () {
		TELSAVAN.Log("OnClickCompose");
		if ( _isMaterailOK == false ) {
			popMsgBox popup = popMsgBox.Pop(LocalizeManager.Translate("재료가 부족합니다."), "MT_OK", null, null, null);
			return;
		}

		if ( _isGoldOK == false ) {
			popMsgBox.Pop(LocalizeManager.Translate("골드가 부족합니다."), "MT_OK", null, null, null);
			return;
		}

		PopItemUpgrade popUp = UI_Utill.GetComponentFromRoot<PopItemUpgrade>();
		popUp.CompositeItem(_itemInfo);
	}

	public void On_Recv( int rcode, JSONObject data ) {
		if ( rcode == 0 ) 
			AudioLive.PlayClip("UI_Reinforcement");
	}

	public void OnClickClose () {
		TELSAVAN.Log("OnClickClose");
		NGUITools.Destroy(this.gameObject);
	}

	/// <summary>
	/// Only active children are destroyed. Unity's Destroy takes effect at frame end, so childCount
	/// does not shrink while this loop runs.
	/// </summary>
	void ClearGrid (UIGrid grid) {
		for ( int i = 0 ; i < grid.transform.childCount ; i++ ) {
			GameObject obj = grid.transform.GetChild(i).gameObject;
			if ( obj != null && obj.activeSelf ) {
				Destroy(obj.gameObject);
			}
		}
	}

	/// <summary>
	/// Removes every "Core" from the material id and looks up the rest in the table for its core
	/// type; e.g. id "Blade01Core" of type WeaponCore looks up WeaponData "Blade01". Any other type
	/// returns null.
	/// </summary>
	public static ItemBase GetItemInfoFromCore( MaterialItem itemInfo) {
		string itemID = itemInfo.GetStaticInfo().Id.Replace("Core", string.Empty);

		if (itemInfo.Type == "AccessoryCore") {
			return AccessoryData.GetData(itemID);
		}
		else if (itemInfo.Type == "ArmorCore")
		{
			return ArmorData.GetData(itemID);
		}
		else if (itemInfo.Type == "WeaponCore")
		{
			return WeaponData.GetData(itemID);
		}
		return null;
	}

	public static bool isComposible(MaterialItem itemInfo) {
		if ( itemInfo == null ) {
			return false;
		}

		ItemBase item = GetItemInfoFromCore(itemInfo);
		if (item == null)
		{
			return false;
		}

		return isComposible (item);
	}
	
	/// <summary>
	/// needItemCount multiplies each material's requirement. If item A needs 2 of B and none are
	/// owned, the call isComposible(B, 2) needs twice each of B's materials. Gold is compared to a
	/// single Price at every level. A short material whose type is not Armor, Weapon or an
	/// accessory type makes the result false.
	/// </summary>
	public static bool isComposible(ItemBase itemInfo, int needItemCount = 1) {
		ComposeItemInfo composeInfo = null;
		
		composeInfo = ComposeItemData.GetData(itemInfo.Id);
		if ( composeInfo == null ) {
			return false;
		}
		
		if ( PlayerHeros.Gold < composeInfo.Price ) {
			return false;
		}
		
		for ( int i = 0 ; i < composeInfo.MaterialList.Count ; i++ ) {
			ComposeMaterial material = composeInfo.MaterialList[i];
			int curHaveCount = PlayerInventory.GetItemCount(material.Id, true);
			int needCount = material.Count * needItemCount;
			if ( curHaveCount < needCount ) {
				ItemBase item = null;
				if (material.MaterialType == "Armor")
				{
					item = ArmorData.GetData(material.Id);
				}
				else if (material.MaterialType == "Weapon")
				{
					item = WeaponData.GetData(material.Id);
				}
				else if (AccessoryItem.isAccessoryType(material.MaterialType))
				{
					item = AccessoryData.GetData(material.Id);
				}

				if (item == null)
				{
					return false;
				}
				
				if(!isComposible(item, material.Count))
				{
					return false;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns false on missing upgrade data, too little gold, any unknown or short material, or an
	/// ItemLv at the server cap for Normal, Magic, Rare or Unique. Other grades get no level cap
	/// check here.
	/// </summary>
	public static bool isUpgradible(EquipItem item) {
		if ( item == null) {
			return false;
		}
		
		ItemUpgradeInfo ugradeInfo = null;
		
		ugradeInfo = ItemUpgradeData.GetData(item);
		if ( ugradeInfo == null ) {
			return false;
		}
		
		if ( PlayerHeros.Gold < ugradeInfo.Price ) {
			return false;
		}
		
		for ( int i = 0 ; i < ugradeInfo.MaterialList.Count ; i++ ) {
			MaterialInfo matInfo = null;
			
			_Material material = ugradeInfo.MaterialList[i];
			
			matInfo = MaterialData.GetData(material.Id);
			if ( matInfo == null ) {
				return false;
			}
			
			int curHaveCount = PlayerInventory.GetItemCount(material.Id, true);
			if ( curHaveCount < material.Count ) {
				return false;
			}
		}

		if ( item.Grade == "Normal" ) {
			if ( item.ItemLv >= ServerValueListData.NormalMaxLevel ) {
				return false;
			}
		}
		else if ( item.Grade == "Magic" ) {
			if ( item.ItemLv >= ServerValueListData.MagicMaxLevel ) {
				return false;
			}
		}
		else if ( item.Grade == "Rare" ) {
			if ( item.ItemLv >= ServerValueListData.RareMaxLevel ) {
				return false;
			}
		}
		else if ( item.Grade == "Unique" ) {
			if ( item.ItemLv >= ServerValueListData.UniqueMaxLevel ) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Compose mode shows the compose buttons and moves the three templates, hidden, under this
	/// object so clearing and cloning the grids never touch them. It then rebuilds every grid from
	/// the compose recipe.
	/// </summary>
	public void SetComposeItemData (ItemBase itemInfo ) {
		_itemInfo = itemInfo;

		_btnsReinforce.gameObject.SetActive(false);
		_btnsCompose.gameObject.SetActive(true);

		_sprHorizontalLineTemplate.gameObject.SetActive(false);
		_sprHorizontalLineTemplate.transform.parent = this.transform;
		_sprVerticalLineTemplate.gameObject.SetActive(false);
		_sprVerticalLineTemplate.transform.parent = this.transform;
		
		_labelMatCountTemplate.gameObject.SetActive(false);
		_labelMatCountTemplate.transform.parent = this.transform;

		_itemIcon.SetData(itemInfo, 1, this.gameObject, "icon" );

		ClearGrid(_gridHorizontal);
		ClearGrid(_gridVertical);
		ClearGrid(_gridMaterialItem);
		ClearGrid(_gridLabelCount);
		_isMaterailOK = true;
		_isGoldOK = true;
		ComposeItemInfo composeInfo = null;
		
		composeInfo = ComposeItemData.GetData(itemInfo.Id);
		
		if ( PlayerHeros.Gold < composeInfo.Price ) {
			_isGoldOK = false;
		}
		
		_descCompose.text = string.Empty;
		_priceCompose.text = composeInfo.Price.ToString();
		
		GameObject prefabInvenItem = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		for ( int i = 0 ; i < composeInfo.MaterialList.Count ; i++ ) {
			ComposeMaterial material = composeInfo.MaterialList[i];
			ItemBase matInfo = null;

			// The material type picks the lookup table; anything other than Armor, Weapon or an
			// accessory type is read as a plain material.
			if (material.MaterialType == "Armor") {
				matInfo = ArmorData.GetData(material.Id);
			}
			else if (material.MaterialType == "Weapon") {
				matInfo = WeaponData.GetData(material.Id);
			}
			else if (AccessoryItem.isAccessoryType(material.MaterialType)) {
				matInfo = AccessoryData.GetData(material.Id);
			}
			else {
				matInfo = MaterialData.GetData(material.Id);
			}
			
			if ( matInfo == null ) {
				continue;
			}

			// Material icons are shrunk to 0.7 on x and y, so a red dot added to one is scaled by
			// 1/0.7 ≈ 1.43 to appear at its usual size.
			float smallIconScale = 0.7f;
			GameObject prefabItem = NGUITools.AddChild(_gridMaterialItem.gameObject, prefabInvenItem);
			InvenItemInfo materialItemIcon = prefabItem.GetComponent<InvenItemInfo>();
			materialItemIcon.SetData(matInfo, 1, this.gameObject, "upMaterial");
			Vector3 iconScale = materialItemIcon.transform.localScale;
			iconScale.x = smallIconScale;
			iconScale.y = smallIconScale;
			materialItemIcon.transform.localScale = iconScale;
			
			GameObject prefabLabelMatCount = NGUITools.AddChild(_gridLabelCount.gameObject, _labelMatCountTemplate.gameObject);
			prefabLabelMatCount.SetActive(true);
			UILabel matCountLabel = prefabLabelMatCount.GetComponent<UILabel>();
			int curInvenCount = PlayerInventory.GetItemCount(material.Id, true);
			int needCount = material.Count;
			// A short material turns its label red and clears _isMaterailOK; if the missing
			// material can itself be composed in the needed count, its icon gets a red dot.
			if ( curInvenCount < needCount ) {
				_isMaterailOK = false;
				matCountLabel.color = Color.red;
				if (isComposible(matInfo, material.Count))
				{
					RedDot redDot = materialItemIcon.AddRedDot("ItemIconComposeMaterial", true, false);
					iconScale = redDot.gameObject.transform.localScale;
					iconScale.x = 1.0f / smallIconScale;
					iconScale.y = 1.0f / smallIconScale;
					redDot.gameObject.transform.localScale = iconScale;
				}
			}
			else {
				matCountLabel.color = Color.white;
			}
			
			matCountLabel.text = curInvenCount.ToString() + "/" + needCount.ToString();
		}
		
		// For n materials this adds n vertical lines and n-1 horizontal lines, e.g. 3 materials
		// give 3 vertical and 2 horizontal. The count includes entries skipped above as unknown.
		for ( int i = 0 ; i < composeInfo.MaterialList.Count ; i++ ) {
			if ( i != 0 ) {
				GameObject prefabHorizontalLine = NGUITools.AddChild(_gridHorizontal.gameObject, _sprHorizontalLineTemplate.gameObject);
				prefabHorizontalLine.SetActive(true);
			}
			
			GameObject prefabVerticalLine = NGUITools.AddChild(_gridVertical.gameObject, _sprVerticalLineTemplate.gameObject);
			prefabVerticalLine.SetActive(true);
		}
		
		UI_Tweener.TweenAlpha(_composeWidget.gameObject, 0.6f, 0, 1, null );

		// Repositioning waits 0.01 s instead of running now, while the children passed to Destroy
		// in ClearGrid are still attached until frame end.
		DelayedCall.delayCall(this.gameObject, 0.01f, ()=>{
			_gridHorizontal.Reposition();
			_gridVertical.Reposition();
			_gridMaterialItem.Reposition();
			_gridLabelCount.Reposition();
		});
	}

	/// <summary>
	/// Upgrade mode entry. The description shows the success rate with any UpgradePoint bonus
	/// appended, e.g. Rate 30 and UpgradePoint 5 read as 30% + 5%; the item is cast to EquipItem to
	/// read UpgradePoint.
	/// </summary>
	public void SetUpgradeItemData (InvenItem item ) {
		_item = item;
		_itemInfo = item.GetStaticInfo();

		// _item has to be set first, because SetUpgradeInfoData takes the icon and the upgrade
		// data from _item.
		SetUpgradeInfoData(_item.GetStaticInfo());

		_itemIcon.SetEquipItemLevel(item);

		ItemUpgradeInfo ugradeInfo = null;
		ugradeInfo = ItemUpgradeData.GetData(_item);

		_descUpgrade.text = LocalizeManager.Translate("[ff6511]성공확률: {0}%[-]", ugradeInfo.Rate);
		int upgradePoint = (item as EquipItem).UpgradePoint;
		if(upgradePoint > 0)
			_descUpgrade.text = _descUpgrade.text + LocalizeManager.Translate(" + {0}%", upgradePoint);
	}

	/// <summary>
	/// Upgrade data is looked up for the stored _item, not for the itemInfo argument; the argument
	/// only sets the icon when _item is null.
	/// </summary>
	public void SetUpgradeInfoData (ItemBase itemInfo ) {
		_itemInfo = itemInfo;

		_btnsReinforce.gameObject.SetActive(true);
		_btnsCompose.gameObject.SetActive(false);

		_sprHorizontalLineTemplate.gameObject.SetActive(false);
		_sprHorizontalLineTemplate.transform.parent = this.transform;
		_sprVerticalLineTemplate.gameObject.SetActive(false);
		_sprVerticalLineTemplate.transform.parent = this.transform;
		
		_labelMatCountTemplate.gameObject.SetActive(false);
		_labelMatCountTemplate.transform.parent = this.transform;

		if ( _item != null ) {
			_itemIcon.SetData(_item, this.gameObject, "icon" );
		}
		else {
			_itemIcon.SetData(itemInfo, 1, this.gameObject, "icon" );
		}

		ClearGrid(_gridHorizontal);
		ClearGrid(_gridVertical);
		ClearGrid(_gridMaterialItem);
		ClearGrid(_gridLabelCount);
		_isMaterailOK = true;
		_isGoldOK = true;
		ItemUpgradeInfo ugradeInfo = null;
		ugradeInfo = ItemUpgradeData.GetData(_item);
		
		if ( PlayerHeros.Gold < ugradeInfo.Price ) {
			_isGoldOK = false;
		}

		_priceUpgrade.text = ugradeInfo.Price.ToString();

		GameObject prefabInvenItem = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		float smallIconScale = 0.7f;
		// Unlike compose mode, only MaterialData entries are shown; an unknown id gets no icon or
		// label, but the line loop below still counts it.
		for ( int i = 0 ; i < ugradeInfo.MaterialList.Count ; i++ ) {
			MaterialInfo matInfo = null;

			_Material material = ugradeInfo.MaterialList[i];

			matInfo = MaterialData.GetData(material.Id);

			if ( matInfo == null ) {
				continue;
			}

			GameObject prefabItem = NGUITools.AddChild(_gridMaterialItem.gameObject, prefabInvenItem);
			InvenItemInfo materialItemIcon = prefabItem.GetComponent<InvenItemInfo>();
			materialItemIcon.SetData(matInfo, 1, this.gameObject, "upMaterial");
			Vector3 iconScale = materialItemIcon.transform.localScale;
			iconScale.x = smallIconScale;
			iconScale.y = smallIconScale;
			materialItemIcon.transform.localScale = iconScale;

			GameObject prefabLabelMatCount = NGUITools.AddChild(_gridLabelCount.gameObject, _labelMatCountTemplate.gameObject);
			prefabLabelMatCount.SetActive(true);
			UILabel matCountLabel = prefabLabelMatCount.GetComponent<UILabel>();
			int curInvenCount = PlayerInventory.GetItemCount(material.Id, true);
			int needCount = material.Count;
			if ( curInvenCount < needCount ) {
				_isMaterailOK = false;
				matCountLabel.color = Color.red;
			}
			else {
				matCountLabel.color = Color.white;
			}

			matCountLabel.text = curInvenCount.ToString() + "/" + needCount.ToString();
		}

		for ( int i = 0 ; i < ugradeInfo.MaterialList.Count ; i++ ) {
			if ( i != 0 ) {
				GameObject prefabHorizontalLine = NGUITools.AddChild(_gridHorizontal.gameObject, _sprHorizontalLineTemplate.gameObject);
				prefabHorizontalLine.SetActive(true);
			}

			GameObject prefabVerticalLine = NGUITools.AddChild(_gridVertical.gameObject, _sprVerticalLineTemplate.gameObject);
			prefabVerticalLine.SetActive(true);
		}

		UI_Tweener.TweenAlpha(_composeWidget.gameObject, 0.6f, 0, 1, null );

		DelayedCall.delayCall(this.gameObject, 0.01f, ()=>{
			_gridHorizontal.Reposition();
			_gridVertical.Reposition();
			_gridMaterialItem.Reposition();
			_gridLabelCount.Reposition();
		});
	}
}
