/*
 * A result popup for crusade battles and chests; Create always destroys any previous instance and
 * builds a new one. InitData reads the pending reward list from CrusadeManager, shows one gold
 * figure and at most one item icon, and then clears that list. The MakeIcon overloads each spawn a
 * hidden inventory icon at 0.48 scale under this popup. The JSON SetReward overload fills
 * m_IconList from a server reward object instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopCrusadeRewardItem : Panel {
	private static PopCrusadeRewardItem pop = null;
	public static PopCrusadeRewardItem Create() {
		if(pop != null)
		{
			NGUITools.Destroy(pop.gameObject);
		}
		
		var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeRewardItem", true);
		pop = newPop.GetComponent<PopCrusadeRewardItem>();

		pop.Open();

		return pop;
	}

	public UILabel _lblGold;
	public UISprite _sprGoldIcon;

	public UILabel _lblRewardName;
	public UISprite _sprRewardIcon;

	InvenItemInfo itemUI = null;
	InvenCharacter monUI = null;

	string itemName = "아이템";

	List<object> m_IconList = new List<object>();

	public void InitData(string type) {
		var stage_info = CrusadeData.GetData((int)CrusadeManager.CruStage.CrusadeId);
		var rewardData = CrusadeManager.GetRewardData();
		itemUI = null;
		monUI = null;

		int goldVal = 0;
		string spr_gold = "icon_gold2";

		_lblRewardName.gameObject.SetActive(false);
		_sprRewardIcon.gameObject.SetActive(false);
		TELSAVAN.LogWarning(type);
		// For battle rewards, the last Gold entry sets the amount and every other entry goes to
		// SetReward. The GetGoldX2Event result is then added, so 100 gold with a returned bonus of
		// 100 shows 200.
		if(type == "battle_reward") {
			spr_gold = "icon_gold2";
			for(int i = 0; i < rewardData.Count; i++) {
				if(rewardData[i].Type == "Gold") {
					goldVal = rewardData[i].Count;
				} else {
					SetReward(rewardData[i]);
				}
			}

			goldVal += CrusadeManager.GetGoldX2Event(goldVal);
		}

		// For chests, the amount comes from whichever CrusadePoint or Gold entry is last in the
		// list. Only the entry whose Id matches SelectedChestId gets an icon.
		if(type == "chest_reward") {
			spr_gold = "icon_gold2";
			for(int i = 0; i < rewardData.Count; i++) {
				if(rewardData[i].Type == "CrusadePoint") {
					goldVal = rewardData[i].Count;
				} else if(rewardData[i].Type == "Gold") {
					goldVal = rewardData[i].Count;
				}

				if(rewardData[i].Id == CrusadeManager.SelectedChestId) {
					SetReward(rewardData[i]);
				}
			}
		}

		// N0 adds group separators, so 12500 shows as 12,500 under an English culture.
		_lblGold.text = goldVal.ToString("N0");
		_sprGoldIcon.spriteName = spr_gold;

		ShowRewardIcon();

		// Clears CrusadeManager's stored reward list once it has been displayed.
		CrusadeManager.m_RewardData.Clear();
		EventManager.dispatchEvent("OnPopCrusadeRewardItem");
	}
	
	public void OnClick_OK() {
		Close();
	}

	void SetReward(CrusadeManager._RewardData rewardData) {
		// Keeps only the first reward that yields an icon, and later calls return at once. Types
		// other than Weapon, Armor, Accessory and Material make no icon.
		if(itemUI != null || monUI != null)
			return;

		if(rewardData.Type == "Weapon") {
			WeaponInfo data = WeaponData.GetData(rewardData.Id);
			itemName = data.Name;
			itemUI = MakeIcon("Weapon", rewardData.Count, rewardData.Id);
		}
		
		if(rewardData.Type == "Armor") {
			ArmorInfo data = ArmorData.GetData(rewardData.Id);
			itemName = data.Name;
			itemUI = MakeIcon("Armor", rewardData.Count, rewardData.Id);
		}
		
		if(rewardData.Type == "Accessory") {
			AccessoryInfo data = AccessoryData.GetData(rewardData.Id);
			itemName = data.Name;
			itemUI = MakeIcon("Accessory", rewardData.Count, rewardData.Id);
		}
		
		if(rewardData.Type == "Material") {
			MaterialInfo data = MaterialData.GetData(rewardData.Id);
			itemName = data.Name;
			// Passing false subtracts the owned count, so a reward count of 15 with 10 already
			// owned shows 5.
			itemUI = MakeMaterialIcon(rewardData.Count, rewardData.Id, false);
			if(itemUI == null)
				TELSAVAN.LogError("Material Item is null = " + rewardData.Id);
		}
	}
	
	/// <summary>
	/// Shows the name label and icon only when an item icon exists; the placeholder sprite stays
	/// hidden either way.
	/// </summary>
	void ShowRewardIcon() {
		_sprRewardIcon.gameObject.SetActive(false);
		if(itemUI != null) {
			_lblRewardName.gameObject.SetActive(true);
			_lblRewardName.text = itemName;
			
			itemUI.gameObject.SetActive(true);
		}
	}

	// 보상 리스트 추가.
	public void SetReward(JSONObject data)
	{
		// Rebuilds m_IconList from the JSON, where material may be a single object or an array.
		// Each material count has the owned count subtracted.
		m_IconList.Clear();

		if (data.HasField("material"))
		{
			var meterial = data["material"];
			if (meterial.IsArray)
			{
				for (int i=0; i<meterial.Count; ++i)
				{
					var mat = meterial[i];
					MaterialItem item = PlayerHeros.JsonToMaterialItem(mat);
					MaterialItem exist_item = (MaterialItem)PlayerInventory.GetItem(item);
					if(exist_item != null) {
						item.Count -= exist_item.Count;
					}
					
					m_IconList.Add(MakeIcon(item));
				}
			}
			else
			{
				MaterialItem item = PlayerHeros.JsonToMaterialItem(meterial);
				MaterialItem exist_item = (MaterialItem)PlayerInventory.GetItem(item);
				if(exist_item != null) {
					item.Count -= exist_item.Count;
				}
				m_IconList.Add(MakeIcon(item));
			}
		}
		
		if (data.HasField("monster"))
		{
			var ally = data["monster"];
			var item = PlayerHeros.JsonToAllyMonster(ally);
			m_IconList.Add(MakeIcon(item));
		}

		if (data.HasField("weapon"))
		{
			var weapon = data["weapon"];
			var item = PlayerHeros.JsonToWeaponItem(weapon );
			m_IconList.Add(MakeIcon(item));
		}

		if (data.HasField("armor"))
		{
			var dress = data["armor"];
			var item = PlayerHeros.JsonToArmorItem(dress);
			m_IconList.Add(MakeIcon(item));
		}

		if (data.HasField("accessory"))
		{
			var accessory = data["accessory"];
			var item = PlayerHeros.JsonToAccessoryItem(accessory);
			m_IconList.Add(MakeIcon(item));
		}

		if (data.HasField("costume"))
		{
			var costume = data["costume"];
			var item = PlayerHeros.JsonToCostume(costume);
			m_IconList.Add(MakeIcon(item));
		}
	}

	/// <summary>
	/// Character icons use a fixed position, while item icons copy the placeholder sprite's
	/// position.
	/// </summary>
	public InvenCharacter MakeIcon(AllyMonster info)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		prefab = NGUITools.AddChild(gameObject, prefab);
		InvenCharacter inven = prefab.GetComponent<InvenCharacter>();
		inven.SetAllyData(info, gameObject, "icon");
		inven.transform.localPosition = new Vector3(-62f, -29f, 0f);
		Vector3 scale = inven.transform.localScale;
		scale.x = 0.48f;
		scale.y = 0.48f;
		scale.z = 1f;
		inven.transform.localScale = scale;
		
		inven.gameObject.SetActive(false);
		
		return inven;
	}
	public InvenCharacter MakeIcon(MonsterAllyInfo mon)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		prefab = NGUITools.AddChild(gameObject, prefab);
		InvenCharacter inven = prefab.GetComponent<InvenCharacter>();
		inven.SetMonsterAllyInfo(mon, gameObject, "icon");
		inven.transform.localPosition = new Vector3(-62f, -29f, 0f);
		Vector3 scale = inven.transform.localScale;
		scale.x = 0.48f;
		scale.y = 0.48f;
		scale.z = 1f;
		inven.transform.localScale = scale;
		
		inven.gameObject.SetActive(false);
		
		return inven;
	}
	public InvenItemInfo MakeIcon(InvenItem info)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild(gameObject, prefab);
		InvenItemInfo inven = prefab.GetComponent<InvenItemInfo>();
		inven.SetData(info, gameObject, "icon");
		inven.transform.localPosition = _sprRewardIcon.transform.localPosition;
		Vector3 scale = inven.transform.localScale;
		scale.x = 0.48f;
		scale.y = 0.48f;
		scale.z = 1f;
		inven.transform.localScale = scale;
		
		inven.gameObject.SetActive(false);
		
		return inven;
	}

	/// <summary>
	/// Only the Material type subtracts the owned amount, so a count of 8 with 3 owned shows 5.
	/// </summary>
	public InvenItemInfo MakeIcon(string type, int count, string itemid = "")
	{
		if(type == "Material") {
			MaterialItem exist_item = PlayerInventory.GetItemByID(itemid) as MaterialItem;
			if(exist_item != null) {
				count -= exist_item.Count;
			}
		}

		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild(gameObject, prefab);
		InvenItemInfo inven = prefab.GetComponent<InvenItemInfo>();
		inven.transform.localPosition = _sprRewardIcon.transform.localPosition;
		Vector3 scale = inven.transform.localScale;
		scale.x = 0.48f;
		scale.y = 0.48f;
		scale.z = 1f;
		inven.transform.localScale = scale;
		inven.SetData(itemid, type, count, gameObject, "icon");
		inven.gameObject.SetActive(false);
		
		return inven;
	}

	/// <summary>
	/// With showList left at its default of true, the count is shown unchanged.
	/// </summary>
	public InvenItemInfo MakeMaterialIcon(int count, string itemid, bool showList = true)
	{
		if(!showList) {
			MaterialItem exist_item = PlayerInventory.GetItemByID(itemid) as MaterialItem;
			if(exist_item != null) {
				count -= exist_item.Count;
			}
		}
		
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild(gameObject, prefab);
		InvenItemInfo inven = prefab.GetComponent<InvenItemInfo>();
		inven.transform.localPosition = _sprRewardIcon.transform.localPosition;
		Vector3 scale = inven.transform.localScale;
		scale.x = 0.48f;
		scale.y = 0.48f;
		scale.z = 1f;
		inven.transform.localScale = scale;
		inven.SetData(itemid, "Material", count, gameObject, "icon");
		inven.gameObject.SetActive(false);
		
		return inven;
	}
}
