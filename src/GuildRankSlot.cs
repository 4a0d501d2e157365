/*
 * Displays one guild row, shared by the ranking list and the search list. The type given to
 * setData decides which of the two owners handles the click. setData stores the guild data for the
 * owner's selection logic and shows either a rank sprite or a number label.
 */
using UnityEngine;

public class GuildRankSlot : MonoBehaviour {
	public UILabel _lblRank;
	public UILabel _lblTitle;
	public UILabel _lblPoint;
	public UISprite _sprRank;
	public UISprite _sprLevel;

	public UISprite _sprSlotSelect;

	[HideInInspector]
	public GuildDataInfo _info;

	string _type = string.Empty;

	void Start() {
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
	}

	public void OnClick() {
		// Any type other than "rank" routes the click to GuildSearch.
		if (_type == "rank") {
			GuildRank guildmng = UI_Utill.GetComponentFromRoot<GuildRank>(false);
			guildmng.SetSelected(this);

		} else {
			GuildSearch guildSearch = UI_Utill.GetComponentFromRoot<GuildSearch>(false);
			guildSearch.SetSelected(this);
		}
	}

	public void setSelect(bool isSelect) {
		_sprSlotSelect.gameObject.SetActive(isSelect);
	}

	public void setData(GuildDataInfo info, string type) {
		this._info = info;
		this._type = type;
		setSelect(false);

		_lblRank.text = _info.guild_rank.ToString();
		_lblTitle.text = _info.guild_name;
		_lblPoint.text = _info.point.ToString();

		// Ranks below 4 use a sprite named from the rank, such as rank2, and hide the number
		// label.
		if (_info.guild_rank < 4) {
			UI_Utill.setTexture(_sprRank, null, "rank" + _info.guild_rank);
			_lblRank.gameObject.SetActive(false);

		} else {
			_sprRank.gameObject.SetActive(false);
			_lblRank.gameObject.SetActive(true);
			_lblRank.text = _info.guild_rank.ToString();
		}

		UI_Utill.setTexture(_sprLevel, null, "icon_glv" + _info.level);
	}

	public void onClick() {
	}
}
