/*
 * One row of the level-up reward list: it shows an event entry's description and reward and
 * toggles its claim button by the player's level. Its click is forwarded to the LevelUp component
 * found from the UI root.
 */
using UnityEngine;

public class LevelUpSlot : MonoBehaviour
{
	public UILabel _desc;
	public UILabel _rewardAmount;
	public UISprite _sprReward;
	public InvenItemInfo _itemIcon;
	public UISprite _sprProgress;
	public UISprite _sprComplete;
	public UISprite _sprDimmed;
	public UIButton _btnReward;

	[HideInInspector]
	public LevelUpEventInfo _info;

	public void setData(LevelUpEventInfo evtData)
	{
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(gameObject);

		_info = evtData;
		_desc.text = evtData.Desc;

		// Every reward writes into the same label and icon, so with several rewards the last one
		// that writes wins.
		for (int i = 0; i < evtData.Reward.Count; i++)
		{
			LevelUpReward reward = evtData.Reward[i];
			// Type names are compared in lower case, but the material check receives RewardType as
			// it was given.
			string str = reward.RewardType.ToLower();
			if (str == "gold")
			{
				_rewardAmount.text = "" + reward.Count;
			}
			else if (MaterialItem.isMaterialType(reward.RewardType))
			{
				// The item icon is set only when a material entry exists for the id; otherwise the
				// row keeps its previous icon and label.
				MaterialInfo materialData = MaterialData.GetData(reward.Id);
				if (materialData != null)
				{
					_itemIcon.SetData(materialData, reward.Count, gameObject, "icon");
				}
			}
			else if (str == "exp")
			{
				UI_Utill.setTexture(_sprReward, "invenAtlas", "icon_expup", true);
				_rewardAmount.text = "" + reward.Count;
			}
			else if (str == "vip_exp")
			{
				_rewardAmount.text = "" + reward.Count;
			}
			else if (str == "crystal")
			{
				UI_Utill.setTexture(_sprReward, "LobbyAtlas", "icon_cristal", true);
				_rewardAmount.text = "" + reward.Count;
			}
			else
			{
				_rewardAmount.text = reward.Id + reward.Count;
			}
		}

		// The button appears once the player's level reaches the entry's Level, e.g. level 20
		// against Level 20.
		if (PlayerHeros.Player.Status.LV >= evtData.Level)
		{
			_btnReward.gameObject.SetActive(true);
		}else
		{
			_btnReward.gameObject.SetActive(false);
		}
	}

	public void setDimmed(LevelUpEventInfo evtData)
	{
		_sprDimmed.gameObject.SetActive(true);
		_btnReward.gameObject.SetActive(false);
		_sprProgress.gameObject.SetActive(false);
		_sprComplete.gameObject.SetActive(false);

		// setData sets the button again from the player's level, so the button is hidden once more
		// afterwards.
		setData(evtData);
		_btnReward.gameObject.SetActive(false);
	}
	
	public void onClickReward()
	{
		LevelUp levelUp = UI_Utill.GetComponentFromRoot<LevelUp>(false);

		levelUp.OnClickReward(this);
	}
}
