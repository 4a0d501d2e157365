/*
 * Bare raid popup: pop creates the prefab and returns this component without any data. Start ties
 * the back key to closing and fades the popup in, and OnDestroy removes that tie.
 */
using UnityEngine;

public class PopRaidInfo : MonoBehaviour {
    public UILabel _ourDamage;
    public UISprite _sprRank;
    public UILabel _ourRank;
    public UILabel _lblDesc;
    public UIGrid _rewardGrid;
	public RaidRewardUnit _raidRewardUnitTemplate;
    public UISlider _prgsBar;
    public UILabel _lblInitTime;
    public CharFrame3D _frame3D;

    public static PopRaidInfo pop() {
        GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopRaid");
        PopRaidInfo pop = obj.GetComponent<PopRaidInfo>();
        return pop;
    }

    void Start() {
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
        UI_Tweener.TweenAlpha(this.gameObject, 0.7f, 0f, 1.0f, null);
    }

    void OnDestroy() {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, onClickClose);
    }

    public void onClickClose() {
        Destroy(this.gameObject);
    }

    public void onClickChallenge() {

    }

    public void setData() {

    }
}
