/*
 * Shows an arena win: the new rank, the rank gain, and a coin reward derived from the server's
 * gold total.
 */
using UnityEngine;

public class PopArenaVictory : MonoBehaviour {

	public UILabel currRank;
	public UILabel upperRank;
	public UILabel rewardMsg;

	public void SetData(JSONObject data)
	{
		// 공통
		int before_rank = (int)data["before_rank"].n;
		int after_rank = (int)data["after_rank"].n;
		int gold = (int)data["gold"].n;

		// Example: going from rank 120 to 95 shows ▲25.
		int v = before_rank - after_rank;

		currRank.text = after_rank.ToString("#,0");

		upperRank.text = "▲" + v.ToString("#,0");

		// Computed before PlayerHeros.Gold is overwritten, otherwise the difference would always
		// be 0.
		int coin = gold - PlayerHeros.Gold;
		PlayerHeros.Gold = gold;


		rewardMsg.text = LocalizeManager.Translate("투기장 코인 보상 메시지 ", coin);
	}

	public void OnBtnClose()
	{
		Destroy(gameObject);
	}
}
