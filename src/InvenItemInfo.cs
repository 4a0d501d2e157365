/*
 * Drives one inventory slot widget, fills it from an item, and routes clicks on it. Each SetData
 * overload funnels into SetData(itemID, type, ...), which resets the widgets, looks the id up in
 * the data table for its type, and picks icon atlas, frame and background sprites by type and
 * grade. Clicks are routed first by which component _owner carries, then by the _subType string,
 * to a hosting popup. Long clicks open InstantItemInfo. Count, selection count, check, dim, equip
 * and selection overlays are separate setters that share _count and _selectedCount, so setCount
 * must run before setSelectCount. SetPlusMark stores its query so UpdatePlusMark can rerun it, and
 * SetEmpty clears the slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvenItemInfo : MonoBehaviour {
    /// <summary>
    /// When false, onClick returns before any routing, while long click and onUnClick still work.
    /// </summary>
    public bool _sendMsg = true;
    public UISprite _itemIcon = null;
    public UISprite _itemBg = null;
    public UISprite _cantEquip = null;
    public UILabel _EquipLabel = null;
    public UISprite _dimmedImg = null;
	public UISprite _checkImg = null;
    public UISprite _checkBg = null;
    public UISprite _sprSelected = null;     // 選択中だ の白いライン

    public UILabel _labelBottom = null;
    public UILabel _labelTop = null;
    public UILabel _labelNew = null;
    public UILabel _labelSelectCount = null;

    [HideInInspector]
    public JSONObject _statData = null;
    [HideInInspector]
    public GameObject _owner = null;
    [HideInInspector]
    public InvenItem _invenItem = null;

    [HideInInspector]
    public ItemBase _itemInfo = null;
    private string _type = string.Empty;
    /// <summary>
    /// Stack size shown on _labelBottom, and the upper bound setSelectCount enforces.
    /// </summary>
    private int _count = 0;
    /// <summary>
    /// How many of the stack are picked; zero or below clears the check mark.
    /// </summary>
    private int _selectedCount = 0;

    [HideInInspector]
    public string _subType = null;

    /// <summary>
    /// Arguments of the last SetPlusMark call; an empty type means no query is stored, and SetData
    /// clears it.
    /// </summary>
    private string _strTypeForPlus = string.Empty;
    private string _strClassForPlus = string.Empty;
    private int _lvForPlus = 0;
    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
    void OnDestroy() {
    }
    /// <summary>
    /// Subtypes in the first list open the "myInfo" popup with _statData. Otherwise a slot with no
    /// owner opens "friendInfo", and an owned slot opens "myInfo" without stat data only for
    /// subtype "myInfo". Any other owned slot does nothing.
    /// </summary>
    public void onLongClick() {
        TELSAVAN.Log("inven item  onLongClick ");
        if(_subType == "allyMonReinforceInven" || _subType == "allyMonReinforce" 
            || _subType == "sellItemInven" || _subType == "sellItem"
            || _subType == "disassembleItemInven" || _subType == "disassembleItem"
            || _subType == "itemGrade" || _subType == "upMaterial"
            || _subType == "icon")
        {
            InstantItemInfo.pop(this, "myInfo", _statData);
        }
        else
        {
            if (_owner == null)
            {
                InstantItemInfo.pop(this, "friendInfo", _statData);
            }
            else
            {
                if (_subType == "myInfo")
                {
                    InstantItemInfo.pop(this, "myInfo", null);
                }
                else if (_subType == "icon")
                {
                    InstantItemInfo.pop(this, _subType, _statData);
                }
            }
        }
    }

    /// <summary>
    /// RedDotMgr keys the dot to this slot's GameObject, so removal must use the same typeID that
    /// was added.
    /// </summary>
    public void RemoveRedDot(string typeID)
    {
        RedDotMgr.RemoveRedDot(gameObject, typeID);
    }
    public RedDot AddRedDot(string typeID, bool active, bool upMark = false)
    {
        return RedDotMgr.AddRedDot(gameObject, typeID, active, upMark);
    }

    /// <summary>
    /// Counterpart to onLongClick; hides both item and money tooltips whether or not one is
    /// showing.
    /// </summary>
    public void onUnClick() {
        InstantItemInfo.hide();
        InstantMoneyInfo.hide();
    }
    /// <summary>
    /// Owner component checks come first, in a fixed order, so an owner with PopMyBag wins even
    /// when _subType would match a later branch. Subtype branches are reached only when the owner
    /// is null or has none of the tested components.
    /// </summary>
    public void onClick() {
        if (false == _sendMsg)
            return;

        if(_itemInfo != null)
            TELSAVAN.Log("inven item  onClick " + _itemInfo.Id);
        else
            TELSAVAN.Log("inven item  onClick ");
        if (_owner != null && _owner.GetComponent<PopMyBag>() != null) {
            PopMyBag owner = _owner.GetComponent<PopMyBag>();
            owner.OnClickInven(this);
        }
        else if (_owner != null && _owner.GetComponent<LeaderSkillSlot>() != null) {
            LeaderSkillSlot owner = _owner.GetComponent<LeaderSkillSlot>();
            owner.OnIconClick();
        }
        else if (_owner != null && _owner.GetComponent<MyBagItemList>() != null) {
            MyBagItemList owner = _owner.GetComponent<MyBagItemList>();
            owner.OnClickInven(this);
        }
        else if (_owner != null && _owner.GetComponent<PopBatchSell>() != null) {
            PopBatchSell owner = _owner.GetComponent<PopBatchSell>();
            owner.OnClickItem(this);
        }
        else if (_owner != null && _owner.GetComponent<ItemSelectList>() != null) {
            ItemSelectList owner = _owner.GetComponent<ItemSelectList>();
            owner.OnClickInven(this);
        }
        else if (_owner != null && _owner.GetComponent<PopAllyMonEvolution>() != null) {
            // This branch and the next two read _itemInfo.Id, so they need a slot that has been
            // filled with data.
            UI_Utill.popPlaceDetect("Material", _itemInfo.Id);
        }
        else if (_owner != null && _owner.GetComponent<ItemReinforceInfo>() != null) {
            UI_Utill.popPlaceDetect("Material", _itemInfo.Id);
        }
        else if (_subType == "reinforceItemMaterial") {
            UI_Utill.popPlaceDetect("Material", _itemInfo.Id);
        }
        else if (_subType == "upMaterial") {
            // Looks the popup up from the scene root rather than through _owner, so the upgrade
            // popup must be present when these subtypes are clicked.
            PopItemUpgrade itemUpPopup = UI_Utill.GetComponentFromRoot<PopItemUpgrade>(false);
            itemUpPopup.OnClickMaterial(this);
        }
        else if (_subType == "itemGrade") {
            PopItemUpgrade itemUpPopup = UI_Utill.GetComponentFromRoot<PopItemUpgrade>(false);
            itemUpPopup.OnClickItemGrade(this);
        }
        else if (_subType == "allyMonReinforceInven") {
            PopAllyMonReinforce parentPop = UI_Utill.GetComponentFromRoot<PopAllyMonReinforce>(false);
            // Caps picks at the stack size: with a count of 3 and 3 already selected, further
            // clicks only log.
            if (_selectedCount >= _count) {
                TELSAVAN.Log("full!!");
            }
            else {
                parentPop.AddItem(this);
            }
        }
        else if (_subType == "allyMonReinforce") {
            PopAllyMonReinforce parentPop = UI_Utill.GetComponentFromRoot<PopAllyMonReinforce>(false);
            if (parentPop != null) {
                // A slot shown in the reinforce panel removes itself from that panel when clicked.
                parentPop.RemoveItemFromPannel(this);
            }
        }
        else if (_owner && _owner.GetComponent<PopBook3>() != null)
        {

        }
        else if(_subType == "icon")
        { 
        }
    }
    public int getCount() {
        return _count;
    }
    /// <summary>
    /// _count is stored even without a label; a count of 0 or 1 hides the number, and 5 shows "5".
    /// </summary>
    public void setCount(int count) {
        _count = count;
        if (_labelBottom == null) return;
        _labelBottom.text = _count.ToString();
        if(_count <= 1) 
            _labelBottom.gameObject.SetActive(false);
        else
            _labelBottom.gameObject.SetActive(true);
    }
    public void setNewMark(bool isNew) {
    }
    /// <summary>
    /// The text overload runs first so it can set visibility, then the color is applied; both do
    /// nothing without the label.
    /// </summary>
    public void setBottomString(string str, Color color) { 
        if(_labelBottom == null) return;
        setBottomString(str);
        _labelBottom.color = color;
    }
    public void setBottomString(string str) {
        if (_labelBottom == null) return;
        _labelBottom.text = str;
        // An empty string hides the label entirely rather than showing a blank.
        if (str.Length == 0) _labelBottom.gameObject.SetActive(false);
        else _labelBottom.gameObject.SetActive(true);
    }
    /// <summary>
    /// Same order and rules as setBottomString, applied to _labelTop.
    /// </summary>
    public void setTopString(string str, Color color) { 
        if(_labelTop == null) return;
        setTopString(str);
        _labelTop.color = color;
    }
    public void setTopString(string str) {
        if (_labelTop == null) return;
        _labelTop.text = str;
        if (str.Length == 0) _labelTop.gameObject.SetActive(false);
        else _labelTop.gameObject.SetActive(true);
    }
    public int getSelectCount() {
        return _selectedCount;
	}
    /// <summary>
    /// With _count 5: 6 returns false and changes nothing; 1 shows the check and hides the number;
    /// 3 shows "3". A missing label also returns false without storing the value. Negative values
    /// are clamped to 0 after the text is written, and the label is hidden anyway.
    /// </summary>
    public bool setSelectCount(int selectedCount) {
        if (selectedCount > _count) return false;

	    if(_labelSelectCount == null) return false;
        // This must be stored before setCheck runs, because setCheck re-reads _selectedCount to
        // decide whether the number shows.
        _selectedCount = selectedCount;
        _labelSelectCount.text = selectedCount.ToString();
        if (_selectedCount <= 0)
        {
            _selectedCount = 0;
            setCheck(false);
        }
        else
        {
            setCheck(true);
        }

        if (_selectedCount <= 1) 
            _labelSelectCount.gameObject.SetActive(false);
        else
            _labelSelectCount.gameObject.SetActive(true);
             

        return true;
    }
    public void setEquip(bool isEquip) {
        // Only toggles when the state differs; isEqupped reads this same label's active flag as
        // the equipped state.
        if (_EquipLabel.gameObject.activeSelf != isEquip)
        {
            NGUITools.SetActive(_EquipLabel.gameObject, isEquip);
        }
    }
    public void setSelected(bool isSelected) {
        if (isSelected)
            _sprSelected.gameObject.SetActive(true);
        else 
            _sprSelected.gameObject.SetActive(false);
    }
    public bool isEqupped() {
        return _EquipLabel.GetActive();
    }

    /// <summary>
    /// Optional sprites are null-checked here, so setCheck is safe on slots that lack a check image
    /// or background.
    /// </summary>
    public void setCheck(bool isCheck) {
		if (_checkImg != null)
        {
            NGUITools.SetActive(_checkImg.gameObject, isCheck);
        }

        if(_checkBg != null)
        {
            // The check background appears only for leader-skill items; for any other item it is
            // forced hidden, even when checked.
            if (_invenItem is LeaderSkillItem)
            {
                _checkBg.gameObject.SetActive(isCheck);
            }
            else
            {
                _checkBg.gameObject.SetActive(false);
            }
        }

        if (_labelSelectCount != null)
        {
            // Repeats the setSelectCount rule: the number shows only for two or more picks.
            if (_selectedCount <= 1)
                _labelSelectCount.gameObject.SetActive(false);
            else
                _labelSelectCount.gameObject.SetActive(true);
        }
	}
    public bool isChecked() {
		// With no check image the slot reports unchecked.
		if (_checkImg == null) {
			return false;
		}

		return _checkImg.GetActive ();
    }
    public void setDimmed(bool isDimmed) {
        if (isDimmed)
            NGUITools.SetActive(_dimmedImg.gameObject, true);
		else
            NGUITools.SetActive(_dimmedImg.gameObject, false);
    }
    /// <summary>
    /// Only EquipItem changes the label: level 0 hides it, and level 3 shows "+ 3" in white. Other
    /// item kinds leave the count text in place.
    /// </summary>
    public void SetEquipItemLevel(InvenItem itemInfo) 
    {
        if (_labelBottom == null)
            return;

        if((itemInfo is EquipItem)) {
            int _itemLv = 0;
            _itemLv = ((itemInfo as EquipItem).ItemLv);
            if (_itemLv == 0)
            {
                _labelBottom.gameObject.SetActive(false);
            }
            else{
                _labelBottom.gameObject.SetActive(true);
                setBottomString("+ " + _itemLv.ToString(), Color.white);
            }
        }
    }
    /// <summary>
    /// Uses the "plus" and "plusDis" children under _itemBg and returns if "plus" is missing. When
    /// shown, the disabled variant gets the slot sprite with "01" and the enabled one gets "02".
    /// For example, "Ring" disabled gives "ring01". An unlisted slotType keeps whatever sprite is
    /// already set.
    /// </summary>
    public void ShowPlusMark(bool isShow, bool isDisable, string slotType)
    {
        Transform tf = _itemBg.gameObject.transform.FindChild("plus");
        Transform disableTf = _itemBg.gameObject.transform.FindChild("plusDis");

        if (tf == null)
        {
            return;
        }

        if (!isShow)
        {
            tf.gameObject.SetActive(false);
            disableTf.gameObject.SetActive(false);
        }
        else
        {
            string spriteName = string.Empty;
            
            if (slotType == "Armor")
            {
                spriteName = "armor";
            }
            else if (slotType == "Weapon")
            {
                   spriteName = "sword";
            }
            else if (slotType == "Bracelet")
            {
                spriteName = "blacrle";
            }
            else if (slotType == "Earring")
            {
                spriteName = "earring";
            }
            else if (slotType == "Necklace")
            {
                spriteName = "necklace";
            }
            else if (slotType == "Ring")
            {
                spriteName = "ring";
            }

            if (isDisable)
            {
                tf.gameObject.SetActive(false);
                disableTf.gameObject.SetActive(true);
                if (!string.IsNullOrEmpty(spriteName))
                {
                    UI_Utill.setTexture(disableTf.GetComponent<UISprite>(), "invenAtlas", 
                        spriteName + "01", true);
                }
            }
            else
            {
                tf.gameObject.SetActive(true);
                disableTf.gameObject.SetActive(false);

                if(!string.IsNullOrEmpty(spriteName))
                {
                    UI_Utill.setTexture(tf.GetComponent<UISprite>(), "invenAtlas", 
                        spriteName + "02", true);
                }
            }
        }
    }


    public void SetPlusMark(string type, string Class, int Lv)
    {
        // Remembered so UpdatePlusMark can rerun the same query later.
        _strTypeForPlus = type;
        _strClassForPlus = Class;
        _lvForPlus = Lv;

        List<InvenItem> list = PlayerInventory.GetItemList(type, Class, Lv, true);

        // A null result shows the disabled mark; any non-null list, even an empty one, shows the
        // enabled mark. type doubles as the slot type for the sprite.
        if(list == null)
        {
            ShowPlusMark(true, true, type);
        }
        else
        {
            ShowPlusMark(true, false, type);
        }
    }

    // Panel에서 강제적으로 Update할 필요성이 있을 경우 사용.
    // ( Update는 Panel Instance 에 달린 스크립트라 Hide된 패널에서는 Update가 차단되는데 Show한 시점에서 지워졌을 경우가 생김 )
    public void UpdatePlusMark()
    {
        // Nothing is stored when SetPlusMark has not run since the last SetData.
        if(string.IsNullOrEmpty(_strTypeForPlus))
        {
            return;
        }

        SetPlusMark(_strTypeForPlus, _strClassForPlus, _lvForPlus);
    }

    /// <summary>
    /// Needs every non-optional sprite field assigned. It keeps _owner, _subType and _count, and
    /// only blanks the label text.
    /// </summary>
    public void SetEmpty() {
        _invenItem = null;
        _itemInfo = null;
        _itemIcon.gameObject.SetActive(false);
        _itemBg.gameObject.SetActive(true);

        _cantEquip.gameObject.SetActive(false);
        _EquipLabel.gameObject.SetActive(false);
        _dimmedImg.gameObject.SetActive(false);
        _checkImg.gameObject.SetActive(false);
        if(_checkBg) _checkBg.gameObject.SetActive(false);
        _sprSelected.gameObject.SetActive(false);


        if (_labelBottom) _labelBottom.text = string.Empty;;
        if (_labelTop) _labelTop.text = string.Empty;;
        if (_labelNew) _labelNew.text = string.Empty;;
        if (_labelSelectCount) _labelSelectCount.text = string.Empty;;


        SetDefaultFrame();
    }

    /// <summary>
    /// Needs a UISprite on this GameObject. The button's normal sprite is updated as well, so the
    /// button shows the same default frame when not hovered or pressed.
    /// </summary>
    public void SetDefaultFrame()
    {
        UISprite itemSprite = gameObject.GetComponent<UISprite>();
        // 버튼 스프라이트 변경
        UIButton itemButton = itemSprite.gameObject.GetComponent<UIButton>();

        if (itemButton != null)
        {
            itemButton.normalSprite = "item_frame01";
        }

        UI_Utill.setTexture(itemSprite, "invenAtlas", "item_frame01", true);
        UI_Utill.setTexture(_itemBg, "invenAtlas", "item_bg01", true);
    }
        
    /// <summary>
    /// Grade precedence is _invenItem.Grade, then the grade argument, then _itemInfo.Grade; it
    /// needs _itemInfo set. For example, a Rare item of type "WeaponCore" gets item_piece_frame03
    /// on item_bg03.
    /// </summary>
    public void SetFrameBg(string grade = "")
    {
		string sprite_name = "";
		string bg_name = "";

        // 파편 프레임
        bool isPiece = false;
        // The four Core types use piece frames; every other type uses the plain frames.
        if( _itemInfo.Type == "MonsterCore" || _itemInfo.Type == "ArmorCore" ||
            _itemInfo.Type == "WeaponCore" || _itemInfo.Type == "AccessoryCore")
        {
            isPiece = true;
        }

        string strGrade = _itemInfo.Grade;
        if (!string.IsNullOrEmpty(grade))
        {
            strGrade = grade;
        }

        if (_invenItem != null)
        {
            strGrade = _invenItem.Grade;
        }

		if (strGrade == "Normal") {
            if (isPiece)
            {
                sprite_name = "item_piece_frame01";
            }
            else
            {
                sprite_name = "item_frame01";
            }

            bg_name = "item_bg01";

        } else if (strGrade == "Magic") {
            if (isPiece)
            {
                sprite_name = "item_piece_frame02";
            }
            else
            {
                sprite_name = "item_frame02";
            }

            bg_name = "item_bg02";
		} else if (strGrade == "Rare") {
            if (isPiece)
            {
                sprite_name = "item_piece_frame03";
            }
            else
            {
                sprite_name = "item_frame03";
            }

            bg_name = "item_bg03";
		} else if (strGrade == "Unique") {
            if (isPiece)
            {
                sprite_name = "item_piece_frame04";
            }
            else
            {
                sprite_name = "item_frame04";
            }

            bg_name = "item_bg04";
		} else {

            // Any unknown, empty or null grade falls back to the Normal sprites and logs the
            // value.
            if (isPiece)
            {
                sprite_name = "item_piece_frame01";
            }
            else
            {
                sprite_name = "item_frame01";
            }

            bg_name = "item_bg01";
			
			if(string.IsNullOrEmpty(strGrade))
			{
				TELSAVAN.Log("Item grade invalide !!! :  null");
			}
			else
			{
				TELSAVAN.Log("Item grade invalide !!! : " + strGrade);
			}
		}

        // 아이템 칸 프레임 이미지는 원본 이미지로 설정
        UISprite itemSprite = gameObject.GetComponent<UISprite>();
        // 버튼 스프라이트 변경
        UIButton itemButton = itemSprite.gameObject.GetComponent<UIButton>();

        if (itemButton != null)
        {
            // Matches the button's normal sprite to the grade frame so it keeps that frame when
            // not pressed.
            itemButton.normalSprite = sprite_name;
        }

		UI_Utill.setTexture(itemSprite, "invenAtlas", sprite_name, true);
		// 아이템 아이콘 뒤 배경 이미지
		UI_Utill.setTexture(_itemBg, "invenAtlas", bg_name, true);
    }


	/// <summary>
	/// Returns false for a null item, missing static info, or a failed lookup. In the last two
	/// cases _invenItem stays assigned.
	/// </summary>
	public bool SetData(InvenItem itemInfo, GameObject owner, string subType = "") 
    {
        if (itemInfo == null) {
            TELSAVAN.Log("Item info is null!!! ");
            return false;
        }

        _itemIcon.gameObject.SetActive(true);
        _itemBg.gameObject.SetActive(true);

        // Assigned before the delegated call, because SetFrameBg inside it reads _invenItem.Grade.
        _invenItem = itemInfo;

        if (_invenItem.GetStaticInfo() == null)
        {
            TELSAVAN.Log("Item StaticInfo is null!!! ");
            return false;
        }

        if (false == SetData(_invenItem.GetStaticInfo().Id, 
            _invenItem.Type,
            itemInfo.Count,
            owner, subType))
        {
            return false;
        }

        if (PlayerInventory.NewItemIdList.Contains(itemInfo.UID))
        {
            setNewMark(true);
        }

        // Runs after delegation because setCount wrote the stack count into _labelBottom; for
        // equipment this replaces it with the level.
        SetEquipItemLevel(itemInfo);

        return true;
    }

    /// <summary>
    /// Maps the definition's runtime class to a type string. An unlisted class returns false but
    /// leaves _itemInfo set.
    /// </summary>
    public bool SetData(ItemBase itemInfo, int count, GameObject owner = null, string subType = "") {
        _itemInfo = itemInfo;

        if( itemInfo is WeaponInfo ) {
            return SetData(itemInfo.Id, "Weapon", count, owner, subType);
        } else if( itemInfo is ArmorInfo ) {
            return SetData(itemInfo.Id, "Armor", count, owner, subType);
        } else if( itemInfo is AccessoryInfo ) {
            return SetData(itemInfo.Id, "Accessory", count, owner, subType);
        } else if( itemInfo is MaterialInfo ) {
            return SetData(itemInfo.Id, "Material", count, owner, subType);
        } else if( itemInfo is LeaderSkillInfo ) {
            return SetData(itemInfo.Id, "Leader", count, owner, subType);
        } else if( itemInfo is PassiveSkillInfo ) {
            return SetData(itemInfo.Id, "Passive", count, owner, subType);
        } else if( itemInfo is ActiveSkillInfo ) {
            return SetData(itemInfo.Id, "Active", count, owner, subType);
        } else if( itemInfo is CostumeInfo ) {
            return SetData(itemInfo.Id, "Costume", count, owner, subType);
        }

        return false;
    }

    public string GetItemType(string itemID)
    {
        // Currency ids are returned unchanged, matched case-sensitively against this list.
        if (itemID == "Gold" || itemID == "Crystal" || itemID == "Exp" || itemID == "vip_exp" ||
            itemID == "gold" || itemID == "crystal" || itemID == "exp" )
        {
            return itemID;
        }

		// Tables are probed in this order, and the first hit decides; any id found in none of them
		// is treated as "Material".
		if( ArmorData.GetData(itemID) != null ) {
			return "Armor";
		} else if( WeaponData.GetData(itemID) != null ) {
			return "Weapon";
		} else if( AccessoryData.GetData(itemID) != null ) {
			return "Accessory";
		} else if( LeaderSkillData.GetData(itemID) != null ) {
            return "Leader";
        } else if( PassiveSkillData.GetData(itemID) != null ) {
            return "Passive";
        } else if( ActiveSkillData.GetData(itemID) != null ) {
            return "Active";
        } else { 
                return "Material";
        }
    }


    public bool SetData(string itemID, int count, GameObject owner, string subType) {
        // Resolves the type by table lookup when the caller has only an id.
        return SetData(itemID, GetItemType(itemID), count, owner, subType);
    }
    /// <summary>
    /// Resets the slot, then loads the definition by type. Currency-like types only set an icon and
    /// return false, since no definition is loaded; the Korean comment below says this. Returns
    /// true only when a definition is found, after the frame and icon are applied.
    /// </summary>
    public bool SetData(string itemID, string type, int count, GameObject owner = null, string subType = "") {
        if (owner != null)
        {
            _owner = owner;
        }

        // _owner is already updated even when this rejects a null id.
        if (itemID == null) {
            TELSAVAN.Log("itemID is null!!! ");
            return false;
        }

        _type = type;
        _subType = subType;

        // The top label is hidden on every fill, so callers that want top text must set it after
        // SetData.
        if (_labelTop != null)
        {
            _labelTop.gameObject.SetActive(false);
        }

        _itemIcon.gameObject.SetActive(true);
        _itemBg.gameObject.SetActive(true);

        // Resets to the Normal frame first, so currency slots and failed lookups never keep a
        // previous item's grade frame.
        SetDefaultFrame();

        // Clearing the stored query keeps UpdatePlusMark from reapplying a previous item's plus
        // mark on a reused slot.
        _strTypeForPlus = string.Empty;
        ShowPlusMark(false, false, type);

        // Sets the count before the lookup, so the count label updates even when this returns
        // false.
        setCount(count);
        ItemBase info = null;
        // Armor, Weapon, Leader, Passive, Active and Costume are matched case-sensitively, while
        // the currency types use ToLower: "Gold" and "GOLD" both reach the gold branch.
        if (type == "Armor") {
            info = ArmorData.GetData(itemID);
        } else if(type == "Weapon")	{
            info = WeaponData.GetData(itemID);
        } else if(AccessoryItem.isAccessoryType(type))	{
            info = AccessoryData.GetData(itemID);
		}
        else if (type.ToLower() == "gold")
        {
            UI_Utill.setTexture(_itemIcon, "invenAtlas", "icon_gold2", true);
        }
        else if (type.ToLower() == "crystal")
        {
            UI_Utill.setTexture(_itemIcon, "LobbyAtlas", "icon_cristal", true);
        }
        else if (type.ToLower() == "exp")
        {
            UI_Utill.setTexture(_itemIcon, "invenAtlas", "icon_expup", true);
        }
        else if (type.ToLower() == "vipexp")
        {

        }
        else if (type.ToLower() == "potion")
        {
            UI_Utill.setTexture(_itemIcon, "Dungeon_Atlas", "icon_hp_potion 1", true);
        }
        else if (type.ToLower() == "friend" || type.ToLower() == "friend_point" ||
            type.ToLower() == "friend_ship")
        {
            UI_Utill.setTexture(_itemIcon, "LobbyAtlas", "icon_friendship", true);
        }
        else if (type.ToLower() == "stamina")
        {
            UI_Utill.setTexture(_itemIcon, "pubAtlas", "icon_shop_stamina", true);
        }
        else if (type.ToLower() == "arena_point" || type.ToLower() == "arenapoint")
        {
            UI_Utill.setTexture(_itemIcon, "Arena", "icon_coin", true);
        }
        else if (type.ToLower() == "guild_coin" || type.ToLower() == "guildcoin")
        {
            UI_Utill.setTexture(_itemIcon, "Guild", "icon_guildcoin", true);
        }
        else if (type.ToLower() == "guild_point" || type.ToLower() == "guildpoint")
        {
            UI_Utill.setTexture(_itemIcon, "Guild", "icon_guildpoint", true);
        }
        else if (type.ToLower() == "roulettecoin" || type.ToLower() == "roulette_coin")
        {
            UI_Utill.setTexture(_itemIcon, "LobbyAtlas", "icon_roulette_coin", true);
        }
        else if (type == "Leader") {
            info = LeaderSkillData.GetData(itemID);
            // Overwrites Icon on the returned skill definition with its Skill_Icon, so getIcon
            // later reads the skill icon.
            info.Icon = (info as LeaderSkillInfo).Skill_Icon;
        } else if (type == "Passive") {
            info = PassiveSkillData.GetData(itemID);
            info.Icon = (info as PassiveSkillInfo).Skill_Icon;
        } else if (type == "Active") {
            info = ActiveSkillData.GetData(itemID);
            info.Icon = (info as ActiveSkillInfo).Skill_Icon;
        }
        else if (type == "Costume")
        {
            info = CostumeData.GetData(itemID);
        } else { 
			// Everything unmatched, including "Material" and unknown type strings, is looked up in
			// the material table.
			info = MaterialData.GetData(itemID);
        }

        if (info == null) {
            // 소비성 아이템일 경우 아이콘 이미지만 수정
            return false;
        }

		_itemInfo = info;

        // Called without a grade argument, so the grade comes from _invenItem when set, otherwise
        // from the definition.
        SetFrameBg();

		setIcon ();

        return true;
    }

    /// <summary>
    /// Core types pick the atlas by category, then take the icon of the base definition found by
    /// removing "Core" from the id: "X10Core" looks up "X10". If no base exists, info.Icon is kept.
    /// Type checks come before class checks, so a Core item never reaches the class branches.
    /// </summary>
    public static void getIcon (ItemBase info, out string iconAtlas, out string icon)
    {
        iconAtlas = string.Empty;
        icon = info.Icon;

        if (info.Type == "MonsterCore")
        {
            iconAtlas = "iconMonster";

            MonsterAllyInfo monData = MonsterAllyData.GetData(info.Id.Replace("Core", string.Empty));
            if (monData != null)
            {
                icon = monData.Icon;
            }
        }
        else if (info.Type == "ArmorCore")
        {
            iconAtlas = "iconDefence";

            ArmorInfo armorData = ArmorData.GetData(info.Id.Replace("Core", string.Empty));
            if (armorData != null)
            {
                icon = armorData.Icon;
            }
        }
        else if (info.Type == "WeaponCore")
        {
            iconAtlas = "iconAttack";

            WeaponInfo weaponData = WeaponData.GetData(info.Id.Replace("Core", string.Empty));
            if (weaponData != null)
            {
                icon = weaponData.Icon;
            }
        }
        else if (info.Type == "AccessoryCore")
        {
            iconAtlas = "iconAccessory";

            AccessoryInfo accData = AccessoryData.GetData(info.Id.Replace("Core", string.Empty));
            if (accData != null)
            {
                icon = accData.Icon;
            }
        }
        else if (info is CostumeInfo)
        {
            iconAtlas = "iconCostume";
            // Appends the first letter of the player's lowercased gender, so an icon "hat" for
            // "Male" becomes "hat_m".
            icon = icon + "_" + PlayerHeros.Player.Feature.Gender.ToLower()[0];
        }
        else if (info is LeaderSkillInfo ||
                 info is PassiveSkillInfo ||
                 info is ActiveSkillInfo)
        {
            iconAtlas = "iconSkill";
        }
        else if (info is ArmorInfo)
        {
            iconAtlas = "iconDefence";
        }
        else if (info is WeaponInfo)
        {
            iconAtlas = "iconAttack";
        }
        else if (info is AccessoryInfo)
        {
            iconAtlas = "iconAccessory";
        }
        else
        {
            // Anything not matched above, including material items, uses the material atlas.
            iconAtlas = "iconMaterial";
        }
    }

    /// <summary>
    /// Needs _itemInfo set; getIcon overwrites both local values before they are used.
    /// </summary>
    public void setIcon()
    {
        string iconAtlas = string.Empty;
        string icon = _itemInfo.Icon;

        getIcon(_itemInfo, out iconAtlas, out icon);

        UI_Utill.setTexture(_itemIcon, iconAtlas, icon, true);
    }

    public void setEquip_able(bool isEquip) {
    }
}
