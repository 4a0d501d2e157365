/*
 * Shows the player's leader skills as a scrollable list filtered by attribute tab, and lets the
 * player pick one as the equipped leader skill. One frame after Start, SetData finds the owned
 * item whose Id matches the current leader skill and selects its attribute tab. SelectedTab
 * restarts SetDataCo, which rebuilds the slots from top to bottom. Picking a slot sends a server
 * request, and only a zero result code moves the highlight, copies Id, level and attribute into
 * the player status and raises OnChanged. A static instance lets tutorial code focus on slots, and
 * InitSkillData turns true once a list build has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PopLeaderSkill : MonoBehaviour
{
	/// <summary>
	/// Index order matches SelectedTab: Total, Fire, Water, Earth, Light, Dark.
	/// </summary>
	public UIToggle[] _toggleTab = new UIToggle[6];

	public UIScrollView	_scrollView;
	public UIGrid		_scrollGrid;

	public UILabel		_popupTitle;

	public Party_Panel	_userPanel;
	public BtnSkillSlot	_skillPanel;

	public LeaderSkillSlot _slotTemplate;
	public GameObject  _slotPad;

	public UIButton m_btnClose;
	
	/// <summary>
	/// Slot shown as equipped; AddItem sets it when isEquiped is true, and On_ChangeLeaderSkill
	/// replaces it only after a successful reply.
	/// </summary>
	private LeaderSkillSlot _selected;
	public System.Action OnClosed;
	public System.Action<CActor> OnChanged;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened popup.
	/// </summary>
	private static PopLeaderSkill g_Inst;
	/// <summary>
	/// Current tab. It is empty until the first SelectedTab call, and UpdateSlot clears it to force
	/// a rebuild.
	/// </summary>
	private string setType = string.Empty;

	[HideInInspector]
	public List<LeaderSkillSlot>	_InvenItemUIList = new List<LeaderSkillSlot>();

	/// <summary>
	/// Reset in Awake and set true only at the end of SetDataCo.
	/// </summary>
	public static bool InitSkillData = false;
	public static void SetTutorialData(string prgsEvent)
	{
		switch(prgsEvent)
		{ 
		case "FireAttrSelect" :
			// Slot 0 is the first slot built. That is a ready-to-get info entry if there is one,
			// otherwise the lowest-level owned item.
			Transform selObj = g_Inst._InvenItemUIList[0].transform;

			TutorialManager.SetFocusData( selObj );
			break;
		case "CloseBtn1" :
			TutorialManager.SetFocusData( g_Inst.m_btnClose );
			break;
		case "Upgrade":
			TutorialManager.SetFocusData( g_Inst._InvenItemUIList[0]._btnSkillUp );
			break;
		}
	}

	/// <summary>
	/// Treats the status LeaderSkillId as a UID and swaps in the matching item's Id, level and
	/// attribute. With no match the status is unchanged, but the log still runs.
	/// </summary>
	public static void LeaderSkillUIDToID()
	{
		foreach(LeaderSkillItem itm in PlayerInventory.LeaderSkillList)
		{
			if(PlayerHeros.Player.Status.LeaderSkillId == itm.UID)
			{
				PlayerHeros.Player.Status.LeaderSkillId = itm.Id;
				PlayerHeros.Player.Status.LeaderSkillLV = itm.Level;
				PlayerHeros.Player.Status.ATTR = itm.Attr;
				break;
			}
		}

		TELSAVAN.Log("LeaderSkillId UID to ID = " + PlayerHeros.Player.Status.LeaderSkillId);
	}

	void Awake()
	{
		g_Inst = this;
		InitSkillData = false;
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
	}

	IEnumerator Start()
	{
		// Paired with the Unsubscribe in OnDestroy, so the back key closes only a live popup.
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, OnClickClose );
		UI_Tweener.TweenAlpha( gameObject, 0.7f, 0.0f, 1.0f );

		// Waits one frame before building the list.
		yield return null;

		SetData();
	}

	public void RemoveAll()
	{
		for(int i = 0; i < _InvenItemUIList.Count; ++i)
		{
			LeaderSkillSlot itm = _InvenItemUIList[i];
			if (itm != null) 
			{
				NGUITools.Destroy (itm.gameObject);
			}
		}
		_InvenItemUIList.Clear ();
	}

	public void UpdateSlot() 
	{
		// Clearing setType first stops SelectedTab's same-tab early return, so the saved tab is
		// rebuilt.
		string setType2 = setType; 
		setType = string.Empty;
	
		SelectedTab (setType2);
	}

	/// <summary>
	/// Returns the slot's y; callers subtract 142 to get the next slot's position.
	/// </summary>
	public float AddItem (InvenItem skillItm, bool isEquiped, float yPos)
	{
		GameObject newSlot = NGUITools.AddChild( _scrollGrid.gameObject, _slotTemplate.gameObject );
		newSlot.SetActive(true);

		LeaderSkillSlot slot = newSlot.GetComponent<LeaderSkillSlot>();
		slot.SetData( skillItm as LeaderSkillItem );

		_InvenItemUIList.Add( slot );
		
		if(isEquiped) { _selected = slot; }

		return AddToScroll(newSlot , yPos);
	}

	public float AddItem (LeaderSkillInfo skillInfo, bool isEquiped, float yPos)
	{
		GameObject newSlot = NGUITools.AddChild( _scrollGrid.gameObject, _slotTemplate.gameObject );
		newSlot.SetActive(true);
		
		LeaderSkillSlot slot = newSlot.GetComponent<LeaderSkillSlot>();
		slot.SetData( skillInfo );
		
		_InvenItemUIList.Add( slot );
		
		if(isEquiped) { _selected = slot; }
		
		return AddToScroll(newSlot , yPos);
	}

	public float AddToScroll (GameObject slot, float yPos)
	{
		Transform trSlot = slot.transform;
		// Moves the slot from the grid to the scroll view and pins x at -6.
		trSlot.parent =  _scrollView.gameObject.transform;

		Vector3 pos = trSlot.localPosition;
		pos.x = -6; pos.y = yPos;
		trSlot.localPosition = pos;
		
		trSlot.localRotation = Quaternion.identity;
		trSlot.localScale = Vector3.one;
		
		slot.layer = _scrollView.gameObject.layer;
		return pos.y;
	}

	public void SetSelected( LeaderSkillSlot slot )
	{
		if(slot == null || slot._itm == null) { return; }
	
		// 자신을 선택시 스킵
		if(_selected == slot)
		{
			_selected.setSelected( true );
			_selected._icon.setCheck( true );
			return;
		}

		// Holds the clicked slot until the server replies; a second click before then overwrites
		// it.
		_slot = slot;
		LeaderSkillItem itm = slot._icon._invenItem as LeaderSkillItem;

		if(PlayerHeros.Player.Status.LeaderSkillId != itm.Id)
		{
			ClientNet.webServer.REQ_LeaderSkill( PlayerHeros.Player.Status.CHARID, itm.UID, On_ChangeLeaderSkill );
		}
	}
	LeaderSkillSlot _slot;

	void On_ChangeLeaderSkill(int rcode, JSONObject data)
	{
		// A nonzero rcode leaves the highlight and the player status untouched.
		if (rcode == 0) 
		{
			// 이전 선택을 해제한다
			if(_selected != null) 
			{
				_selected.setSelected(false);
				_selected._icon.setCheck (false);
			}

			_selected = _slot;

			// 새로 설정한 선택을 등록한다
			_selected.setSelected (true);
			_selected._icon.setCheck (true);

			// 케릭터 정보에 설정한다
			LeaderSkillItem itm = _selected._icon._invenItem as LeaderSkillItem;
			PlayerHeros.Player.Status.LeaderSkillId = itm.Id;
			PlayerHeros.Player.Status.LeaderSkillLV = itm.Level;
			PlayerHeros.Player.Status.ATTR = itm.Attr;
			
			// 외부 이벤트 통지
			if (OnChanged != null) 
			{
				OnChanged(PlayerHeros.Player);
			}
		}
	}

	public void SetSelected(LeaderSkillItem item)
	{

	}
	
	public void OnClickClose()
	{
		// The handlers are cleared only when OnClosed was set.
		NGUITools.Destroy (gameObject);
		
		if (OnClosed != null) 
		{
			OnClosed ();
			OnClosed = null;
			OnChanged = null;
		}
		
	}


	/// <summary>
	/// Matches by UID. Info slots with no inventory item are skipped, and null comes back for a
	/// null item or no match.
	/// </summary>
	LeaderSkillSlot GetItem(InvenItem item)
	{
		if(item == null) { return null; }

		for(int i = 0, cnt = _InvenItemUIList.Count; i < cnt; ++i )
		{
			LeaderSkillSlot slot = _InvenItemUIList[i];
			if(slot._icon._invenItem != null && slot._icon._invenItem.UID == item.UID)
			{
				return slot;
			}
		}
		
		return null;
	}

	public void SetData()
	{
		_slotTemplate.gameObject.SetActive(false);
		// Only the first item whose Id matches decides the tab. If none matches, no tab is chosen
		// and no list is built.
		foreach(LeaderSkillItem itm in PlayerInventory.LeaderSkillList)
		{
			if(PlayerHeros.Player.Status.LeaderSkillId == itm.Id)
			{
				SetSelected(itm);
				
				SelectedTab(itm.Attr);
				break;
			}
		}
	}

	IEnumerator SetDataCo()
	{
		RemoveAll();
		_slotPad.SetActive(false);

		List<object> topListItem = new List<object>();
		List<object> downListItem = new List<object>();
		foreach(LeaderSkillItem itm in PlayerInventory.LeaderSkillList)
		{
			// Owned items of the tab's attribute, or of every attribute for Total, sorted by
			// ascending Level.
			if(setType == "Total" || setType == itm.Attr)
			{
				topListItem.Add (itm);
			}
		}
		
		// 레벨 순으로 정리한다.
		topListItem.Sort ((aa, bb) => { 
			LeaderSkillItem a = aa as LeaderSkillItem; LeaderSkillItem b = bb as LeaderSkillItem;
			return a.Level.CompareTo(b.Level);
		});

		foreach(LeaderSkillInfo itmInfo in LeaderSkillData.LeaderSkillInfoList)
		{
			if(setType == "Total" || setType == itmInfo.Attr)
			{
				// An unowned skill goes to the top list when its Core item count reaches 10,
				// otherwise to the bottom list. For example, 10 goes top and 7 goes bottom.
				InvenItem inv = PlayerInventory.GetLeaderSkillByID(itmInfo.Id);
				if(inv == null)
				{
					InvenItem i = PlayerInventory.GetItemByID(itmInfo.Id + "Core", false);
					if(i != null)
					{
						int maxCount = 10;

						if((float)i.Count >= (float)maxCount)
						{
							topListItem.Add (itmInfo);
							continue;
						}
					}
					
					downListItem.Add (itmInfo);
				}
			}
		}

		// 전승가능을 아래로 내린다.
		downListItem.Sort((a, b) => {
				LeaderSkillInfo aat = (LeaderSkillInfo)a;
				LeaderSkillInfo bat = (LeaderSkillInfo)b;

				float itaA = 0.0f;
				float itaB = 0.0f;

				InvenItem i = PlayerInventory.GetItemByID(aat.Id + "Core", false);
				if(i == null){ itaA = 0.0f; }
				else{ int maxCountA = 10; itaA = (float)i.Count / (float)maxCountA; }

				i = PlayerInventory.GetItemByID(bat.Id + "Core", false);
				if(i == null){ itaB = 0.0f; }
				else{ int maxCountB = 10; itaB = (float)i.Count / (float)maxCountB; }	

				return itaB.CompareTo(itaA);
				});

		
		// The first slot sits at -172 and each slot steps 142 lower (-172, -314, ...). The pad
		// adds 58 more.
		float y = -172;
		// Two passes: ready-to-get info entries first, then owned items in level order.
		foreach(object info in topListItem)
		{
			if(info is LeaderSkillInfo)
			{ 
				LeaderSkillInfo itmInfo = info as LeaderSkillInfo;
				y = AddItem (itmInfo, false, y) - 142;
			}
		}

		InvenItem selected = null;
		foreach(object info in topListItem)
		{
			if(info is InvenItem)
			{
				InvenItem item = info as InvenItem;
				if(PlayerHeros.Player.Status.LeaderSkillId == item.Id)
				{
					y = AddItem (item, true, y) - 142;
					selected = item;
				}
				else
				{		
					y = AddItem (item, false, y) - 142;
				}

				// Yields a frame per owned slot so a long list builds over several frames.
				yield return null;
			}
		}

		_slotPad.SetActive(true);
		y = AddToScroll(_slotPad, y) - 58;

		foreach(object info in downListItem)
		{
			LeaderSkillInfo itmInfo = info as LeaderSkillInfo;
			y = AddItem (itmInfo, false, y) - 142;

			yield return null;
		}

		// Here _selected already equals this slot, so SetSelected only redraws the highlight and
		// check without a server request.
		LeaderSkillSlot itemUI = GetItem(selected);
		if(itemUI != null)
		{
			SetSelected(itemUI);
		}

		// Init 스킬 리스트
		PopLeaderSkill.InitSkillData = true;
	}

	public void SelectedTab(string type) 
	{
		// Re-clicking the current tab does not rebuild.
		if ( setType == type ) 
		{ 
			return; 
		}

		setType = type;

		switch(setType)
		{
		case "Total":	_toggleTab[0].value = true; break;
		case "Fire":	_toggleTab[1].value = true; break;
		case "Water":	_toggleTab[2].value = true; break;
		case "Earth":	_toggleTab[3].value = true; break;
		case "Light":	_toggleTab[4].value = true; break;
		case "Dark":	_toggleTab[5].value = true; break;
		}

		// Starting and stopping by name halts a half-finished build; the new run's RemoveAll then
		// discards its slots.
		StopCoroutine("SetDataCo");
		StartCoroutine("SetDataCo");
	}
	
	public void OnClick_Total()  { SelectedTab("Total"); }
	public void OnClick_Fire()   { SelectedTab("Fire"); }
	public void OnClick_Water()  { SelectedTab("Water"); }
	public void OnClick_Earth()  { SelectedTab("Earth");}
	public void OnClick_Light()  { SelectedTab("Light");}
	public void OnClick_Dark()   { SelectedTab("Dark"); }
}
