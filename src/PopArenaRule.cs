/*
 * Fills the arena rules popup with the arena_rank, six translated rule lines and one reward row
 * per ArenaRewardData entry, then repositions the grid and scrolls to the start.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopArenaRule : MonoBehaviour {

	/// <summary>
	/// Static cache, translated on the first Start that finds it empty and reused by later popups.
	/// </summary>
	static List<string> ArenaRuleString = new List<string>();

	public TELSAVANScrollView _scroll;

	public UILabel Rank;

	public UILabel Rule;

	public UIGrid Grid;

	public GameObject ArenaRewardUnitPrefab;

	void Start () {
		if(ArenaRuleString.Count == 0)
		{
			for(int i=1; i <= 6 ; ++i)
				ArenaRuleString.Add(LocalizeManager.Translate("ArenaRule_" + i));
		}

		Init();
	}

	void Init()
	{
		int rank = MonoSingleton<ArenaManager>.instance.arena_rank;
		if(rank != 0)
			Rank.text = LocalizeManager.Translate("{0:#,0}위", rank);
		else
			Rank.text = LocalizeManager.Translate("순위없음");

		string ruleStr = string.Empty;
		foreach(string str in ArenaRuleString)
		{
			// Each line, including the last, ends with a newline.
			ruleStr= ruleStr + str + "\n";
		}

		Rule.text = ruleStr;

		foreach(ArenaRewardInfo Info in ArenaRewardData.ArenaRewardInfoList)
		{
			GameObject go = Instantiate(ArenaRewardUnitPrefab) as GameObject;
			go.transform.parent = Grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			
			ArenaRewardUnit renewardUnit = go.GetComponent<ArenaRewardUnit>();
			renewardUnit.SetData(Info);
		}
		Grid.Reposition();
		_scroll.ToZeroPoint(true, 0, 0);
	}

	public void OnBtnClose()
	{
		Destroy(gameObject);
	}
}
