/*
 * Fills one quest row with a title, a goal line showing current and required counts, and a reward
 * amount and icon. The data comes either from live progress (QuestInfoOngoing) or from a static
 * definition (QuestInfo). The live overload also switches between the in-progress and completed
 * sprites, and it shows the reward button only for complete quests. The static overload always
 * shows progress as 0. setDimmed first hides the state sprites and the button, then fills the row
 * from static data. The button's onClickReward passes this row back to the DailyQuest panel.
 */
using UnityEngine;

public class DailyQuestSlot : MonoBehaviour
{
	public UILabel _title;
	public UILabel _desc;
	public UILabel _rewardAmount;
	public UISprite _sprReward;
	public UISprite _typeSpr;
	
	public UISprite _clearSpr;

	public UISprite _sprProgress;
	public UISprite _sprComplete;
	public UISprite _sprDimmed;

	public UIButton _btnReward;

	[HideInInspector]
	public QuestInfoOngoing _info = null;

	public void setData(QuestInfoOngoing info)
	{
		// Clears any red-dot badge left on this row. The panel recomputes red dots after it has
		// rebuilt the list.
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot(this.gameObject);

		this._info = info;
		QuestInfo questData = info.data;

		this._title.text = questData.Name;

		if (this._info.isComplete() == true)
		{
			this._clearSpr.enabled = true;
			this._btnReward.gameObject.SetActive(true);
			// The button gets one of two localized labels, chosen by whether the quest names a
			// RewardNpc. Either way, a click still goes through onClickReward.
			if (questData.RewardNpc.Length > 0)
				this._btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("바로가기");
			else
				this._btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("보상");

			this._sprProgress.gameObject.SetActive(false);
			this._sprComplete.gameObject.SetActive(true);
		}
		else
		{
			this._clearSpr.enabled = false;
			this._btnReward.gameObject.SetActive(false);

			this._sprProgress.gameObject.SetActive(true);
			this._sprComplete.gameObject.SetActive(false);
		}

		UI_Utill.setTexture(this._typeSpr, "QuestUI", "icon_quest02");

		// The bound of 1 reads only the first goal, so info.quest must hold at least one entry.
		for (int i = 0; i < 1; i++)
		{
			QuestGoalOngoing quest = info.quest[i];

			if (MaterialItem.isMaterialType(quest.clear_type))
			{
				//재료 타입은 실제 재료 정보에서 갯수를 가져온다.
				MaterialInfo matInfo = MaterialData.GetData(quest.clear_id);

				// The current count comes from the inventory, and a missing item counts as 0. For
				// example, 3 required with none held reads "Name (0/3) ".
				MaterialItem materialItem = PlayerInventory.GetItemByID(quest.clear_id) as MaterialItem;

				if (materialItem == null)
				{
					this._desc.text = matInfo.Name + " (0/" + quest.clear_count + ") ";
				}
				else
				{
					this._desc.text = matInfo.Name + " (" + materialItem.Count + "/" + quest.clear_count + ") ";
				}

			}
			else if (quest.clear_type == "Monster")
			{
				// Monster goals use the tracked quest.count rather than the inventory. For
				// example, 4 of 10 kills displays "Name (4/10) ".
				MonsterEnemyInfo enemyInfo = MonsterEnemyData.GetData(quest.clear_id);

				//몬스터 타입은 몬스터 처치 실적에서 갯수를 가져온다.
				this._desc.text = enemyInfo.Name + " (" + quest.count + "/" + quest.clear_count + ") ";
			}
			else
			{
				// For other goal types the text is set only when clear_count is positive;
				// otherwise _desc keeps whatever it showed before.
				if (quest.clear_count > 0)
				{
					this._desc.text = quest.data.Desc + " (" + quest.count + "/" + quest.clear_count + ") ";
				}
			}
		}

		// Only the first reward is read, so info.reward must be non-empty.
		for (int i = 0; i < 1; i++)
		{
			QuestRewardOngoing reward = info.reward[i];

			// Gold and VIPExp change only the amount and leave _sprReward with whatever sprite it
			// already had. Material, Exp and Crystal rewards also set the icon.
			if (reward.reward_type == "Gold")
			{
				this._rewardAmount.text = "" + reward.count;
			}
			else if (MaterialItem.isMaterialType(reward.reward_type))
			{
				MaterialInfo matInfo = MaterialData.GetData(reward.id);
				
				if (matInfo != null)
				{
					UI_Utill.setTexture(this._sprReward, "iconMaterial", matInfo.Icon);
				}
				
				this._rewardAmount.text = "" + reward.count;
			}
			else if (reward.reward_type == "Exp")
			{
				UI_Utill.setTexture(this._sprReward, "invenAtlas", "icon_expup");

				this._rewardAmount.text = "" + reward.count;
			}
			else if (reward.reward_type == "VIPExp")
			{
				this._rewardAmount.text = "" + reward.count;
			}
			else if (reward.reward_type == "Crystal")
			{
				UI_Utill.setTexture(this._sprReward, "LobbyAtlas", "icon_cristal");
				this._rewardAmount.text = "" + reward.count;
			}
			else
			{
				this._rewardAmount.text = reward.id + reward.count;
			}
		}
	}

