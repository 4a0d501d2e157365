/*
 * A row in the world-clear reward list shows one StageClearEventInfo: its description, a reward
 * icon and amount, and whether its stage is cleared. setData picks the cleared or in-progress look
 * from PlayerHeros.IsStageClear, then walks every reward entry to set the icons and amount.
 * setDimmed reuses setData but forces the reward button off. The reward button hands this slot to
 * the WorldClear component found from the UI root.
 */
using UnityEngine;

public class WorldClearSlot : MonoBehaviour
{
    public UILabel _desc = null;
    public UILabel _rewardAmount = null;

    public UISprite _sprReward = null;
    public InvenItemInfo _itemIcon = null;
    public UISprite _sprPlus = null;

    /// <summary>
    /// Holds the info from the last setData call and is filled only from code.
    /// </summary>
    [HideInInspector]
    public StageClearEventInfo _stageClearInfo;

    public UISprite _sprProgress;
    public UISprite _sprComplete;

    public UIButton _btnReward;

    public void setData(StageClearEventInfo info)
    {
        // Clears any red dot on this row before redrawing it.
        MonoSingleton<RedDotMgr>.instance.RemoveRedDot(this.gameObject);
        _stageClearInfo = info;
        // A cleared stage shows the reward button with its label and the complete mark; an
        // uncleared one shows only the progress mark.
        if (PlayerHeros.IsStageClear(info.Stage))
        {
            _btnReward.gameObject.SetActive(true);
            _btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("보상");
            _sprProgress.gameObject.SetActive(false);
            _sprComplete.gameObject.SetActive(true);
        }
        else
        {
            _btnReward.gameObject.SetActive(false);
            _sprProgress.gameObject.SetActive(true);
            _sprComplete.gameObject.SetActive(false);
        }

        // The item icon, the plus sign and the amount start hidden or empty, and only the reward
        // types that use them turn them back on. With several rewards, the last reward of each
        // kind overwrites the earlier ones.
        _sprPlus.gameObject.SetActive(false);
        _itemIcon.gameObject.SetActive(false);
        _rewardAmount.text = string.Empty;
        for (int i = 0; i < _stageClearInfo.Reward.Count; i++)
        {
            StageClearReward reward = _stageClearInfo.Reward[i];

            // Type names are compared in lower case, so "Gold" matches as well as "gold". Material
            // types are checked by MaterialItem against the raw string.
            if (reward.RewardType.ToLower() == "gold")
            {
                UI_Utill.setTexture(_sprReward, "LobbyAtlas", "icon_gold2", true);
                _rewardAmount.text = string.Empty + reward.Count;
            }
            else if (MaterialItem.isMaterialType(reward.RewardType))
            {
                _sprPlus.gameObject.SetActive(true);
                _itemIcon.gameObject.SetActive(true);
                MaterialInfo info_m = MaterialData.GetData(reward.Id);
                // If no material data matches the id, the icon stays visible but is not filled.
                if (info_m != null)
                {
                    _itemIcon.SetData((ItemBase)info_m, reward.Count, this.gameObject, "icon");
                }
            }
            else if (reward.RewardType.ToLower() == "potion")
            {
                _sprPlus.gameObject.SetActive(true);
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetData(string.Empty, "Potion", reward.Count, this.gameObject, "icon");
            }
            else if (reward.RewardType.ToLower() == "exp")
            {
                UI_Utill.setTexture(_sprReward, "invenAtlas", "icon_expup", true);
                _rewardAmount.text = string.Empty + reward.Count;
            }
            else if (reward.RewardType.ToLower() == "vip_exp")
            {
                // vip_exp sets only the amount and leaves the reward sprite as it was.
                _rewardAmount.text = string.Empty + reward.Count;
            }
            else if (reward.RewardType.ToLower() == "crystal")
            {
                UI_Utill.setTexture(_sprReward, "LobbyAtlas", "icon_cristal", true);
                _rewardAmount.text = string.Empty + reward.Count;
            }
            else
            {
                // Any other type shows its id joined with its count.
                _rewardAmount.text = reward.Id + reward.Count;
            }
        }
        _desc.text = _stageClearInfo.Desc;
    }

    /// <summary>
    /// The states hidden here are set again by setData, which shows either the button or the
    /// progress mark; the reward button is hidden once more afterwards.
    /// </summary>
    public void setDimmed(StageClearEventInfo evtData)
    {
        _btnReward.gameObject.SetActive(false);
        _sprProgress.gameObject.SetActive(false);
        _sprComplete.gameObject.SetActive(false);

        setData(evtData);
        _btnReward.gameObject.SetActive(false);
    }

    public void onClickReward()
    {
        // Passes this whole slot to WorldClear.OnClickReward.
        WorldClear pop = UI_Utill.GetComponentFromRoot<WorldClear>(false);
        pop.OnClickReward(this);
    }

}
