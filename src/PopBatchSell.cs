/*
 * Runs a batch-sell popup. Items picked in the bag views show up as copies in a scroll grid, and
 * the popup keeps their total sell value up to date and sends a confirmed sale to the server.
 * ClickItemInMyBag adds or removes an item. Adding goes through AddItem, which prompts first when
 * GetEquiper finds an actor, and ends in AddItemIn, which spawns the copy and updates the price.
 * Removing clears the check mark in PopMyBag and MyBagItemList when they are open, then destroys
 * the copy. OnClickSell confirms, onSell sends the list, and On_RecvSell applies the result before
 * OnClickInit empties the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopBatchSell : MonoBehaviour
{
	/// <summary>
	/// Holds the grid copies, not the bag icons; each copy's _invenItem is the item to sell, and
	/// lookups compare items by UID.
	/// </summary>
	[HideInInspector] public List<InvenItemInfo> _selectedItems = new List<InvenItemInfo>();
	public UIScrollView _scrollView;
	public UIGrid _scrollGrid;
	public UIGrid _scrollBgGrid;

	public UILabel _title;
	public UILabel _desc;
	public UIWidget _sellWidget;
	public UILabel _sellPrice;

	/// <summary>
	/// Between a prompt and the server reply, _clickItemUI holds the bag icon waiting to be added
	/// and _replaceItem holds the gear picked to take its place; each flow sets both back to null
	/// when it ends.
	/// </summary>
	InvenItemInfo _clickItemUI;
	EquipItem _replaceItem;

	void Start()
	{
		// Closes any open item info popup so it does not sit over this one.
		UI_Utill.Destroy<PopItemInfo>();

		// Clears any leftover selection, shows a price of 0 and scrolls the grid back to its
		// start.
		OnClickInit();
		_sellWidget.gameObject.SetActive(true);

		_title.text = LocalizeManager.Translate("일괄판매");
		_desc.text = LocalizeManager.Translate("판매할 아이템을 선택해주세요.");
	}

	/// <summary>
	/// iconUI may be a bag icon or a grid copy; the UID match finds the grid copy either way, and
	/// the break is needed because the list was just changed inside the loop.
	/// </summary>
	void RemoveItem(InvenItemInfo iconUI)
	{
		iconUI.setCheck(false);

		for (int i = 0; i < _selectedItems.Count; i++)
		{
			InvenItemInfo item = _selectedItems[i];
			if (item._invenItem != null && item._invenItem.UID == iconUI._invenItem.UID)
			{
				_selectedItems.Remove(item);
				Destroy(item.gameObject);

				if (_selectedItems.Count == 0)
				{
					// Destroy only takes effect at the end of the frame, so the reposition waits
					// for the next fixed update; an empty list also scrolls the grid back to its
					// start.
					DelayedCall.onFixedUpdateCall(gameObject, ScrollReposition, true);
				}
				else
				{
					DelayedCall.onFixedUpdateCall(gameObject, ScrollReposition, false);
				}
				break;
			}
		}
		UpdatePrice();
	}

	/// <summary>
	/// Returns the copy whose item has the same UID, or null; every selected copy is expected to
	/// have a non-null _invenItem.
	/// </summary>
	public InvenItemInfo GetItem(InvenItem item) 
	{
		for (int i = 0; i < _selectedItems.Count; i++)
		{
			InvenItemInfo fInvItemUI = _selectedItems[i];
			if (fInvItemUI._invenItem.UID == item.UID)
			{
				return fInvItemUI;
			}
		}
		return null;
	}

	/// <summary>
	/// Clicking a grid copy unchecks the matching icon in each open bag view and then drops the
	/// copy from the sale.
	/// </summary>
	public void OnClickItem(InvenItemInfo clicked)
	{
		TELSAVAN.Log("OnClickItem");

		PopMyBag popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
		if (popMyBag != null)
		{
			InvenItemInfo iteminfo = popMyBag.GetItem(clicked._invenItem.UID);
			if (iteminfo != null)
				iteminfo.setCheck(false);
		}

		MyBagItemList myBagItemList = UI_Utill.GetComponentFromRoot<MyBagItemList>();
		if (myBagItemList != null)
		{
			InvenItemInfo iteminfo = myBagItemList.GetItem(clicked._invenItem);
			if (iteminfo != null)
				iteminfo.setCheck(false);
		}

		RemoveItem(clicked);
	}

	public void ScrollReposition(bool isReset)
	{
		_scrollGrid.Reposition();
		if (isReset)
		{
			_scrollGrid.transform.position = _scrollBgGrid.transform.position;
			_scrollView.SetDragAmount(0, 0, false);
		}
	}

	/// <summary>
	/// MyBag에서 추가할때 ClickItem 호출
	/// </summary>
	/// <param name="iconUI"></param>
	public void ClickItemInMyBag(InvenItemInfo iconUI)
	{
		InvenItem item = iconUI._invenItem;
		if (item == null)
			return;

		// For material items, a selected copy with the same Id counts as already selected, so
		// clicking another stack of that material takes it off instead of adding it.
		if (item is MaterialItem)
		{
			for (int i = 0; i < _selectedItems.Count; i++)
			{
				InvenItemInfo fInvItemUI = _selectedItems[i];
				if (item.Id == fInvItemUI._invenItem.Id)
				{
					RemoveItem(iconUI);
					iconUI.setCheck(false);
					return;
				}
			}
		}

		for (int i = 0; i < _selectedItems.Count; i++)
		{
			InvenItemInfo fInvItemUI = _selectedItems[i];
			if (item.UID == fInvItemUI._invenItem.UID)
			{
				RemoveItem(iconUI);
				iconUI.setCheck(false);
				return;
			}
		}

		// The item is not selected yet, so it goes into the sale list.
		AddItem(iconUI);
	}

	/// <summary>
	/// Always returns true; when GetEquiper finds an actor, the item is added only from the prompt
	/// callbacks, so the check mark is set later.
	/// </summary>
	bool AddItem(InvenItemInfo iconUI)
	{
		InvenItem itm = iconUI._invenItem;
		CActor actor = PlayerInventory.GetEquiper(itm);
		if(actor != null)
		{
			_clickItemUI = iconUI;
			string msg;
			//NOTE : 현재 선택된 아이템이 주인공 아이템 + 무기 또는 방어구인 경우 교체할 아이템이 있는지 체크
            if(actor is CHero && (itm is WeaponItem || itm is ArmorItem))
			{
				msg = LocalizeManager.Translate("현재 장착중인 아이템 판매, 교체");
				popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, new Action<object>(OnReplaceItem), (data) => { _clickItemUI.setCheck(false); _clickItemUI = null; _replaceItem = null; });
				return true;
			}

            msg = LocalizeManager.Translate("현재 장착중인 아이템 판매");
            // For other equipped items, OK asks the server to unequip; only on rcode 0 is the icon
            // shown as unequipped and checked and then added. Cancel passes null, so nothing
            // happens.
            popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, (data) =>
            {
                ItemInfo.UnEquip(actor, itm, (rcode) =>
                {
                    if (rcode == 0)
                    {
						_clickItemUI.setEquip(false);
                        _clickItemUI.setCheck(true);
                        AddItemIn(_clickItemUI);

                        RedDotMgr.instance.UpdateRedDot(null);
                        RedDotMgr.instance.UpdateAllItemPlusMark();
                    }
                });
            }, null, null);

			return true;
		}

		iconUI.setCheck(true);
		AddItemIn(iconUI);
		return true;
	}

	/// <summary>
	/// Looks for a substitute for the same actor, passing the current selection along; if none is
	/// found it shows a message and resets, otherwise it asks the server to equip the substitute
	/// and On_CharEquip finishes the flow.
	/// </summary>
	void OnReplaceItem(object data)
	{
        CActor actor = PlayerInventory.GetEquiper(_clickItemUI._invenItem);
		_replaceItem = PlayerInventory.GetReplaceItem(_clickItemUI._invenItem as EquipItem, actor, _selectedItems);
		if (_replaceItem == null)
		{
			popMsgBox.Pop(LocalizeManager.Translate("교체할 장비가 없습니다."), "MT_OK");
			_clickItemUI.setCheck(false);
            _clickItemUI = null;
            _replaceItem = null;
            return;
		}

		_clickItemUI.setCheck(true);
		ClientNet.webServer.REQ_UserCharEquip(actor, _replaceItem.Type, _replaceItem.UID, On_CharEquip);
	}

	void On_CharEquip(int rcode, JSONObject data)
	{
		// On success the substitute is equipped locally, the layer mask is reset unless it is an
		// accessory, and only then is the original item added for sale.
		if (rcode == 0)
		{
            TELSAVAN.Log("OnEquip OK");
            ClientNet.webSocket.REQ_CharEquip();
            PlayerHeros.Player.EquipItem(_replaceItem);
            if (!(_replaceItem is AccessoryItem))
            {
                PlayerHeros.Player.ChangeLayerMask("Player");
            }

            AudioLive.PlayClip("equip");
            AddItemIn(_clickItemUI);
            _clickItemUI = null;
            _replaceItem = null;

            RedDotMgr.instance.UpdateAllItemPlusMark();
        }
	}

	/// <summary>
	/// Total is SellPrice times Count for each copy: for example, entries of 50×3 and 200×1 give
	/// 350. OnClickSell also uses the return value in its prompt.
	/// </summary>
	public int UpdatePrice()
	{
		int price = 0;
        for (int i = 0; i < _selectedItems.Count; i++)
        {
            InvenItemInfo item = _selectedItems[i];
            price += item._invenItem.SellPrice * item._invenItem.Count;
        }


        _sellPrice.text = LocalizeManager.Format("{0} : {1}", "판매금액", price.ToString());

		return price;
	}

	/// <summary>
	/// Loads the icon prefab on each call and makes a copy under the grid, tagged "sell" and owned
	/// by this popup; it always returns true.
	/// </summary>
	bool AddItemIn(InvenItemInfo iconUI)
	{
        GameObject obj = null;
        obj = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
        obj = NGUITools.AddChild(_scrollGrid.gameObject, obj);
        var newItemUI = obj.GetComponent<InvenItemInfo>();

        newItemUI.SetData(iconUI._invenItem, gameObject, "sell");

        ScrollReposition(false);

		_selectedItems.Add(newItemUI);
		UpdatePrice();

		return true;
	}

	/// <summary>
	/// Unchecks the bag icon for each copy, destroys the copies and empties the list, then shows a
	/// price of 0 and resets the scroll.
	/// </summary>
	public void OnClickInit()
	{
		PopMyBag popMyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
		MyBagItemList myBagItemList = UI_Utill.GetComponentFromRoot<MyBagItemList>();

		for (int i = 0; i < _selectedItems.Count; i++)
		{
			InvenItemInfo fInvItemUI = _selectedItems[i];

			if (popMyBag != null)
			{
				InvenItemInfo iteminfo = popMyBag.GetItem(fInvItemUI._invenItem.UID);
				if (iteminfo != null)
					iteminfo.setCheck(false);
			}

			if (myBagItemList != null)
			{
				InvenItemInfo iteminfo = myBagItemList.GetItem(fInvItemUI._invenItem);
				if (iteminfo != null)
					iteminfo.setCheck(false);
			}

			Destroy(fInvItemUI.gameObject);
		}

		_selectedItems.Clear();
		UpdatePrice();
		ScrollReposition(true);
	}

	public void OnClickClose()
	{
		// Clears first so no bag icon stays checked after the popup is gone.
		OnClickInit();
		Destroy(gameObject);
    }

	public void OnClickSell()
	{
		TELSAVAN.Log("OnClickSell");

		// With nothing selected, no prompt opens.
		if (_selectedItems.Count == 0)
			return;

		string msg = LocalizeManager.Translate("아이템 판매", UpdatePrice().ToString());

		popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onSell);
	}

	void onSell(object data)
	{
		// Sends the underlying items in selection order.
		var invenItems = new List<InvenItem>();
		for (int i = 0; i < _selectedItems.Count; i++)
		{
			InvenItemInfo fInvItemUI = _selectedItems[i];
			invenItems.Add(fInvItemUI._invenItem);
		}
		
		ClientNet.webServer.REQ_UserSellList(invenItems, null, On_RecvSell);
	}

	public void On_RecvSell(int rcode, JSONObject data)
	{
		if (rcode == 0)
		{
			// The gold value from the server replaces the local value.
			int gold = (int)data["gold"].n;
			PlayerHeros.Gold = gold;

            // For each sold item, it unequips from any actor, removes the icon from the open bag
            // views and removes the item's whole Count from the inventory.
            for (int i = 0; i < _selectedItems.Count; i++)
            {
                InvenItemInfo item = _selectedItems[i];

                CActor actor = PlayerInventory.GetEquiper(item._invenItem);
                if (actor != null)
                {
                    actor.UnEquipItem(item._invenItem as EquipItem);
                }

                PopMyBag popmyBag = UI_Utill.GetComponentFromRoot<PopMyBag>();
                if (popmyBag != null)
                {
                    InvenItemInfo iteminfo = popmyBag.GetItem(item._invenItem.UID);
                    if (iteminfo != null)
                        popmyBag.Remove(iteminfo._invenItem.UID);
                }

                MyBagItemList myBagItemList = UI_Utill.GetComponentFromRoot<MyBagItemList>();
                if (myBagItemList != null)
                {
                    InvenItemInfo iteminfo = myBagItemList.GetItem(item._invenItem);
                    if (iteminfo != null)
                        myBagItemList.Remove(iteminfo._invenItem.UID);
                }

                PlayerInventory.RemoveItem(item._invenItem, item._invenItem.Count);
            }

            RedDotMgr.instance.UpdateRedDot(null);

            RedDotMgr.instance.UpdateAllItemPlusMark();
        }

		// Runs whatever the result code, so the selection is cleared even when the sale fails.
		OnClickInit();
	}

}
