/*
 * Shows a level-up popup and lists what the player received. Create builds the panel from a
 * prefab, fills the level and benefit labels, and leaves it inactive; the caller may add reward
 * items with SetRewardAndReceive, then calls Show. Show plays a sound, may check Google
 * achievements and lays out the reward grid. The panel closes on a tap once OnAnimationEnd has
 * been called, or after the delay passed to Show. Closing runs the registered destroy callback
 * once, fades out and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class LevelupPanel : MonoBehaviour 
{
	/// <summary>
	/// SetBenfit has no case for NONE, so NONE leaves the benefit label as an empty string.
	/// </summary>
	public enum LevelupBenefit
	{
		NONE = 0,
		STAMINA = 1,
		COST,
		FRIEND,
	}

	public UILabel levelupText;
	public UILabel levelupBenefitText;
	public UILabel subTitle;
	public UIGrid rewardGrid;

	/// <summary>
	/// Set only by OnAnimationEnd; until then Update ignores taps, so the popup cannot be closed
	/// before its animation has finished.
	/// </summary>
	bool isAnimationEnd = false;
	/// <summary>
	/// Run with _transferData by DestroyThis, then cleared so it fires at most once.
	/// </summary>
	System.Action<object> _onDestroyCallback = null;
	object _transferData = null;
	/// <summary>
	/// "collect" selects the collector sound and achievement ids in Show; any other value,
	/// including null, selects the character ones.
	/// </summary>
	public string _type = null;
	/// <summary>
	/// Set in Show before achievements are loaded, because OnLoadAcheiveMents reads it to pick
	/// between the two id sets.
	/// </summary>
	bool bCollectLv = false;

	/// <summary>
	/// LevelupPanel 생성! type : 일반 = null or  collect 
	/// </summary>
	/// <param name="level"></param>
	/// <param name="benefit"></param>
	/// <param name="benefitValue"></param>
	/// <param name="type"></param>
	/// <returns></returns>
	public static LevelupPanel Create(int level, LevelupBenefit benefit, int benefitValue, string type)
	{
		// The panel stays inactive until Show, so Start, which disables the joystick, first runs
		// when it is shown.
		GameObject go = NGUIScene.AddChild("Prefabs/UI/etc/PanelLevelUP", true);
		LevelupPanel panel = go.GetComponent<LevelupPanel>();
		panel.SetLevel(level);
		panel.SetBenfit(benefit, benefitValue);
		panel.gameObject.SetActive(false);
		panel._type = type;

		return panel;
	}

	void OnLoadAcheiveMents(UnityEngine.SocialPlatforms.IAchievement[] callback)
	{
		int playerLv = PlayerHeros.Player.Status.LV;
		string achievementId = string.Empty; 

		// Walks every tier of ten up to the current level, so level 30 checks the ids for 10, 20
		// and 30; a missed earlier tier is still reported.
		for (int i = 10; i <= playerLv; i += 10)
		{
			switch(i)
			{
			case 10:
			{
				if (bCollectLv)
				{
					achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL10_COLLECT";
				}
				else
				{
					achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL10";
				}
			}
				break;
			case 20:
				{
					if (bCollectLv)
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL20_COLLECT";
					}
					else
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL20";
					}
				}
				break;
			case 30:
				{
					if (bCollectLv)
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL30_COLLECT";
					}
					else
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL30";
					}
				}
				break;
			case 40:
				{
					if (bCollectLv)
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL40_COLLECT";
					}
					else
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL40";
					}
				}
				break;
			case 50:
				{
					if (bCollectLv)
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL50_COLLECT";
					}
					else
					{
						achievementId = "YOUR_ACHIEVEMENT_ID_LEVEL50";
					}
				}
				break;
			}

			// isUnlisted is true when the id is absent from the loaded list, and only then is progress
			// reported.
			bool isUnlisted = true;

			foreach(UnityEngine.SocialPlatforms.IAchievement achievement in callback)
			{
				if (achievement.id == achievementId)
				{
					isUnlisted = false;
					break;
				}
			}

			// Only ids missing from the loaded list are reported at 100 percent; a failure is only
			// logged.
			if (isUnlisted)
			{
				Social.ReportProgress(achievementId, 100.0, (bool success) =>
				                      {
					if (!success)
					{
						TELSAVAN.Log("ReportProgress Failed");
					}
				});
			}
		}


	}

	public void Show(float fDestroySec=0)
	{
		this.gameObject.SetActive(true);
		// Zero means no timed close, leaving only the tap in Update.
		if(fDestroySec != 0) DelayDestroy(fDestroySec);

		if ( _type == "collect")
		{
			bCollectLv = true;
			AudioLive.PlayClip("UI_LvUp_Collecter", true);
		}
		else{
			bCollectLv = false;
			AudioLive.PlayClip("UI_LvUp_Character", true);
		}
		
		// Achievements are only loaded for Google accounts at levels 10, 20, 30, 40 and 50; level
		// 35 or 60 skips the load.
		if(UserAccount.AccountType == PLATFORM_ACCOUNT_TYPE.Google)
		{
			int playerLv = PlayerHeros.Player.Status.LV;

			if (playerLv <= 50)
			{
				if (playerLv % 10 == 0)
				{
					Social.LoadAchievements(OnLoadAcheiveMents);
				}
			}
		}
		
		// Runs as a coroutine so the grid is laid out after items added before or right after Show
		// are in place.
		StartCoroutine(OnGridReposition());
	}

	// Use this for initialization
	void Start () 
	{
		// Paired with OnDestroy, which turns the joystick back on.
		PlayerControlManager.ActivateJoystick(false);
	}

	void OnDestroy ()
	{
		PlayerControlManager.ActivateJoystick(true);
	}

	// Update is called once per frame
	void Update () 
	{
		if(isAnimationEnd)
		{
			// Any left click or tap closes the panel once the animation has ended.
			if(Input.GetMouseButtonDown(0))
			{
				DestroyThis();
			}
		}
	}

	public void SetLevel(int iLevel)
	{
		string str = LocalizeManager.Translate("레벨이 [ff0000]{0}[-]가 되었습니다.", iLevel);
		setLevelUpText(str);
	}

	public void SetBenfit(LevelupBenefit benefit, int value)
	{
		string benefitstr = string.Empty;
		switch (benefit)
		{
		case LevelupPanel.LevelupBenefit.STAMINA :
			benefitstr = LocalizeManager.Translate("최대 스테미너가 [ff0000]{0}[-]으로 증가되었습니다.", value);
			break;
		case LevelupPanel.LevelupBenefit.COST :
			benefitstr = LocalizeManager.Translate("최대 COST가 [ff0000]{0}[-]으로 증가되었습니다.", value);
			break;
		case LevelupPanel.LevelupBenefit.FRIEND :
			benefitstr = LocalizeManager.Translate("최대 친구수가 [ff0000]{0}[-]으로 증가되었습니다.", value);
			break;
		}
		setRewardText(benefitstr);
	}

	

	public void OnAnimationEnd()
	{
		isAnimationEnd = true; 
	}

	public void setSubTitle(string str)
	{
		subTitle.text = str;
	}

	public void setLevelUpText(string str)
	{
		levelupText.text = str;
	}

	public void setRewardText(string str)
	{
		levelupBenefitText.text = str;
	}

	public void DelayDestroy(float fSec)
	{
		DelayedCall.delayCall(this.gameObject , fSec, DestroyThis);
	}

	public void DestroyThis()
	{
		// A tap and a DelayDestroy timer can both call this; clearing the callback keeps it from
		// running twice.
		if(_onDestroyCallback != null)
		{
			_onDestroyCallback(_transferData);
		}
		
		_onDestroyCallback = null;

		// The 0.2 second fade matches the 0.2 second delay on Destroy, so the object disappears as
		// the fade ends.
		TweenAlpha.Begin(this.gameObject, 0.2f, 0f);
		Destroy(this.gameObject, 0.2f);
	}

	public void setDestroyCallback(System.Action<object> onDestroyCallback, object transferData)
	{
		_onDestroyCallback = onDestroyCallback;
		_transferData = transferData;
	}

	/// <summary>
	/// data = json으로 온 보상정보. popType = 리워드타입
	/// </summary>
	/// <param name="data"></param>
	/// <param name="popType"></param>
	public void SetRewardAndReceive(JSONObject data, string popType = "")
	{
		// The fields hold the player's new totals, and GetGap turns each into the amount gained;
		// for example crystal 150 against a current 100 shows an item of 50.
		if(data.HasField("crystal"))
		{
			AddItem("crystal", GetGap("crystal", (int)data["crystal"].n));
		}
		
		if(data.HasField("gold"))
		{
			AddItem("gold", GetGap("gold", (int)data["gold"].n));
		}

		if(data.HasField("friend_point"))
		{
			AddItem("friend_point", GetGap("friend_point", (int)data["friend_point"].n));
		}
		
		if(data.HasField("potion"))
		{
			AddItem("potion", GetGap("potion", (int)data["potion"].n));
		}
		
		if(data.HasField("stamina"))
		{
			AddItem("stamina", GetGap("stamina", (int)data["stamina"].n));
		}
		
		if(data.HasField("vip_info"))
		{
			// The VIP gain comes from the nested vip_info.exp_crystal total, compared with
			// VIP_Manager.exp_crystal.
			int exp_gap = (int)data["vip_info"]["exp_crystal"].n;

			AddItem("vip_exp", GetGap("vip_exp", exp_gap));
		}
		
		// For collect rewards exp is not shown as an item; level and exp are written straight into
		// the collect totals instead.
		if(popType != "collect")
		{
			if(data.HasField("exp"))
			{
				AddItem("exp", GetGap("exp", (int)data["exp"].n));
			}
		}
		else
		{
			if(data.HasField("level"))
			{
				int getlv = (int)data["level"].n;
				PlayerHeros.CollectLevel = getlv;
			}
			if(data.HasField("exp"))
			{
				int getlv = (int)data["exp"].n;
				PlayerHeros.CollectEXP = getlv;
			}
		}

		if(data.HasField("material"))
		{
			JSONObject js = data["material"];
			if(js.IsArray)
			{
				for (int i = 0; i < js.Count; i++) 
				{
					JSONObject one = js[i];
					MaterialItem eq = PlayerHeros.JsonToMaterialItem(one);

					// The material count is reduced by the count already in the inventory, so a
					// received 12 with 10 held shows 2.
					MaterialItem invenItem = (MaterialItem)PlayerInventory.GetItem(eq);
					if (invenItem != null)
					{
						eq.Count -= invenItem.Count;	
					}
					AddItem(eq);
				}
			}
			else
			{
				MaterialItem eq = PlayerHeros.JsonToMaterialItem(js);
				MaterialItem invenItem = (MaterialItem)PlayerInventory.GetItem(eq);
				if (invenItem != null)
				{
					eq.Count -= invenItem.Count;	
				}
				AddItem(eq);
			}
		}

		// Equipment is shown as received, with no subtraction against the inventory.
		if(data.HasField("weapon"))
		{
			JSONObject js = data["weapon"];
			WeaponItem eq = PlayerHeros.JsonToWeaponItem(js);
			AddItem(eq);
		}

		if(data.HasField("armor"))
		{
			JSONObject js = data["armor"];
			ArmorItem eq = PlayerHeros.JsonToArmorItem(js);
			AddItem(eq);
		}
		
		if(data.HasField("accessory"))
		{
			JSONObject js = data["accessory"];
			AccessoryItem eq = PlayerHeros.JsonToAccessoryItem(js);
			AddItem(eq);
		}
		
		// Called after every gap has been computed, while PlayerHeros still holds the values from
		// before this reward.
		UI_Utill.RecvReward(data, popType);
	}

	IEnumerator OnGridReposition()
	{
		// Waits one fixed update so items added to the grid by then are included in Reposition.
		yield return new WaitForFixedUpdate();

		rewardGrid.Reposition();
	}

	/// <summary>
	/// Returns the received total minus the player's current value for the matching type; for
	/// example gold 500 with 320 held gives 180.
	/// </summary>
	public int GetGap(string type, int recv)
	{
		if(type == "crystal")
		{
			return recv - PlayerHeros.Crystal;
		}
		
		if(type == "gold")
		{
			return recv - PlayerHeros.Gold;
		}
		
		if(type == "exp")
		{
			return recv - PlayerHeros.EXP;
		}
		
		if(type == "vip_exp")
		{
			return recv - VIP_Manager.exp_crystal;
		}
		
		if(type == "friend_point")
		{
			return recv - PlayerHeros.FriendshipPoint;
		}
		
		if(type == "potion")
		{
			return recv - PlayerHeros.CurPotion;
		}

		if(type == "stamina")
		{
			return recv - PlayerHeros.CurStamina;
		}

		// Unknown types return the received number unchanged.
		return recv;
	}
	
	public void AddItem(InvenItem info)
	{
		GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		go = NGUITools.AddChild(rewardGrid.gameObject, go);
		InvenItemInfo itemInfo = go.GetComponent<InvenItemInfo>();
		itemInfo.SetData(info, this.gameObject, "icon");
		
		Vector3 newScale = go.transform.localScale;
		// Item icons are shrunk to 70 percent in x and y; z is kept at 1.
		newScale.x = 70f/100;
		newScale.y= 70f/100;
		newScale.z=1;	
		
		itemInfo.transform.localScale = newScale;
		
	}
	
	public void AddItem(string type, int count)
	{
		GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));
		go = NGUITools.AddChild(rewardGrid.gameObject, go);
		InvenItemInfo itemInfo = go.GetComponent<InvenItemInfo>();
		
		Vector3 newScale = go.transform.localScale;
		newScale.x = 70f/100;
		newScale.y= 70f/100;
		newScale.z=1;	
		
		itemInfo.transform.localScale = newScale;
		itemInfo.SetData("", type, count, this.gameObject, "icon");
	}
}
