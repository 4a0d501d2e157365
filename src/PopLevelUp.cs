/*
 * Shows the character level-up popup and applies the level-up values from a JSON object to the
 * player's data. The static pop entry point waits for any open item-get popup to close, then pop2
 * parses the fields, creates the popup from its prefab, fills the level and benefit rows through
 * SetLevel and SetBenfit, and writes level, friend cap, stamina and stats into PlayerHeros. The
 * popup's Unity lifecycle disables the joystick while it exists, fades it in, plays an effect and
 * sound, and can report level achievements on Google accounts. SetOpenEvent resizes the popup for
 * an optional unlocked-feature panel and pushes that level's tags to the lobby's button-effect
 * list.
 */
using System;
using UnityEngine;

public class PopLevelUp : MonoBehaviour {
    [SerializeField]
    public UISprite _sprBg = null;
    [SerializeField]
    public UILabel[] _levelupText = new UILabel[3];
    [SerializeField]
    public UIWidget _widgetAddEvent = null;
    [SerializeField]
    public UISprite _sprAddEventIcon = null;
    [SerializeField]
    public UILabel _addEventTitle = null;
    [SerializeField]
    public UILabel _addEventDesc = null;
    [SerializeField]
    public UIButton _btnConfirm = null;

    /// <summary>
    /// Chooses which caption SetBenfit writes and into which label row; NONE writes an empty string
    /// into row 1.
    /// </summary>
    public enum LevelupBenefit {
        NONE,
        CUR_STAMINA,
        MAX_STAMINA,
        FRIEND
    }

    /// <summary>
    /// The close listener removes itself on its first call, so pop2 runs once per pop call even if
    /// the item popup closes again later.
    /// </summary>
    public static void pop(JSONObject charInfo)
    {
        // 팝업 떠있으면 닫힐때 까지 기다림
        var go = UI_Utill.GetComponentFromRoot<popItemGetList>(false);
        if(go != null) {
            EventManager.addEventListener("popItemGetList_close", (e) => {
                EventManager.removeEventListener(e);
                pop2(charInfo);
            });
        } else {
            pop2(charInfo);
        }
    }

    private static void pop2(JSONObject charInfo) {
        // Every value starts at -1 so a field missing from charInfo can be recognised later; the
        // stats below are only applied when the value is 0 or more.
        int max_cost = -1;
        int max_friend = -1;
        int attack = -1;
        int defence = -1;
        int hp = -1;
        int evade = -1;
        int cri = -1;
        int cri_dmg = -1;
        int battle_point = -1;
        int max_stamina = -1;
        int stamina = -1;
        int level = -1;

        if (charInfo.HasField("max_stamina"))
            max_stamina = (int)charInfo["max_stamina"].n;
        if (charInfo.HasField("stamina"))
            stamina = (int)charInfo["stamina"].n;
        if (charInfo.HasField("level"))
            level = (int)charInfo["level"].n;
        if (charInfo.HasField("max_cost"))
            max_cost = (int)charInfo["max_cost"].n;
        if (charInfo.HasField("max_friend"))
            max_friend = (int)charInfo["max_friend"].n;
        if (charInfo.HasField("attack"))
            attack = (int)charInfo["attack"].n;
        if (charInfo.HasField("defence"))
            defence = (int)charInfo["defence"].n;
        if (charInfo.HasField("hp"))
            hp = (int)charInfo["hp"].n;
        if (charInfo.HasField("evade"))
            evade = (int)charInfo["evade"].n;
        if (charInfo.HasField("cri"))
            cri = (int)charInfo["cri"].n;
        if (charInfo.HasField("cri_dmg"))
            cri_dmg = (int)charInfo["cri_dmg"].n;
        if (charInfo.HasField("battle_point"))
            battle_point = (int)charInfo["battle_point"].n;

        // The popup is created before the benefit checks because SetLevel and SetBenfit write
        // straight into its labels; the level row is written even when "level" was absent and is
        // still -1.
        var popup = PopLevelUp.Create();
        // level
        popup.SetLevel(level);
        PlayerHeros.Player.Status.LV = level;
        PlayerHeros.Player.UpdateNickname();

        // max friend
        PopLevelUp.LevelupBenefit benefit = LevelupBenefit.NONE;
        // As with max stamina, an absent "max_friend" (left at -1) changes nothing.
        if(max_friend > 0 && PlayerHeros.MaxFriend != max_friend) {
            benefit = PopLevelUp.LevelupBenefit.FRIEND;
            // Friend and max-stamina benefits both write label row 2, so when both change in one
            // level-up, the max-stamina line replaces the friend line.
            popup.SetBenfit(benefit, PlayerHeros.MaxFriend, max_friend);
            PlayerHeros.MaxFriend = max_friend;
        }

        // max stamina
        if (max_stamina > 0 && PlayerHeros.MaxStamina != max_stamina) {
            benefit = PopLevelUp.LevelupBenefit.MAX_STAMINA;
            popup.SetBenfit(benefit, PlayerHeros.MaxStamina, max_stamina);
            PlayerHeros.MaxStamina = max_stamina;
        }

        // stamina
        int before_stamina = PlayerHeros.CurStamina;
        // Inside a dungeon scene the shown "before" stamina is lowered by the current grade's
        // Energy and clamped at 0; for example CurStamina 5 with Energy 8 becomes 0.
        if (Application.loadedLevelName.Contains("Dungeon")) {
            // ms_DungeonGradeID is used as a 1-based index into GradeData.
            var g_data = DungeonInfoDialog._aData.GradeData[DungeonScene.ms_DungeonGradeID - 1];
            if (g_data != null) {
                before_stamina -= g_data.Energy;
                if (before_stamina < 0)
                    before_stamina = 0;
            }

        }
        // Current stamina is only shown and written when it rises; with before 0 and stamina 30
        // the row reads 0 >> 30, while a missing "stamina" (-1) is lower than any non-negative
        // before value.
        if (before_stamina < stamina) {
            benefit = PopLevelUp.LevelupBenefit.CUR_STAMINA;
            popup.SetBenfit(benefit, before_stamina, stamina);
            PlayerHeros.CurStamina = stamina;
        }

        if (attack >= 0)
            PlayerHeros.Player.Stat.ATK = attack;
        if (defence >= 0)
            PlayerHeros.Player.Stat.DEF = defence;
        if (hp >= 0)
            PlayerHeros.Player.Stat.HP = hp;
        if (evade >= 0)
            PlayerHeros.Player.Stat.EVADE = evade;
        if (cri >= 0)
            PlayerHeros.Player.Stat.CRI = cri;
        if (cri_dmg >= 0)
            PlayerHeros.Player.Stat.CRIDG = cri_dmg;
        if (battle_point >= 0)
            PlayerHeros.Player.Status.BattlePoint = battle_point;
        // Recomputes the equipped totals after the base stats above have been overwritten.
        PlayerHeros.Player.CalcEquipedStat();
    }

