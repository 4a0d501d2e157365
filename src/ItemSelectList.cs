/*
 * Lists the player's equipment of one type and class as icons in a scroll view and feeds the
 * selected icon into PopItemInfoAndList. SetData destroys the old icons and starts a coroutine
 * that sorts the items and adds one icon per item. Core materials are shown as the item they
 * produce. The first icon added is selected automatically, which pushes its data into the info
 * panel. GetItem and UpdateEquipMark search and refresh the icons kept in _InvenItemUIList.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ItemSelectList : MonoBehaviour
{
	public TELSAVANScrollView _scrollView;
	public UIScrollBar _scrollBar;
	public UISprite _sprDivider;
	public static List<string> HaveList = new List<string>();

	[HideInInspector] public InvenItemInfo	_selected;
	[HideInInspector] private CActor _curActor = null;
	[HideInInspector] public List<InvenItemInfo> _InvenItemUIList = new List<InvenItemInfo>();

	private string _type;
	private string _Class;

	// Use this for initialization
	void Start()
	{
		UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0, 1, null );
	}

	void OnDestroy () {
	}

	public InvenItemInfo GetItem (InvenItem item) {
		return GetItem(item.UID);
	}

	public InvenItemInfo GetItem (string UID) {
		for ( int i = 0 ; i < _InvenItemUIList.Count ; i++ ) {
			InvenItemInfo itmInfo = _InvenItemUIList[i];
			if ( itmInfo._invenItem.UID == UID ) {
				return itmInfo;
			}
		}
		return null;
	}

	public InvenItemInfo GetItem (ItemBase itemInfo) {
		for ( int i = 0 ; i < _InvenItemUIList.Count ; i++ ) {
			InvenItemInfo itmInfo = _InvenItemUIList[i];
			// Compares by reference, so only the same ItemBase instance matches.
			if ( itmInfo._itemInfo == itemInfo ) {
				return itmInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// Clearing the list matters beyond cleanup: AddItem auto-selects when the count reaches 1, and
	/// GetItem must not find destroyed icons.
	/// </summary>
	void Remove () {
		for ( int i = 0 ; i < _InvenItemUIList.Count ; i++ )
		{
			InvenItemInfo itm = _InvenItemUIList[i];
			if ( itm != null ) {
				NGUITools.Destroy(itm.gameObject);
			}
		}
		_InvenItemUIList.Clear();
	}
	
	public void SetData(string type, string Class, CActor curActor)
	{
		_curActor = curActor;
		_type = type;
		_Class = Class;

		// Any open PopItemInfo is closed before the list is rebuilt.
		UI_Utill.Destroy<PopItemInfo>();

		Remove();

		// Remove runs before the coroutine, so the first item added is the list's first entry and
		// gets selected.
		StartCoroutine(SetDataCo(type, Class));
	}

	/// <summary>
	/// Rebuilds with the arguments stored by the last SetData call.
	/// </summary>
	public void UpdateData ()
	{
		SetData(_type, _Class, _curActor);
	}
	
	private IEnumerator SetDataCo( string type, string Class)
	{
		List<InvenItem> items = PlayerInventory.GetSameEquipItems(type, Class);
		// Each key sorts descending. An item equipped by _curActor comes before one that is not:
		// when only a is equipped, false.CompareTo(true) is -1. Next, EquipItems go from higher
		// BattlePoint to lower, and anything else falls back to a higher JsonIndex first.
		items.Sort((a, b)=> {
			bool eqA = false;
			bool eqB = false;
			if ( _curActor != null ) {
				eqA = _curActor.IsEquiped (a);
				eqB = _curActor.IsEquiped (b);
				if ( eqA != eqB ) {
					return eqB.CompareTo(eqA);
				}
			}
			if ( a is EquipItem && b is EquipItem ) {
				return (b as EquipItem).BattlePoint.CompareTo((a as EquipItem).BattlePoint);
			}
			return b.GetStaticInfo().JsonIndex.CompareTo(a.GetStaticInfo().JsonIndex);
		});


		foreach (InvenItem invenItem in items)
		{
			// For core types the inventory entry is a MaterialItem, and the icon shows the item it
			// converts to, built from ItemBase rather than the inventory item.
			if (_type == "AccessoryCore" || _type == "ArmorCore" || _type == "WeaponCore") {
				ItemBase iteminfo = null;

				iteminfo = ItemUpgrade.GetItemInfoFromCore((invenItem as MaterialItem));

				// When multiple accessories are off, a core whose accessory is marked Lock is
				// skipped if something is already equipped in that accessory type.
				if ( AccessoryItem.isAccessoryType(iteminfo.GetType().ToString()) && ServerContents.MultipleAccessory == false)
				{
					// no 악세사리&잠금 악세사리 is Core Case (사정)
					string accType = (iteminfo as AccessoryInfo).Type;
					AccessoryInfo acInfo = iteminfo as AccessoryInfo;
					if (acInfo.Lock == true && PlayerInventory.GetEquipped(accType) != null )
					{
						continue;
					}
				}
				AddItem(iteminfo, false);
			}
			else AddItem(invenItem, false);
		}

		yield return 0;
	}

	public void OnClickClose()
	{
		Destroy(base.gameObject);
	}

	/// <summary>
	/// Moves the highlight to the clicked icon. The detail view then gets the inventory item if
	/// there is one, otherwise the static item info, and keeps the actor it already holds.
	/// </summary>
	public void OnClickInven(InvenItemInfo clicked)
	{
		TELSAVAN.Log("OnClickInven");
		if (_selected != null)
			_selected.setSelected(false);
		_selected = clicked;
		_selected.setSelected(true);
		
		PopItemInfoAndList itemInfo = UI_Utill.GetComponentFromRoot<PopItemInfoAndList>();
		if ( _selected._invenItem != null ) {
			itemInfo._itemInfo.SetData(_selected._invenItem, "R_A_E", itemInfo._itemInfo._curActor);
		}
		else if ( clicked._itemInfo != null ) {
			itemInfo._itemInfo.SetData(_selected._itemInfo, "R_A_E", itemInfo._itemInfo._curActor);
		}
	}

	public InvenItemInfo AddItem(InvenItem info, bool isEquiped)
	{
		GameObject prefabItem = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));

		prefabItem = NGUITools.AddChild(_scrollView.gameObject, prefabItem);

		InvenItemInfo itemInfo = prefabItem.GetComponent<InvenItemInfo>();
		itemInfo.SetData(info, gameObject, "myInfo" );
		
		_InvenItemUIList.Add(itemInfo);
		
		if ( isEquiped ) {
			itemInfo.setEquip(true);
		}
		
		// Only the first icon added after a Remove is auto-selected.
		if ( _InvenItemUIList.Count == 1 ) {
			OnClickInven(itemInfo);
		}

		return itemInfo;
	}

	public InvenItemInfo AddItem(ItemBase info, bool isEquiped)
	{
		GameObject prefabItem = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));

		prefabItem = NGUITools.AddChild(_scrollView.gameObject, prefabItem);

		InvenItemInfo itemInfo = prefabItem.GetComponent<InvenItemInfo>();
		itemInfo.SetData(info, 1, gameObject, "myInfo" );
		
		_InvenItemUIList.Add(itemInfo);
		
		if ( isEquiped ) {
			itemInfo.setEquip(true);
		}
		
		if ( _InvenItemUIList.Count == 1 ) {
			OnClickInven(itemInfo);
		}

		return itemInfo;
	}

	public void UpdateEquipMark () {
		for ( int i = 0 ; i < _InvenItemUIList.Count ; i++ ) {
			InvenItemInfo li = _InvenItemUIList[i];
			// An icon is marked equipped when PlayerInventory reports any equipper for its item,
			// not only _curActor.
			if ( PlayerInventory.GetEquiper(li._invenItem) != null ) {
				li.setEquip(true);
			}
			else {
				li.setEquip(false);
			}
		}
	}
}
