/*
 * Builds the guild raid list. setData turns the response's per-raid attempt counts into lookups
 * keyed by raid id, then SetSlot clones the hidden template slot once per listed raid. The clones
 * are tracked so the next setData can destroy them.
 */
using fastJSON;
using System.Collections.Generic;
using UnityEngine;

public class GuildRaid : MonoBehaviour {
	public UIGrid _scrollGridList;
	public GuildRaidSlot _GuildRaidTemplate;

	List<GameObject> _scrollObjs = new List<GameObject>();

	// Use this for initialization
	void Start () {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
	}

	void OnDestroy() {
	}

	// Update is called once per frame
	void Update () {
	
	}

	void removeAllSlot() {
		for (int i = 0; i < _scrollObjs.Count; i++) {
			Destroy(_scrollObjs[i]);
		}
		_scrollObjs.Clear();
	}

	public void setData(JSONObject data) {
		removeAllSlot();

		JSONObject guild_raid_count = data["guild_raid_count"];
		JSONObject raid_list = data["raid_list"];

		// The template is hidden and kept under this object, outside the grid, so only the clones
		// are laid out.
		_GuildRaidTemplate.gameObject.SetActive(false);
		_GuildRaidTemplate.gameObject.transform.parent = this.transform;

		Dictionary<string, int> try_dict = new Dictionary<string, int>();
		Dictionary<string, int> max_dict = new Dictionary<string, int>();

		// A later entry with the same raid_id overwrites an earlier one. Every raid that reaches
		// SetSlot needs an entry here, since the dictionary indexer throws on a missing key.
		for (int i = 0; i < guild_raid_count.Count; i++) {
			try_dict[guild_raid_count[i]["raid_id"].str] = (int)guild_raid_count[i]["count"].n;
			max_dict[guild_raid_count[i]["raid_id"].str] = (int)guild_raid_count[i]["max_count"].n;
		}

		for (int i = 0; i < raid_list.Count; i++) {
			string raid_id = raid_list[i]["raid_id"].str;

			// The raid with this id gets no slot.
			if (raid_id == "ShuShuB")
				continue;

			SetSlot(raid_list[i], try_dict[raid_id], max_dict[raid_id]);
		}
		DelayedCall.delayCall(gameObject, 0.01f, _scrollGridList.Reposition);
	}

	public void SetSlot(JSONObject json, int tryCount, int maxTryCount) {
		string id			= json["raid_id"].str;
		bool is_open		= json["is_open"].b;
		string reset_time	= json["reset_time"].str;

		GuildRaidInfo info	= GuildRaidInfoData.GetData(id);

		GameObject gd		= NGUITools.AddChild(_scrollGridList.gameObject, _GuildRaidTemplate.gameObject);
		gd.gameObject.SetActive(true);

		GuildRaidSlot slot	= gd.GetComponent<GuildRaidSlot>();

		// A negative re_hp marks the raid as cleared. For example, -1 shows the cleared sprite,
		// while 0 or more does not.
		int reHp			= (int)json["re_hp"].n;
		if (reHp < 0)
			slot.setData(info, is_open, reset_time, tryCount, maxTryCount, true);
		else
			slot.setData(info, is_open, reset_time, tryCount, maxTryCount, false);

		_scrollObjs.Add(gd);
	}

	public void UpdateSlot() {
	}

	public void OnClickReward() {
	}

	public void OnClickRule() {
		NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopRaidRule", false);
	}
}
