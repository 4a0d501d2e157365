using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Arena rank reward popup. Awake maps four reward type strings to their UI objects. SetData
/// activates and labels one object per reward, and RewardSort lines the active ones up and centres
/// them. Closing requests the reward claim, and the static handler applies it and updates the arena
/// coin label if the scene is open.
/// </summary>
public class PopArenaRankReward : MonoBehaviour {

	public UILabel Msg_Label;

	public GameObject Point;

	public GameObject Crystal;
	public GameObject Gold;
	public GameObject ArenaPoint;
	public GameObject Material;

	public Dictionary<string, GameObject> Rewards = new Dictionary<string, GameObject>();

	void Awake()
	{
		Rewards.Add("Crystal", Crystal);
		Rewards.Add("Gold", Gold);	
		Rewards.Add("ArenaPoint", ArenaPoint);	
		Rewards.Add("Material", Material);	 
	}
	
	public void SetData(JSONObject data)
	{
		Msg_Label.text = LocalizeManager.Translate("투기장 보상 메시지",  PlayerHeros.Player.Status.NAME, MonoSingleton<ArenaManager>.instance.rank);
		
		foreach(JSONObject reward in data.list) {
			string type = reward["reward_type"].str;
			// A reward_type other than the four keys throws KeyNotFoundException.
			GameObject go = Rewards[type];
			go.SetActive(true);
			UILabel lb = go.GetComponentInChildren<UILabel>();
			lb.text = ((int)reward["count"].n).ToString();

			if(type == "Material") {
				UISprite icon = go.GetComponentInChildren<UISprite>();
				string id = reward["id"].str;
				string strIcon = MaterialData.GetData(id).Icon;
				icon.spriteName = strIcon;
			}
		}

		RewardSort();
	}

	void RewardSort()
	{
		// Example: two active rewards 100 and 120 wide sit at x 0 and 100, total 220, so Point
		// moves left by 110.
		int x = 0;

		foreach(KeyValuePair<string, GameObject> kv in Rewards)
		{
			GameObject go = kv.Value;

			if(!go.activeSelf)
				continue;

			go.transform.localPosition = Vector3.right * x; 

			x += go.GetComponent<UIWidget>().width;
		}

		// Integer division, so an odd total width rounds down.
		Point.transform.localPosition = Vector3.left * (x / 2);
	}

	public void OnBtnClose()
	{
		ClientNet.webServer.REQ_ArenaReward(Res_ArenaReward);
		// The popup is destroyed right away; the static handler does not depend on this object.
		Destroy(gameObject);
	}

	public static void Res_ArenaReward(int rcode, JSONObject data)
	{
		UI_Utill.RecvReward(data, string.Empty);

		if(data.HasField("arena_point")) {
			if(ArenaScene.instance != null) {
				int coin = (int)data["arena_point"].n;
				ArenaScene.instance.m_ArenaCoin.text = coin.ToString("#,0");
			}
		}
	}
}
