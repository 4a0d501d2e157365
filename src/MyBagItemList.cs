/*
 * Shows the player's inventory as a scrolling grid of item rows, one InvenItemInfo per shown item,
 * kept in _InvenItemUIList in display order. SetData sorts PlayerInventory, then a coroutine
 * filters it by category, refreshes or adds rows, and destroys rows whose item has left the
 * inventory. The _listDirty flag skips that rebuild until AddItem or Remove marks the list
 * changed. A click selects one row at a time and either feeds an open batch-sell popup or opens
 * the item info popup, whose close event clears the selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UObject = UnityEngine.Object;

public class MyBagItemList : MonoBehaviour
{
    public UILabel _titleMyBag;
    public UIScrollView _scrollView;
    public UIGrid _scrollGrid;
    public UIPopupList _sortList;
    public UIToggle _sortToggle;
    public UISprite _Temp1;
    public UISprite _Temp2;

    /// <summary>
    /// Sort key last applied by OnSortChange; choosing the same key again does nothing.
    /// </summary>
    [HideInInspector]
    public string _curSortType;
    /// <summary>
    /// Row currently highlighted; cleared when the item info popup closes.
    /// </summary>
    [HideInInspector]
    public InvenItemInfo _selected;
    /// <summary>
    /// Category filter from the last SetData call, stored even when the rebuild is skipped.
    /// </summary>
    [HideInInspector]
    public string _type = "Weapon";

    /// <summary>
    /// Rows in display order; the lookups search it linearly and OnSortChange reorders it.
    /// </summary>
    List<InvenItemInfo> _InvenItemUIList = new List<InvenItemInfo>();

    /// <summary>
    /// True until a SetDataCo run finishes; AddItem and Remove set it again, so SetData rebuilds
    /// only after a change.
    /// </summary>
    bool _listDirty = true;

    void Start()
    {
        // Paired with the removal in OnDestroy so the handler does not outlive the panel.
        EventManager.addEventListener("ItemInfoPopClose", OnItemInfoPopClose);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0f, 1f);
    }

    void OnDestroy()
    {
        // Any open batch-sell popup is destroyed together with the bag.
        UI_Utill.Destroy<PopBatchSell>();
        EventManager.removeEventListener("ItemInfoPopClose", OnItemInfoPopClose);
    }

    void Update()
    {
    }

    void OnItemInfoPopClose(ZEvent data)
    {
        if (_selected != null)
            _selected.setSelected(false);
        _selected = null;
    }

    /// <summary>
    /// First row in list order whose item Type is "Weapon", or null when none is shown.
    /// </summary>
    public InvenItemInfo GetFirstWeapon()
    {
        foreach (InvenItemInfo info in _InvenItemUIList)
        {
            if (info._invenItem.Type == "Weapon")
                return info;
        }
        return null;
    }
    
    #region UI 조작
    public void UpdateInvenCount()
    {
        // Only sets the translated title; no count is written here.
        _titleMyBag.text = LocalizeManager.Translate("내가방");
    }
    /// <summary>
    /// Matches by UID, not by reference, so a different InvenItem object for the same item still
    /// finds its row.
    /// </summary>
    public InvenItemInfo GetItem(InvenItem item)
    {
        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            InvenItemInfo itemUI = _InvenItemUIList[i];
            if (itemUI._invenItem.UID == item.UID)
            {
                return itemUI;
            }
        }
        return null;
    }
    #endregion

    /// <summary>
    /// While the list is clean this returns without sorting. Otherwise it sorts PlayerInventory by
    /// the popup's current value and starts the rebuild, which may span several frames.
    /// </summary>
    public void SetData(string type)
    {
        _type = type;
        if (!_listDirty)
        {
            return;
        }
        PlayerInventory.Sort(_sortList.value);
        StartCoroutine(SetDataCo(type));
    }
    IEnumerator SetDataCo(string type)
    {
        // i indexes the whole inventory, not the filtered rows, so skipped items also count toward
        // the throttle below.
        for (int i = 0; i < PlayerInventory.InvenItemList.Count; i++)
        {
            InvenItem item = PlayerInventory.InvenItemList[i];

            // "Weapon" keeps only weapons, "Equip" keeps armor and accessories, and "ETC" keeps
            // everything else; any other type string keeps every item.
            if (type == "Weapon" && item.Type != "Weapon")
                continue;
            if (type == "Equip")
            {
                if (item.Type != "Armor" && !(item is AccessoryItem))
                    continue;
            }
            else if (type == "ETC")
            {
                if (item.Type == "Weapon" || item.Type == "Armor" || item is AccessoryItem)
                    continue;
            }

            InvenItemInfo itemUI = GetItem(item);

            // An existing row is refreshed in place: equip mark from GetEquiper, count for
            // materials, level for weapons and armor.
            if (itemUI != null)
            {
                if (PlayerInventory.GetEquiper(item) != null)
                {
                    itemUI.setEquip(true);
                }
                else
                {
                    itemUI.setEquip(false);
                }

                if (item is MaterialItem)
                {
                    itemUI.setCount(item.Count);
                }
                else if (item is WeaponItem || item is ArmorItem)
                {
                    itemUI.SetEquipItemLevel(item);                    
                }
            }
            else
            {
                if (PlayerInventory.GetEquiper(item) != null)
                {
                    itemUI = AddItem(item, true);
                }
                else
                {
                    itemUI = AddItem(item, false);
                }
            }

            // From the 14th inventory entry on (i = 13), each step waits 0.01 s and repositions,
            // so entries 0 to 12 appear at once and the rest are spread over frames.
            if (i > 12)
            {
                yield return new WaitForSeconds(0.01f);
                _scrollGrid.Reposition();
            }
        }

        {
            // Rows whose item PlayerInventory no longer returns are destroyed. After a removal,
            // i-- cancels the i++ so the row that shifted into index i is checked.
            int i = 0;
            while (i < _InvenItemUIList.Count)
            {
                InvenItemInfo tmp = _InvenItemUIList[i];
                if (PlayerInventory.GetItem(tmp._invenItem) == null)
                {
                    NGUITools.Destroy(tmp.gameObject);
                    _InvenItemUIList.Remove(tmp);
                    i--;
                }
                i++;
            }

        }

        _scrollGrid.Reposition();

        // 인게임 씬 처음 시작시 착용여부 뿌려지지 않는 버그 패치 - ID:1 인벤 재생성하지 않음 버그
        UpdateEquipMark();
        
        // 내 인벤 카운트 뿌려지지 않는 버그 패치
        UpdateInvenCount();

        // This must stay last: the AddItem calls above set the flag to true.
        _listDirty = false;
    }

    /// <summary>
    /// The sort dropdown toggle is always closed, even when the key has not changed.
    /// </summary>
    public void OnSortChange()
    {
        TELSAVAN.Log("OnSortChange");
        _sortToggle.value = false;

        if (_curSortType == _sortList.value)
        {
            return;
        }

        _curSortType = _sortList.value;
        UI_Utill.SortInvenItemInfo(_InvenItemUIList, _sortList.value, true);

        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            InvenItemInfo info = _InvenItemUIList[i];
            // Each row is renamed to its index, zero-padded to nine digits. For example, i = 7
            // gives "000000007" and i = 12 gives "000000012", so the string order of the names
            // matches list order.
            string name = "000000000";
            string idx = i.ToString();
            name = name.Substring(idx.Length);
            name = name + i;
            info.name = name;
        }

        _scrollGrid.Reposition();
    }

    public void OnSortClick()
    {
        TELSAVAN.Log("OnToggleSort");
        _sortToggle.value = true;
        AudioLive.PlayClip("UI_Dropbar");
    }

    /// <summary>
    /// Adds the batch-sell popup only if none exists, so repeated clicks do not stack popups.
    /// </summary>
    public void OnClick_BatchSell()
    {
        PopBatchSell popBatchSell = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
        if (popBatchSell == null)
        {
            NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopBatchSell", false);
        }
    }


    /// <summary>
    /// Only one row stays selected. While a batch-sell popup is open, the click goes to it instead
    /// of the item info popup.
    /// </summary>
    public void OnClickInven(InvenItemInfo clicked)
    {
        TELSAVAN.Log("OnClickInven");

        if (_selected != null)
            _selected.setSelected(false);

        _selected = clicked;
        _selected.setSelected(true);

        PopBatchSell popBatchSell = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
        if (popBatchSell != null)
        {
            popBatchSell.ClickItemInMyBag(clicked);
            return;
        }

        UI_Utill.popItemInfo(_selected._invenItem, PlayerHeros.Player, "myInven");
    }

    /// <summary>
    /// With a UID, at most one matching row goes. A material row only has its count refreshed and
    /// stays while its Count is above zero. With null, every row is destroyed and the list cleared.
    /// A UID matching no row still refreshes the title and marks the list dirty.
    /// </summary>
    public void Remove(string uid = null)
    {
		for (int i = 0; i < _InvenItemUIList.Count; i++)
		{
			InvenItemInfo itemui = _InvenItemUIList[i];
			if (itemui != null)
			{
				if (uid != null)
				{
					if (itemui._invenItem.UID == uid) {
						if (itemui._invenItem is MaterialItem) {
							itemui.setCount(itemui._invenItem.Count);
							if(itemui._invenItem.Count > 0){
								return;
							}
						}
						_InvenItemUIList.Remove(itemui);
						NGUITools.Destroy(itemui.gameObject);
						// The grid reposition runs later through DelayedCall, not within this
						// call.
						DelayedCall.onFixedUpdateCall(gameObject, delegate {
							_scrollGrid.Reposition();
						});
						UpdateInvenCount();
						_listDirty = true;
						return; // 한개만 삭제하므로
					}
				}
				else
				{
					NGUITools.Destroy(itemui.gameObject);
				}
			}
		}
		if (uid == null)
		{
			_InvenItemUIList.Clear();
		}
		
		UpdateInvenCount();

		_listDirty = true;
	
	}

    /// <summary>
    /// Instantiates the invenItem prefab under the grid and tracks the row only if its SetData
    /// accepts the item; otherwise the object is destroyed. A row whose item is already in an open
    /// batch-sell popup is shown checked.
    /// </summary>
    public InvenItemInfo AddItem(InvenItem info, bool isEquiped)
	{
		GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		go = NGUITools.AddChild(_scrollGrid.gameObject, go);
		InvenItemInfo itemui = go.GetComponent<InvenItemInfo>();
		if (itemui.SetData(info, this.gameObject, "myInfo"))
		{
			_InvenItemUIList.Add(itemui);
			if (isEquiped)
			{
				itemui.setEquip(true);
			}
		}
		else
		{
			Destroy(go);
		}

        PopBatchSell popBatchSell = UI_Utill.GetComponentFromRoot<PopBatchSell>(false);
        if (popBatchSell != null)
        {
            InvenItemInfo itemInBatchSell = popBatchSell.GetItem(info);
            if (itemInBatchSell != null)
            {
                itemui.setCheck(true);
            }
        }
        
        _listDirty = true;

        return itemui;
	}

	/// <summary>
	/// Re-binds each row to the inventory's current item object; rows whose item is gone go through
	/// Remove.
	/// </summary>
	public void UpdateCount()
	{
		for (int i = 0; i < _InvenItemUIList.Count; i++)
		{
			InvenItemInfo itemui = _InvenItemUIList[i];
			InvenItem iobj = PlayerInventory.GetItem(itemui._invenItem);
			if (iobj == null)
			{
				// Remove takes the row out of this list during the loop, so the index steps back
				// to visit the row that moves into index i.
				Remove(itemui._invenItem.UID);
				if (!_InvenItemUIList.Contains(itemui))
					i--;
				continue;
			}
       
            itemui.SetData(iobj, this.gameObject, "myInfo");
		}
	}

    /// <summary>
    /// Each row's equip mark follows whether GetEquiper finds an equipper for its item.
    /// </summary>
    public void UpdateEquipMark()
	{
		for (int i = 0; i < _InvenItemUIList.Count; i++)
		{
			InvenItemInfo itemui = _InvenItemUIList[i];
			if (PlayerInventory.GetEquiper(itemui._invenItem) != null)
			{
				itemui.setEquip(true);
			}
			else
			{
				itemui.setEquip(false);
			}
        }

	}

	/// <summary>
	/// Same UID search as GetItem, keyed by a UID string; returns null when no row matches.
	/// </summary>
	public InvenItemInfo GetItemUI(string UID)
	{
        for (int i = 0; i < _InvenItemUIList.Count; i++)
        {
            InvenItemInfo itemUI = _InvenItemUIList[i];
            if (itemUI._invenItem.UID == UID)
            {
                return itemUI;
            }
        }
        return null;

	}

}
