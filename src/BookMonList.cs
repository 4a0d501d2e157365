/*
 * Builds a scrollable grid of ally-monster entries for one attribute tab. ResetList destroys the
 * current entries, filters and sorts the static ally list, and hands the result to a coroutine.
 * The coroutine creates one entry per frame through MakeItem and repositions the grid after each
 * one. GetFirstMon reads only the entries the coroutine has added by the time it is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BookMonList : MonoBehaviour {

	public UIGrid grid;
	public UIScrollView scrollView;

	private MonsterAllyInfo curMonInfo;
	private Coroutine fillRoutine;

	List<InvenCharacter> bookMonItemList = new List<InvenCharacter>();

	public void SetData () {
	}
	
	/// <summary>
	/// StartCoroutine runs UpdateMonInfoList up to its first yield before returning, so right after
	/// ResetList this already sees the first entry of a non-empty list; it returns null only when
	/// the filtered list is empty.
	/// </summary>
	public MonsterAllyInfo GetFirstMon() {
		if (bookMonItemList.Count > 0)
			return bookMonItemList[0]._monAllyInfo;
		else
			return null;
	}
	
	public void ResetList(string _tabType) {
		for(int i = 0; i < bookMonItemList.Count; i++) {
			Destroy(bookMonItemList[i].gameObject);
		}
		bookMonItemList.Clear();
		
		List<MonsterAllyInfo> allyInfoList = MonsterAllyData.MonsterAllyInfoList;
		
		
		switch(_tabType) {
		case "Fire":
			// Each attribute tab keeps only monsters whose Attr matches exactly, ordered by
			// ascending grade.
			allyInfoList = allyInfoList.Where(m => m.Attr == "Fire").OrderBy(m => m.Grade).ToList();
			break;
		case "Water":
			allyInfoList = allyInfoList.Where(m => m.Attr == "Water").OrderBy(m => m.Grade).ToList();
			break;
		case "Earth":
			allyInfoList = allyInfoList.Where(m => m.Attr == "Earth").OrderBy(m => m.Grade).ToList();
			break;
		case "Light":
			allyInfoList = allyInfoList.Where(m => m.Attr == "Light").OrderBy(m => m.Grade).ToList();
			break;
		case "Dark":
			allyInfoList = allyInfoList.Where(m => m.Attr == "Dark").OrderBy(m => m.Grade).ToList();
			break;
		default:
			// Total and any unmatched tab name show every monster by ascending grade, with ties in
			// reverse alphabetical order of attribute, for example Water, then Light, then Fire
			// within one grade.
			allyInfoList = allyInfoList.OrderBy(m => m.Grade).ThenByDescending(m => m.Attr).ToList();
			break;
		}
		
		// Each call starts a new coroutine; one still running from an earlier call is stopped
		// first so it adds nothing to the new list.
		if (fillRoutine != null)
			StopCoroutine(fillRoutine);
		fillRoutine = StartCoroutine(UpdateMonInfoList(allyInfoList));
	}
	
	IEnumerator UpdateMonInfoList(List<MonsterAllyInfo> allyInfoList) {

		// Grid, scroll view and panel clipping go back to the start position before any entry is
		// added, so the rebuilt list opens at its top.
		grid.transform.localPosition = new Vector3(-130, 160, 0);
		scrollView.transform.localPosition = Vector3.zero;
		scrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
		InvenCharacter invenCharacter = null;

		for(int i = 0; i < allyInfoList.Count; i++) { 
			invenCharacter = MakeItem(allyInfoList[i]);
			invenCharacter.gameObject.SetActive(true);
			this.bookMonItemList.Add(invenCharacter);
			this.grid.Reposition();
			
			yield return null;
		}
	}
	
	protected InvenCharacter MakeItem(MonsterAllyInfo monInfo) {
		// The prefab is loaded again for each entry and added as a child of the grid, and the
		// parent object of this list is passed to each entry as its owner.
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
       	prefab = NGUITools.AddChild(grid.gameObject, prefab);
   		InvenCharacter inven = prefab.GetComponent<InvenCharacter>();
		GameObject objPopBook3 = transform.parent.gameObject;
		inven.SetMonsterAllyInfo(monInfo, objPopBook3, string.Empty);
		
		inven.transform.localScale = new Vector3(1f, 1f, 1f);		
		return inven;
	}
}