	/// <summary>
	/// Static overload with progress fixed at 0. Unlike the live overload, it does not clear the
	/// red dot or touch the button, the state sprites or _clearSpr.
	/// </summary>
	public void setData(QuestInfo questData)
	{
		this._title.text = questData.Name;

		UI_Utill.setTexture(this._typeSpr, "QuestUI", "icon_quest02");

		//for undone quests
		for (int i = 0; i < 1; i++)
		{
			QuestGoal questGoal = questData.Quest[i];

			if (MaterialItem.isMaterialType(questGoal.ClearType))
			{
				//재료 타입은 실제 재료 정보에서 갯수를 가져온다.
				MaterialInfo matInfo = MaterialData.GetData(questGoal.Id);

				MaterialItem materialItem = PlayerInventory.GetItemByID(questGoal.Id) as MaterialItem;

				if (materialItem == null)
				{
					this._desc.text = matInfo.Name + " (0/" + questGoal.Count + ") ";
				}
				else
				{
					this._desc.text = matInfo.Name + " (" + materialItem.Count + "/" + questGoal.Count + ") ";
				}

			}
			else if (questGoal.ClearType == "Monster")
			{
				MonsterEnemyInfo enemyInfo = MonsterEnemyData.GetData(questGoal.Id);

				this._desc.text = enemyInfo.Name + " (" + 0 + "/" + questGoal.Count + ") ";
			}
			else
			{
				if (questGoal.Count > 0)
				{
					this._desc.text = questGoal.Desc + " (" + 0 + "/" + questGoal.Count + ") ";
				}
			}
		}

		// Every reward entry writes the same _rewardAmount label, so the last entry in the list
		// decides what is shown.
		for (int i = 0; i < questData.Reward.Count; i++)
		{
			QuestReward reward = questData.Reward[i];

			if (reward.RewardType == "Gold")
			{
				this._rewardAmount.text = "" + reward.Count;
			}
			else if (MaterialItem.isMaterialType(reward.RewardType))
			{
				MaterialInfo matInfo = MaterialData.GetData(reward.Id);
				
				if (matInfo != null)
				{
					UI_Utill.setTexture(this._sprReward, "iconMaterial", matInfo.Icon);
				}
				
				this._rewardAmount.text = "" + reward.Count;
			}
			else if (reward.RewardType == "Exp")
			{
				UI_Utill.setTexture(this._sprReward, "invenAtlas", "icon_expup");

				this._rewardAmount.text = "" + reward.Count;
			}
			else if (reward.RewardType == "VIPExp")
			{
				this._rewardAmount.text = "" + reward.Count;
			}
			else if (reward.RewardType == "Crystal")
			{
				UI_Utill.setTexture(this._sprReward, "LobbyAtlas", "icon_cristal");
				this._rewardAmount.text = "" + reward.Count;
			}
			else
			{
				this._rewardAmount.text = reward.Id + reward.Count;
			}
		}
	}
	/// <summary>
	/// Hides the reward button and both state sprites before filling the text. _clearSpr is
	/// switched off here because the static setData overload never sets it.
	/// </summary>
	public void setDimmed(QuestInfo questData)
	{
		this._sprDimmed.gameObject.SetActive(true);
		this._btnReward.gameObject.SetActive(false);

		this._sprProgress.gameObject.SetActive(false);
		this._sprComplete.gameObject.SetActive(false);

		this.setData(questData);
		this._clearSpr.enabled = false;
	}

	public void onClickReward()
	{
		// The panel is looked up from the root on each click, and this row is passed to it so its
		// _info can supply the quest id.
		DailyQuest questPanel = UI_Utill.GetComponentFromRoot<DailyQuest>();
		questPanel.OnClickReward(this);
	}
}
