/*
 * Fills one raid row and keeps its reset countdown live. setData stores the raid info and attempt
 * counts that OnClickChallenge later passes to PopRaid. For open raids, SetRemainTime starts a
 * countdown fed by SecTimer events until it reaches zero, and OnDestroy drops those listeners by
 * their tag.
 */
using fastJSON;
using UnityEngine;

public class GuildRaidSlot : MonoBehaviour {
	public UISprite _charIcon;
	public UILabel _lblName;
	public UILabel _lblLimit;
	public UILabel _lblCount;
	public UILabel _lblRemainTime;
	public UISprite _sprCleared;
	public UIButton _btnChallenge;

	private GuildRaidInfo _raidInfo;
	private bool _isCleared = false;

	private int _nTryCount;
	private int _nTryMaxCount;

	public void OnClickChallenge() {
		PopRaid.pop(_raidInfo.Id, _nTryCount, _nTryMaxCount, _isCleared);
	}

	void OnDestroy() {
		EventManager.removeEventListenerByTag("SecTimer", this);
	}

	public void setData(GuildRaidInfo raidInfo, bool isOpen, string reset_time, int nTryCount, int nTryMaxCount, bool cleared) {

		this._raidInfo = raidInfo;

		UI_Utill.setTexture(_charIcon, string.Empty, "raid_list_mon" + raidInfo.Boss.IconPostFix, true);
		_lblName.text = raidInfo.Name;

		_lblLimit.text = string.Empty;
		if (raidInfo.Limit == "GuildLevel") {
			_lblLimit.text = LocalizeManager.Translate("(길드 {0}레벨 이상)", raidInfo.LimitValue);
		}

		_lblRemainTime.text = string.Empty;
		_lblCount.text = string.Empty;

		_nTryCount = nTryCount;
		_nTryMaxCount = nTryMaxCount;

		// Closed raids leave both the count label and the countdown label empty. A try count of 0
		// shows a translated exhausted message instead of a ratio; otherwise, for example, 2 and 3
		// show 2/3.
		if (isOpen) {
			SetRemainTime(reset_time);

			if (nTryCount == 0) {
				_lblCount.text = LocalizeManager.Format("{0} : {1}", "도전기회", LocalizeManager.Translate("모두소진"));

			} else {
				_lblCount.text = LocalizeManager.Format("{0} : {1}/{2}", "도전기회", nTryCount, nTryMaxCount);

			}
		}

		_isCleared = cleared;

		if (_sprCleared != null) {
			if (_isCleared) {
				_sprCleared.gameObject.SetActive(true);
			} else {
				_sprCleared.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// reset_time must be a numeric timestamp string, since int.Parse throws otherwise. Each
	/// SecTimer event subtracts its payload in seconds, so 90 less 1 gives 89. At zero the value is
	/// clamped and the listener removes itself.
	/// </summary>
	void SetRemainTime(string reset_time) {
		System.DateTime reset = Utils.TimeStampToDate(int.Parse(reset_time));
		System.DateTime now = System.DateTime.Now;

		System.TimeSpan remainSpan = reset.Subtract(now);
		double remainSec = remainSpan.TotalSeconds;
		SetRemainTimeText(remainSec);

		EventManager.addEventListener("SecTimer", (e) => {
			remainSec -= (int)e._data;
			if (remainSec <= 0) {
				remainSec = 0;
				EventManager.removeEventListener(e);
			}

			SetRemainTimeText(remainSec);
		}, this);
	}
	void SetRemainTimeText(double nSec) {
		int[] rtime = UI_Utill.SecToTimeDim(nSec);

		_lblRemainTime.text = LocalizeManager.Translate("초기화 시간");
		// [ff0000] and [-] are NGUI color markup that draws the time in red. The first three
		// entries of rtime fill the days, hours and minutes.
		_lblRemainTime.text += " : [ff0000]";
		_lblRemainTime.text += LocalizeManager.Translate("{0}일 {1}시 {2}분", rtime[0], rtime[1], rtime[2]);
		_lblRemainTime.text += "[-]";
	}
}
