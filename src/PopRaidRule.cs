/*
 * Raid rules popup that lists the rule texts, the player's arena rank and the rank rewards. Start
 * fills the cached rule list and calls Init, which lays out the labels and builds one reward row
 * per matching entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopRaidRule : MonoBehaviour {
    public UILabel _Rank;
    public UILabel _Rule;
    public UILabel _RewardTitle;

	public TELSAVANScrollView _scroll;
	public UIGrid _Grid;
	public GameObject _RaidRewardUnitPrefab;

	/// <summary>
	/// Static, so the first instance to start translates the five rules once and all later
	/// instances share them.
	/// </summary>
	static List<string> _RaidRuleString = new List<string>();
	void Start() {
		if(_RaidRuleString.Count==0){
			for (int i = 1; i <= 5; i++)
				_RaidRuleString.Add(LocalizeManager.Translate("GuildRaid_" + i));
		}

		Init();
    }

	void Init(){
		int nMyRank = MonoSingleton<ArenaManager>.instance.arena_rank;
        if (nMyRank != 0)
        {
            _Rank.text = LocalizeManager.Translate("{0:#,0}위", nMyRank);
        }
        else
        {
            _Rank.text = LocalizeManager.Translate("순위없음");
        }

		string sRule=string.Empty;
		foreach(string Rule in _RaidRuleString){
			sRule+=(Rule+"\n");
		}
		_Rule.text = sRule;

		// The reward title goes under the printed rule text and the grid goes 60 lower. Example:
		// rule y 200, printed height 300 and title height 40 give -100 + 20 - 30 = -110, with the
		// grid at -170.
		float fY = _Rule.transform.localPosition.y - _Rule.printedSize.y;
		Vector3 lpos = _RewardTitle.gameObject.transform.localPosition;
		fY += _RewardTitle.height/2 - 30;
		lpos.y = fY;
		_RewardTitle.gameObject.transform.localPosition = lpos;

		lpos = _Grid.gameObject.transform.localPosition;
		lpos.y = fY-60;
		_Grid.gameObject.transform.localPosition = lpos;

		_RaidRewardUnitPrefab.gameObject.SetActive(false);
		for( int i=0; i<GuildRaidRewardInfoData.GuildRaidRewardInfoList.Count; i++){
			GuildRaidRewardInfo RewardInfo = GuildRaidRewardInfoData.GuildRaidRewardInfoList[i];
			if(RewardInfo.Type != "Rank")
				continue;

			if ( RewardInfo.Id.Contains( "RadonB" ) == false )continue;
			
			//보상 오브젝트 생성
			GameObject child = Instantiate(_RaidRewardUnitPrefab) as GameObject;
			child.gameObject.SetActive(true);

			child.transform.parent = _Grid.transform;
			child.transform.localPosition = Vector3.zero;
			child.transform.localScale = Vector3.one;

			//원하는 순서대로 정렬하기위해서 순위에 단가를 붙임
			string sortName = "000000000";
			// Zero-padding Rank.Min to nine digits makes name order match numeric order, for
			// example 25 becomes 000000025.
			string str = RewardInfo.Rank.Min.ToString();
			sortName = sortName.Substring(str.Length);
			sortName += str;
			child.name = sortName;

			RaidRewardUnit Unit = child.GetComponent<RaidRewardUnit>();
            Unit.SetData(RewardInfo);
		}
        _Grid.Reposition();

		_scroll.ToZeroPoint();

	}
    //////////////Action//////////////
    public void OnBtnClose() {
        Destroy(this.gameObject);
    }
}
