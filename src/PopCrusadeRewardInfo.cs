/*
 * A popup that previews a chest's gold. InitData truncates the id to int, then shows the box gold
 * with thousands separators, or "0" when no data exists.
 */
using UnityEngine;

public class PopCrusadeRewardInfo : Panel {
	private static PopCrusadeRewardInfo pop = null;
	public static PopCrusadeRewardInfo Create() {
		if(pop == null) {
			var newPop = NGUIScene.AddChild("Prefabs/Crusade/PopCrusadeRewardInfo", true);
			pop = newPop.GetComponent<PopCrusadeRewardInfo>();
		}

		pop.Open();

		return pop;
	}

	public UILabel _lblCoin;

	public void InitData(float crusade_id) {
		var info = CrusadeData.GetData((int)crusade_id);
		if(info != null)
			_lblCoin.text = info.BoxReward.Gold.ToString("N0");
		else
			_lblCoin.text = "0";

		EventManager.dispatchEvent("OnPopCrusadeRewardInfoOpen");
	}
	
	public void OnClick_Close() {
		Close();
	}
}