    /// <summary>
    /// Creates the popup and fills the level and one benefit row in a single call, unlike the
    /// parameterless overload that pop2 fills step by step.
    /// </summary>
    public static PopLevelUp Create(int level, LevelupBenefit benefit, int benefitBeforeValue, int benefitNextValue) {
        var go = NGUIScene.AddChild("Prefabs/UI/etc/PopLevelUp", false);
        var popup = go.GetComponent<PopLevelUp>();
        popup.SetLevel(level);
        popup.SetBenfit(benefit, benefitBeforeValue, benefitNextValue);
        return popup;
    }

    public static PopLevelUp Create() {
        var go = NGUIScene.AddChild("Prefabs/UI/etc/PopLevelUp", false);
        var popup = go.GetComponent<PopLevelUp>();
        return popup;
    }

    /// <summary>
    /// The joystick stays disabled until OnDestroy re-enables it; the popup fades its alpha from 0
    /// to 1 over 0.4 seconds.
    /// </summary>
    void Start() {
        PlayerControlManager.ActivateJoystick(false);
        gameObject.SetActive(true);
        UI_Tweener.TweenAlpha(gameObject, 0.4f, 0f, 1f);
        AudioLive.PlayClip("UI_LvUp_Character", true);

        if(UserAccount.AccountType == PLATFORM_ACCOUNT_TYPE.Google) {
            int lv = PlayerHeros.Player.Status.LV;
            // Achievements are only loaded on exact multiples of 10 up to 50, such as 10, 20, 30,
            // 40 and 50.
            if(lv <= 50 && (lv % 10) == 0) {
                UnityEngine.Social.LoadAchievements(OnLoadAcheiveMents);
            }
        }

#pragma warning disable 0618
        var effect = (GameObject)Resources.Load(string.Format("Prefabs/_Effects/LevelUp_Effect01"), typeof(GameObject));
#pragma warning restore 0618
        // The effect prefab gets render queue 4100 before it is added as a child at a fixed offset
        // inside the popup.
        UI_Utill.setRenderQ(effect, 4100);
        var eggEffect = NGUITools.AddChild(gameObject, effect);
        eggEffect.transform.localPosition = new Vector3(-105, 212, 0);
    }

