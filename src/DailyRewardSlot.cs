/*
 * Shows one timed reward row that switches between a claim button and a waiting sprite as its time
 * window opens and closes. setData fills in the description, time range, amount and icon. setTimer
 * tracks the window through SecTimer events, and OnDestroy removes those listeners by tag.
 */
using UnityEngine;
using System;
using System.Linq;

public class DailyRewardSlot : MonoBehaviour 
{
	public UILabel _desc;
	public UILabel _rewardAmount;
	public UILabel _rewardTime;

	public UISprite _sprReward;
	public InvenItemInfo _itemIcon;

	public UISprite _sprWait;
	public UIButton _btnReward;

	[HideInInspector]
	public TimeRewardInfo _dailyRewardInfo;

	void OnDestroy()
	{
		EventManager.removeEventListenerByTag("SecTimer", this);
	}

	public void setData(TimeRewardInfo info, bool reward)
	{
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(this.gameObject);

		this._dailyRewardInfo = info;

		if (reward)
		{
			this._btnReward.gameObject.SetActive(true);
			this._sprWait.gameObject.SetActive(false);
		}
		else
		{
			this._btnReward.gameObject.SetActive(false);
			this._sprWait.gameObject.SetActive(true);
		}

		this._rewardTime.text = LocalizeManager.Translate("수령시간 : {0}시 ~ {1}시", info.StartTime, info.EndTime);

		this._rewardAmount.text = "" + info.Reward.Count;

		// For Reward_1, the amount and icon count come from the VIP level's DungeonTicket rather
		// than the configured reward count.
		if (info.Id == "Reward_1")
		{
			VipInfo vipInfo = VipInfoData.GetData(VIP_Manager.vip_lv);

			this._itemIcon.SetData(info.Reward.Id, info.Reward.RewardType, vipInfo.DungeonTicket);
			this._rewardAmount.text = "" + vipInfo.DungeonTicket;
		}
		else if (info.Reward.RewardType.ToLower() == "Costume")
		{
			TELSAVAN.LogError("Costume!!!!!!!!!!!");
		}
		else
		{
			this._itemIcon.SetData(info.Reward.Id, info.Reward.RewardType, info.Reward.Count);
		}

		this._desc.text = this._dailyRewardInfo.Desc;

		// Copies the atlas and sprite that _itemIcon was given above, so it must run after the
		// branch that sets the icon.
		UI_Utill.setTexture(this._sprReward, this._itemIcon._itemIcon.atlas.name, this._itemIcon._itemIcon.spriteName);
	}
	
	public void setTimer(int start, int end)
	{
		this._btnReward.gameObject.SetActive(false);
		this._sprWait.gameObject.SetActive(false);
		
		// Both bounds drop by the seconds carried in each event, and the button shows only while
		// start <= 0 < end. For example, start 5 and end 60 with 5-second events enable it on the
		// first event and disable it after twelve.
		EventManager.addEventListener("SecTimer", (e) =>
		{
			int sec = (int)e._data;
			start -= sec;
			end -= sec;
			
			if (start <= 0 && end > 0)
			{
				this._btnReward.gameObject.SetActive(true);
				this._sprWait.gameObject.SetActive(false);
			}
			else
			{
				this._btnReward.gameObject.SetActive(false);
				this._sprWait.gameObject.SetActive(true);
			}
		},this);
	}

	public void onClickReward()
	{
		DailyReward popDailyReward = UI_Utill.GetComponentFromRoot<DailyReward>();
		popDailyReward.OnClickReward(this);
	}
}
