/*
 * Builds and animates a reward popup. The static factory methods load the popup prefab into the
 * NGUI scene and pass it reward data, which may be a server JSON response, a show-list response or
 * a quest. Each setup path turns the data into a list of hidden icon objects under the grid. It
 * then starts the ShowEffect coroutine, which reveals the icons one by one, each with an effect
 * prefab and a 0.3-second pause. For counted currencies, GetGap subtracts the player's stored
 * value from the received number, so the icon shows the difference. The joystick is turned off in
 * Start and back on in OnDestroy, and the two static callbacks are each fired once and cleared on
 * confirm.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class popItemGetList : MonoBehaviour {

	/// <summary>
	/// Static, so one value is shared by every popup instance. OnClickConfirm invokes it and then
	/// clears it, so a value set for one popup does not fire for the next one.
	/// </summary>
	public static Action OnClickCallback = null;
	/// <summary>
	/// Set only by popQuest, after the quest data has been applied. A second popQuest before
	/// confirm replaces the stored callback, because it is static.
	/// </summary>
	private static Action onQuestRewardCallback = null;

	public UILabel _descLabel;
	public UIScrollView _scrollView;
	/// <summary>
	/// Parent of every icon made by the MakeIcon overloads. ShowEffect calls Reposition on it to
	/// lay out the icons as they are revealed.
	/// </summary>
	public UIGrid _scrollGrid;

	/// <summary>
	/// Wraps a monster entry in the icon list so ShowEffect can tell it apart from a plain
	/// InvenItemInfo. monUI stays null when a disband entry replaced the monster, and replaceicon
	/// then holds the material icons shown instead.
	/// </summary>
	class MonsterIdForEfft
	{
		public string id;
		public InvenCharacter monUI;
		public List<InvenItemInfo> replaceicon = new List<InvenItemInfo>();
	}

	#region Pop

	/// <summary>
	/// 얻은 아이템 태우는 팝업
	/// </summary>
	public static popItemGetList pop(JSONObject data, string txt){
		// Every factory loads the same prefab. Its root must carry popItemGetList, or GetComponent
		// returns null and the setup call on the next line throws.
		GameObject go = NGUIScene.AddChild ("Prefabs/UI/etc/popItemGetList", true);
		popItemGetList pop = go.GetComponent<popItemGetList> ();
		pop.SetDataWithEffect (data, txt);

		return pop;
	}

    /// <summary>
    /// showlist 관련 맥스 섞임 처리하는 함수
    /// </summary>
    public static popItemGetList popShowList(JSONObject itemData, string getFieldName, string desc)
    {
        GameObject go = NGUIScene.AddChild("Prefabs/UI/etc/popItemGetList", true);
        popItemGetList pop = go.GetComponent<popItemGetList>();
        // itemData is the whole response. getFieldName names the field that holds the per-reward
        // entries, while monster_disband and the equipment objects are read from the response
        // root.
        pop.SetDataWithEffectFromShowList(itemData, getFieldName, desc);

        return pop;
    }

	public static popItemGetList popQuest(QuestInfo qinfo, Action onRecv = null)
	{
		GameObject go = NGUIScene.AddChild ("Prefabs/UI/etc/popItemGetList", true);
		popItemGetList pop = go.GetComponent<popItemGetList> ();
		// The data is applied before the callback is stored. The callback runs only through
		// OnClickConfirm.
		pop.SetQuestRewardItem (qinfo);
		onQuestRewardCallback = onRecv;
		
		return pop;
	}

	#endregion
	
	#region Effect

	void Start()
	{
		// The factories call the setup methods right after AddChild, so the reveal coroutine has
		// already started by the time Start runs.
		PlayerControlManager.ActivateJoystick (false);
		UI_Tweener.TweenAlpha (gameObject, 0.7f, 0, 1, null);
		AudioLive.PlayClip("UI_Reward", true);
	}

	void OnDestroy()
	{
		// Pairs with Start so the joystick comes back however the popup is destroyed. The close
		// event is sent with a null payload.
		PlayerControlManager.ActivateJoystick (true);
		EventManager.dispatchEvent ("popItemGetList_close", null);
	}

	public void SetDataWithEffect(JSONObject itemData, string desc)
	{
		// The numbers in itemData are passed to MakeIcons, which treats currency values as amounts
		// to compare with the player's current values.
		_descLabel.text = desc;
		
		List<object> iconList = MakeIcons(itemData);
		StartCoroutine(ShowEffect(iconList));
	}

    public void SetDataWithEffectFromShowList(JSONObject itemData, string getFieldName, string desc)
    {
        _descLabel.text = desc;

        // Stays null when the response has no disband list. In that case every monster entry
        // becomes a monster icon.
        JSONObject temp_monster_disband = null;
        if (itemData.HasField("monster_disband"))
        {
            temp_monster_disband = itemData["monster_disband"];
        }

        // Used only to collect EquipItem objects by UID, so that matching rewards can show the
        // concrete item.
        List<object> rawDataList = UI_Utill.GetRewardItemList(itemData);

        JSONObject realData = itemData[getFieldName];

        List<object> iconList = MakeIconsFromShowList(rawDataList, realData, temp_monster_disband );

        StartCoroutine(ShowEffect(iconList, temp_monster_disband));
    }
   
    private List<object> MakeIcons(JSONObject data)
	{
		// The list returned here holds either InvenItemInfo or MonsterIdForEfft objects, and its
		// order is the order in which ShowEffect reveals them. Currencies come first, then
		// materials, weapons, armor, accessories and finally monsters. For each category the
		// top-level key wins, and drop_item is read only when the top-level key is absent.
		InvenItemInfo itemUI = null;
		InvenCharacter monUI = null;
		
		List<object> iconList = new List<object> ();

		int cnt = 0;
		if (data.HasField ("crystal")) {
			cnt = (int)data["crystal"].n;
			// Example: crystal 1500 in the data with PlayerHeros.Crystal at 1200 gives a gap of
			// 300, so an icon of 300 is shown. When the gap is zero or negative, no icon is added.
			int gap = GetGap("crystal", cnt);
			if(gap > 0) {
				itemUI = MakeIcon ("crystal", gap);
				iconList.Add(itemUI);
			}	
		}

		if (data.HasField ("gold")) {
			cnt = (int)(data["gold"].n);
			int gap = GetGap("gold", cnt);
			if (gap > 0) {
				itemUI = MakeIcon ("gold", gap);
				iconList.Add(itemUI);
			}
		}	
   
		if (data.HasField ("stamina")) {
			cnt = (int)(data["stamina"].n);
			int gap = GetGap("stamina", cnt);
			if (gap > 0) {
				itemUI = MakeIcon ("stamina", gap);
				iconList.Add(itemUI);
			}
		}

		if (data.HasField ("guild_coin")) {
			cnt = (int)(data["guild_coin"].n);
			int gap = GetGap("guild_coin", cnt);
			if (gap > 0) {
				itemUI = MakeIcon ("guild_coin", gap);
				iconList.Add(itemUI);
			}
		}

		if (data.HasField ("guild_point")) {
			cnt = (int)(data["guild_point"].n);
			int gap = GetGap("guild_point", cnt);
			if (gap > 0) {
				itemUI = MakeIcon ("guild_point", gap);
				iconList.Add(itemUI);
			}
		} 	

		if (data.HasField ("roulette_coin")) {
			cnt = (int)(data["roulette_coin"].n);
			int gap = GetGap ("roulette_coin", cnt);
			if (gap > 0) {
				itemUI = MakeIcon ("roulette_coin", gap);
				iconList.Add (itemUI);
			}
		}

		JSONObject targetData = null;
		if (data.HasField ("material")) {
			// The material field is read with indexes, so it is expected to be an array of entries
			// with "id" and "count".
			targetData = data ["material"];
		} else if (data.HasField ("drop_item")) {
			JSONObject dropItem = data ["drop_item"];
			if (dropItem.HasField ("material")) {
				targetData = dropItem ["material"];
			}
		}

		if (targetData != null) {
			for (int i = 0; i < targetData.Count; i++) {
				string id = targetData [i] ["id"].str;
				cnt = (int)(targetData [i] ["count"].n);
				// showList false makes MakeMaterialIcon subtract the owned count. For example, 12
				// received with 10 in the inventory shows 2. Unlike the currencies above, the icon
				// is added even if the result is zero or negative.
				itemUI = MakeMaterialIcon (cnt, id, false);
				iconList.Add (itemUI);
			}
		}

		targetData = null;
		if (data.HasField ("weapon")) {
			targetData = data ["weapon"];
		} else if (data.HasField ("drop_item")) {
			JSONObject dropItem = data ["drop_item"];
			if (dropItem.HasField ("weapon")) {
				targetData = dropItem ["weapon"];
			}
		}

		if (targetData != null) {
			// The field may be a single object or an array, and both shapes produce one icon per
			// entry. When an entry has no "count", the count defaults to 1.
			if (targetData.IsArray) {
				for (int i = 0; i < targetData.Count; i++) {
					cnt = 1;
					JSONObject realData = targetData[i];
					string id = realData ["id"].str;
					if (realData.HasField ("count")) {
						cnt = (int)(realData ["count"].n);
					}
					// MakeIcon subtracts inventory counts only for the "Material" type, so weapon
					// counts are shown as given.
					itemUI = MakeIcon ("Weapon", cnt, id);
					iconList.Add (itemUI);
				}
			} else {
				cnt = 1;
				string id = targetData ["id"].str;
				if (targetData.HasField ("count")) {
					cnt = (int)(targetData ["count"].n);
				}
				itemUI = MakeIcon ("Weapon", cnt, id);
				iconList.Add (itemUI);
			}
		} 	

		targetData = null;
		if (data.HasField ("armor")) {
			targetData = data ["armor"];
		} else if (data.HasField ("drop_item")) {
			JSONObject dropItem = data ["drop_item"];
			if (dropItem.HasField ("armor")) {
				targetData = dropItem ["armor"];
			}
		}

		if (targetData != null) {
			if (targetData.IsArray) {
				for (int i = 0; i < targetData.Count; i++) {
					cnt = 1;
					JSONObject realData = targetData[i];
					string id = realData ["id"].str;
					if (realData.HasField ("count")) {
						cnt = (int)(realData ["count"].n);
					}
					itemUI = MakeIcon ("Armor", cnt, id);
					iconList.Add (itemUI);
				}
			} else {
				cnt = 1;
				string id = targetData ["id"].str;
				if (targetData.HasField ("count")) {
					cnt = (int)(targetData ["count"].n);
				}
				itemUI = MakeIcon ("Armor", cnt, id);
				iconList.Add (itemUI);
			}
		} 


		targetData = null;
		if (data.HasField ("accessory")) {
			targetData = data ["accessory"];
		} else if (data.HasField ("drop_item")) {
			JSONObject dropItem = data ["drop_item"];
			if (dropItem.HasField ("accessory")) {
				targetData = dropItem ["accessory"];
			}
		}

		if (targetData != null) {
			if (targetData.IsArray) {
				for (int i = 0; i < targetData.Count; i++) {
					cnt = 1;
					JSONObject realData = targetData[i];
					string id = realData ["id"].str;
					if (realData.HasField ("count")) {
						cnt = (int)(realData ["count"].n);
					}
					itemUI = MakeIcon ("Accessory", cnt, id);
					iconList.Add (itemUI);
				}
			} else {
				cnt = 1;
				string id = targetData ["id"].str;
				if (targetData.HasField ("count")) {
					cnt = (int)(targetData ["count"].n);
				}
				itemUI = MakeIcon ("Accessory", cnt, id);
				iconList.Add (itemUI);
			}
		} 


		targetData = null;
		if (data.HasField ("monster")) {
			targetData = data ["monster"];
		} else if (data.HasField ("drop_item")) {
			JSONObject dropItem = data ["drop_item"];
			if (dropItem.HasField ("monster")) {
				targetData = dropItem ["monster"];
			}
		}

		if (targetData != null) {
			if (targetData.IsArray) {
				for (int i = 0; i < targetData.Count; i++) {
					JSONObject realData = targetData[i];
					string id = realData ["id"].str;
					// The monster icon comes from the static data for the id, not from a
					// player-owned instance. The MonsterIdForEfft wrapper makes ShowEffect play
					// the monster reveal.
					MonsterAllyInfo info = MonsterAllyData.GetData(id);
					monUI = MakeIcon(info);
					
					MonsterIdForEfft monsterInfo = new MonsterIdForEfft();
					monsterInfo.id = id;
					monsterInfo.monUI = monUI;
					iconList.Add (monsterInfo);
				}
			} else {
				string id = targetData ["id"].str;
				MonsterAllyInfo info = MonsterAllyData.GetData(id);
                monUI = MakeIcon(info);

				MonsterIdForEfft monsterInfo = new MonsterIdForEfft();
				monsterInfo.id = id;
				monsterInfo.monUI = monUI;
				iconList.Add (monsterInfo);
			}
		}

		return iconList;
	}
    
    private List<object> MakeIconsFromShowList(List<object> realDataList, JSONObject data,JSONObject monster_disband)
    {
        InvenItemInfo itemUI = null;
        InvenCharacter monUI = null;

        // Keyed by UID. Dictionary.Add throws ArgumentException if two EquipItem objects share a
        // UID.
        Dictionary<string, EquipItem> dicEquipCheck = new Dictionary<string, EquipItem>();

        for(int i= 0; i< realDataList.Count; i++)
        {
            if(realDataList[i] is EquipItem)
            {
                EquipItem tempE = realDataList[i] as EquipItem;
                dicEquipCheck.Add(tempE.UID, tempE);
            }
        }
        
        List<object> iconList = new List<object>();

        JSONObject rewardList = data;
        // Every branch below adds exactly one entry to iconList, so the icons match the reward
        // entries one to one and in the same order. Counts are used as given, with no GetGap or
        // inventory subtraction.
        for (int i = 0; i < rewardList.Count; i++)
        {
            itemUI = null;
            monUI = null;
            
            JSONObject aReward = rewardList[i];

            string paramID = string.Empty;
            string paramItemID = string.Empty;

            // "Id" is preferred over "id". If neither is present, paramID stays empty.
            if (aReward.HasField("Id"))
            {
                paramID = aReward["Id"].str;
            }
            else if (aReward.HasField("id"))
            {
                paramID = aReward["id"].str;
            }

            if (aReward.HasField("item_id"))
            {
                paramItemID = aReward["item_id"].str;
            }

            string paramType = aReward["type"].str;
            int paramCount = (int)aReward["count"].n;
            // -1 marks an entry without "key". It is compared only against disband keys in the
            // monster branch.
            int paramKey = -1;

            if (aReward.HasField("key"))
            {
                paramKey = (int)aReward["key"].n;
            }

            // A match with an equipment UID takes priority over the type field, so that reward
            // shows the concrete item from the response rather than a generic icon built by type.
            if (dicEquipCheck.ContainsKey(paramItemID))
            {
                InvenItem itemE = dicEquipCheck[paramItemID];
                itemUI = MakeIcon(itemE);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "armor")
            {
                itemUI = MakeIcon("Armor", paramCount, paramID);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "weapon")
            {
                itemUI = MakeIcon("Weapon", paramCount, paramID);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "accessory")
            {
                itemUI = MakeIcon("Accessory", paramCount, paramID);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "crystal")
            {
                itemUI = MakeIcon("crystal", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "gold")
            {
                itemUI = MakeIcon("gold", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "friend_point")
            {
                // friend_point rewards use the "Friend" icon type.
                itemUI = MakeIcon("Friend", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "potion")
            {
                itemUI = MakeIcon("potion", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "stamina")
            {
                itemUI = MakeIcon("stamina", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "guild_coin")
            {
                itemUI = MakeIcon("guild_coin", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "guild_point")
            {
                itemUI = MakeIcon("guild_point", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "roulette_coin")
            {
                itemUI = MakeIcon("roulette_coin", paramCount);
                iconList.Add(itemUI);
            }
            else if (paramType.ToLower() == "monster")
            {
                MonsterIdForEfft monsterInfo = new MonsterIdForEfft();
                monsterInfo.id = paramID;
                if (monster_disband != null)
                {
                    // j is declared outside the loop so the check after it can tell whether break
                    // was hit. Example: reward key 3 with a disband entry of key 3, count 5 and a
                    // core id produces a 5-count material icon, and monUI stays null.
                    int j = 0;
                    for (j = 0; j < monster_disband.Count; j++)
                    {
                        if ((int)monster_disband[j]["key"].n == paramKey)
                        {
                            int paramCoreCount = (int)monster_disband[j]["count"].n;
                            string paramCoreID = monster_disband[j]["core_id"].str;
                            itemUI = MakeMaterialIcon(paramCoreCount, paramCoreID);
                            monsterInfo.replaceicon.Add(itemUI);

                            break;
                        }
                    }
                    if (j == monster_disband.Count)//키 매칭 없으면 얻은거다.
                    {

                        MonsterAllyInfo info = MonsterAllyData.GetData(paramID);
                        monUI = MakeIcon(info);
                        // Reached only when no disband key matched, so each monster entry gets
                        // either a monster icon or a replacement material icon, never both.
                        monsterInfo.monUI = monUI;
                    }
                }
                else
                {
                    MonsterAllyInfo info = MonsterAllyData.GetData(paramID);
                    monUI = MakeIcon(info);
                    monsterInfo.monUI = monUI;
                }

				iconList.Add (monsterInfo);
            }
            else
            {
                // Any unlisted type falls back to a material icon keyed by paramID. The count is
                // shown unchanged because showList defaults to true.
                itemUI = MakeMaterialIcon(paramCount, paramID); 
                iconList.Add(itemUI);
            }
        }

        return iconList;
    }
  

	private IEnumerator ShowEffect(List<object> iconList, JSONObject monster_disband = null)
	{
        // The shown wait indicator stays up until the last icon has been revealed.
        WaitPrgs.show(false, false);
        GameObject efftPrefab = (GameObject)Resources.Load ("Prefabs/_Effects/EF_Icon", typeof(GameObject));
		// The effect prefab is loaded once and its render queue set before cloning, so every clone
		// made below starts from that render queue.
		UI_Utill.setRenderQ(efftPrefab, 4000);
        // Timing example: three item icons and one monster with no replacements take 4 × 0.3 = 1.2
        // seconds, because each reveal waits once.
        foreach (object obj in iconList) {
			InvenItemInfo itemUI = null;
			InvenCharacter monUI = null;

            if (obj is InvenItemInfo)
            {
                itemUI = obj as InvenItemInfo;
                itemUI.gameObject.SetActive(true);
            }
			else if (obj is MonsterIdForEfft)
			{
				MonsterIdForEfft monInfo = obj as MonsterIdForEfft;
				string id = monInfo.id;
				// A null monUI means the monster was replaced by disband materials, so only the
				// replacement icons are revealed.
				if(monInfo.monUI != null) {
					monInfo.monUI.gameObject.SetActive(true);	
					NGUITools.AddChild (monInfo.monUI.gameObject, efftPrefab);
					
					this._scrollGrid.Reposition ();
					yield return new WaitForSeconds (0.30f);
				}

				if(monInfo.replaceicon != null)
				{
					// Each replacement icon gets its own effect and its own 0.3-second pause, in
					// the order the disband entries were matched.
					foreach(InvenItemInfo icon in monInfo.replaceicon) {
						icon.gameObject.SetActive (true);
						NGUITools.AddChild (icon.gameObject, efftPrefab);

						this._scrollGrid.Reposition ();
						yield return new WaitForSeconds (0.30f);
					}
				}
			}

			// Called after activation so the newly shown item icon takes its grid slot before the
			// effect is attached to it. For monster entries itemUI is null, so no extra wait
			// follows.
			this._scrollGrid.Reposition ();
			if(itemUI != null){
				GameObject go = NGUITools.AddChild (itemUI.gameObject, efftPrefab);
				yield return new WaitForSeconds (0.30f);
			}	
		}
		
        WaitPrgs.hide();
		
		yield return null;
	}
	
	public void SetQuestRewardItem(QuestInfo info){
		// The quest name is put into the localized text through the {0} slot.
		string msg = LocalizeManager.Translate("[퀘] {0}을(를) 완료했습니다.", info.Name);
		_descLabel.text = msg;

		List<object> iconList = new List<object> ();
		for (int i = 0; i < info.Reward.Count; i++) {
			// Only these four reward types get counted icons, and their type string is passed to
			// MakeIcon unchanged. Material types get material icons, and any other type is
			// skipped.
			if( info.Reward[i].RewardType == "Exp" ||
			   info.Reward[i].RewardType == "VIPExp" ||
			   info.Reward[i].RewardType == "Gold" ||
			   info.Reward[i].RewardType == "Crystal" ) {
				iconList.Add(MakeIcon(info.Reward[i].RewardType, info.Reward[i].Count));
			} else if(MaterialItem.isMaterialType(info.Reward[i].RewardType)){
				// showList defaults to true, so the quest count is shown without subtracting the
				// inventory.
				iconList.Add(MakeMaterialIcon(info.Reward[i].Count, info.Reward[i].Id));
			}
		}
		
		StartCoroutine(ShowEffect(iconList));
	}

	/// <summary>
	/// Returns the received value minus the player's stored value for that type. Example: gold 5000
	/// received with PlayerHeros.Gold at 4200 returns 800. Keys must match exactly in lower case,
	/// so "vipexp" and "friend_point" work but icon type names such as "Friend" do not. An unknown
	/// type returns recv unchanged.
	/// </summary>
	public int GetGap(string type, int recv){

		if (type == "crystal") {
			return recv - PlayerHeros.Crystal;
		} else if(type == "gold") {
			return recv - PlayerHeros.Gold;
		} else if (type == "exp") {
			return recv - PlayerHeros.EXP;
		} else if (type == "vipexp") {
			return recv - VIP_Manager.exp_crystal;
		} else if (type == "friend_point") {
			return recv - PlayerHeros.FriendshipPoint;
		} else if (type == "potion") {
			return recv - PlayerHeros.CurPotion;
		} else if (type == "stamina") {
			return recv - PlayerHeros.CurStamina;
		} else if (type == "guild_coin") {
			return recv - PlayerHeros.GuildCoin;
		} else if (type == "guild_point") {
			return recv - PlayerHeros.GuildPoint;
		} else if (type == "roulette_coin") {
			return recv - PlayerHeros.RouletteCoin;
		}

		return recv;
	}

	public void SetMaterialData(JSONObject itemData, JSONObject countData, string desc)
	{
		_descLabel.text = desc;

		List<object> iconList = new List<object> ();	

		// Sums the counts per item_id, so duplicate entries merge. For example, entries of 3 and 4
		// for the same id give 7.
		Dictionary<string, int> cntDic = new Dictionary<string, int>();
		foreach (JSONObject cntObj in countData.list) {
		
			if (cntDic.ContainsKey(cntObj["item_id"].str)) {
			
				cntDic[ cntObj["item_id"].str] += (int)( cntObj["count"].n );
			
			} else {
			
				cntDic.Add( cntObj["item_id"].str, (int)( cntObj["count"].n ) );
			
			}
		
		}
		
		foreach (JSONObject itemObj in itemData.list) {
			
			// Every id in itemData must appear in countData, or the dictionary indexer throws
			// KeyNotFoundException.
			int recvCnt = cntDic[ itemObj["id"].str ];
			
			MaterialItem item = PlayerHeros.JsonToMaterialItem(itemObj);
			// The count parsed from the item JSON is replaced by the summed count.
			item.Count = recvCnt;
			
			iconList.Add(MakeIcon (item));
			
		}

		StartCoroutine(ShowEffect(iconList));
	}
	
	/// <summary>
	/// Icon order is currencies, VIP exp, exp, materials, monsters, weapons, armor and accessories.
	/// Unlike MakeIcons, currency icons are added even when the gap is zero or negative.
	/// </summary>
	public void SetReward (JSONObject data, string strMsg, string popType = "")
	{
		List<object> iconList = new List<object> ();
		
		InvenItemInfo itemUI = null;
		InvenCharacter monUI = null;
		int count = 0;
		
		if (data.HasField ("crystal")) 
		{
			itemUI = MakeIcon ("crystal", GetGap("crystal", (int)data["crystal"].n) );
			iconList.Add(itemUI);
		}
		
		if (data.HasField ("gold")) 
		{
			itemUI = MakeIcon ("gold", GetGap("gold", (int)data["gold"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField ("friend_point")) 
		{
			itemUI = MakeIcon("Friend", GetGap("friend_point", (int)data["friend_point"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField ("potion")) {
			itemUI = MakeIcon("potion", GetGap("potion", (int)data["potion"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField ("stamina")) {
			itemUI = MakeIcon("stamina", GetGap("stamina", (int)data["stamina"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField ("guild_coin")) {
			itemUI = MakeIcon("guild_coin", GetGap("guild_coin", (int)data["guild_coin"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField("guild_point")) {
			itemUI = MakeIcon("guild_point", GetGap("guild_point", (int)data["guild_point"].n));
			iconList.Add(itemUI);
		}

		if (data.HasField ("roulette_coin")) {
			itemUI = MakeIcon("roulette_coin", GetGap("roulette_coin", (int)data["roulette_coin"].n));
			iconList.Add(itemUI);
		}


		if (data.HasField("vip_info")){
			// The VIP value is nested under vip_info and is compared with VIP_Manager.exp_crystal
			// through the "vipexp" key of GetGap.
			int cnt = (int)data["vip_info"]["exp_crystal"].n;
			itemUI = MakeIcon("vip_exp" ,GetGap("vipexp", cnt));
			iconList.Add(itemUI);
		}
		
		// popType "collect" suppresses the exp icon, even when the data contains exp.
		if (popType == "collect") { } 
		else if (data.HasField ("exp")) 
		{
			count = (int)data["exp"].n;
			itemUI = MakeIcon ("exp", GetGap("exp", count));
			iconList.Add (itemUI);
		}
		
		JSONObject target;
		
		//Item Draw
		
		target = null;
		if (data.HasField ("material")) {
			target = data ["material"] ;
		} else if (data.HasField("drop_item")){
			JSONObject dropItem = data["drop_item"];
			if(dropItem.HasField ("material")){
				target = dropItem ["material"];
			}
		}
		if (target != null) 
		{	
			if ( target.IsArray ){
				for (int i = 0; i < target.Count; i++) 
				{
					JSONObject t = target[i];
					MaterialItem item = PlayerHeros.JsonToMaterialItem(t);
					// The owned count of the same item is subtracted. For example, 15 in the data
					// with 9 owned shows 6, and an item not in the inventory shows its full count.
					MaterialItem inven_item = PlayerInventory.GetItem(item) as MaterialItem;
					if(inven_item != null){
						item.Count = item.Count - inven_item.Count;
					}
					itemUI = MakeIcon(item);
					iconList.Add (itemUI);
				}
			}else{
				MaterialItem item = PlayerHeros.JsonToMaterialItem(target);
				MaterialItem inven_item = PlayerInventory.GetItem(item) as MaterialItem;
				if(inven_item != null){
					item.Count = item.Count - inven_item.Count;
				}
				itemUI = MakeIcon(item);
				iconList.Add (itemUI);
			}
		}

		target = null;
		if (data.HasField ("monster")) {
			target = data ["monster"] ;
		} else if (data.HasField("drop_item")){
			JSONObject dropItem = data["drop_item"];
			if(dropItem.HasField ("monster")){
				target = dropItem ["monster"];
			}
		}
		if (target != null) 
		{		
			if ( target.IsArray){
				for (int i = 0; i < target.Count; i++) 
				{
					JSONObject t = target[i];
					// Builds an owned-monster object from the JSON, unlike MakeIcons, which uses
					// static data by id. The wrapper's id comes from that object.
					AllyMonster mons = PlayerHeros.JsonToAllyMonster(t);
					
					monUI = MakeIcon(mons);
					
					MonsterIdForEfft monsterInfo = new MonsterIdForEfft();
					monsterInfo.id = mons.Id;
					monsterInfo.monUI = monUI;
					
					iconList.Add (monsterInfo);
				}
			}else{
				AllyMonster mons = PlayerHeros.JsonToAllyMonster(target);
				
				monUI = MakeIcon(mons);
				
				MonsterIdForEfft monsterInfo = new MonsterIdForEfft();
				monsterInfo.id = mons.Id;
				monsterInfo.monUI = monUI;
				
				iconList.Add (monsterInfo);
			}
		}
		
		target = null;
		if (data.HasField ("weapon")) {
			target = data ["weapon"] ;
		} else if (data.HasField("drop_item")){
			JSONObject dropItem = data["drop_item"];
			if(dropItem.HasField ("weapon")){
				target = dropItem ["weapon"];
			}
		}
		if (target != null) 
		{		
			if ( target.IsArray){
				for (int i = 0; i < target.Count; i++) 
				{
					count = 1;
					JSONObject t = target[i];
					// Equipment is built from the JSON as full items, so each icon shows that
					// concrete item and not a generic icon by type.
					WeaponItem weapon = PlayerHeros.JsonToWeaponItem(t);
					
					itemUI = MakeIcon(weapon);
					iconList.Add (itemUI);
				}
			}else{
				count = 1;
				WeaponItem weapon = PlayerHeros.JsonToWeaponItem(target);
				
				itemUI = MakeIcon(weapon);
				iconList.Add (itemUI);
			}

		}
		
		target = null;
		if (data.HasField ("armor")) {
			target = data ["armor"] ;
		} else if (data.HasField("drop_item")){
			JSONObject dropItem = data["drop_item"];
			if(dropItem.HasField ("armor")){
				target = dropItem ["armor"];
			}
		}
		if (target != null) 
		{				
			if ( target.IsArray ){
				for (int i = 0; i < target.Count; i++) 
				{
					count = 1;
					JSONObject t = target[i];
					ArmorItem armor = PlayerHeros.JsonToArmorItem(t);
					
					itemUI = MakeIcon(armor);
					iconList.Add (itemUI);
				}
			}else{
				count = 1;
				ArmorItem armor = PlayerHeros.JsonToArmorItem(target);
				
				itemUI = MakeIcon(armor);
				iconList.Add (itemUI);
			}
			
		}
		
		target = null;
		if (data.HasField ("accessory")) {
			target = data ["accessory"] ;
		} else if (data.HasField("drop_item")){
			JSONObject dropItem = data["drop_item"];
			if(dropItem.HasField ("accessory")){
				target = dropItem ["accessory"];
			}
		}
		if (target != null) 
		{				
			if ( target.IsArray ){
				for (int i = 0; i < target.Count; i++) 
				{
					count = 1;
					JSONObject t = target[i];
					AccessoryItem accessory = PlayerHeros.JsonToAccessoryItem(t);
					
					itemUI = MakeIcon(accessory);
					iconList.Add (itemUI);
				}
			}else{
				count = 1;
				AccessoryItem accessory = PlayerHeros.JsonToAccessoryItem(target);
				
				itemUI = MakeIcon(accessory);
				iconList.Add (itemUI);
			}
			
		}
		
		// The label is set after all icons are built. The reveal coroutine starts only after that.
		_descLabel.text = strMsg;	
		
		StartCoroutine(ShowEffect(iconList));	
		
	}
	
	public void OnClickConfirm()
	{
		TELSAVAN.Log ("OnClickConfirm");
		// Each static callback is cleared right after it runs. If a callback sets OnClickCallback
		// again while running, the next line clears that new value.
		if (OnClickCallback != null) {
			OnClickCallback();
			OnClickCallback = null;
		}
		if(onQuestRewardCallback != null) {
			onQuestRewardCallback();
			onQuestRewardCallback = null;
		}
		// Destroying the popup triggers OnDestroy, which turns the joystick back on and sends the
		// close event.
		NGUITools.Destroy (gameObject);
	}
	
	#endregion
	
	#region MakeIcons
	
	public InvenCharacter MakeIcon(AllyMonster info)
	{
		// Each MakeIcon overload loads its prefab, parents the clone under the grid and scales it
		// to 0.7 in x and y with z kept at 1. It leaves the clone inactive so that ShowEffect
		// controls when it appears.
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		prefab = NGUITools.AddChild (_scrollGrid.gameObject, prefab);
		InvenCharacter chInfo = prefab.GetComponent<InvenCharacter>();
		chInfo.SetAllyData (info, gameObject, "icon");
		
		Vector3 localScale = chInfo.transform.localScale;
		localScale.x = 0.7f; localScale.y = 0.7f; localScale.z = 1.0f;
		chInfo.transform.localScale = localScale;
		
		chInfo.gameObject.SetActive (false);

		return chInfo;
	}

	/// <summary>
	/// Same as the AllyMonster overload, but filled from static monster data. MakeIcons and the
	/// show-list path use this one for rewards given by id.
	/// </summary>
	public InvenCharacter MakeIcon(MonsterAllyInfo mon)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenCharacter", typeof(GameObject));
		prefab = NGUITools.AddChild (_scrollGrid.gameObject, prefab);
		InvenCharacter chInfo = prefab.GetComponent<InvenCharacter>();
		chInfo.SetMonsterAllyInfo(mon, gameObject, "icon");
		
		Vector3 localScale = chInfo.transform.localScale;
		localScale.x = 0.7f; localScale.y = 0.7f; localScale.z = 1.0f;
		chInfo.transform.localScale = localScale;
		
		chInfo.gameObject.SetActive (false);
		
		return chInfo;
	}

	public InvenItemInfo MakeIcon(InvenItem info)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild (_scrollGrid.gameObject, prefab);
		InvenItemInfo itemInfo = prefab.GetComponent<InvenItemInfo>();
		// The popup's own GameObject is passed to SetData together with the "icon" mode, as in
		// every overload.
		itemInfo.SetData (info, gameObject, "icon");
		
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.x = 0.7f; localScale.y = 0.7f; localScale.z = 1.0f;
		itemInfo.transform.localScale = localScale;
		
		itemInfo.gameObject.SetActive (false);
		
		return itemInfo;
	}
	
	public InvenItemInfo MakeIcon(string type, int count, string itemid="")
	{
		// Only the "Material" type subtracts the owned count, read by id. Other types keep the
		// given count.
		if (type == "Material")
		{
			MaterialItem mInfo = PlayerInventory.GetItemByID(itemid, false) as MaterialItem;
			if (mInfo != null){
				count = count - mInfo.Count;
			}
		}
		
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild (_scrollGrid.gameObject, prefab);
		InvenItemInfo itemInfo = prefab.GetComponent<InvenItemInfo>();
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.x = 0.7f; localScale.y = 0.7f; localScale.z = 1.0f;
		itemInfo.transform.localScale = localScale;
		itemInfo.SetData (itemid, type, count, gameObject, "icon");
		
		itemInfo.gameObject.SetActive (false);
		
		return itemInfo;
	}
	
	public InvenItemInfo MakeMaterialIcon(int count, string itemid, bool showList = true)
	{
		// With showList true the count is shown as given. With false, the owned count is
		// subtracted: 12 with 10 owned shows 2, and an item not owned shows 12.
		if (!showList)
		{
			MaterialItem mInfo = PlayerInventory.GetItemByID(itemid, false) as MaterialItem;
			if (mInfo != null){
				count = count - mInfo.Count;
			}
		}
		
		GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		prefab = NGUITools.AddChild (_scrollGrid.gameObject, prefab);
		InvenItemInfo itemInfo = prefab.GetComponent<InvenItemInfo>();
		Vector3 localScale = itemInfo.transform.localScale;
		localScale.x = 0.7f; localScale.y = 0.7f; localScale.z = 1.0f;
		itemInfo.transform.localScale = localScale;
		itemInfo.SetData (itemid, "Material", count, gameObject, "icon");
		itemInfo.gameObject.SetActive (false);
		
		return itemInfo;
	}
	
	#endregion
}
