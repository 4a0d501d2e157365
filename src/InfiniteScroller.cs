/*
 * Shows a long vertical list of data dictionaries through a small pool of item views that are
 * recycled inside an NGUI scroll view. SetData copies the data, sizes the pool in RefreshPool and
 * fills pool slots with consecutive data indices, either at once or over several frames through
 * SetDataCo, placing each view on a grid. While the panel moves, Update tests one view per row. A
 * view that leaves the clip area starts ItemIsInvisible, which moves hidden views a pool height up
 * or down and gives them new data through the item callback. _dataTracker (data index to pool
 * slot) and _listItemInfo are the state these steps share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class InfiniteScroller : MonoBehaviour
{
	public bool _enableLog = true;

	/// <summary>
	/// Called with a view and its data dictionary whenever that view gets new data, both on fill
	/// and on recycling; while it is null, views keep their old content.
	/// </summary>
	public Action<GameObject, Dictionary<string, object>> _SetItemCallback;
	
	public GameObject _itemPrefab;
	
	public int _columns = 2;

	public float _offsetX = 10;
	public float _offsetY = 10;
	public float _cellHeight = 94;
	public float _cellWidth = 200;
	public UITable _table;
	public UIScrollView _draggablePanel;
    public GameObject _scrollIndicator;
	
	[HideInInspector]
	public List<GameObject> _itemsPool = new List<GameObject>();
	
	private int _poolSize = 6;
	/// <summary>
	/// Six rows' worth of extra views, set in Awake and in SetData; half of it is how far
	/// ItemIsInvisible looks past a hidden view.
	/// </summary>
	private int _extraBuffer = 6;
	/// <summary>
	/// Set while ItemIsInvisible rearranges views, so another call that starts meanwhile waits one
	/// frame first.
	/// </summary>
	private bool isUpdatingList;
	/// <summary>
	/// Data index used to place the scroll indicator; SetData sets it to the start index, and
	/// ItemIsInvisible sets it one row away from the hidden view.
	/// </summary>
	private int _scrollCursor;
	
	/// <summary>
	/// Maps each data index that has a view to that view's pool slot (_itmNumber); recycling finds
	/// neighbouring views by data index here.
	/// </summary>
	private Hashtable _dataTracker = new Hashtable();
	
	/// <summary>
	/// SetData stores separate copies of the caller's list here and in _dataList, so adding to or
	/// removing from the caller's list later does not change these.
	/// </summary>
	private List<Dictionary<string, object>> _originalData = new List<Dictionary<string, object>>();
	private List<Dictionary<string, object>> _dataList = new List<Dictionary<string, object>>();
		
	private int _startIndex;

	private Dictionary<GameObject, InfiniteItemInfo> _listItemInfo = new Dictionary<GameObject, InfiniteItemInfo>();
	
	/// <summary>
	/// _itmNumber is the view's slot in _itemsPool, _itmDataIndex is the data index it shows, and
	/// _isShow is its last known visibility, starting true so that the first check of a hidden view
	/// counts as a change.
	/// </summary>
	private class InfiniteItemInfo
	{
		public int _itmNumber;
		public int _itmDataIndex;
        public bool _isShow = true;
	}

	public void JumpTo30()
	{
		JumpToIndex(30);
	}
	public void StartDemo()
	{
	}

	void Awake()
	{
		_table.columns = _columns;
		_extraBuffer = 6 * _columns;
	}
	

	void Start()
	{
		if (_itemPrefab == null)
		{
			Debug.LogError("InfiniteScroller:: _itemPrefab is not assigned");
		}
	}
	
	
	
	public void UpdateData()
	{
		SetData(_originalData, 0);
	}

	public void SetItemDataCallback(Action<GameObject, Dictionary<string, object>> callback)
	{
		_SetItemCallback = callback;
	}

	public void JumpToIndex(int index)
	{
		_startIndex = index;
		SetData(_originalData, _startIndex);
	}

	/// <summary>
	/// Only the data lists and the start index are cleared; the pooled views and _dataTracker stay
	/// as they are until the next SetData.
	/// </summary>
	public void ClearData()
	{
		_startIndex = 0;
		_originalData.Clear();
		_dataList.Clear();
	}
	void Update()
	{
		// Visibility is tested only while the panel has vertical momentum, and only for the first
		// view of each row (step _columns), so each row is tested once per frame.
		if(Mathf.Abs(_draggablePanel.currentMomentum.y) > 0)
		{
			for (int i = 0; i < _itemsPool.Count; i += _columns)
			{
				CheckVisibilty(_itemsPool[i]);
			}
		}

	    if (_dataList.Count != 0 && _scrollIndicator != null){
	        // The from > 0 and to > 0 tests make each fade start only once: fading in sets from to
	        // 0, so it does not restart next frame, and fading out sets to to 0 in the same way.
	        if (Mathf.Abs(_draggablePanel.currentMomentum.y) > 0 && _scrollIndicator.GetComponent<TweenAlpha>().from > 0){
	            _scrollIndicator.GetComponent<TweenAlpha>().from = 0;
	            _scrollIndicator.GetComponent<TweenAlpha>().to = 0.25f;
	            _scrollIndicator.GetComponent<TweenAlpha>().duration = 0.5f;
	            _scrollIndicator.GetComponent<TweenAlpha>().enabled = true;
	            _scrollIndicator.GetComponent<TweenAlpha>().delay = 0;
	            UITweener.Begin<TweenAlpha>(_scrollIndicator.gameObject, 0);
	        }

	        if (Mathf.Abs(_draggablePanel.currentMomentum.y) == 0 && _scrollIndicator.GetComponent<TweenAlpha>().to > 0)
	        {
	            _scrollIndicator.GetComponent<TweenAlpha>().from = 0.25f;
	            _scrollIndicator.GetComponent<TweenAlpha>().to = 0;
	            _scrollIndicator.GetComponent<TweenAlpha>().duration = 0.5f;
	            _scrollIndicator.GetComponent<TweenAlpha>().enabled = true;
	            _scrollIndicator.GetComponent<TweenAlpha>().delay = 1;
	            UITweener.Begin<TweenAlpha>(_scrollIndicator.gameObject, 0.25f);
	        }

	        var _indicatorPos = 0.0f;
	        if (_dataList.Count != 0)
	        {
	            // The indicator moves down the clip height in proportion to the cursor; for
	            // example cursor 10 of 40 items with a clip w of 400 gives y = -100.
	            _indicatorPos = ((float) -_scrollCursor/_dataList.Count)*_draggablePanel.panel.baseClipRegion.w;
	            _scrollIndicator.transform.localPosition = new Vector3(_scrollIndicator.transform.localPosition.x, _indicatorPos,_scrollIndicator.transform.localPosition.z);
	        }
	    }
	}

	private void SetItemData(GameObject item, int dataIndex)
	{
		if (_SetItemCallback != null)
		{
			_SetItemCallback(item, _dataList[dataIndex]);
		}
	}

	public void SetData(List<Dictionary<string, object>> inDataList, int inStartIndex, bool immediate = false)
	{
		_table.columns = _columns;
		_extraBuffer = 6 * _columns;

		_startIndex = inStartIndex;
		_scrollCursor = inStartIndex;

		// Must be cleared before refilling, because SetItemWithIndex uses Hashtable.Add, which
		// throws on a data index that is already present.
		_dataTracker.Clear();

		_originalData = new List<Dictionary<string, object>>(inDataList);
		
		_dataList = new List<Dictionary<string, object>>(inDataList);

		if (immediate)
		{
            // Stopped by name because StopCoroutine with a string only stops coroutines that were
            // started with that same string, as SetDataCo is below.
            StopCoroutine("SetDataCo");
            this.RefreshPool();
			for (int i = 0, j = _startIndex; j < _dataList.Count; i++, j++)
			{
				GameObject item = GetItemFromPool(i);
				
				if (item == null)
				{
					break;
				}

				SetItemWithIndex(item, j, i);
				
				if (_enableLog)
				{
					Debug.Log(item.name + "::" + item.tag);
				}
			}
			
			Invoke("RepositionList", 0.01f);
		}
		else
		{
            StopCoroutine("SetDataCo");
			RefreshPool();
            StartCoroutine("SetDataCo");
		}
	}

	/// <summary>
	/// Spreads the fill over frames. Pool slots below _columns fill at once. At _columns the whole
	/// pool is laid out, and every later item is then placed one per frame.
	/// </summary>
	private IEnumerator SetDataCo()
	{
		for (int i = _startIndex, j = 0; i < _dataList.Count; i++)
		{
			GameObject item = GetItemFromPool(j);
		
			if (item == null)
			{
				break;
			}

			SetItemWithIndex(item, i, j);

			if (_enableLog)
			{
				Debug.Log(item.name + "::" + item.tag);
			}

			j++;

			if (j - 1 < _columns)
			{
				continue;
			}
			else if (j - 1 == _columns)
			{
					
				yield return null;
				
				RepositionList();
				
				yield return null;
			}
			else
			{
				RepositionItem(item, j - 1);
				
				yield return null;
			}
		}
	}

	private float ClacPositionX(int index)
	{
		// index % columns gives the column; with 2 columns, index 3 gives 1 and x = 10 + (100 + 1
		// * 200) = 310, the centre of that cell.
		int row = index % _table.columns;
		return _offsetX + (_cellWidth / 2 + row * _cellWidth);
	}

	private float ClacPositionY(int index)
	{
		// index / columns gives the row, with rows growing downward; index 3 with 2 columns gives
		// 1 and y = 10 - (47 + 94) = -131.
		int col = index / _table.columns;
		return _offsetY - (_cellHeight / 2 + col * _cellHeight);
	}
	
	private void RepositionItem(GameObject item, int nIndex)
	{
		float px = ClacPositionX(nIndex);
		float py = ClacPositionY(nIndex);
		
		item.transform.localPosition = new Vector3(px, py, item.transform.localPosition.z);
	}

	private void RepositionList()
	{
		// The table lays out first and the drag is reset to the start; then every pool view is
		// placed by its slot number, which sets the final positions.
		_table.Reposition();
		_draggablePanel.SetDragAmount(0, 0, false);
		

		for (int i = 0; i < _itemsPool.Count; i++)
		{
			GameObject item = _itemsPool[i];
			RepositionItem(item, i);
		}
	}

	private void SetItemWithIndex(GameObject item, int dataIndex, int poolIndex)
	{
		_listItemInfo[item]._itmDataIndex = dataIndex;
		
		item.name = "item" + dataIndex;
			
		SetItemData(item, dataIndex);
		
		// Callers pass the view from this same pool slot, so this reads back the data index just
		// written and files it in _dataTracker against the slot number.
		GameObject p_indexInPool = _itemsPool[poolIndex];
		int p_itmData_Index = _listItemInfo[p_indexInPool]._itmDataIndex;
		int p_itmNumber = _listItemInfo[p_indexInPool]._itmNumber;
		
		_dataTracker.Add(p_itmData_Index, p_itmNumber);
	}

	private void PrepareListItemWithIndex(GameObject item, int newIndex, int oldIndex)
	{
		// Moving to an earlier index shifts the view up by the pool's height in rows, and a later
		// index shifts it down; with a pool of 22 and 2 columns that is 11 rows * 94 = 1034 units.
		if (newIndex < oldIndex)
		{
			item.transform.localPosition += new Vector3(0, (_poolSize/_table.columns) * _cellHeight, 0);
		}
		else
		{
			item.transform.localPosition -= new Vector3(0, (_poolSize/_table.columns) * _cellHeight, 0);
		}

		_listItemInfo[item]._itmDataIndex = newIndex;
		
		item.name = "item" + newIndex;
		
		SetItemData(item, newIndex);
		
		// The old index's pool slot is handed to the new index; newIndex must not already be
		// tracked, since Hashtable.Add throws on a duplicate key.
		_dataTracker.Add(newIndex, (int)_dataTracker[oldIndex]);
		_dataTracker.Remove(oldIndex);
	}



	public bool verifyVisibility(GameObject go)
	{
        UIWidget rootWidget = go.GetComponent<UIWidget>();
        return _draggablePanel.panel.IsVisible(rootWidget);
	}
	
	public void CheckVisibilty(GameObject go)
	{
		bool isShow = verifyVisibility(go);

		if (isShow != _listItemInfo[go]._isShow)
		{
			_listItemInfo[go]._isShow = isShow;

			// The true argument includes inactive children, so every collider under the view is
			// toggled and views outside the clip area receive no input.
			BoxCollider[] boxs = go.transform.GetComponentsInChildren<BoxCollider>(true);

            for(int i = 0, j = boxs.Length; i < j; i ++)
            {
                BoxCollider box = boxs[i];
                box.enabled = isShow;
            }

            if (!isShow)
            {
                StartCoroutine(ItemIsInvisible(go));
            }
		}

	}

	public IEnumerator  ItemIsInvisible(GameObject itm)
	{
		int itemNumber = _listItemInfo[itm]._itmNumber;

		if (isUpdatingList)
		{
			yield return null;
		}
		
		isUpdatingList = true;
	
		if (_dataList.Count > _poolSize)
		{
            GameObject item;
            
            item = _itemsPool[itemNumber];
			
            int itemDataIndex = 0;
            itemDataIndex = _listItemInfo[item]._itmDataIndex;
            
            int indexToCheck = 0;
            GameObject infItem = null;
            
            // If the view one row below the hidden view is still visible, the hidden view left
            // over the top, so hidden views above it are moved past the bottom.
            if (_dataTracker.ContainsKey(itemDataIndex + _columns))
            {
                infItem = _itemsPool[(int) _dataTracker[itemDataIndex + _columns]];
                
                if (infItem != null && verifyVisibility(infItem)){
                    
                    // The walk starts half the buffer, which is three rows, above the hidden view;
                    // with 2 columns the buffer is 12, so a hidden index of 20 starts the walk at
                    // 14.
                    indexToCheck = itemDataIndex - _extraBuffer/2;
                    
                    if (_dataTracker.ContainsKey(indexToCheck))
                    {
                        // Walks toward index 0 through tracked indices, moving each hidden view to
                        // i + _poolSize while that stays inside the data; the first untracked
                        // index ends the walk and sets the cursor one row above the hidden view.
                        for (int i = indexToCheck; i >= 0; i--)
                        {
                            if (_dataTracker.ContainsKey(i))
                            {
                                infItem = _itemsPool[(int) _dataTracker[i]];

                                if (infItem != null && !verifyVisibility(infItem))
                                {
                                    item = _itemsPool[(int) _dataTracker[i]];
                                        
                                    if (i + _poolSize < _dataList.Count && i > -1)
                                    {
                                        PrepareListItemWithIndex(item, i + _poolSize, i);
                                    }
                                }
                            }
                            else
                            {
                                _scrollCursor = itemDataIndex - _columns;
                                
                                break;
                            }
                        }
                    }
                }
            }

			// Mirror case: the row above is visible, so the view left through the bottom, and
			// hidden views from three rows below onward are moved up to i - _poolSize.
			if (_dataTracker.ContainsKey(itemDataIndex - _columns))
			{
                infItem = _itemsPool[(int) _dataTracker[itemDataIndex - _columns]];

                if (infItem != null && verifyVisibility(infItem))
                {
					
                    indexToCheck = itemDataIndex + _extraBuffer / 2;

                    if (_dataTracker.ContainsKey(indexToCheck))
                    {
                        for (int i = indexToCheck; i < _dataList.Count; i++)
                        {
                            if (_dataTracker.ContainsKey(i))
                            {
                                infItem = _itemsPool[(int)_dataTracker[i]];

                                if (infItem != null && !verifyVisibility(infItem))
                                {
                                    item = _itemsPool[(int)_dataTracker[i]];

                                    if (i - _poolSize > -1 && i < _dataList.Count)
                                    {
                                        PrepareListItemWithIndex(item, i - _poolSize, i);
                                    }
                                }
                            }
                            else
                            {
                                _scrollCursor = itemDataIndex + _columns;
                                
                                break;
                            }
                        }
                    }
                }
            }
		}

		isUpdatingList = false;
	}
	
	
	private GameObject GetItemFromPool(int i)
	{
		// Activates the view it returns; any slot outside 0 to _poolSize - 1 returns null, which
		// ends both fill loops.
		if (i >= 0 && i < _poolSize)
		{
			_itemsPool[i].SetActive(true);
			return _itemsPool[i];
		}
		
		return null;
	}

	private void RefreshPool()
	{
		// Counts how many views fit the clip height and adds the buffer; with w = 470, cell height
		// 94 and 2 columns, 470 / 47 = 10, plus 12 gives 22.
		int newSize = (int)(_draggablePanel.panel.baseClipRegion.w / ( _cellHeight / _table.columns)) + _extraBuffer;
		// Rounded up to whole rows so recycled views keep their column.
		newSize += (_table.columns - newSize % _table.columns) % _table.columns;
		
		// A new size destroys every view and recreates all of them from _itemPrefab under the
		// table; the same size only hides and renames the existing views and resets each
		// _itmNumber to its slot.
		if (_poolSize != newSize)
		{
			_poolSize = newSize;
			
			if (_enableLog)
			{
				Debug.Log("Refresh pool size :::" + _poolSize);
			}
			
			//clear pool
			for (int j = 0; j < _itemsPool.Count; j ++)
			{
				Destroy(_itemsPool[j]);
			}
			
			_itemsPool.Clear();
			_listItemInfo.Clear();
			
			for (int i = 0; i < _poolSize; i++)
			{
				GameObject item = NGUITools.AddChild(_table.gameObject, _itemPrefab);
				item.SetActive(false);
				
				InfiniteItemInfo itmInfo = new InfiniteItemInfo();
				itmInfo._itmNumber = i;
				
				_listItemInfo.Add(item, itmInfo);
				
				item.transform.name = "item" + i;

				_itemsPool.Add(item);
			}
		}
		else
		{
			for (int i = 0; i < _poolSize; i++)
			{
				_itemsPool[i].SetActive(false);
				_listItemInfo[_itemsPool[i]]._itmNumber = i;
				_itemsPool[i].transform.name = "item" + i;
			}
		}
	}

    public void AddItemData(Dictionary<string, object> data)
    {
        _originalData.Add(data);
        _dataList.Add(data);
    }

    public void removeItemData(string UID)
    {
        // Only the first entry with a matching "scrollID" is removed, from each list separately.
        for (int i = 0; i < _originalData.Count; i++)
        {
            Dictionary<string, object> itemData = _originalData[i];

            if (!itemData.ContainsKey("scrollID"))
            {
                TELSAVAN.LogError("no scroll id");
            }
            if ((string) itemData["scrollID"] == UID)
            {
                _originalData.RemoveAt(i);
                break;
            }
        }

        for (int i = 0; i < _dataList.Count; i++)
        {
            Dictionary<string, object> itemData = _dataList[i];

            if (!itemData.ContainsKey("scrollID"))
            {
                TELSAVAN.LogError("no scroll id");
            }
            if ((string) itemData["scrollID"] == UID)
            {
                _dataList.RemoveAt(i);
                break;
            }
        }
    }
}
