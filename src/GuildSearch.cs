/*
 * Searches guilds by name or by the conditions panel and lists the results in pages.
 * GetGuildSearch builds the request for _curPage, RecvGuildSearch clones a GuildRankSlot per
 * result and sorts them by rank, and scrolling to the bottom asks for the next page. The
 * conditions panel and the result list take turns: results hide the panel, while setData or a
 * condition search with the panel hidden brings it back.
 */
using System.Collections.Generic;
using fastJSON;
using UnityEngine;

public class GuildSearch : MonoBehaviour {
	public UIScrollView _scrollView;
	public UIScrollBar _scrollBar;
	public UIGrid _scrollGridList;
	public UIInput _uiInput;

	public GuildSearchCondition _guildSearchCondition;
	public GuildRankSlot _guildRankSlotTemplate;

	GuildRankSlot _selectedSlot;

	bool _withKeyword = false;
	int _curPage = -1;

	List<GuildRankSlot> _scrollObjs = new List<GuildRankSlot>();

	void Start() {
		_guildRankSlotTemplate.gameObject.SetActive(false);
		_guildRankSlotTemplate.gameObject.transform.parent = this.transform;
	}

	void OnDestroy() {
	}

	void removeAllSlot() {
		for (int i = 0; i < _scrollObjs.Count; i++) {
			Destroy(_scrollObjs[i].gameObject);
		}
		_scrollObjs.Clear();
	}

	public void GetGuildSearch(bool withKeyword) {
		string packetStr = string.Empty;

		// Symbols are stripped from the typed name, and an empty name sends nothing. Otherwise the
		// packet holds conditions false plus the name, under a data field.
		if (withKeyword) {
			string keyword = NGUIText.StripSymbols(_uiInput.value);
			if (keyword.Length == 0) {
				return;
			}

			var reqPacket = new JSONObject();
			reqPacket.AddField("conditions", false);
			reqPacket.AddField("guild_name", keyword);

			var packetMain = new JSONObject();
			packetMain.AddField("data", reqPacket);

			packetStr = packetMain.ToString();

		} else {
			packetStr = _guildSearchCondition.GetPacketStr();
		}
		ClientNet.webServer.REQ_GuildSearch(_curPage, packetStr, RecvGuildSearch);
	}

	void RecvGuildSearch(int rcode, JSONObject data) {
		if (rcode != 0) {
			return;
		}

		GuildDataInfo info;
		JSONObject guild_list = data["guild_list"];

		// No results on the first page shows a message; empty later pages are ignored.
		if (guild_list.Count == 0) {
			if (_curPage == 1) {
				popMsgBox.Pop(LocalizeManager.Translate("검색된 길드가 없습니다."), popMsgBox.MT_NO_BTN, null, null, null);
			}

			return;
		}

		GuildRankSlot firstSlot = null;
		for (int i = 0; i < guild_list.Count; i++) {
			info = JSONSerializer.Deserialize<GuildDataInfo>(guild_list[i].ToString());
			int rank = info.guild_rank;

			GameObject gd = NGUITools.AddChild(_scrollGridList.gameObject, _guildRankSlotTemplate.gameObject);
			gd.SetActive(true);

			GuildRankSlot slot = gd.GetComponent<GuildRankSlot>();
			slot.setData(info, "search");

			_scrollObjs.Add(slot);

			// Tracks the lowest rank in this response, which is selected afterwards, so each new
			// page moves the selection to its own best-ranked guild.
			if (firstSlot == null || firstSlot._info.guild_rank > rank) {
				firstSlot = slot;
			}

			// Uses the same nine-digit zero-padded naming as the ranking list, so 7 becomes
			// 000000007 and SortFunc orders the slots by rank.
			string index = "000000000";

			string str_rank = rank.ToString();
			index = index.Substring(str_rank.Length);

			index += rank;

			slot.gameObject.name = index;
		}

		if (firstSlot) {
			SetSelected(firstSlot);
		}

		if (_scrollObjs.Count > 0) {
			_guildSearchCondition.gameObject.SetActive(false);
			_scrollObjs.Sort(SortFunc);
		}
		DelayedCall.delayCall(gameObject, 0.01f, _scrollGridList.Reposition);
	}

	public void OnScrollValueChange() {
		// While the wait indicator is showing, further bottom scrolls are ignored, which keeps one
		// page request in flight.
		if(WaitPrgs.isShow()) {
			return;
		}

		if (_scrollObjs.Count == 0) {
			return;
		}

		if (_scrollBar.scrollValue > 0.98f) {
			++_curPage;
			WaitPrgs.show(1.2f, true, false);
			GetGuildSearch(_withKeyword);
		}
	}

	static int SortFunc(GuildRankSlot a, GuildRankSlot b) {
		return a.gameObject.name.CompareTo(b.gameObject.name);
	}

	public void SetSelected(GuildRankSlot slot) {
		if (_selectedSlot == slot)
			return;

		if (_selectedSlot != null) {
			_selectedSlot.setSelect(false);
		}
		_selectedSlot = slot;
		_selectedSlot.setSelect(true);

		GuildInfo guildInfo = UI_Utill.GetComponentFromRoot<GuildInfo>(false);
		guildInfo.gameObject.SetActive(true);
		guildInfo.setData(slot._info, string.Empty);
	}

	/// <summary>
	/// With results shown, this clears them and reopens the conditions panel. With the panel
	/// already open, it refreshes the panel's labels and empties GuildInfo.
	/// </summary>
	public void setData() {
		if (!_guildSearchCondition.gameObject.activeSelf) {
			removeAllSlot();
			_guildSearchCondition.gameObject.SetActive(true);

		} else {
			_guildSearchCondition.setData();
			GuildInfo guildInfo = UI_Utill.GetComponentFromRoot<GuildInfo>(false);
			guildInfo.gameObject.SetActive(true);
			guildInfo.setData(null, string.Empty);
		}
	}

	public void OnClickGuildSearchWithKeword() {
		_withKeyword = true;
		_curPage = 1;
		removeAllSlot();
		GetGuildSearch(_withKeyword);
	}

	public void OnClickGuildSearchWithCondition() {
		_withKeyword = false;
		_curPage = 1;
		removeAllSlot();

		// When results are shown, the first click only reopens the panel; the search is sent on
		// the next click.
		if (!_guildSearchCondition.gameObject.activeSelf) {
			_guildSearchCondition.gameObject.SetActive(true);
		} else {
			GetGuildSearch(_withKeyword);
		}
	}
}
