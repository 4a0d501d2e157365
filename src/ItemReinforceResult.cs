/*
 * Shows the result of a reinforcement. Before-stats come from an item, and after-stats come from
 * an item or a JSON object, compared against the before item. A four-frame arrow sprite animation
 * starts looping in Start.
 */
using UnityEngine;

public class ItemReinforceResult : MonoBehaviour {
	public spriteAnim _upEffect;


	public UILabel[] _statLabel1 = new UILabel[6];
	public UILabel[] _statLabel2 = new UILabel[6];

	// Use this for initialization
	void Start () {
		string[] arrow3Frames = new string[]{"arrow3_1", "arrow3_2", "arrow3_3", "arrow3_4"};
		_upEffect.SetFrame(arrow3Frames, 8);
		_upEffect.start(true);
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void SetBeforeData (InvenItem itemInfo) {
		UI_Utill.SetSingleStatData(itemInfo, null, _statLabel1, false);
	}

	public void SetAfterData (InvenItem after, InvenItem before) {
		UI_Utill.SetCompareStatData(after, null, _statLabel2, before);
	}

	public void SetAfterData (JSONObject after, InvenItem before) {
		UI_Utill.SetCompareStatData(after, null, _statLabel2, before);
	}

	public void OnClickConfirm () {
		UI_Utill.Destroy<PopItemUpgrade>();
		// PopItemUpgrade is closed before PopItemInfo, so PopItemInfo is closed last.
		UI_Utill.Destroy<PopItemInfo>();	// 재장착 여부 물어보기 위해 제일 마지막에 닫아준다.
	}
}
