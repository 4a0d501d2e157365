/*
 * A single-instance reward selection popup. InitData spawns the gacha card prefab, reparents it
 * under this popup and scales it to 180. Both buttons only close the popup.
 */
using UnityEngine;

public class PopCrusadeRewardSelect : Panel {
	private static PopCrusadeRewardSelect pop = null;
	public static PopCrusadeRewardSelect Create() {
		if(pop == null) {
			var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeRewardSelect", true);
			pop = newPop.GetComponent<PopCrusadeRewardSelect>();
		}

		pop.Open();

		return pop;
	}

	public UILabel _lblCount;

	GameObject rewardCardObj;
	public RewardCard[] _RewardCard = new RewardCard[3];

	public void InitData() {
		rewardCardObj = NGUIScene.AddChild("Prefabs/Crusade/Crusade_GachaCard", true);
		rewardCardObj.transform.parent = this.transform;
		rewardCardObj.transform.localScale = new Vector3(180f, 180f, 1f);
	}
	
	public void OnClick_Close() {
		Close();
	}

	public void OnClick_OK() {
		Close();
	}
}
