/*
 * Builds and drives a scrollable character list: the player hero slot on top, then owned ally
 * monsters in a three-column grid of InvenCharacter slots made from one prefab. Awake stores the
 * live instance in g_Inst, which the static GetFirstChar reads, and applies the default grade
 * sort. SetData sorts the monster master data and starts SetDataCo, which rebuilds the slots one
 * per frame, marks party members and sets InitListData when finished. Clicking a slot feeds either
 * an open compose popup or the party manager. _listDirty records whether the slots must be
 * rebuilt.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CharList : MonoBehaviour
{
    /// <summary>
    /// Reset in Awake and set true only once SetDataCo has placed every slot.
    /// </summary>
    public static bool InitListData = false;

    public UILabel _titleAllyMon;
    public UIScrollView _scrollView;
    public UIScrollBar _scrollBar;
    public UIPopupList _sortList;
    public CharSlot _slotTemplate;

    private List<InvenCharacter> _monIconList = new List<InvenCharacter>();
    private InvenCharacter _selected;
    private bool _listDirty = true;
    private string _curSortType;

    /// <summary>
    /// Grid pitch on both axes. Column x is -150 + column * 142, giving -150, -8 and 134, and each
    /// full row lowers y by 142.
    /// </summary>
    private int _IconSize = 142;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; GetFirstChar needs it to be non-null.
    /// </summary>
    private static CharList g_Inst;



    /// <summary>
    /// Returns the slot whose ally id equals the tutorial's summon id, or else the first slot. It
    /// expects at least one slot, and every examined slot must have _allyActor set.
    /// </summary>
    public static InvenCharacter GetFirstChar()
    {
        string curSummonID = TutorialManager.GetTutorialData("SummonMonster");
        for (int i = 0; i < g_Inst._monIconList.Count; ++i)
        {
            TELSAVAN.Log("@tuto SummonMonster = " + g_Inst._monIconList[i]._allyActor.Id + " - " + curSummonID);
            if (g_Inst._monIconList[i]._allyActor.Id == curSummonID)
                return g_Inst._monIconList[i];
        }
        
        return g_Inst._monIconList[0];
    }

	private void Awake()
	{
		g_Inst = this;
		InitListData = false;

		// The translated grade label is stored so that choosing it again in the popup counts as no
		// change.
		_curSortType = LocalizeManager.Translate("등급순");
        PlayerAllyMonList.Sort(LocalizeManager.Translate("등급순"), true);
    }

	void Start ()
	{
	}

    void OnDestroy()
    {
        g_Inst = null;
    }

    public void UpdateInvenCount()
    {
        _titleAllyMon.text = LocalizeManager.Format("{0} ({1})", "몬스터리스트", PlayerHeros.CurAllyMonPage);
        // The title turns red once the count reaches or passes the cap.
        if (PlayerHeros.CurAllyMon >= PlayerHeros.MaxAllyMon)
            _titleAllyMon.color = Color.red;
        else
            _titleAllyMon.color = Color.white;
    }
    
    public AllyMonster GetFirstAllyMon()
    {
    	if (PlayerAllyMonList.AllyMonList.Count <= 0)
    		return null;

    	return PlayerAllyMonList.AllyMonList[0];
    }


	public void OnSortChange()
	{
        TELSAVAN.Log("OnSortChange");
        
        // Choosing the current sort again does nothing.
        if (_curSortType == _sortList.value)
            return;

        _curSortType = _sortList.value;

        UI_Utill.SortInvenCharacterList(_monIconList, _sortList.value, true);

        // Re-lays all monster slots three per row, starting at y -148. The player slot is not in
        // _monIconList and stays where it is.
        float y = -148f;
		for (int i = 0; i < _monIconList.Count; ++i)
        {
			InvenCharacter slot = _monIconList[i];

			int xIndex = i % 3;
			y = AddToScroll(slot.gameObject, xIndex, y);
            if (xIndex == 2)
                y -= _IconSize;
		}
    }
	
	public void SetData()
	{
		_slotTemplate.gameObject.SetActive(false);
		_slotTemplate.transform.parent = transform;
		
		// When the list is current, the existing slots are reused and no rebuild runs.
		if (!_listDirty)
		{
			if (_monIconList.Count > 0 && _monIconList[0] == _selected.gameObject)
			{
				OnClickInven(_monIconList[0].GetComponent<InvenCharacter>());
			}
			return;
		}

        // Unowned monsters sort ahead of owned ones, and within each group lower Grade comes
        // first; SetDataCo walks this order.
        MonsterAllyData.MonsterAllyInfoList.Sort((a, b) =>
        {
            bool hasA = PlayerAllyMonList.GetMon(a.Id) != null;
            bool hasB = PlayerAllyMonList.GetMon(b.Id) != null;
            if (hasA == hasB)
                return a.Grade.CompareTo(b.Grade);
            else if (hasA == false)
                return -1;
            else
                return 1;
        });

		StartCoroutine(SetDataCo());
	}

	private IEnumerator SetDataCo()
	{
		// Clears the old slots and recomputes equipped stats for the player and every ally before
		// any slot reads them.
		RemoveAll();

		PlayerHeros.Player.CalcEquipedStat();
		foreach (AllyMonster inv in PlayerAllyMonList.AllyMonList)
			inv.Actor.CalcEquipedStat();

        List<object> topListItem = new List<object>();
        List<object> downListItem = new List<object>();
		foreach (MonsterAllyInfo monInfo in MonsterAllyData.MonsterAllyInfoList)
		{
			AllyMonster inv = PlayerAllyMonList.FindMonByID(monInfo.Id);
            if (inv != null)
            {
                topListItem.Add(inv);
            }
        }
        // Higher level comes first. At equal level, a grade difference is passed to
        // PlayerAllyMonList.SortGrade; otherwise the pair counts as equal.
        topListItem.Sort((aa, bb) =>
        {
            AllyMonster a = (aa as AllyMonster);
            AllyMonster b = (bb as AllyMonster);
            if (a.LV == b.LV)
            {
                int state = 0;
                if (a.Grade != b.Grade)
                    state = PlayerAllyMonList.SortGrade(a, b);
                return state;
            }
            else if (a.LV > b.LV)
                return -1;
            else
                return 1;
        });
        
        // Unowned monsters are split by core progress. A core count at or above the grade's
        // required count goes to topListItem; fewer cores or none go to downListItem. Grades other
        // than 1 to 3 need 1 core.
        foreach (MonsterAllyInfo monInfo in MonsterAllyData.MonsterAllyInfoList)
        {
            AllyMonster inv = PlayerAllyMonList.FindMonByID(monInfo.Id);
            if (inv == null)
            {
                InvenItem inven = PlayerInventory.GetItemByID(monInfo.Id + "Core");
                if (inven != null)
                {
                    int maxCount = 1;
                    if (monInfo.Grade == 1)
                        maxCount = (int)ServerValueListData.MonsterCoreCompletedOne;
                    else if (monInfo.Grade == 2)
                        maxCount = (int)ServerValueListData.MonsterCoreCompletedTwo;
                    else if (monInfo.Grade == 3)
                        maxCount = (int)ServerValueListData.MonsterCoreCompletedThree;
                    if (inven.Count >= maxCount)
                        topListItem.Add(monInfo);
                    else
                        downListItem.Add(monInfo);
                }
                else
                    downListItem.Add(monInfo);
            }
        }
        // Sorted by descending core ratio, count divided by required: 6 of 10 (0.6) comes before 3
        // of 10 (0.3), and a missing core counts as 0.
        downListItem.Sort((a, b) =>
        {
            MonsterAllyInfo aaa = a as MonsterAllyInfo;
            MonsterAllyInfo bbb = b as MonsterAllyInfo;
            float aPer = 0;
            float bPer = 0;
            InvenItem item = PlayerInventory.GetItemByID(aaa.Id + "Core");
            if (item == null)
                aPer = 0;
            else
            {
                int maxCount = 1;
                if (aaa.Grade == 1)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedOne;
                else if (aaa.Grade == 2)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedTwo;
                else if (aaa.Grade == 3)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedThree;
                aPer = (float)item.Count / maxCount;
            }
            item = PlayerInventory.GetItemByID(bbb.Id + "Core");
            if (item == null)
                bPer = 0;
            else
            {
                int maxCount = 1;
                if (bbb.Grade == 1)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedOne;
                else if (bbb.Grade == 2)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedTwo;
                else if (bbb.Grade == 3)
                    maxCount = (int)ServerValueListData.MonsterCoreCompletedThree;
                bPer = (float)item.Count / maxCount;
            }
                return bPer.CompareTo(aPer);
        });

        
		float y = 51;
        InvenCharacter slot;
		// The player slot goes to column 0 at y 51 and is selected at once, which also fills the
		// party manager.
		y = AddPlayer(PlayerHeros.Player, 0, y, out slot) - _IconSize;
        OnClickInven(slot);
        
        y = -148;

        int nCount = 0;
        foreach(object info in topListItem)
        {
            // Only AllyMonster entries get a slot here. Each one yields a frame, so the grid fills
            // over several frames.
            if ((info as AllyMonster) != null)
            {
                AllyMonster monInfo = (info as AllyMonster);

                int xIndex = nCount % 3;	// 0, 1, 2, 0, 1, 2 ...
                y = AddItem(monInfo, xIndex, y);
                if (xIndex == 2)
                    y -= _IconSize;
                nCount++;
                yield return null;
            }
        }
        // Party check marks are applied across all parties once every slot exists.
        UpdateEquipedMark(true);

        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(this);
		_listDirty = false;
		InitListData = true;
    }

	public void OnClickInven(InvenCharacter clicked)
	{
        TELSAVAN.Log("OnClickInven");

		// While the compose popup is open, a tapped monster goes to its slots.
		PopCompMonster comp = UI_Utill.GetComponentFromRoot<PopCompMonster>(false);
		if (comp != null && NPCDialogBox.eParam == "UnitCompose")
		{
			comp.SetData(clicked);
			return;
		}
        
		// Clicking the slot that is already selected is ignored.
		if (_selected == clicked)
            return;

		if (_selected != null)
			_selected.setSelected(false);

		_selected = clicked;
		_selected.setSelected(true);

		PopPartyManager popParty = UI_Utill.GetComponentFromRoot<PopPartyManager>(false);
		if (popParty != null)
		{
			// An ally monster or the player hero is shown in the party manager. A slot with only
			// monster info becomes the selection but opens the source finder for its core item
			// instead.
			if (_selected._allyActor != null)
			{
				popParty._myHeroInfo.SetData(_selected._allyActor.Actor);
				popParty.ChangeCharacter(_selected._allyActor.Actor);
			}
			else if (_selected._actor is CHero)
			{
				popParty._myHeroInfo.SetData(_selected._actor);
				popParty.ChangeCharacter(_selected._actor);
			}
			else if (_selected._monAllyInfo != null)
			{
				UI_Utill.popPlaceDetect("Material", _selected._monAllyInfo.Id + "Core");
			}
		}
	}
	
	
	/// <summary>
	/// Destroys only the tracked monster slots and marks the list dirty.
	/// </summary>
	public void RemoveAll()
	{
		for (int i = 0; i < _monIconList.Count; ++i)
		{
			NGUITools.Destroy(_monIconList[i].gameObject);
		}
		_monIconList.Clear();

		_listDirty = true;
	}

	/// <summary>
	/// The player slot is named "00000" and is not added to _monIconList, so sorting and equipped
	/// marks leave it alone.
	/// </summary>
	public float AddPlayer(CHero actor, int xIndex, float yPos, out InvenCharacter slot)
	{
		GameObject playerTemplate = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		playerTemplate = NGUITools.AddChild(_scrollView.gameObject, playerTemplate);
		playerTemplate.SetActive(true);
		
		InvenCharacter item = playerTemplate.GetComponent<InvenCharacter>();
		item.AddRedDot("PartySlot", false, false);
        item.SetActor(actor, gameObject, string.Empty);
		item.name = "00000";
		item.gameObject.isStatic = true;
		item.setCheck(false);
		
		_listDirty = true;
		
        slot = item;
		return AddToScroll(playerTemplate, xIndex, yPos);
	}
	
	
	public float AddItem(MonsterAllyInfo maInfo, int xIndex, float yPos)
	{
		GameObject monTemplate = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		monTemplate = NGUITools.AddChild(_scrollView.gameObject, monTemplate);
		monTemplate.SetActive(true);
		
		InvenCharacter item = monTemplate.GetComponent<InvenCharacter>();
		item.SetMonsterData(maInfo.Id, null, string.Empty);
        item.AddRedDot("PartySlot", false, false);
		// Names are zero-padded to nine digits from the list count: count 7 gives 000000007, and
		// count 12 gives 000000012.
		string sortName = "000000000";
		string count = _monIconList.Count.ToString();
		sortName = sortName.Substring(count.Length);
		sortName += _monIconList.Count;
		item.name = sortName;
		item.gameObject.isStatic = true;
		_monIconList.Add(item);		
		
		_listDirty = true;
		
		return AddToScroll(monTemplate, xIndex, yPos);
	}
	
	public float AddItem(AllyMonster actor, int xIndex, float yPos)
	{
		GameObject monTemplate = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		monTemplate = NGUITools.AddChild(_scrollView.gameObject, monTemplate);
		monTemplate.SetActive(true);
		
		InvenCharacter item = monTemplate.GetComponent<InvenCharacter>();
		item.SetAllyData(actor, gameObject, string.Empty);
        item.AddRedDot("PartySlot", false, false);
		string sortName = "000000000";
		string count = _monIconList.Count.ToString();
		sortName = sortName.Substring(count.Length);
		sortName += _monIconList.Count;
		item.name = sortName;
		item.gameObject.isStatic = true;
		_monIconList.Add(item);		
		
		_listDirty = true;		
		
		return AddToScroll(monTemplate, xIndex, yPos);
	}
	
	/// <summary>
	/// Returns yPos unchanged, so callers carry y forward and lower it themselves at the end of a
	/// row.
	/// </summary>
	public float AddToScroll(GameObject slot, int xIndex, float yPos)
	{
		Transform t = slot.transform;
		t.parent = _scrollView.gameObject.transform;

		var pos = t.localPosition;
        pos.x = -150 + (xIndex * _IconSize);
        pos.y = yPos;
		t.localPosition = pos;

		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		
		slot.layer = _scrollView.gameObject.layer;
		
		return pos.y;
	}


    /// <summary>
    /// With isAllGroup, a monster is checked if PlayerPartyManager finds it in any party; otherwise
    /// it is checked only if PlayerHeros has an index for it. Slots without an ally are skipped,
    /// and allies without an actor are unchecked.
    /// </summary>
    public void UpdateEquipedMark(bool isAllGroup)
    {
        for (int i = 0; i < _monIconList.Count; ++i)
        {
            InvenCharacter item = _monIconList[i].GetComponent<InvenCharacter>();
            if (item._allyActor == null)
                continue;

            if (item._allyActor.Actor == null)
            {
                item.setCheck(false);
                continue;
            }
                
            if (isAllGroup)
            {
                if (PlayerPartyManager.IsExist(item._allyActor.Actor))
                    item.setCheck(true);
                else
                    item.setCheck(false);
            }
            else
            {
                int idx = PlayerHeros.GetIndex(item._allyActor.Actor);
                if (idx >= 0)
                    item.setCheck(true);
                else
                    item.setCheck(false);
            }
        }   
    }
    /// <summary>
    /// Rebinds the current selection to the given ally; does nothing when no slot is selected.
    /// </summary>
    public void UpdateSelectedSlot(AllyMonster actor)
    {
        if (_selected != null)
        {
            _selected.SetAllyData(actor, gameObject, string.Empty);
        }
    }
}
