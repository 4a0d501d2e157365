/*
 * Keeps a limited window of slots over a possibly long list of info objects. Init wires a
 * UIScrollView and a per-slot fill callback; SetData then clears all slots and builds the first
 * window. When a drag ends at the top or bottom of the scroll bar, more slots are built from the
 * neighbouring indices, the slot list is sorted by index, and the slots farthest from the new ones
 * are destroyed down to _MaxSlot. WaitPrgs is shown while building, and further drag ends are
 * ignored until it hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LimitScrollView : MonoBehaviour 
{
	[HideInInspector]
	public int _MaxSlot = 20;

	[HideInInspector]
	public List<object> _InfoList = new List<object>();
	
	[HideInInspector]
	public string _strPrefab;
	
	[HideInInspector]
	public List<LimitDragSlot> _SlotList = new List<LimitDragSlot>();
	
	[HideInInspector]
	public int _slotHeight = 112;

	[HideInInspector]
	public System.Action<List<object>> _sortFunc = null;
	
	UIScrollView _scrollView;
	GameObject _slotTemplate = null;
	Vector3 _scrollInitPos = Vector3.zero;
	Vector3 _scrollInitOffset = Vector3.zero;
	System.Action<LimitDragSlot, object, int> _dataSetFunc = null;
		
	public void Init(string strPrefab, UIScrollView scrollView, System.Action<LimitDragSlot, object, int> dataSetFunc)
	{
		_scrollView = scrollView;
		_strPrefab = strPrefab;
		
		_scrollView.onDragFinished += OnScrollFinished;
		// OnScrollFinished decides loading from the vertical scroll bar value, so a bar is created
		// if the view has none.
		if (_scrollView.verticalScrollBar == null)
		{
			GameObject go = NGUIScene.AddChild("Prefabs/UI/etc/tempScrollBar", false);
			Transform t3dpanel = go.transform;
			t3dpanel.parent = scrollView.transform.parent.gameObject.transform;
			t3dpanel.localRotation = Quaternion.identity; 
			t3dpanel.localScale = Vector3.one;
			go.layer = scrollView.transform.parent.gameObject.layer;
			_scrollView.verticalScrollBar = go.GetComponent<UIScrollBar>();
		}
		
		// Saved so ResetPosition can restore the view after a load that starts at index 0.
		_scrollInitPos = scrollView.transform.position;
		_scrollInitOffset = scrollView.GetComponent<UIPanel>().clipOffset;

		_dataSetFunc = dataSetFunc;
	}

	public void removeSlot(LimitDragSlot removeSlot = null, object info = null)
	{
		for(int i = 0; i < _SlotList.Count; i++)
		{
			if(removeSlot != null)
			{
				LimitDragSlot oneSlot = _SlotList[i];

				if(removeSlot == oneSlot)
				{
					// The info entry is only removed when passed in; otherwise _InfoList is left
					// untouched.
					if(info != null)_InfoList.Remove(info);

					_SlotList.Remove(oneSlot);

					// Detaching first takes the slot out of the hierarchy at once, because Destroy
					// only takes effect at the end of the frame.
					oneSlot.gameObject.transform.parent = null;
					GameObject.Destroy(oneSlot.gameObject);
					return;
				}
			}
			else
			{
				LimitDragSlot oneSlot = _SlotList[i];

				oneSlot.gameObject.transform.parent = null;
				GameObject.Destroy(oneSlot.gameObject);
			}

		}

		if(removeSlot != null)
		{
			return;
		}

		// Reached only when removing all slots; the objects were destroyed in the loop above.
		_SlotList.Clear();
	}

	public void removeSlotByInfo(object info = null)
	{
		for(int i = 0; i < _SlotList.Count; i++)
		{
			LimitDragSlot oneSlot = _SlotList[i];

			// Compares references, and only the first matching slot is removed.
			if(oneSlot._info == info)
			{
				_InfoList.Remove(info);
				
				_SlotList.Remove(oneSlot);
				
				oneSlot.gameObject.transform.parent = null;
				GameObject.Destroy(oneSlot.gameObject);

				return;
			}

		}
	}

	void updateSlotNameN_Index(LimitDragSlot slot, int index)
	{
		string newIndex = "000000000";
		string strIndex = index.ToString();
		// Pads the index to nine digits, so 42 becomes "000000042" and names sort in index order.
		newIndex = newIndex.Substring(strIndex.Length);
		newIndex += strIndex;

		slot.name = newIndex;
		slot._index = index;
	}
	
	public virtual LimitDragSlot SetSlot(int index)
	{
		if(_slotTemplate == null)
		{
			_slotTemplate = (GameObject)Resources.Load(_strPrefab, typeof(GameObject));
		}
		
		GameObject go = NGUITools.AddChild(_scrollView.gameObject, _slotTemplate);
		LimitDragSlot slot = go.AddComponent<LimitDragSlot>();

		object info = _InfoList[index];
		slot._info = info;
		updateSlotNameN_Index(slot, index);

		_SlotList.Add(slot);
		
		// Called after the slot is in _SlotList, so the fill callback sees it registered.
		_dataSetFunc(slot, info, index);

		return slot;
	}
	

	public void OnScrollFinished()
	{
		if(_SlotList.Count == 0) return;
		if(WaitPrgs.isShow()) return;
		
		if(_scrollView.verticalScrollBar != null)
		{
			// At the top the load runs backwards from the index before the first slot; at the
			// bottom forwards from the index after the last. Nothing happens past either end of
			// _InfoList.
			if(_scrollView.verticalScrollBar.value <= 0.0f)
			{
				int next = _SlotList[0]._index -1;
				if(next < 0)
				{
					return;
				}

				StartCoroutine(SetSlotDynamicaly(false, next));
			}
			else if(_scrollView.verticalScrollBar.value >= 1.0f)
			{
				int next = _SlotList[_SlotList.Count-1]._index + 1;
				if(next >= _InfoList.Count)
				{
					return;
				}

				StartCoroutine(SetSlotDynamicaly(true, next));
			}
		}
	}
	
	public void Reposition()
	{
		for(int i = 0 ;i< _SlotList.Count; ++i)
		{
			LimitDragSlot slot =_SlotList[i];
			Vector3 newPos = slot.transform.localPosition;
			// Places slots by list position, not by _index, so the first slot ends up at y 0.
			newPos.y = -i * _slotHeight;
			
			slot.transform.localPosition = newPos;
			
			updateSlotNameN_Index(slot, slot._index);
		}
		
	}
	
	IEnumerator SetSlotDynamicaly(bool forward, int start)
	{
		WaitPrgs.show(true, false);
		
		int nCount = _MaxSlot;
		// The first build makes _MaxSlot slots; later ones make half. Example: _MaxSlot 20 and 100
		// infos build 0..19; scrolling down adds 20..29, then the 10 lowest are trimmed, leaving
		// 10..29.
		if(start > 0)
			nCount = _MaxSlot/2;

		for(int i = 0; i < nCount; ++i)
		{
			LimitDragSlot slot = null;
		
			if(forward)
			{
				if(start+i > _InfoList.Count-1)
				{
					break;
				}
				
				slot = SetSlot(start+i);
			}
			else
			{
				if(start-i < 0)
				{
					break;
				}

				slot = SetSlot(start-i);
			}
			
			if(slot != null)
			{
				Vector3 pos = slot.transform.localPosition;
				pos.y = -slot._index * _slotHeight;
				slot.transform.localPosition = pos;
			}
			
			yield return new WaitForSeconds(0.05f);
		}
		
		_SlotList.Sort(SortFunc);
		
		List<LimitDragSlot> removeList = new List<LimitDragSlot>();

		// Forward loads trim from the low-index end and backward loads from the high end, keeping
		// the newly built slots.
		if(_SlotList.Count >= _MaxSlot)
		{
			if(forward)
			{
				for(int i = 0; i < _SlotList.Count - _MaxSlot; ++i)
				{
					removeList.Add(_SlotList[i]);
				}
			}
			else
			{
				for(int i = 0; i < _SlotList.Count - _MaxSlot; ++i)
				{
					removeList.Add(_SlotList[_SlotList.Count - 1 - i]);
				}
			}
		}
		
		for(int i = 0; i < removeList.Count; ++i)
		{
			removeSlot(removeList[i], false);
		}

		// A load that reaches index 0 restores the saved scroll position shortly after, instead of
		// only updating the scroll bars.
		if(start == 0)
		{
			DelayedCall.delayCall(this.gameObject, 0.01f, ResetPosition);
		}
		else
		{
			_scrollView.UpdateScrollbars();
		}

		WaitPrgs.hide();

		yield return null;
	}

	void ResetPosition()
	{
		_scrollView.transform.position = _scrollInitPos;
		_scrollView.GetComponent<UIPanel>().clipOffset = _scrollInitOffset;
		_scrollView.UpdateScrollbars();
	}
	
	int SortFunc(LimitDragSlot a, LimitDragSlot b)
	{
		return a._index.CompareTo(b._index);
	}

	public void SortInfoList()
	{
		if(_sortFunc == null) return;

		_sortFunc(_InfoList);
	}

	public void SetData()
	{
		removeSlot();
		
		if(_InfoList.Count > 0)
		{
			StartCoroutine(SetSlotDynamicaly(true, 0));
		}
	}
}
