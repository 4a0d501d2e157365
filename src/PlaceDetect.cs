/*
 * Panel showing where a quest target can be obtained. SetData fills the header through
 * SetBasicData and clears the active rows in the scroll grid. It then looks up every stage that
 * contains the target, sorts them and adds one PlaceSlot clone per stage, repositioning the grid
 * shortly after. With no stages it shows a translated message instead and returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceDetect : MonoBehaviour {

	public InvenCharacter	_charIcon;
	public InvenItemInfo	_itemIcon;
	public UILabel			_title;
	public UILabel			_desc;
	public UILabel			_emptyMsg;
	public UIGrid			_scrollGridList;
	public PlaceSlot		_placeSlotTemplate;

	List<PlaceSlot>			_PlaceSlotList = new List<PlaceSlot>();

	// Use this for initialization
	void Start () {
	}
	
	void OnDestroy () {
	}

	public void SetEmptyMsg(string msg)
	{
		_emptyMsg.gameObject.SetActive(true);
		_emptyMsg.text	= msg;
	}

	public void	SetData(QuestGoalOngoing questGoal)
	{
		SetData(questGoal.clear_type, questGoal.clear_id);
	}
	public void	SetBasicData(string clear_type, string clear_id)
	{
		// Monster targets use the character icon; any other type uses the item icon, and types
		// other than Armor, Weapon and Accessory are looked up as materials.
		if(clear_type == "Monster") {
			_itemIcon.gameObject.SetActive(false);
			MonsterEnemyInfo	data = MonsterEnemyData.GetData(clear_id);
			if(data == null) return;
			_charIcon.SetMonsterEnemyInfo(data, gameObject, string.Empty);
			_title.text = data.Name;
			_desc.text	= string.Empty;
		} else {
			_charIcon.gameObject.SetActive(false);
			ItemBase data = null;
			if(clear_type == "Armor") data = ArmorData.GetData(clear_id);
			else if(clear_type == "Weapon") data = WeaponData.GetData(clear_id);
			else if(clear_type == "Accessory") data = AccessoryData.GetData(clear_id);
			else data = MaterialData.GetData(clear_id);
			if(data == null) {
				_itemIcon.SetEmpty();
				_title.text	= string.Empty;
				_desc.text	= string.Empty;
			} else {
				_itemIcon.SetData(data, 1, gameObject);
				_title.text	= data.Name;
				_desc.text	= string.Empty;

				if(data.Type == "MonsterCore") {
					int need_count		= 0;
					int have_count		= 0;
					// A core's ally monster id is its item id without Core; the needed count comes
					// from the ally's grade, and a shortfall shows in red, e.g. 3 owned of 5 gives
					// ([ff0000]3[-]/5).
					string core_id		= data.Id.Replace("Core", string.Empty);
					MonsterAllyInfo ally_data = MonsterAllyData.GetData(core_id);
					if(ally_data != null) {
						need_count = ServerValueListData.CoreCount(ally_data.Grade);
						InvenItem core_material = PlayerInventory.GetItemByID(data.Id);
						if(core_material != null) {
							have_count = core_material.Count;
						}
						if(have_count < need_count) {
							_desc.text = string.Format("([ff0000]{0}[-]/{1})", have_count, need_count);
						} else {
							_desc.text = string.Format("({0}/{1})", have_count, need_count);
						}
					}
				}
			}
		}
	}
	public bool	SetData(string clear_type, string clear_id)
	{
		// The template stays inactive and under this panel, so the clearing loop below, which
		// destroys only active children, never removes it.
		_placeSlotTemplate.gameObject.SetActive(false);
		_placeSlotTemplate.gameObject.transform.parent = this.transform;

		SetBasicData(clear_type, clear_id);
		
		//indexing
		int i=0;

		for (i = 0; i < _scrollGridList.transform.childCount; i++)
		{
			GameObject child = _scrollGridList.transform.GetChild(i).gameObject;
			if (child != null)
				if (child.activeSelf == true)
					Destroy(child.gameObject);
		}

		List<string> contains_stage = WorldMapData.GetContains(clear_type, clear_id);
		if(contains_stage.Count == 0) {
			SetEmptyMsg(LocalizeManager.Translate("소환으로 구할 수 있는 아이템입니다."));
			return false;
		}
		_emptyMsg.gameObject.SetActive(false);

		contains_stage.Sort(UI_Utill.StageCompare);

		string compareStage = string.Empty;

		for (i = 0; i < contains_stage.Count; i++)
		{
			PlaceSlot slot = Instantiate(_placeSlotTemplate) as PlaceSlot;
			slot.gameObject.SetActive(true);
			addToScroll(slot.gameObject);
			
			slot.setData(contains_stage[i]);
		}
		
		// Destroy takes effect at frame end, so the reposition is delayed until the old rows are
		// gone.
		DelayedCall.delayCall(gameObject, 0.01f, _scrollGridList.Reposition);

		return true;
	}
	public void addToScroll(GameObject go)
	{		
		Transform t = go.transform;
		t.parent = _scrollGridList.gameObject.transform;
		// Resets the local transform so the grid alone decides the row's place.
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = _scrollGridList.gameObject.layer;
	}
}
