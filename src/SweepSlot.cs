/*
 * Fills a scroll grid with reward icons one at a time from a JSON array. SetData starts a
 * coroutine that waits 0.3 seconds, then adds one icon per recognized entry with an effect child,
 * repositions the grid and waits 0.2 seconds before the next one. When the last entry is done it
 * calls the end callback. Entries whose item_id resolves to inventory equipment show that item,
 * currency types show the amount from GetGap, and unknown types are skipped.
 */
using UnityEngine;
using System.Collections;

public class SweepSlot : MonoBehaviour
{
	#region : UI 전용


	public UILabel _labelTitle;
	public UIGrid _scrollGrid;

	#endregion
	#region Unity Inherit
	void Start() {
	}
	void OnDestroy() {
		
	}
#endregion
	#region public method
	public void SetData(JSONObject data , System.Action endCallback)
	{
		StartCoroutine(SetDataCo(data, endCallback));
	}

	IEnumerator SetDataCo(JSONObject data , System.Action endCallback)
	{
		// The effect prefab is loaded once per run and given render queue 4000 before it is copied
		// under each icon.
		GameObject efftPrefab = (GameObject)Resources.Load("Prefabs/_Effects/EF_Icon", typeof(GameObject));
		UI_Utill.setRenderQ(efftPrefab, 4000);
		yield return new WaitForSeconds(0.3f);
		InvenItemInfo itemUI = null;
		for(int i=0;i<data.Count;i++) 
		{
			var itm = data[i];
			string id = itm["id"].str;
			int count = (int)itm["count"].n;
			string type = itm["type"].str;
			InvenItem inv = null;
			// Only an item_id that resolves to an EquipItem in PlayerInventory replaces the
			// type-based icon; any other item, or no item, falls through to the type checks.
			if(itm.HasField("item_id"))
			{
				string item_id = itm["item_id"].str;
				InvenItem tmpInv =  PlayerInventory.GetItemByUID(item_id);
				if(tmpInv != null)
				{
					if(tmpInv is EquipItem)
					{
						inv = tmpInv;
					}
				}

			}
			if(inv != null)
			{
				itemUI = AddItem(inv);
			}
			else if(type == "Armor") {
				itemUI = AddItem("Armor", count, id);
			}
			else if(type == "Weapon") {
				itemUI = AddItem("Weapon", count, id);
			}
			else if(type == "Accessory") {
				itemUI = AddItem("Accessory", count, id);
			}
			else if(type == "Material") {
				itemUI = AddItem("Material", count, id);
			}
			else if(type == "crystal") {
				// Currency types pass the value from GetGap rather than the raw count, and
				// friend_point is shown under the type name Friend.
				itemUI = AddItem("crystal", GetGap("crystal",count));
			}
			else if(type == "gold") {
				itemUI = AddItem("gold", GetGap("gold",count));
			}
			else if(type == "friend_point") {
				itemUI = AddItem("Friend", GetGap("friend_point",count));
			}else if(type == "potion") {
				itemUI = AddItem("potion", GetGap("potion",count));
			}else if(type=="stamina") {
				itemUI = AddItem("stamina", GetGap("stamina",count));
			}
			else {
				continue;
			}
			// An entry whose type matches no branch is skipped above, so itemUI here is always
			// the icon added for this entry.
			GameObject go = NGUITools.AddChild(itemUI.gameObject, efftPrefab);
			ItemEffect effect = go.GetComponent<ItemEffect>();
			if (effect != null)
			{
				effect.setData("", null, false, 5);				
			}
			
			_scrollGrid.Reposition();
			yield return new WaitForSeconds(0.2f);
		}
		// The callback runs only after the last entry; with an empty array it fires right after
		// the initial 0.3 second wait.
		endCallback();
		yield return null;
	}
	/// <summary>
	/// Returns recv minus the player's current amount for the listed types: recv 1500 gold with
	/// PlayerHeros.Gold at 1000 gives 500. Unknown types return recv unchanged, and the result is
	/// negative when recv is below the current amount.
	/// </summary>
	public int GetGap(string type ,int recv)
	{
		if(type == "crystal") {
			return recv - PlayerHeros.Crystal;
		}
		if(type == "gold") {
			return recv - PlayerHeros.Gold;
		}
		if(type == "exp") {
			return recv - PlayerHeros.EXP;
		}
		if(type == "vip_exp") {
			return recv - VIP_Manager.exp_crystal;
		}
		if(type == "friend_point") {
			return recv - PlayerHeros.FriendshipPoint;
		}
		if(type == "potion") {
			return recv - PlayerHeros.CurPotion;
		}
		if(type == "stamina") {
			return recv - PlayerHeros.CurStamina;
		}
		return recv;
	}
	public InvenItemInfo AddItem(string type, int count , string itemid="")
	{
		GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));

		_itemTemp = NGUITools.AddChild(_scrollGrid.gameObject, _itemTemp);
		
		InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();

		itemUI.SetData(itemid,type, count, gameObject, "icon");

		return itemUI;
	}
	public InvenItemInfo AddItem(InvenItem itm)
	{
		GameObject _itemTemp = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));

		_itemTemp = NGUITools.AddChild(_scrollGrid.gameObject, _itemTemp);
		
		InvenItemInfo itemUI = _itemTemp.GetComponent<InvenItemInfo>();

		itemUI.SetData(itm, gameObject, "icon");

		return itemUI;
	}
#endregion
}
