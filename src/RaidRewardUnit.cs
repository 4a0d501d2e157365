/*
 * One reward row. SetData clears the row, writes the damage threshold or rank range, and then
 * sends Material rewards into a grid of icons cloned from a hidden template. Other rewards go into
 * up to three fixed slots. The grid is repositioned on a later fixed update.
 */
using System;
using UnityEngine;

public class RaidRewardUnit : MonoBehaviour {
	public GameObject _rankDmg;
    public GameObject _Material;
    public UIGrid _MaterialGrid;
    public GameObject[] _rewards = new GameObject[3];

	void Awake(){
	}

	public void SetData(GuildRaidRewardInfo info) {
		for ( int i=0; i<_rewards.Length; i++ ) {
			_rewards[i].SetActive( false );
		} 

		//Clear
		GameObject templeteIcon = UI_Utill.findGameObjectRecursively(this.gameObject, "templateIcon");
		// The template is hidden and moved under this row. The clearing loop destroys only active
		// grid children, so the template survives for cloning.
		templeteIcon.gameObject.SetActive( false );
		templeteIcon.transform.parent = transform;

		for (int i = 0; i < _MaterialGrid.transform.childCount; i++)
		{
			GameObject child = _MaterialGrid.transform.GetChild(i).gameObject;
			if (child != null && child.activeSelf == true)
				Destroy(child.gameObject);
		}

        //데미지 또는 랭크 별 출력 구분
		if(info.Type == "Damage"){
			UILabel Rank = _rankDmg.GetComponentInChildren<UILabel>();
			if( Rank )
				Rank.text = info.Rank.Min.ToString();
		}
		else{
			UILabel Rank = _rankDmg.GetComponentInChildren<UILabel>();
			if ( Rank ) {
				if ( info.Rank.Min == info.Rank.Max )
					Rank.text = info.Rank.Min.ToString();
				else
					Rank.text = info.Rank.Min.ToString() + "~" + info.Rank.Max;
			}
		}

		int idx=0;
		// Non-material rewards fill the slots in order, and any after the third are dropped.
		// Example: Gold, Material, Crystal, Point, GuildCoin puts Gold, Crystal and Point in slots
		// 0–2 and skips GuildCoin.
		for(int i=0 ; i<info.Reward.Count ; i++) {

			if(info.Reward[i].RewardType=="Material") {
				AddMaterial(info.Reward[i] , templeteIcon);
			}
			else{
				if(idx<3)
					SetReward(_rewards[idx] , info.Reward[i]);
				idx++;
			}
		}
		// Destroyed icons remain until the frame ends, so repositioning immediately would still
		// lay them out.
		DelayedCall.onFixedUpdateCall(this.gameObject, _MaterialGrid.Reposition);
	}

	void SetReward(GameObject rewardobj , RaidRewardInfo reward) {
        rewardobj.SetActive(true);

         // Reward types other than the four listed keep whatever icon the slot already has. Counts
         // show with thousands separators, so 12000 appears as 12,000.
         UISprite iSprite = rewardobj.transform.FindChild("Icon").GetComponent<UISprite>();
        if(reward.RewardType=="Crystal") {
            UI_Utill.setTexture(iSprite, "LobbyAtlas", "icon_cristal", true);
        }
        else if(reward.RewardType=="Gold") {
            UI_Utill.setTexture(iSprite, "LobbyAtlas", "icon_gold2", true);
        }
        else if(reward.RewardType=="Point") {
            UI_Utill.setTexture(iSprite, "Guild", "icon_guildpoint", true);
        }
        else if(reward.RewardType=="GuildCoin") {
			UI_Utill.setTexture(iSprite, "LobbyAtlas", "icon_guildcoin", true);
		}

		UILabel label = rewardobj.GetComponentInChildren<UILabel>();
		if(label)
			label.text = reward.Count.ToString("#,0");
	}
    void AddMaterial(RaidRewardInfo reward , GameObject ItemTemplate)
    {
        UISprite sprItem = AddItemSprite(ItemTemplate);
        UILabel label = UI_Utill.GetComponentRecursively<UILabel>(sprItem.gameObject);
        label.text = reward.Count.ToString();
       	//item icon
        UI_Utill.setTexture(sprItem, "iconMaterial", reward.Id, true);
    }
    UISprite AddItemSprite(GameObject ItemTemplate)
    {
        GameObject child = Instantiate(ItemTemplate) as GameObject;
        child.gameObject.SetActive(true);

        UISprite sprite = child.GetComponent<UISprite>();
        Transform trans = child.gameObject.transform;
        trans.parent = _MaterialGrid.gameObject.transform;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;

        // The clone takes the grid's layer so that it is drawn along with the grid.
        child.gameObject.layer = _MaterialGrid.gameObject.layer;
        return sprite;
    }
}
