/*
 * Runs the bag screen. It lists the player's inventory in an infinite scroller, filtered by a tab
 * type, and sends item clicks either to an open batch-sell popup or to the item info popup.
 * SetData rebuilds the scroller entries from PlayerInventory and registers SetInfinitScrollItem,
 * which fills each cell with its item and equipped state. _currentType also serves as a cache key,
 * so UpdateData clears it to force a rebuild, while UpdateCount only resyncs the active cells.
 * While the screen is open the joystick is off, chat is hidden and the back key closes it;
 * OnDestroy reverses this and destroys the child popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopMyBagInfinite : MonoBehaviour
{
    public InfiniteScroller _infiScroller;

    public UILabel _labelTitle;
    public UIPanel _disablePanel;

    /// <summary>
    /// Empty until a tab is chosen; SetData compares against it to skip rebuilding the same tab.
    /// </summary>
    private string _currentType = string.Empty;

    [HideInInspector]
    public InvenItemInfo _selected;

    private void Start()
    {
        AnalyticsManager.Get().SendView("PopMyBag",string.Empty);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1.0f);
        PlayerControlManager.ActivateJoystick(false);
        BackKeyManager.Subscribe(
            BackKeyManager.BackKeyAction.BackToLobby,
            OnClickClose
            );
        
        _labelTitle.text = LocalizeManager.Translate("가방");

        ChatObject temp = UI_Utill.GetComponentFromRoot<ChatObject>(false);
        if (temp != null)
        {
            temp.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Runs on every close, so the new-item id list does not outlive one opening of the bag.
        PlayerInventory.NewItemIdList.Clear();
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClickClose);

        // Item info and batch-sell popups opened from this screen are destroyed along with it.
        UI_Utill.Destroy<PopItemInfo>();
        UI_Utill.Destroy<PopBatchSell>();

        ChatObject temp = UI_Utill.GetComponentFromRoot<ChatObject>(false);
        if (temp != null)
        {
            temp.gameObject.SetActive(true);
        }
    }

    public void SetDisable(bool isDisable)
    {
        _disablePanel.gameObject.SetActive(isDisable);
    }

	/// <summary>
	/// Searches only the pooled cells, skipping inactive ones and cells with no item. An item that
	/// is not bound to an active cell therefore returns null.
	/// </summary>
	public InvenItemInfo GetItem( string UID )
	{
		for ( int i = 0 ; i<_infiScroller._itemsPool.Count ; i++ )
		{
			InvenItemInfo itemInfo;
			itemInfo = _infiScroller._itemsPool[i].GetComponent<InvenItemInfo>();

			if ( itemInfo.gameObject.activeSelf == false || itemInfo._invenItem == null )
				continue;
			if ( itemInfo._invenItem.UID == UID )
			{
				return itemInfo;
			}
		}
		return null;
	}

    public void SetData( string type )
    {
        // The same tab requested again rebuilds nothing; UpdateData empties _currentType first to
        // get past this check.
        if(_currentType == type)
            return;

        _currentType = type;

        // Sorting happens before InvenItemList is read, so scroller entries follow the sorted
        // order.
        PlayerInventory.Sort("등급순", true);

        MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);

        _infiScroller.ClearData();

        for (int i = 0; i < PlayerInventory.InvenItemList.Count; ++i)
        {
            InvenItem item = PlayerInventory.InvenItemList[i];

            // CheckEquip keeps armor, weapons and accessories. CheckPiece keeps types containing
            // Core. CheckEtc keeps everything the other two reject. Any other type name passes
            // every item.
            if (_currentType == "CheckEquip")
            {
                if (item.Type != "Armor" && item.Type != "Weapon" && item.Category != ItemCategory.Accessory)
                    continue;
            }
            else if (_currentType == "CheckPiece")
            {
                if (item.Type.Contains("Core") == false)
                    continue;
            }
            else if (_currentType == "CheckEtc")
            {
                if (item.Type == "Armor" || item.Type == "Weapon" || item.Category == ItemCategory.Accessory || item.Type.Contains("Core"))
                    continue;
            }

            // Both branches add the same data entry; the equipped state is looked up again when a
            // cell is filled.
            if (PlayerInventory.GetEquiper(item) != null)
                AddItem(item, true);
            else
                AddItem(item, false);
        }

        // The fill callback is registered after all entries are added and before UpdateData lays
        // out the cells.
        _infiScroller.SetItemDataCallback(SetInfinitScrollItem);
        _infiScroller.UpdateData();

        MonoSingleton<RedDotMgr>.instance.UpdateRedDot(gameObject);
    }
    public void SetInfinitScrollItem( GameObject itmUI, Dictionary<string, object> args)
    {
        StartCoroutine(SetInfinitScrollItemCo(itmUI, args));
    }

    /// <summary>
    /// All the work runs before the single yield, so the cell is filled during the StartCoroutine
    /// call.
    /// </summary>
    IEnumerator SetInfinitScrollItemCo(GameObject itmUI, Dictionary<string, object> args)
    {
        var ui = itmUI.GetComponent<InvenItemInfo>();
        InvenItem itm = null;

        if (args.ContainsKey("item"))
        {
            itm = (InvenItem)args["item"];
        }

        if (itm != null)
        {
            ui.SetData(itm, gameObject, "myInfo");
        }

        if (PlayerInventory.GetEquiper(itm) != null)
            ui.setEquip(true);
        else
            ui.setEquip(false);

        yield return null;
    }

    public void AddItem(InvenItem item, bool isEquiped)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        // scrollID holds the item UID, the key that Remove passes to removeItemData.
        args.Add("scrollID", item.UID);
        args.Add("item", item);

        _infiScroller.AddItemData(args);
    }

    public void ToggleChange()
    {
        // Only a toggle switching on acts. Its GameObject name becomes the tab type, so a toggle
        // named other than CheckEquip, CheckPiece or CheckEtc shows every item.
        if (UIToggle.current == null)
            return;

        if(UIToggle.current.value)
        {
            SetData(UIToggle.current.gameObject.name);
        }
    }

    public void OnClickClose()
    {
        TELSAVAN.Log("OnClickClose");
        Destroy(this.gameObject);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }
    public void OnClickBatchSell()
    {
        TELSAVAN.Log("OnClickBatchSell");

        // This method creates a batch-sell popup only when none is found under the UI root.
        var result = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
        if (result == null)
        {
            NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopBatchSell", false);
        }

    }
    public void OnClickInven(InvenItemInfo clicked)
    {
        TELSAVAN.Log("OnClickInven");

        // The previous cell is deselected before the new one is marked, so this path leaves one
        // cell selected.
        if (_selected != null)
        {
            _selected.setSelected(false);
        }

        _selected = clicked;

        _selected.setSelected(true);

        var result = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
        //판매팝업이 떠있으면 할 일이 바뀐다. 
        if (result != null)
        {
            // The batch-sell popup takes the click, and the item info popup is not opened.
            result.ClickItemInMyBag(clicked);
            return;
        }
        else
        {
            PopItemInfo.pop(clicked._invenItem, "MyBag", PlayerHeros.Player);
        }
    }

    public void Remove(string uid=null)
    {
        _infiScroller.removeItemData(uid);
        _infiScroller.UpdateData();
    }

    public void UpdateData()
    {
        // Saves the tab and clears _currentType so the same-tab check in SetData fails and the
        // list is rebuilt.
        string currentType = _currentType;
        _currentType = string.Empty;
        SetData(currentType);
    }

    public void UpdateCount()
    {
        bool isRemoved = false;
        // Walks the active cells. An item no longer returned by PlayerInventory.GetItem has its
        // entry removed; the others are redrawn from the inventory copy. The scroller is laid out
        // again only if something was removed.
        for (int i = 0; i < _infiScroller._itemsPool.Count; i++)
        {
            InvenItemInfo itemInfo = _infiScroller._itemsPool[i].GetComponent<InvenItemInfo>();

            if (itemInfo.gameObject.activeSelf == false)
                continue;
            if (itemInfo._invenItem == null)
                continue;

            InvenItem inven = PlayerInventory.GetItem(itemInfo._invenItem);

            if (inven == null)
            {
                _infiScroller.removeItemData(itemInfo._invenItem.UID);
                isRemoved = true; 
            }
            else
            {
                itemInfo.SetData(inven, gameObject, "myInfo");
            }
        }
        if (isRemoved)
            _infiScroller.UpdateData();
    }
}
