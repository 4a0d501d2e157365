/*
 * Builds the scrollable grid of appearance choices for character creation. StyleItemList loads
 * item ids from the CreateItemData resource into a static list. ResetListItem filters them by tab
 * and gender, spawns one StyleItemInfo prefab per match and marks the item matching the player's
 * current look. A click on an unselected StyleItemInfo marks it, and the list then releases the
 * previous choice and passes the StyleItem to the callback given to Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

#region << StyleItem >>

public class StyleItem
{
	public string Id;
	
	public StyleItem (string id)
	{
		this.Id = id;
	}
}

// EventItem prefab에 compoment로 존재
public class StyleItemInfo : MonoBehaviour
{
	public UISprite _itmIcon;
	public UISprite _itmSelected;
	public StyleItem _styleItem;
	
	private Action<StyleItemInfo> OnSelected;
	
	bool selected = false;
	
	public bool SetData (StyleItem item, Action<StyleItemInfo> OnSelected)
	{
		if (item == null)
		{
			TELSAVAN.Log("item is null!!!");
			return false;
		}
		
		_styleItem = item;
		this.OnSelected = OnSelected;

		_itmIcon.spriteName = _styleItem.Id;

		_itmSelected.gameObject.SetActive(false);
		
		return true;
	}
	
	public StyleItem GetData()
	{
		return _styleItem;
	}
	
	public void SelectedItem()
	{
		selected = true;
		_itmSelected.gameObject.SetActive(true);
	}
	
	public void ReleaseItem()
	{
		selected = false;
		_itmSelected.gameObject.SetActive(false);
	}

	public void onClick()
	{
		// Clicking an already selected item does nothing, so the callback fires only on a change
		// of choice.
		if (selected == true)
		{
			return;
		}
			
		SelectedItem ();

		if (OnSelected != null)
		{
			OnSelected(this);
		}
	}
	
	public void onLongClick()
	{
	}
	
	public void onUnClick()
	{
	}
}

// ScrollView를 통해 MenuIConList 포함 
public class StyleItemList : MonoBehaviour
{

	public UIScrollView _scrollView;
	public UIGrid _scrollGrid;
	
	/// <summary>
	/// Static, so shared by every StyleItemList; LoadCreateItem appends to _itemDataList, and only
	/// OnDestroy empties it.
	/// </summary>
	static List<StyleItem> _itemDataList = new List<StyleItem>();
	static List<StyleItemInfo> _styleItemInfoList = new List<StyleItemInfo>();

	StyleItemInfo _selected;
	
	private Action<StyleItem> OnSelectedItem;
	
	static StyleItemList instance;

	void Awake()
	{
		instance = this;
	}
	
	void OnDestroy()
	{
		_itemDataList.Clear();
		instance.RemoveAll();
	}	
	
	public void Init(Action<StyleItem> OnSelectedItem)
	{
		this.OnSelectedItem = OnSelectedItem;
		LoadCreateItem();
	}
	
	public static bool LoadCreateItem()
	{
		TextAsset data = Resources.Load("CreateItemData") as TextAsset;
		if(null == data)
		{
			TELSAVAN.LogError("Load Failed!!! = not found CreateItemData");
			return false;
		}
		
		string id = string.Empty;
		JSONObject json = new JSONObject(data.text, -2, false, false);
		for (int i = 0; i < json.Count; i++)
		{
			json[i].GetField(ref id, "id");
			_itemDataList.Add(new StyleItem(id));
		}
		
		return true;
	}
	
	public void ResetListItem(string type, string gender)
	{
		RemoveAll();
	
		// Matching is by substring: HairStyle becomes hair_, and Man or Woman reduces to its first
		// letter, m or w. Hair color items match on the type alone. Every other type also needs
		// that letter somewhere in the id; for example, Face with Man keeps ids containing both
		// face and m.
		string _type = type.ToLower();
		char _gender = ' ';
		
		if (!string.IsNullOrEmpty(gender))		
			_gender = gender.ToLower()[0];
		
		if (_type.Contains("hairstyle"))
			_type = "hair_";
		
		for (int i = 0; i < _itemDataList.Count; i++)
		{
			if (_type == "haircolor")
			{
				if (_itemDataList[i].Id.Contains(_type))
				{
					AddItem (_itemDataList[i]);
				}
			}
			else if (_itemDataList[i].Id.Contains(_type) && _itemDataList[i].Id.Contains(_gender))
			{
				AddItem (_itemDataList[i]);
			}
		}

		StartCoroutine(UpdateGrid());
	}
	
	/// <summary>
	/// Repositions the grid one frame after the items are added, then moves grid, scroll view and
	/// clip offset back to their start positions.
	/// </summary>
	IEnumerator UpdateGrid()
	{
		yield return null;
		_scrollGrid.Reposition();
		
		_scrollGrid.transform.localPosition = new Vector3(-135.0f, 60.0f, 0);
		_scrollView.transform.localPosition = new Vector3(0.0f, 0.0f, 0);
		_scrollView.GetComponent<UIPanel>().clipOffset = new Vector2(0.0f, 0.0f);
	}
	
	/// <summary>
	/// Releases the previously highlighted item before storing the new one; _selected may also have
	/// been set by AddItem for the current look.
	/// </summary>
	public void OnSelected(StyleItemInfo itemInfo)
	{
		if (_selected != null)
		{
			_selected.ReleaseItem();
		}
		
		_selected = itemInfo;
		
		if (OnSelectedItem != null)
		{
			OnSelectedItem (_selected.GetData());
		}
	}
	
	//@@ dynamic Add Remove
	void AddItem (StyleItem item)
	{	
		GameObject obj = (GameObject)Resources.Load("Prefabs/Create/styleItemInfo", typeof(GameObject));
		
		obj = NGUITools.AddChild(_scrollGrid.gameObject, obj);
		StyleItemInfo info = obj.GetComponent<StyleItemInfo>();
		
		info.SetData(item, OnSelected);
		_styleItemInfoList.Add(info);
		
		// 인벤토리 아이템 하이라이팅...
		CFeature fe = PlayerHeros.Player.Feature;
		// Highlights the item matching the player's current face, hair style or hair color,
		// lowercased, and records it as _selected so the next click releases it.
		if (item.Id.Contains("face"))
		{
			if (item.Id.Contains(fe.FaceType.ToLower()))
			{
				info.SelectedItem();
				_selected = info;
			}
		}
		else if (item.Id.Contains("hair_"))
		{
			if (item.Id.Contains(fe.HairStyle.ToLower()))
			{
				info.SelectedItem();
				_selected = info;
			}
		}
		else if (item.Id.Contains("haircolor"))
		{
			if (item.Id.Contains(fe.HairColor.ToLower()))
			{
				info.SelectedItem();
				_selected = info;
			}
		}
	}
	
	public void RemoveAll()
	{
		for (int i = 0; i < _styleItemInfoList.Count; i++)
		{
			if (_styleItemInfoList[i] != null)
			{
				Destroy (_styleItemInfoList[i].gameObject);
			}
		}
		_styleItemInfoList.Clear();
	}
}
#endregion
