/*
 * Drives an NGUI item detail panel. SetData fills its fields from either an inventory item or
 * static item data, then a private SetData picks which sections are visible, SetButton shows or
 * enables action buttons for the current _type, and LayoutUI stacks the visible sections top to
 * bottom and sizes the background. Equip, unequip, sell, combine and place-lookup handlers send
 * requests through ClientNet.webServer. Their callbacks update the local actor and inventory,
 * refresh any open bag, party or list windows found under the UI root, and recompute red dots.
 * Selling a hero's equipped weapon or armor first equips a replacement, and _equipType and
 * _replaceItem carry that state into the shared On_CharEquip callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemInfo : MonoBehaviour
{
    /// <summary>
    /// The four six-slot label arrays are indexed 0 to 5 by the loops in SetStatData and
    /// SetExtData, so each needs six assigned entries.
    /// </summary>
    public UILabel[] _extAttrTitle = new UILabel[6];
    public UILabel[] _extAttr = new UILabel[6];
    public UILabel[] _extDelta = new UILabel[6];
    /// <summary>
    /// Rows for the main stats, filled by UI_Utill stat helpers or set to a single placeholder when
    /// only static data is shown.
    /// </summary>
    public UILabel[] _statLabel = new UILabel[6];
    
    /// <summary>
    /// Main icon; SetData adds an equipment level or a zero count to it, and SetStat writes a level
    /// string under it.
    /// </summary>
    public InvenItemInfo _itemIcon;
    public UILabel _title;
    public UILabel _gradeLbl;
    public UILabel _needClassLevel;
    public UILabel _labelSellPrice;
    public UILabel _labelDesc;

    /// <summary>
    /// Widgets inside the material section, filled only by SetMaterialDesc.
    /// </summary>
    public InvenItemInfo _materialItemIcon;    
    public UILabel _labelMaterialDesc;
    public UILabel _labelMaterialTitle;
    public UILabel _labelMaterialSellPrice;
    
    /// <summary>
    /// Section containers that SetData switches on or off and LayoutUI stacks in this order: basic
    /// or material, info stat, description, extended stat.
    /// </summary>
    public UIWidget _basicStat;
    public UIWidget _desc;
    public UIWidget _materialDesc;
    public UIWidget _extStat;
    public UIWidget _infoStat;

    /// <summary>
    /// _buttons is moved below the last section by LayoutUI; _btnsGrid and _btnsR_A_E are
    /// alternative button sets, and GetButton searches whichever one is active.
    /// </summary>
    public GameObject _buttons;
    public UIGrid _btnsGrid;
    public UIWidget _btnsR_A_E;
    
    /// <summary>
    /// Mode string set by the caller; this class compares it with MyBag, myInven, myInfo, R_A_E,
    /// gacha and friendInfo to pick buttons and stat comparison.
    /// </summary>
    [HideInInspector]
    public string _type;
    [HideInInspector]
    public InvenItem _invItem;
    /// <summary>
    /// Static info, taken from _invItem.GetStaticInfo() or passed in directly.
    /// </summary>
    public ItemBase _item;
    public CActor _curActor;
    /// <summary>
    /// Records why On_CharEquip was requested: empty for a plain equip, for_sell when a replacement
    /// is equipped ahead of a sale; the callback also accepts for_disassem.
    /// </summary>
    private string _equipType = string.Empty;
    /// <summary>
    /// Replacement chosen in SellCurrent, read by On_CharEquip and cleared there after a successful
    /// equip.
    /// </summary>
    private EquipItem _replaceItem = null;
    /// <summary>
    /// Set through SetNoBtn; when true SetButton hides the button grid whatever _type is.
    /// </summary>
    private bool _isNoBtn = false;
    /// <summary>
    /// Background resized by LayoutUI; while null, the layout leaves the background untouched.
    /// </summary>
    private UISprite _sprBg;

    void Start()
    {
        //보관함 정보 숨기기
        Transform helpPanel = transform.Find("HelpPanel");
        if (helpPanel != null)
        {
            helpPanel.gameObject.SetActive(false);
        }
        // Runs an alpha tween on the whole panel through UI_Tweener with an empty completion
        // callback.
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f, () =>
        {
        });
    }
    /// <summary>
    /// Turns on every section except the material one and lays them out; no method in this class
    /// calls it.
    /// </summary>
    void TestLayout()
    {
        _basicStat.gameObject.SetActive(true);
        _desc.gameObject.SetActive(true);
        _materialDesc.gameObject.SetActive(false);
        _extStat.gameObject.SetActive(true);
        _btnsGrid.gameObject.SetActive(true);
        LayoutUI();
    }
    public void init()
    {

    }

    void OnDestroy()
    {
    }

    public void OnClickReinforce()
    {
        TELSAVAN.Log("OnClickReinforce");
        // Opens the reinforce popup with the current item viewed as EquipItem.
        PopItemReinforce.pop(_invItem as EquipItem);
    }

    public void OnBtnHelp()
    {
        // Toggles the HelpPanel child that Start hides.
        Transform helpPanel = transform.Find("HelpPanel");
        if (helpPanel.gameObject.activeSelf)
        {
            helpPanel.gameObject.SetActive(false);
        }
        else
        {
            helpPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Picks the confirmation text by equip state: an item a hero wears that is a weapon or armor
    /// gets the sell-and-replace message, any other worn item gets the plain worn message, and an
    /// unworn item gets a message formatted with its sell price. Confirming calls onSellOk.
    /// </summary>
    public void OnClickSell()
    {
        var msg = string.Empty;

        CActor equiper = PlayerInventory.GetEquiper(_invItem);
        if (equiper != null)
        {
            if (equiper is CHero && (_invItem is WeaponItem || _invItem is ArmorItem))
                msg = LocalizeManager.Translate("현재 장착중인 아이템 판매, 교체");
            else
                msg = LocalizeManager.Translate("현재 장착중인 아이템 판매");
        }
        else
        {
            msg = LocalizeManager.Translate("아이템 판매", _invItem.SellPrice);
        }

        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onSellOk);
    }
    /// <summary>
    /// Always sells a count of one; the dialog data is not read.
    /// </summary>
    void onSellOk(object data)
    {
        SellCurrent(1);
    }
    /// <summary>
    /// Routes the sale by equip state. For a hero's weapon or armor it never unequips; it looks up
    /// a replacement, sets _equipType to for_sell and equips it, so On_CharEquip sends the sell
    /// afterwards. With no replacement a message shows and nothing is sold. Other worn items are
    /// unequipped first and sold only when that result code is 0. Unworn items are sold directly.
    /// </summary>
    void SellCurrent(int nCount)
    {
        CActor equiper = PlayerInventory.GetEquiper(_invItem);
        if (equiper != null)
        {
            if (equiper is CHero && (_invItem is WeaponItem || _invItem is ArmorItem))
            {
                // The replacement must be found before anything is sent; a null result stops the
                // whole sale here.
                _replaceItem = PlayerInventory.GetReplaceItem(_invItem as EquipItem, equiper);
                if (_replaceItem == null)
                {
                    popMsgBox.Pop(LocalizeManager.Translate("교체할 장비가 없습니다."), "MT_OK", null, null, null);
                    return;
                }
                _equipType = "for_sell";
                ClientNet.webServer.REQ_UserCharEquip(_curActor, _replaceItem.Type, _replaceItem.UID, On_CharEquip);
            }
            else
            {
                UnEquip(equiper, _invItem, (int rcode) =>
                {
                    if (rcode == 0)
                    {
                        ClientNet.webServer.REQ_UserSellOneItem(_invItem, nCount, On_RecvSell);
                    }
                });
            }
        }
        else
        {
            ClientNet.webServer.REQ_UserSellOneItem(_invItem, nCount, On_RecvSell);
        }
    }
    /// <summary>
    /// Sell response. On rcode 0 it takes the item off the current actor if still worn there, sets
    /// gold from the response, removes one unit from the inventory, and refreshes open lists, bag
    /// counts, buttons and red dots.
    /// </summary>
    public void On_RecvSell(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            CActor equiper = PlayerInventory.GetEquiper(_invItem);
            if (equiper == _curActor && _invItem is EquipItem)
            {
                _curActor.UnEquipItem(_invItem as EquipItem);
                AudioLive.PlayClip("equip", true);
            }
            // The server's gold value replaces the local total rather than adding to it, truncated
            // to int.
            int gold = (int)data["gold"].n;
            PlayerHeros.Gold = gold;
            PlayerInventory.RemoveItem(_invItem, 1);

            PopItemInfoAndList popItemInfo = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>();
            if (popItemInfo != null)
            {
                popItemInfo._itemSelectList.UpdateData();
            }

            PopMyBag popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
            if (popMyBag != null)
            {
                popMyBag.UpdateCount();
            }
            LobbyMyBag lobbyMyBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>();
            if (lobbyMyBag != null)
            {
                lobbyMyBag._myBagList.UpdateCount();
            }
            SetButton();
            MonoSingleton<RedDotMgr>.instance.UpdateAllItemPlusMark();
            MonoSingleton<RedDotMgr>.instance.UpdateRedDot();
        }

        // Also runs after a failed sell: the panel closes only once the inventory no longer holds
        // the item, e.g. selling from a stack of 3 keeps it open, selling the last one closes it.
        if (PlayerInventory.GetItem(_invItem) == null)
        {
            OnClickClose();
        }
    }
    /// <summary>
    /// Only Equip or Accessory items that some actor wears reach UnEquip; other cases log an error
    /// and return. No callback is passed, so nothing follows the unequip.
    /// </summary>
    public void OnClickUnEquip() 
    {
        TELSAVAN.Log("OnClickUnEquip");
        if (_invItem.Category != ItemCategory.Equip && _invItem.Category != ItemCategory.Accessory)
        {
            TELSAVAN.LogError("Equip Failed - ItemType Mismatch!!!");
            return;
        }
        CActor equiper = PlayerInventory.GetEquiper(_invItem);
        if (equiper == null)
        {
            TELSAVAN.LogError("equipper!=null");
            return;
        }

        UnEquip(equiper, _invItem, null);
    }
    /// <summary>
    /// Static, so other code can unequip without a panel instance. It sends the item's type with an
    /// empty UID, which this class uses as the unequip form of the equip request. On rcode 0 it
    /// notifies the web socket, updates the actor, plays the sound and refreshes party, list, bag
    /// and lobby views. onUnEquip, when given, gets the rcode on success and on failure alike.
    /// </summary>
    public static void UnEquip(CActor actor, InvenItem itm, System.Action<int> onUnEquip)
    {
        ClientNet.webServer.REQ_UserCharEquip(actor, itm.Type, string.Empty,
            (int rcode, JSONObject data) =>
            {
                if (rcode == 0)
                {
                    TELSAVAN.Log("OnClickUnEquip OK");
                    ClientNet.webSocket.REQ_CharEquip();
                    actor.UnEquipItem(itm as EquipItem);
                    AudioLive.PlayClip("equip", true);

                    var pmgr = UI_Utill.GetComponentFromRoot<PopPartyManager>();
                    if (pmgr != null)
                    {
                        pmgr.UpdateData();
                    }

                    PopItemInfoAndList popItemInfo = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>();
                    if (popItemInfo != null)
                    {
                        popItemInfo._itemSelectList.UpdateData();
                    }

                    PopMyBag popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
                    if (popMyBag != null)
                    {
                        popMyBag.UpdateCount();
                    }
                    LobbyMyBag lobbyMyBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>();
                    if (lobbyMyBag != null)
                    {
                        lobbyMyBag.SetData();
                    }

                    // Every ItemInfo under the GUI root, not only this one, re-evaluates its
                    // buttons against the new equip state.
                    List<ItemInfo> list = UI_Utill.GetComponentsRecursively<ItemInfo>(NGUIScene.guiRoot);
                    foreach (ItemInfo info in list)
                    {
                        info.SetButton();
                    }
                    MonoSingleton<RedDotMgr>.instance.UpdateAllItemPlusMark();
                    MonoSingleton<RedDotMgr>.instance.UpdateRedDot();
                }
                if (onUnEquip != null)
                {
                    onUnEquip(rcode);
                }
            });

    }
    /// <summary>
    /// Clears _equipType so On_CharEquip treats the response as a plain equip of _invItem onto
    /// _curActor and then closes the panel.
    /// </summary>
    public void OnClickEquip()
    {
        TELSAVAN.Log("OnClickEquip");

        if (_invItem.Category != ItemCategory.Equip && _invItem.Category != ItemCategory.Accessory)
        {
            TELSAVAN.LogError("Equip Failed - ItemType Mismatch!!!");
            return;
        }
        _equipType = string.Empty;
        ClientNet.webServer.REQ_UserCharEquip(_curActor, _invItem.Type, _invItem.UID, On_CharEquip);
    }
    /// <summary>
    /// Handles plain and replacement equips. It picks the item to attach from _equipType, reads
    /// what that slot held before attaching, computes a stat delta between the two, refreshes views
    /// and swaps Equip for Unequip. For for_sell it then sends the sell of _invItem and leaves
    /// closing to On_RecvSell; otherwise it closes the panel itself. On failure only replacement
    /// equips show a message.
    /// </summary>
    private void On_CharEquip(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            TELSAVAN.Log("OnEquip OK");
            ClientNet.webSocket.REQ_CharEquip();

            Dictionary<string, float> delta;

            InvenItem oldItem = null;
            if (_equipType == "for_sell" || _equipType == "for_disassem")
            {
                // The old item must be read before attachItem; afterwards the slot holds the new
                // item and the delta would compare the item with itself.
                EquipSlot slot = GetEquipSlot(_replaceItem.Type);
                oldItem = _curActor.GetEquipedItem(slot);

                // attachItem as shown returns true in every case, so this return is not reached.
                if (!attachItem(_replaceItem))
                    return;
                delta = UI_Utill.CalcStatDataDelta(_replaceItem, oldItem);
            }
            else
            {
                EquipSlot slot = GetEquipSlot(_invItem.Type);
                oldItem = _curActor.GetEquipedItem(slot);

                if (!attachItem(_invItem as EquipItem))
                    return;
                delta = UI_Utill.CalcStatDataDelta(_invItem, oldItem);
            }

            AudioLive.PlayClip("equip", true);


            var pmgr = UI_Utill.GetComponentFromRoot<PopPartyManager>();
            if (pmgr != null)
            {
                pmgr.UpdateData();
                // When the slot was empty, each _DELTA entry is copied from its base stat, e.g.
                // ATK 40 gives ATK_DELTA 40; the indexer reads need CalcStatDataDelta to have
                // filled all six base keys.
                if (oldItem == null)
                {
                    delta["ATK_DELTA"] = delta["ATK"];
                    delta["DEF_DELTA"] = delta["DEF"];
                    delta["CRI_DELTA"] = delta["CRI"];
                    delta["CRIDG_DELTA"] = delta["CRIDG"];
                    delta["HP_DELTA"] = delta["HP"];
                    delta["EVADE_DELTA"] = delta["EVADE"];
                }
            }
            // The hero's info beside the bag shows the new item and stats, as after an unequip.
            LobbyMyBag lobbyMyBag = UI_Utill.GetComponentFromRoot<LobbyMyBag>(false);
            if (lobbyMyBag != null)
            {
                lobbyMyBag.SetData();
            }

            // The Equip/Unequip swap is done directly here; SetButton below then recomputes the
            // full set.
            UIButton btnEquip = GetButton("btnEquip");
            if (btnEquip != null)
            {
                btnEquip.gameObject.SetActive(false);
            }
            UIButton btnUnEquip = GetButton("btnUnEquip");
            if (btnUnEquip != null)
            {
                btnUnEquip.gameObject.SetActive(true);
            }
            // for_sell continues the sale chain, and the panel stays open until On_RecvSell checks
            // the inventory.
            if (_equipType == "for_sell")
            {
                ClientNet.webServer.REQ_UserSellOneItem(_invItem, 1, On_RecvSell);
            }
            else
            {
                OnClickClose();
            }
            // Cleared only on success; _equipType keeps its value until the next equip or sell
            // sets it.
            _replaceItem = null;
            SetButton();
            MonoSingleton<RedDotMgr>.instance.UpdateAllItemPlusMark();
            MonoSingleton<RedDotMgr>.instance.UpdateRedDot();
        }
        else
        {
            if (_equipType == "for_sell" || _equipType == "for_disassem")
            {
                popMsgBox.Pop(LocalizeManager.Translate("장비를 교체할 수 없습니다."), "MT_OK", null, null, null);
            }
        }
    }
    /// <summary>
    /// Equips locally on _curActor and, for a hero with a non-accessory item, reapplies the actor's
    /// own layer mask through ChangeLayerMask. Returns true in every case.
    /// </summary>
    bool attachItem(EquipItem itemInfo)
    {
        _curActor.EquipItem(itemInfo, true);
        if (_curActor is CHero && !(itemInfo is AccessoryItem))
            _curActor.ChangeLayerMask(_curActor.GetLayerMask());
        AudioLive.PlayClip("equip", true);
        return true;
    }

    /// <summary>
    /// Derives the target id by deleting every Core substring from the core's static id, e.g. an id
    /// WolfCore gives Wolf. Monster cores create an ally through the server; accessory, armor and
    /// weapon cores look the id up in the matching table and open the compose popup. Any other
    /// type, or an id not found, does nothing.
    /// </summary>
    public void OnClickCombine()
    {
        TELSAVAN.Log("OnClickCombine");
        var id = _invItem.GetStaticInfo().Id.Replace("Core", string.Empty);

        if (_invItem.Type == "MonsterCore")
        {
            CreateMonster(id);
            return;
        }

        ItemBase item = null;
        if (_invItem.Type == "AccessoryCore")
        {
            item = AccessoryData.GetData(id);
        }
        else if (_invItem.Type == "ArmorCore")
        {
            item = ArmorData.GetData(id);
        }
        else if (_invItem.Type == "WeaponCore")
        {
            item = WeaponData.GetData(id);
        }
        else
        {
            return;
        }

        if (item == null)
            return;

        PopItemUpgrade.popCompose(item);
    }
    /// <summary>
    /// On rcode 0 it parses the new ally from the monster field, adds it to the ally list and
    /// removes cores from the local materials by id; the bag count and red dots refresh only after
    /// the gacha effect finishes.
    /// </summary>
    void CreateMonster(string monID)
    {
        ClientNet.webServer.REQ_AllyCreated(monID, (rcode, kData) =>
        {
            if (rcode == 0)
            {
                AllyMonster mon = PlayerHeros.JsonToAllyMonster(kData["monster"], null);
                PlayerAllyMonList.AddMon(mon);

                var monInfo = MonsterAllyData.GetData(mon.Id);
                // The number of cores removed comes from ServerValueListData by the monster's
                // grade, not from the response, and the id is rebuilt by appending Core, the
                // reverse of OnClickCombine.
                int needCorCount = ServerValueListData.CoreCount(monInfo.Grade);
                PlayerInventory.RemoveMaterialItemByID(monInfo.Id + "Core", needCorCount);
                GachaEffect.pop(mon, false, () =>
                {
                    PopMyBag popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
                    // Unity object truth test, false when the bag is absent or destroyed.
                    if (popMyBag)
                    {
                        popMyBag.UpdateCount();
                    }
                    MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
                    MonoSingleton<RedDotMgr>.instance.UpdateRedDot(LobbyMain.instance.gameObject);
                });
            }
        });
    }
    public void OnClickConfirm()
    {
        OnClickClose();
    }

    /// <summary>
    /// Closes by destroying both popup types through UI_Utill rather than this object alone.
    /// </summary>
    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        UI_Utill.Destroy<PopItemInfoAndList>();
        UI_Utill.Destroy<PopItemInfo>();
    }

    /// <summary>
    /// Rebuilds from the stored item, type and actor through the InvenItem overload, so _invItem
    /// must already be set.
    /// </summary>
    public void UpdateAfterActive()
    {
        SetData(_invItem, this._type, _curActor);
    }

    public void SetAdjustBg(UISprite bg) 
    {
        _sprBg = bg;
    }

    /// <summary>
    /// Must be set before SetData or SetButton runs to affect the buttons.
    /// </summary>
    public void SetNoBtn(bool isNoBtn) 
    {
        _isNoBtn = isNoBtn;
    }
    /// <summary>
    /// Entry point for owned items: stores actor, item and mode, fills the sell price from static
    /// info and the icon, shows the level on equipment or a zero count on materials, then lays out
    /// through the private SetData.
    /// </summary>
    public void SetData(InvenItem itemInfo, string type, CActor curActor)
    {
        _curActor = curActor;
        _invItem = itemInfo;
        _item = _invItem.GetStaticInfo();


        _type = type;
        _labelSellPrice.text = _item.SellPrice.ToString();
        _itemIcon.SetData(itemInfo, gameObject, "icon");

        if (itemInfo is MaterialItem)
        {
            _itemIcon.setCount(0);
        }
        else if (itemInfo is EquipItem)
        {
            _itemIcon.SetEquipItemLevel(itemInfo);
        }
        SetData();
    }
    /// <summary>
    /// Entry point for static data: _invItem becomes null, so the stat section shows a placeholder
    /// and the button rules take their static-data branches.
    /// </summary>
    public void SetData(ItemBase item, string type, CActor curActor)
    {
        _curActor = curActor;
        _invItem = null;
        _item = item;
        _type = type;
        _labelSellPrice.text = item.SellPrice.ToString();

        _itemIcon.SetData(_item, 1, gameObject, "icon");
        _itemIcon.setCount(0);
        SetData();
    }
    /// <summary>
    /// Hides all five sections, then shows a set by static type: materials get description and
    /// material blocks, accessories and other items get basic and info stats, leader skills get
    /// basic stats and description. The extended section stays hidden here. SetButton runs before
    /// LayoutUI because the layout measures the grid's active state when sizing the background.
    /// </summary>
    private void SetData()
    {
        _basicStat.gameObject.SetActive(false);
        _desc.gameObject.SetActive(false);
        _materialDesc.gameObject.SetActive(false);
        _extStat.gameObject.SetActive(false);

        _infoStat.gameObject.SetActive(false);
        if (_item is MaterialInfo)
        {
            _desc.gameObject.SetActive(true);
            _materialDesc.gameObject.SetActive(true);
        }
        else if (_item is AccessoryInfo)
        {
            _basicStat.gameObject.SetActive(true);
            _infoStat.gameObject.SetActive(true);
        }
        else if (_item is LeaderSkillInfo)
        {
            _basicStat.gameObject.SetActive(true);
            _desc.gameObject.SetActive(true);
            _infoStat.gameObject.SetActive(false);
        }
        else
        {
            _basicStat.gameObject.SetActive(true);
            _infoStat.gameObject.SetActive(true);
        }

        int itemLv = -1;
        if (_invItem != null)
        {
            if (_invItem is EquipItem)
            {
                itemLv = (_invItem as EquipItem).ItemLv;
            }
            // Title color follows the instance grade for an owned item, otherwise the static
            // grade.
            _title.color = UI_Utill.gradeColor(_invItem.Grade);
        }
        else
        {
            _title.color = UI_Utill.gradeColor(_item.Grade);
        }

        _title.text = _item.Name;

        // R_A_E uses its own button set; only one set is active, and GetButton checks the grid
        // first.
        if (_type == "R_A_E")
        {
            _btnsGrid.gameObject.SetActive(false);
            _btnsR_A_E.gameObject.SetActive(true);
        }
        else
        {
            _btnsGrid.gameObject.SetActive(true);
            _btnsR_A_E.gameObject.SetActive(false);
        }
        SetButton();
        LayoutUI();
        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
    }
    /// <summary>
    /// Finds a named button by recursive search under whichever set is active; returns null when
    /// neither set is active, no child has that name, or the child has no UIButton.
    /// </summary>
    public UIButton GetButton(string name)
    {
        UIButton btn = null;
        if (_btnsGrid.gameObject.activeSelf)
        {
            GameObject btnItem = UI_Utill.findGameObjectRecursively(_btnsGrid.gameObject, name);
            if (btnItem != null)
            {
                btn = btnItem.GetComponent<UIButton>();
            }
        }
        else if (_btnsR_A_E.gameObject.activeSelf)
        {
            GameObject btnItem = UI_Utill.findGameObjectRecursively(_btnsR_A_E.gameObject, name);
            if (btnItem != null)
            {
                btn = btnItem.GetComponent<UIButton>();
            }
        }
        return btn;
    }
    /// <summary>
    /// In R_A_E mode a disabled button stays visible but is greyed through UI_Utill.ButtonEnable
    /// with fixed colors; in other modes enable and disable mean show and hide. A name not found is
    /// skipped.
    /// </summary>
    public void SetButton(string btnName, bool isEnable)
    {
        UIButton btn = GetButton(btnName);
        if (btn == null)
            return;

        // Activated first so R_A_E buttons are always shown; the other branch may hide it again.
        btn.gameObject.SetActive(true);
        if (_type == "R_A_E")
        {
            if (isEnable)
            {
                UI_Utill.ButtonEnable(btn, true, Color.white, Color.black);
            }
            else
            {
                // Each color channel is a hex byte divided by 256.
                UI_Utill.ButtonEnable(btn, false, new Color(0x4C / 256.0f, 0x4A / 256.0f, 0x41 / 256.0f), new Color(0x98 / 256.0f, 0x97 / 256.0f, 0x8A / 256.0f));
            }
        }
        else
        {
            if (isEnable)
            {
                btn.gameObject.SetActive(true);
            }
            else
            {
                btn.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets buttons by mode. gacha, friendInfo and the no-button flag hide the grid. MyBag shows
    /// Sell, shows Combine only for cores that can be combined, and shows the place lookup only for
    /// non-equipment, then returns. Other modes reset the shared buttons, then enable Sell for
    /// owned materials, Reinforce for equipment under its grade cap, and Equip or Unequip from who
    /// wears the item.
    /// </summary>
    public void SetButton()
    {
        if (_type == "gacha" || _type == "friendInfo" || _isNoBtn)
        {
            _btnsGrid.gameObject.SetActive(false);
            return;
        }

        if (_type == "MyBag")
        {
            SetButton("btnReinforce", false);
            SetButton("btnDisassemble", false);
            SetButton("btnConfirm", false);
            SetButton("btnEquip", false);
            SetButton("btnCombine", false);

            // Strips Core from the id to find the monster an owned monster core would create.
            var id = _invItem.GetStaticInfo().Id.Replace("Core", string.Empty);
            if (_invItem.Type == "MonsterCore")
            {
                MonsterAllyInfo stInfo = MonsterAllyData.GetData(id);
                
                // RedDotMgr.isCreateMonster decides whether this core can be combined now.
                if (stInfo != null && RedDotMgr.isCreateMonster(stInfo))
                {
                    SetButton("btnCombine", true);
                }
            }
            else if (_invItem.Type == "LeaderSkillCore")
            {
            }
            else if (_invItem != null)
            {
                // Any other static type containing Core, e.g. WeaponCore, gets Combine.
                if (!string.IsNullOrEmpty(_invItem.GetStaticInfo().Type) &&
                    _invItem.GetStaticInfo().Type.Contains("Core"))
                {
                    SetButton("btnCombine", true);
                }
            }

            SetButton("btnSell", true);
            if (_invItem is EquipItem)
            {
                SetButton("btnGoPlace", false);
            }
            else
            {
                SetButton("btnGoPlace", true);
            }
            return;
        }
        else if (_type == "myInven")
        {
            SetButton("btnCombine", false);
            if (_invItem != null)
            {
                if (!string.IsNullOrEmpty(_invItem.GetStaticInfo().Type) &&
                    _invItem.GetStaticInfo().Type.Contains("Core") &&
                    _invItem.GetStaticInfo().Type != "MonsterCore")
                {
                    SetButton("btnCombine", true);
                }
            }
        }
        // Resets shared buttons to disabled before the item rules below enable some again; in
        // R_A_E mode only Reinforce and Equip are reset here.
        if (_btnsGrid.gameObject.activeSelf)
        {
            SetButton("btnReinforce", false);
            SetButton("btnDisassemble", false);
            SetButton("btnSell", false);
            SetButton("btnConfirm", false);
            SetButton("btnEquip", false);
            SetButton("btnCombine", false);
        }
        else if (_type == "R_A_E")
        {
            SetButton("btnReinforce", false);
            SetButton("btnEquip", false);
        }


        if (_item is MaterialInfo)
        {
            if (_invItem != null)
            {
                SetButton("btnSell", true);
            }
            else
            {
                SetButton("btnSell", false);
            }
        }
        else if (_invItem is EquipItem)
        {
            EquipItem ev = _invItem as EquipItem;
            // Reinforce is offered while the level is below the grade's cap from
            // ServerValueListData, e.g. a Rare item at level 9 with a RareMaxLevel of 10
            // qualifies; grades other than these four never do.
            if ((ev.Grade == "Normal" && ev.ItemLv < ServerValueListData.NormalMaxLevel) ||
                (ev.Grade == "Magic" && ev.ItemLv < ServerValueListData.MagicMaxLevel) ||
                (ev.Grade == "Rare" && ev.ItemLv < ServerValueListData.RareMaxLevel) ||
                (ev.Grade == "Unique" && ev.ItemLv < ServerValueListData.UniqueMaxLevel))
                SetButton("btnReinforce", true);
            else
                SetButton("btnReinforce", false);
            SetButton("btnSell", true);
            SetButton("btnGoPlace", false);

            var eqiperActor = PlayerInventory.GetEquiper(_invItem);
            bool wantEquip = false;
            bool wantUnEquip = false;

            // Both stay off unless the actor meets the class and level rule. A hero's own weapon
            // or armor gets neither, matching SellCurrent, which replaces those slots instead of
            // emptying them. Accessories on heroes and anything on other actors get Unequip, an
            // unworn item gets Equip, and an item worn by another actor gets neither.
            if (PlayerInventory.isEquip_AbleClassLevel(_item, _curActor))
            {
                if (eqiperActor == _curActor)
                {
                    if (_curActor is CHero)
                    {
                        if (_invItem is WeaponItem || _invItem is ArmorItem)
                            wantEquip = false;
                        else
                            wantUnEquip = true;
                    }
                    else
                        wantUnEquip = true;

                }
                else if (eqiperActor == null)
                {
                    wantEquip = true;
                }
            }

            
            if (wantEquip)
            {
                SetButton("btnEquip", true);
                // Unequip is hidden directly rather than through SetButton, so in R_A_E mode it is
                // hidden rather than greyed.
                GetButton("btnUnEquip").gameObject.SetActive(false);
            }
            else if (wantUnEquip)
            {
                GetButton("btnEquip").gameObject.SetActive(false);
                SetButton("btnUnEquip", true);
            }
            else
            {
                SetButton("btnEquip", false);
                GetButton("btnUnEquip").gameObject.SetActive(false);
            }
        }
        else
        {
            SetButton("btnEquip", false);
            GetButton("btnUnEquip").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stacks visible sections downward from the basic section's y. Each Set method places its
    /// section at the current y and returns y minus its measured height; the fixed offsets then
    /// adjust the gap, e.g. minus 10 after the basic block. Background height is top minus final y
    /// plus 110 with buttons or 90 without, e.g. top 200 and final y of minus 150 gives 460 with
    /// buttons.
    /// </summary>
    private void LayoutUI()
    {
        var yPos = _basicStat.transform.localPosition.y;
        
        if (_basicStat.gameObject.activeSelf)
        {
            // The material block is placed only when there is no basic block, which SetData
            // arranges for materials.
            yPos = SetBasicData(yPos) - 10f;
        }
        else if (_materialDesc.gameObject.activeSelf)
        {
            yPos = SetMaterialDesc(yPos);
        }

        if (_infoStat.gameObject.activeSelf)
        {
            yPos = SetStatData(yPos) + 10f;
        }

        if (_desc.gameObject.activeSelf)
        {
            yPos = SetDescData(yPos) + 10f;
        }

        if (_extStat.gameObject.activeSelf)
        {
            yPos = SetExtData(yPos) + 8f;
        }

        // 정렬
        if (_sprBg != null)
        {
            if (_btnsGrid.gameObject.activeSelf)
            {
                // The buttons sit below the last section, and their height is counted in the final
                // y before the background is sized.
                yPos = setPos(_buttons, yPos);
                _sprBg.height = (int)(_basicStat.transform.localPosition.y - yPos + 110);                
            }
            else
            {
                _sprBg.height = (int)(_basicStat.transform.localPosition.y - yPos + 90);
            }
        }
        
        _btnsGrid.Reposition();
    }
    /// <summary>
    /// Moves go to yPos, resets its local rotation and scale, and returns yPos minus the full
    /// height of its widget bounds, e.g. extents.y 40 at yPos 100 returns 20.
    /// </summary>
    public float setPos(GameObject go, float yPos)
    {
        Vector3 pos = go.transform.localPosition;
        pos.y = yPos;
        Transform t = go.transform;
        t.localPosition = pos;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;

        Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
        float offsetY = bound.extents.y * 2;
        return yPos - offsetY;
    }


    /// <summary>
    /// Text uses the instance grade for owned items; unowned materials show their translated
    /// material type in place of a grade. Color follows the instance grade for owned items,
    /// otherwise the static grade.
    /// </summary>
    void SetGrade()
    {
        if (_invItem != null)
        {
            _gradeLbl.text = UI_Utill.translateGrade(_invItem.Grade);
        }
        else if (_item != null)
        {
            if (_item is MaterialInfo)
            {
                _gradeLbl.text = UI_Utill.translateMaterialType(_item.Type);
            }
            else
            {
                _gradeLbl.text = UI_Utill.translateGrade(_item.Grade);
            }
        }

        if (_invItem != null)
        {
            _gradeLbl.color = UI_Utill.gradeColor(_invItem.Grade);
        }
        else
        {
            if (_item is MaterialInfo)
            {
                _gradeLbl.color = UI_Utill.gradeColor(_item.Grade);
            }
            else
            {
                _gradeLbl.color = UI_Utill.gradeColor(_item.Grade);
            }
        }
    }
    /// <summary>
    /// Builds one markup line: the required class, colored by whether _curActor can use that class,
    /// then for weapons, armor and accessories a required-level text after a slash, colored by the
    /// level check. Starting from an empty string keeps repeated calls from piling up text.
    /// </summary>
    void SetClassLevel()
    {
        /////// 필요클래스
        if (_item != null)
        {
            _needClassLevel.text = string.Empty;
            if (_item.Class != null)
            {
                // With no actor, the class shows in the usable color.
                if (_curActor != null && !PlayerInventory.isEquip_AbleClass(_item, _curActor.Status.CLASS))
                    _needClassLevel.text = "[FF0000]" + UI_Utill.translateClass(_item.Class) + "[-]";
                else
                    _needClassLevel.text = "[FFFFFF]" + UI_Utill.translateClass(_item.Class) + "[-]";
            }


            if (_item is WeaponInfo || _item is ArmorInfo || _item is AccessoryInfo)
            {
                if (_needClassLevel.text.Length > 0)
                {
                    _needClassLevel.text += " / ";
                }

                var stMsg = LocalizeManager.Translate("필요레벨") + _item.EquipLv;
                // The level check gets a null actor, leaving PlayerInventory to decide whose level
                // counts.
                if (!PlayerInventory.isEquip_AbleLevel(_item, null))
                {
                    _needClassLevel.text += UI_Utill.MakeColorString(stMsg, "FF0000");
                }
                else
                {
                    _needClassLevel.text += UI_Utill.MakeColorString(stMsg, "1DFEEE");
                }
            }
        }
    }

    /// <summary>
    /// Fills the grade and class/level labels, then places the basic block.
    /// </summary>
    float SetBasicData(float yPos)
    {
        SetGrade();
        SetClassLevel();
        return setPos(_basicStat.gameObject, yPos);
    }
    /// <summary>
    /// Hides all six rows, then fills them by context. In myInfo, myInven or R_A_E with an actor,
    /// an owned item is compared with a different item in the same slot; an empty slot gives the
    /// single-stat call true, and the worn item itself gives false. Other contexts show plain
    /// stats, and static-only items show one unknown placeholder.
    /// </summary>
    float SetStatData(float yPos)
    {
        for (int i = 0; i < 6; ++i)
        {
            _statLabel[i].gameObject.SetActive(false);
        }

        if (_invItem != null)
        {
            if (_curActor != null)
            {
                if (_type == "myInfo" || _type == "myInven" || _type == "R_A_E")
                {
                    var equipSlot = GetEquipSlot(_invItem.Type);
                    var oldItem = _curActor.GetEquipedItem(equipSlot);
                    if (oldItem != null && oldItem.UID != _invItem.UID)
                    {
                        UI_Utill.SetCompareStatData(_invItem, null, _statLabel, oldItem);
                    }
                    else if (oldItem == null)
                    {
                        UI_Utill.SetSingleStatData(_invItem, null, _statLabel, true);
                    }
                    else
                    {
                        UI_Utill.SetSingleStatData(_invItem, null, _statLabel, false);
                    }
                }
                else
                {
                    UI_Utill.SetSingleStatData(_invItem, null, _statLabel, false);
                }
            }
            else
            {
                UI_Utill.SetSingleStatData(_invItem, null, _statLabel, false);
            }
        }
        else if (_item != null)
        {
            _statLabel[0].gameObject.SetActive(true);
            _statLabel[0].text = LocalizeManager.Translate("알 수 없음");
        }
        return setPos(_infoStat.gameObject, yPos);
    }

    /// <summary>
    /// Same context test as SetStatData, keyed the other way: delta labels and the worn item are
    /// passed unless the shown item is the one worn, and an empty slot passes a null old item with
    /// the delta labels. Static-only items leave every row hidden.
    /// </summary>
    float SetExtData(float yPos)
    {
        for (int i = 0; i < 6; ++i)
        {
            if (_extAttrTitle != null)
            {
                _extAttrTitle[i].gameObject.SetActive(false);
            }
            if (_extAttr != null)
            {
                _extAttr[i].gameObject.SetActive(false);
            }
            if (_extDelta != null)
            {
                _extDelta[i].gameObject.SetActive(false);
            }
        }

        if (_invItem != null)
        {
            if (_curActor != null)
            {
                if (_type == "myInfo" || _type == "myInven" || _type == "R_A_E")
                {
                    var equipSlot = GetEquipSlot(_invItem.Type);
                    var oldItem = _curActor.GetEquipedItem(equipSlot);
                    if (oldItem != null && oldItem.UID == _invItem.UID)
                    {
                        UI_Utill.SetExtStatData(_invItem, _extAttrTitle, _extAttr, null, null);
                    }
                    else
                    {
                        UI_Utill.SetExtStatData(_invItem, _extAttrTitle, _extAttr, oldItem, _extDelta);
                    }
                }
                else
                {
                    UI_Utill.SetExtStatData(_invItem, _extAttrTitle, _extAttr, null, null);
                }
            }
            else
            {
                UI_Utill.SetExtStatData(_invItem, _extAttrTitle, _extAttr, null, null);
            }
        }
        return setPos(_extStat.gameObject, yPos);
    }

    /// <summary>
    /// Leader skills take the owned item's DescStr, or the static info's DescStr with argument 1
    /// when none is owned; other items use the static Desc.
    /// </summary>
    float SetDescData(float yPos)
    {
        if (_item != null)
        {
            if (_item is LeaderSkillInfo)
            {
                if (_invItem is LeaderSkillItem)
                {
                    _labelDesc.text = (_invItem as LeaderSkillItem).DescStr();
                }
                else
                {
                    LeaderSkillInfo lsi = _item as LeaderSkillInfo;
                    _labelDesc.text = lsi.DescStr(1);
                }
            }
            else
            {
                _labelDesc.text = _item.Desc;
            }
        }
        return setPos(_desc.gameObject, yPos);
    }

    /// <summary>
    /// Fills the material block; the MaterialInfo cast holds because SetData shows this section
    /// only for MaterialInfo.
    /// </summary>
    float SetMaterialDesc(float yPos)
    {
        SetGrade();
        if (_item != null)
        {
            _labelMaterialTitle.text = _item.Name;
            _labelMaterialDesc.text = string.Empty;
            _labelMaterialTitle.color = UI_Utill.gradeColor((_item as MaterialInfo).Grade);
            _labelMaterialSellPrice.text = _item.SellPrice.ToString();
            _materialItemIcon.SetData(_item, 1, gameObject, "icon");
        }
        return setPos(_materialDesc.gameObject, yPos);
    }


    /// <summary>
    /// Opens the place lookup with static info from either the owned item or the static item.
    /// </summary>
    public void OnClickGoPlace()
    {
        if (_invItem != null)
        {
            UI_Utill.popPlaceDetect(_invItem.GetStaticInfo());
        }
        else
        {
            UI_Utill.popPlaceDetect(_item);
        }
    }
    /// <summary>
    /// Shows stats from a JSON payload: item_lv becomes a plus-prefixed string under the icon, e.g.
    /// 7 gives + 7, and the stat rows are filled straight from data.
    /// </summary>
    public void SetStat(JSONObject data)
    {
        int itemLv = (int)data["item_lv"].n;
        int attack = (int)data["attack"].n;
        int defence = (int)data["defence"].n;
        int hp = (int)data["hp"].n;
        int evade = (int)data["evade"].n;
        int cri = (int)data["cri"].n;
        int criDmg = (int)data["cri_dmg"].n;
        int bp = (int)data["battle_point"].n;

        _itemIcon.setBottomString("+ " + itemLv.ToString(), Color.white);
        UI_Utill.SetSingleStatData(data, null, _statLabel, false);

    }
    /// <summary>
    /// Armor and weapon infos map by type; accessories map by their Type string through the string
    /// overload; anything else gives None.
    /// </summary>
    public static EquipSlot GetEquipSlot(ItemBase itm)
    {
        if (itm is ArmorInfo)
            return EquipSlot.Armor;
        else if (itm is WeaponInfo)
            return EquipSlot.Weapon;

        AccessoryInfo acc = itm as AccessoryInfo;
        if (acc != null)
            return GetEquipSlot(acc.Type);

        return EquipSlot.None;
    }
    /// <summary>
    /// Exact, case-sensitive match on six type names; any other string, null included, gives None.
    /// </summary>
    public static EquipSlot GetEquipSlot(string type)
    {
        EquipSlot slot = EquipSlot.None;

        switch (type)
        {
            case "Armor":
                slot = EquipSlot.Armor;
                break;

            case "Weapon":
                slot = EquipSlot.Weapon;
                break;

            case "Earring":
                slot = EquipSlot.Earring;
                break;

            case "Necklace":
                slot = EquipSlot.Necklace;
                break;

            case "Bracelet":
                slot = EquipSlot.Bracelet;
                break;

            case "Ring":
                slot = EquipSlot.Ring;
                break;
        }

        return slot;
    }

}
