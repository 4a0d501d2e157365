using UnityEngine;

/// <summary>
/// Search row holding rank and level icons and labels. Selection only toggles the highlight sprite.
/// </summary>
public class GuildSearchSlot : MonoBehaviour {
	public UISprite _sprRankIcon;		// 길드 랭크 아이콘
	public UISprite _sprPointIcon;		// 길드 레벨 아이콘
	public UILabel _lblRank;			// 길드 랭크 숫자
	public UILabel _lblTitle;			// 길드 이름
	public UILabel _lblPoint;			// 길드 레벨 숫자

	public UISprite _sprSlotSelect;

	[HideInInspector]
	public GuildDataInfo _guildInfo;

	void Start () {

	}

	void OnDestroy() {
	}
	
	public void OnClick() {
	}

	public void setSelect(bool isSelect) {
		_sprSlotSelect.gameObject.SetActive(isSelect);
	}

	public void setData(GuildOwnBuffInfo buffInfo) {
	}
}
