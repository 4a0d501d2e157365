/*
 * Shows the VIP level-up popup with one buff icon for each buff granted at the current VIP level.
 * pop instantiates the prefab and fills it through SetData at once, before Unity calls Start.
 * Start later disables the joystick, fades the popup in and adds the effect. OnDestroy re-enables
 * the joystick.
 */
using UnityEngine;

public class PopVipLevelUp : MonoBehaviour {
    [SerializeField]
    public UILabel _levelup = null;
    public UILabel _desc = null;
    public UIGrid _scrollGrid = null;

    public static void pop() {
        var go = NGUIScene.AddChild("Prefabs/UI/etc/PopVipLevelUp", true);
        var charInfo = go.GetComponent<PopVipLevelUp>();
        charInfo.SetData();
    }

    void Start() {
        PlayerControlManager.ActivateJoystick(false);
        UI_Tweener.TweenAlpha(gameObject, 0.4f, 0f, 1f);
        AudioLive.PlayClip("UI_LvUp_Character", true);
#pragma warning disable 0618
        var effect = (GameObject)Resources.Load(string.Format("Prefabs/_Effects/LevelUp_Effect01"), typeof(GameObject));
#pragma warning restore 0618
        // The effect prefab gets render queue 4000 before it is cloned under the popup.
        UI_Utill.setRenderQ(effect, 4000);
        var eggEffect = NGUITools.AddChild(gameObject, effect);
        eggEffect.transform.localPosition = new Vector3(-105, 195, 0);
    }

    private void OnDestroy() {
        PlayerControlManager.ActivateJoystick(true);
    }

    public void SetData() {
        _levelup.text = "Level " + VIP_Manager.vip_lv;
        _desc.text = LocalizeManager.Translate("아래의 버프들이 24시간 동안 활성화 됩니다.");

        // Every icon becomes a child of the grid. Reposition runs once after the loop, so it lays
        // out all the icons in a single pass.
        var buffPrefab = (GameObject)Resources.Load("Prefabs/UI/etc/BuffIcon", typeof(GameObject));

        var datas = BuffManager.GetVipBuffs(VIP_Manager.vip_lv);
        foreach(var d in datas) {
            var buffIcon = NGUITools.AddChild(_scrollGrid.gameObject, buffPrefab);
            var btn = buffIcon.GetComponent<BuffIcon>();
            btn.SetBuff(d, null);
        }

        _scrollGrid.Reposition();
    }

    public void OnClickClose() {
        Destroy(gameObject);
    }
}
