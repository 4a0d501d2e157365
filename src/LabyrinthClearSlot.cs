/*
 * Fills one row of a labyrinth stage-clear reward list from a StageClearEventInfo. setData clears
 * the row's red dot and shows the reward button and the complete marker, or else the progress
 * marker, depending on PlayerHeros.IsLabyrinthClear. It then walks the rewards to fill the amount
 * label, the reward sprite or the item icon with its plus sign. setDimmed reuses setData but keeps
 * the reward button hidden. Clicking the button hands this slot to the LabyrinthClear component
 * found from the UI root.
 */
using UnityEngine;
using System;
using System.Linq;

public class LabyrinthClearSlot : MonoBehaviour 
{
	public UILabel _desc;
	public UILabel _rewardAmount;

	public UISprite _sprReward;
	public InvenItemInfo _itemIcon;
	public UISprite _sprPlus;

	public UISprite _sprProgress;
	public UISprite _sprComplete;
	public UIButton _btnReward;

	[HideInInspector]
	public StageClearEventInfo _stageClearInfo;

	public void setData(StageClearEventInfo info)
	{
		// The red dot is cleared on every refresh; nothing in this class adds it back.
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(this.gameObject);
		this._stageClearInfo = info;

		if (PlayerHeros.IsLabyrinthClear(info.Stage))
		{
			this._btnReward.gameObject.SetActive(true);
			this._btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("보상");

			this._sprProgress.gameObject.SetActive(false);
			this._sprComplete.gameObject.SetActive(true);
		}
		else
		{
			this._btnReward.gameObject.SetActive(false);

			this._sprProgress.gameObject.SetActive(true);
			this._sprComplete.gameObject.SetActive(false);
		}
		
		// Icon and plus sign start hidden, and only material or potion rewards turn them on.
		// Rewards are read in order, so a later gold, exp, vip_exp or crystal entry overwrites the
		// amount text of an earlier one.
		this._sprPlus.gameObject.SetActive(false);
		this._itemIcon.gameObject.SetActive(false);
		for (int i = 0; i < this._stageClearInfo.Reward.Count; i++)
		{
			StageClearReward reward = this._stageClearInfo.Reward[i];

			// Type names are compared after ToLower, so "Gold" and "GOLD" both match.
			if (reward.RewardType.ToLower() == "gold")
			{
				this._rewardAmount.text = "" + reward.Count;
			}
			else if (MaterialItem.isMaterialType(reward.RewardType))
			{
				this._sprPlus.gameObject.SetActive(true);
				this._itemIcon.gameObject.SetActive(true);

				MaterialInfo matInfo = MaterialData.GetData(reward.Id);
				// A material id with no MaterialData entry leaves the icon shown but not filled.
				if (matInfo != null)
				{
					this._itemIcon.SetData(matInfo, reward.Count);
				}
			}
			else if (reward.RewardType.ToLower() == "potion")
			{
				this._sprPlus.gameObject.SetActive(true);
				this._itemIcon.gameObject.SetActive(true);

				this._itemIcon.SetData("", "Potion", reward.Count);
			}
			else if (reward.RewardType.ToLower() == "exp")
			{
				UI_Utill.setTexture(this._sprReward, "invenAtlas", "icon_expup");

				this._rewardAmount.text = "" + reward.Count;
			}
			else if (reward.RewardType.ToLower() == "vip_exp")
			{
				this._rewardAmount.text = "" + reward.Count;
			}
			else if (reward.RewardType.ToLower() == "crystal")
			{
				UI_Utill.setTexture(this._sprReward, "LobbyAtlas", "icon_cristal");
				this._rewardAmount.text = "" + reward.Count;
			}
			else
			{
				this._rewardAmount.text = reward.Id + reward.Count;
			}
		}

		this._desc.text = this._stageClearInfo.Desc;
	}

	/// <summary>
	/// setData runs after the hiding and sets the markers again from the stage's clear state; the
	/// reward button is hidden once more afterwards.
	/// </summary>
	public void setDimmed(StageClearEventInfo evtData)
	{
		this._btnReward.gameObject.SetActive(false);

		this._sprProgress.gameObject.SetActive(false);
		this._sprComplete.gameObject.SetActive(false);

		this.setData(evtData);
		this._btnReward.gameObject.SetActive(false);
	}

	public void onClickReward()
	{
		LabyrinthClear popLabyrinth = UI_Utill.GetComponentFromRoot<LabyrinthClear>();
		popLabyrinth.OnClickReward(this);
	}
}
