/*
 * Shows a paged guild ranking in a scroll view and loads pages from the web server on demand.
 * setData, OnClickMyGuildRank and OnClickTopRank clear the slots and request the first page.
 * OnScrollValueChange asks for the next or previous page near either end of the scroll bar.
 * SetGuildRank derives the rank range from the first and last slots. _isWaitRecv keeps one request
 * in flight until RecvGuildRank clones, names and sorts the slots.
 */
using System.Collections.Generic;
using fastJSON;
using UnityEngine;

public class GuildRank : MonoBehaviour {
	public UIScrollView _scrollView;
	public UIScrollBar _scrollBar;
	public UIGrid _scrollGridList;
	public GuildRankSlot _guildRankSlotTemplate;

	GuildRankSlot _selectedSlot;

	/// <summary>
	/// Set by OnClickMyGuildRank and cleared once a slot with the player's guild name arrives.
	/// </summary>
	bool _isClickedMyGuild = false;
	/// <summary>
	/// Set when a response holds fewer than _pageCount entries, which stops forward loading until
	/// the list is reset.
	/// </summary>
	bool _isLastPage = false;
	bool _isWaitRecv = false;

	/// <summary>
	/// Page size, and also the threshold for detecting the last page.
	/// </summary>
	int _pageCount = 20;

	List<GuildRankSlot> _scrollObjs = new List<GuildRankSlot>();

	void Start() {
	}

	void OnDestroy() {
	}

	void removeAllSlot() {
		for (int i = 0; i < _scrollObjs.Count; i++) {
			Destroy(_scrollObjs[i].gameObject);
		}
		_scrollObjs.Clear();
	}

	public void SetGuildRank(bool forward) {
		if (WaitPrgs.isShow())
			return;

		if (_isWaitRecv)
			return;

		TELSAVAN.Log(_scrollBar.value.ToString());

		int from = 1;
		int to = _pageCount;

		if (forward) {
			if (_scrollObjs.Count > 0) {
				// Continues after the highest loaded rank, e.g. last rank 20 gives from 21 and to
				// 41.
				from = _scrollObjs[_scrollObjs.Count - 1]._info.guild_rank + 1;
			}

			// from is 1 only when the list is empty, so a reset list always loads.
			if (_isLastPage && from != 1) {
				return;
			}

			to = from + _pageCount;

		} else {
			if (_scrollObjs.Count > 0) {
				if (_scrollObjs[0]._info.guild_rank == 1) {
					return;
				}

				// Loads the ranks just above the first slot, e.g. first rank 41 gives to 40 and
				// from 20, with from clamped to 1.
				to = _scrollObjs[0]._info.guild_rank - 1;
				if (to < 1)
					return;

			} else {
				to = _pageCount;
			}

			from = to - _pageCount;
			if (from < 1) {
				from = 1;
			}
		}

		// The progress indicator is skipped for the first page.
		if (from != 1) {
			WaitPrgs.show(2, true, false);
		}

		_isWaitRecv = true;

		_guildRankSlotTemplate.gameObject.SetActive(false);
		_guildRankSlotTemplate.gameObject.transform.parent = this.transform;
		ClientNet.webServer.REQ_GuildList(from, to, RecvGuildRank);
	}

	static int SortFunc(GuildRankSlot a, GuildRankSlot b) {
		return a.gameObject.name.CompareTo(b.gameObject.name);
	}

	public void RecvGuildRank(int rcode, JSONObject data) {
		// Cleared before the rcode check so a failed request doesn't block later ones.
		_isWaitRecv = false;
		if (rcode != 0) {
			return;
		}

		GuildDataInfo info;
		JSONObject guild_list = data["guild_list"];

		if (guild_list.Count < _pageCount) {
			_isLastPage = true;
		}

		for (int i = 0; i < guild_list.Count; i++) {
			info = JSONSerializer.Deserialize<GuildDataInfo>(guild_list[i].ToString());
			int rank = info.guild_rank;

			GameObject gd = NGUITools.AddChild(_scrollGridList.gameObject, _guildRankSlotTemplate.gameObject);
			gd.SetActive(true);

			GuildRankSlot slot = gd.GetComponent<GuildRankSlot>();
			slot.setData(info, "rank");

			_scrollObjs.Add(slot);

			// After My Guild Rank, the slot with the player's guild name gets selected, on whichever
			// page it arrives. Otherwise the first slot received is selected when nothing is.
			if (_isClickedMyGuild) {
				if (info.guild_name == GuildManager._myGuildInfo.guild_name) {
					SetSelected(slot);
					_isClickedMyGuild = false;
				}

			} else if (_selectedSlot == null) {
				SetSelected(slot);
			}

			// Pads the rank to nine digits, e.g. 42 becomes "000000042", so SortFunc's name
			// comparison orders slots by rank.
			string index = "000000000";

			string str_rank = rank.ToString();
			index = index.Substring(str_rank.Length);

			index += rank;

			slot.gameObject.name = index;
		}

		if (_scrollObjs.Count > 0) {
			_scrollObjs.Sort(SortFunc);
		}

		_scrollGridList.Reposition();
	}

	public void SetSelected(GuildRankSlot slot) {
		// Reselecting the current slot returns early and does not refill GuildInfo.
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

	public void setData() {
		_isLastPage = false;
		_selectedSlot = null;
		removeAllSlot();
		SetGuildRank(true);
	}

	public void OnScrollValueChange() {
		if (_scrollObjs.Count == 0) {
			return;
		}

		// Near the top it loads earlier ranks, and near the bottom it loads later ones.
		if (_scrollBar.value < 0.02f) {
			SetGuildRank(false);

		} else if (_scrollBar.value > 0.98f) {
			SetGuildRank(true);
		}

	}

	public void OnClickMyGuildRank() {
		if (GuildManager._myGuildInfo == null) {
			popMsgBox.Pop(LocalizeManager.Translate("가입한 길드가 없습니다."), "MT_OK", null, null, null);
			return;
		}

		_isClickedMyGuild = true;
		_isLastPage = false;
		removeAllSlot();
		SetGuildRank(true);

		// Moves the view to the vertical middle after the reload is requested.
		_scrollView.SetDragAmount(0, 0.5f, false);
	}

	public void OnClickTopRank() {
		// When rank 1 is already loaded, it only scrolls to the top instead of reloading.
		if (_scrollObjs.Count > 0 && _scrollObjs[0]._info.guild_rank == 1) {
			_scrollView.SetDragAmount(0, 0, false);
			return;
		}

		_isLastPage = false;
		removeAllSlot();
		SetGuildRank(true);
	}
}