    private void OnDestroy() {
        PlayerControlManager.ActivateJoystick(true);
    }

    /// <summary>
    /// Walks every multiple of 10 up to the current level and reports 100% progress for each
    /// achievement id that does not appear in the loaded list; at level 30 this checks the 10, 20
    /// and 30 ids.
    /// </summary>
    void OnLoadAcheiveMents(UnityEngine.SocialPlatforms.IAchievement[] callback) {
        int curLev = PlayerHeros.Player.Status.LV;

        string strid = string.Empty;
        // Above 50 no case matches, so strid keeps the level-50 id from the previous pass.
        for(int i = 10; i <= curLev; i += 10) { // 10, 20, 30, ... 50
            switch(i) {
                case 10:
                strid = "ACHIEVEMENT_ID_LEVEL_10";
                break;
                case 20:
                strid = "ACHIEVEMENT_ID_LEVEL_20";
                break;
                case 30:
                strid = "ACHIEVEMENT_ID_LEVEL_30";
                break;
                case 40:
                strid = "ACHIEVEMENT_ID_LEVEL_40";
                break;
                case 50:
                strid = "ACHIEVEMENT_ID_LEVEL_50";
                break;
            }

            bool isComplete = true;
            foreach(UnityEngine.SocialPlatforms.IAchievement id in callback) {
                if(id.id == strid) {
                    isComplete = false;
                    break;
                }
            }
            if(isComplete) {
                UnityEngine.Social.ReportProgress(strid, 100.0f, (bool success) => {
                    if (!success) {
                        TELSAVAN.Log ("ReportProgress Failed");
                    }
                });
            }
        }
    }

    public void SetLevel(int iLevel) {
        // 레벨
        string SetLvText = LocalizeManager.Format("{0} : {1} [e07829]>>[-] [88fe08]{2}[-]", LocalizeManager.Translate("리더 레벨"), iLevel - 1, iLevel);
        _levelupText [0].text = SetLvText;
        SetOpenEvent(iLevel);
    }

    public void SetBenfit(LevelupBenefit benefit, int before, int next) {
        string text = string.Empty;
        // Row 1 holds current stamina and row 2 holds either max stamina or max friends.
        int benefitIndex = 1;
        switch(benefit) {
            case LevelupBenefit.CUR_STAMINA:
                text = LocalizeManager.Format("{0} : {1} [e07829]>>[-] [88fe08]{2}[-]", "현재 스테미너", before, next);
                benefitIndex = 1;
                break;
            case LevelupBenefit.MAX_STAMINA:
                text = LocalizeManager.Format("{0} : {1} [e07829]>>[-] [88fe08]{2}[-]", "최대 스테미너", before, next);
                benefitIndex = 2;
                break;
            case LevelupBenefit.FRIEND:
                text = LocalizeManager.Format("{0} : {1} [e07829]>>[-] [88fe08]{2}[-]", "최대 친구수", before, next);
                benefitIndex = 2;
                break;
        }
        _levelupText[benefitIndex].text = text;
    }


    public void SetOpenEvent(int nLevel) {
        LevelLimitInfo data = LevelLimitData.GetData(nLevel);

        // With no data, or data not marked to show, the popup shrinks to height 361, the confirm
        // button moves to -41, and the extra panel is hidden; otherwise it grows to 514 with the
        // button at -192.
        if(data == null || data.Show == false) {
            _sprBg.height = 361;
            _btnConfirm.transform.localPosition = new Vector3(0, -41, 0);
            _widgetAddEvent.gameObject.SetActive(false);
            return;
        }
        
        _widgetAddEvent.gameObject.SetActive(true);
        _sprBg.height = 514;
        _btnConfirm.transform.localPosition = new Vector3(0, -192, 0);
        _addEventTitle.text = data.Title;
        _addEventDesc.text = data.Desc;

        // The lobby's shared list is rebuilt from this level's tags with duplicates dropped, and
        // the lobby is only told to refresh when at least one tag exists and a LobbyMain is found.
        LobbyMain._btnEfftsList.Clear();
        for(int i = 0; i < data.Tags.Count; i++) {
            if(LobbyMain._btnEfftsList.Contains(data.Tags[i]) == false) {
                LobbyMain._btnEfftsList.Add(data.Tags[i]);
            }
        }
        if(LobbyMain._btnEfftsList.Count > 0) {
            var lobby = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
            if(lobby != null) {
                lobby.SetButtonEffect();
            }
        }
    }

    /// <summary>
    /// Destroying the object triggers OnDestroy, which re-enables the joystick.
    /// </summary>
    public void OnClickClose() {
        Destroy(gameObject);
    }
}
