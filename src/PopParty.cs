/*
 * Builds the party-setup screen shared by the dungeon, labyrinth, arena, crusade and guild raid
 * scenes, and routes each party query to the matching party class for the loaded scene. Static
 * entry points (CameraAni, OpenPartyInfo, AddParty, RemoveParty, CheckAndAddRemove) find the live
 * PopParty instance under the UI root and act on it. Adding or removing a member runs in a fixed
 * order: update the panels, recompute total battle power, notify the caller, refresh the
 * formation, then reapply leader skill effects. Leader skill effects are always cleared before
 * they are reapplied. The CheckLeaderSkill and UpdateLeaderSkillStat pair share the pMembers field
 * for this work.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

public class PopParty : MonoBehaviour
{
    #region variables

    /// <summary>
    /// Picks which camera move CameraSequence plays: CAT_NONE finishes at once, CAT_ALL plays
    /// "Party_Camera" forward and moves the UI up, and CAT_ALL_REVERSE plays it backward and moves
    /// the UI down.
    /// </summary>
    public enum CAM_ANI_TYPE
    {
        CAT_NONE = 0,
        CAT_ALL,
        CAT_ALL_REVERSE
    }

    /// <summary>
    /// None is what CurPartyType returns when the loaded scene matches none of the known party
    /// scenes.
    /// </summary>
    public enum PartyType
    {
        Dungeon = 0, Labyrinth, Arena, Crusade, GuildRaid,
        None
    }

    /// <summary>
    /// Worked out from the loaded scene name on every read, so it follows scene changes with no
    /// caching; for example, a scene named "Arena" gives PartyType.Arena.
    /// </summary>
    public static PartyType CurPartyType
    {
        get
        {
            if (Application.loadedLevelName == "Worldmap") return PartyType.Dungeon;
            if (Application.loadedLevelName == "Labyrinth") return PartyType.Labyrinth;
            if (Application.loadedLevelName == "Arena") return PartyType.Arena;
            if (Application.loadedLevelName == "Crusade") return PartyType.Crusade;
            if (Application.loadedLevelName == "GuildRaid") return PartyType.GuildRaid;

            return PartyType.None;
        }
    }

    /// <summary>
    /// Records the last finished MoveUpForPartySelect direction: "Up" after the raise, "Down" after
    /// the lowering, and empty before either has run.
    /// </summary>
    public static string MoveUp = string.Empty;
    public GameObject _root;
    public UIGrid _panelGrid;
    public UILabel _lblStat;
    public UILabel _lblLeaderSkill;
    public UILabel _lblFormation;
    public UISprite _sprGuildBuffMark;

    /// <summary>
    /// Each panel may hold an _actor; null panels and panels with no actor are skipped by the
    /// formation and leader checks.
    /// </summary>
    [HideInInspector]
    public Party_Panel[] _partyPanels;
    public static int needStamina = 0;
    public const int MAX_PARTY_COUNT = 5;

    protected GameObject _bg3d;

    protected bool bWaitNetwork = false;

    /// <summary>
    /// Holds the caller's callback until onAniComplete runs it once and clears it; a new
    /// CameraSequence call before that replaces it.
    /// </summary>
    Action _OnStepCompleted = null;

    protected GameObject FrmObj;
    /// <summary>
    /// Holds the objects that MoveUpForPartySelect(true) hid, so the lowering pass turns back on
    /// only those and leaves objects that were already hidden alone.
    /// </summary>
    List<GameObject> _moveHidelist = new List<GameObject>();


    /// <summary>
    /// If no PopParty exists under the root, nothing plays and On_StepCompleted is never invoked.
    /// </summary>
    public static void CameraAni(CAM_ANI_TYPE sequence, Action On_StepCompleted = null)
    {
        PopParty popParty = UI_Utill.GetComponentFromRoot<PopParty>(false);
        if (popParty != null) popParty.CameraSequence(sequence, On_StepCompleted);
    }

    /// <summary>
    /// The callback is stored before the switch, so onAniComplete can fire it even on the
    /// synchronous CAT_NONE path.
    /// </summary>
    void CameraSequence(CAM_ANI_TYPE sequence, Action On_StepCompleted = null)
    {
        _OnStepCompleted = On_StepCompleted;
        switch (sequence)
        {
            case CAM_ANI_TYPE.CAT_NONE:
                this.onAniComplete();
                break;

            case CAM_ANI_TYPE.CAT_ALL:
                MoveUpForPartySelect(true);
                StartCoroutine(userFocusCamera(false, "Party_Camera"));
                break;

            case CAM_ANI_TYPE.CAT_ALL_REVERSE:
                MoveUpForPartySelect(false);
                StartCoroutine(userFocusCamera(true, "Party_Camera"));
                break;
        }
    }

    /// <summary>
    /// Hides the wait indicator that userFocusCamera showed, then runs the stored callback and
    /// clears it.
    /// </summary>
    private void onAniComplete()
    {
        WaitPrgs.hide();
        if (_OnStepCompleted != null)
            _OnStepCompleted();
        _OnStepCompleted = null;
    }

    /// <summary>
    /// Shows the wait indicator, plays the named clip on the "party_camera" child of "Unitparty",
    /// and polls each frame until the clip ends, then calls onAniComplete.
    /// </summary>
    IEnumerator userFocusCamera(bool isReverse, string aniName)
    {
        WaitPrgs.show(false, false);

        GameObject root = GameObject.Find("Unitparty");
        Transform kTrans = root.transform.Find("party_camera");
        Camera pcamera = kTrans.camera;
        Animation pAnimation = pcamera.GetComponent<Animation>();

        if (isReverse)
        {
            // A negative speed makes the clip run backward from its end toward time 0.
            pAnimation[aniName].speed = -1.0f;
        }
        else
        {
            pAnimation[aniName].speed = 1.0f;
        }

        // Play is called first and the start time is set after it, so the reverse branch starts
        // from the clip's end.
        pAnimation.Play(aniName);

        float t = 0;
        float l = pAnimation[aniName].length;

        if (isReverse)
        {
            // Starting at the full length lets the reverse clip run down to 0; the loop ends when
            // the clip's time reaches 0 or less.
            pAnimation[aniName].time = l;
            while (true)
            {
                t = pAnimation[aniName].time;
                if (t <= 0f)
                {
                    this.onAniComplete();
                    break;
                }
                yield return null;
            }
        }
        else
        {
            // Forward completion counts frame deltaTime rather than reading the clip time; with a
            // 1.5-second clip at 60 fps it ends after about 90 frames.
            while (true)
            {
                t += Time.deltaTime;
                if (t >= l)
                {
                    this.onAniComplete();
                    break;
                }
                yield return null;
            }
        }
    }

    public static void FormationInfo()
    {
    }

    /// <summary>
    /// With fade, On_EnterPartyInfo runs mid-fade and On_PartyInfoCompleted when the fade finishes;
    /// without it both run at once in that same order.
    /// </summary>
    public static void OpenPartyInfo(bool fade = true)
    {
        WaitPrgs.show(false, false);

        if (fade)
        {
            AutoFade.StartFade(Color.black, null, new Action(On_EnterPartyInfo), new Action(On_PartyInfoCompleted));
        }
        else
        {
            On_EnterPartyInfo();
            On_PartyInfoCompleted();
        }
    }

    /// <summary>
    /// Unlike OpenPartyInfo, no enter step runs; only the completion handler runs, after the fade
    /// or at once.
    /// </summary>
    public static void ClosePartyInfo(bool fade = true)
    {
        WaitPrgs.show(false, false);

        if (fade)
        {
            AutoFade.StartFade(Color.black, null, null, new Action(On_PartyInfoCompleted));
        }
        else
        {
            On_PartyInfoCompleted();
        }
    }

    /// <summary>
    /// Turns the lobby panel back on before handing off to the party class for the current scene;
    /// PartyType.None reaches no handler.
    /// </summary>
    public static void On_PartyInfoCompleted()
    {
        LobbyMain lobbyMain = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lobbyMain != null) lobbyMain.gameObject.SetActive(true);

        switch (CurPartyType)
        {
            case PartyType.Dungeon: PopDungeonParty.On_PartyInfoCompleted(); break;
            case PartyType.Arena: PopArenaParty.On_PartyInfoCompleted(); break;
            case PartyType.Crusade: PopCrusadeParty.On_PartyInfoCompleted(); break;
            case PartyType.GuildRaid: PopGuildRaidParty.On_PartyInfoCompleted(); break;
            case PartyType.Labyrinth: PopLabyrinthParty.On_PartyInfoCompleted(); break;
        }
    }

    /// <summary>
    /// Sends the enter step to the party class for the current scene; PartyType.None does nothing.
    /// </summary>
    public static void On_EnterPartyInfo()
    {
        switch (CurPartyType)
        {
            case PartyType.Dungeon: PopDungeonParty.On_EnterPartyInfo(); break;
            case PartyType.Arena: PopArenaParty.On_EnterPartyInfo(); break;
            case PartyType.Crusade: PopCrusadeParty.On_EnterPartyInfo(); break;
            case PartyType.GuildRaid: PopGuildRaidParty.On_EnterPartyInfo(); break;
            case PartyType.Labyrinth: PopLabyrinthParty.On_EnterPartyInfo(); break;
        }
    }

    /// <summary>
    /// Returns FormationType.Normal when the scene is PartyType.None.
    /// </summary>
    public static FormationType GetBattleFormation()
    {
        FormationType formation = FormationType.Normal;

        switch (CurPartyType)
        {
            case PartyType.Dungeon: formation = PopDungeonParty.GetBattleFormation(); break;
            case PartyType.Arena: formation = PopArenaParty.GetBattleFormation(); break;
            case PartyType.Crusade: formation = PopCrusadeParty.GetBattleFormation(); break;
            case PartyType.GuildRaid: formation = PopGuildRaidParty.GetBattleFormation(); break;
            case PartyType.Labyrinth: formation = PopLabyrinthParty.GetBattleFormation(); break;
        }

        return formation;
    }

    /// <summary>
    /// Returns null for PartyType.None; the arrays returned may contain null entries for empty
    /// slots, which callers filter out.
    /// </summary>
    public static CActor[] GetBattleMembers()
    {
        switch (CurPartyType)
        {
            case PartyType.Dungeon: return PopDungeonParty.GetBattleMembers();
            case PartyType.Arena: return PopArenaParty.GetBattleMembers();
            case PartyType.Crusade: return PopCrusadeParty.GetBattleMembers();
            case PartyType.GuildRaid: return PopGuildRaidParty.GetBattleMembers();
            case PartyType.Labyrinth: return PopLabyrinthParty.GetBattleMembers();
        }

        return null;
    }



    public void SetActive(bool isActive)
    {
        _root.SetActive(isActive);
    }

    /// <summary>
    /// Called by AutoFade when the back-button fade finishes; subclasses override it to leave the
    /// screen.
    /// </summary>
    protected virtual void OnExitFade()
    {

    }

    public virtual void SetFormation()
    {

    }

    public virtual void SetFormation(FormationType formation)
    {

    }


    /// <summary>
    /// Stays false until SetData has finished, so toggle callbacks that come before the first
    /// SetData are ignored.
    /// </summary>
    bool isInit = false;
    /// <summary>
    /// Maps the clicked formation toggle to a FormationType by its GameObject name and passes it to
    /// SetFormation.
    /// </summary>
    public void OnCheckFormation()
    {
        if (!isInit) return;

        if (UIButton.current == null) return;

        UIToggle SourceToggle = UIButton.current.gameObject.GetComponent<UIToggle>();
        // Toggles also report when they switch off, so only the toggle that has just turned on is
        // acted on.
        if (!SourceToggle.value) return;

        string sName = SourceToggle.gameObject.name;
        // A toggle whose name matches none of the four names falls back to Attack.
        FormationType formation = FormationType.Attack;
        if (sName == "1btnToggleAttack")
        {
            formation = FormationType.Attack;
        }
        else if (sName == "3btnToggleBalance")
        {
            formation = FormationType.Balance;
        }
        else if (sName == "4btnToggleDefence")
        {
            formation = FormationType.Defence;
        }
        else if (sName == "2btnToggleNormal")
        {
            formation = FormationType.Normal;
        }

        SetFormation(formation);
    }


    #region popLeaderSkill

    protected PopFormation popFormation;
    protected PopLeaderSkill popLeaderSkill;
    /// <summary>
    /// The leader popup opens only when some panel's actor GameObject is named "Player"; otherwise
    /// a message box is shown.
    /// </summary>
    public void OnClickLeaderSkill()
    {
        bool bExist = false;

        if (_partyPanels != null)
        {
            for (int i = 0; i < _partyPanels.Length; i++)
            {
                if (_partyPanels[i] != null && _partyPanels[i]._actor != null)
                {
                    if (_partyPanels[i]._actor.gameObject.name == "Player")
                    {
                        bExist = true;
                        break;
                    }
                }
            }
        }

        if (bExist)
        {
            // Skips creating the popup when one already exists under the root, so repeated clicks
            // do not stack popups.
            if (UI_Utill.GetComponentFromRoot<PopLeaderSkill>(false) == null)
            {
                GameObject popObj = NGUIScene.AddChild("Prefabs/UI/Party/PopLeaderSkill", false);

                popLeaderSkill = popObj.GetComponent<PopLeaderSkill>();
                // Closing the popup reapplies leader effects and totals, while a change in it only
                // updates the leader skill label.
                popLeaderSkill.OnClosed = this.UpdateLeaderSkillStat;
                popLeaderSkill.OnChanged = LabelLeaderSkillInfo;
            }
        }
        else
        {
            popMsgBox.Pop(LocalizeManager.Translate("no leader character"), "MT_OK");
        }
    }

    #endregion popLeaderSkill

    /// <summary>
    /// Fades to black and runs OnExitFade when the fade finishes.
    /// </summary>
    public virtual void OnClickBackBtn()
    {
        AutoFade.StartFade(Color.black, OnExitFade);
    }

    public virtual void OnClickEnter()
    {

    }

    /// <summary>
    /// Selects the toggle matching the current formation, marks each panel's battle position, and
    /// only then sets isInit so OnCheckFormation starts to respond.
    /// </summary>
    public virtual void SetData()
    {
        FormationType formation = GetBattleFormation();
        CActor[] pMember = GetBattleMembers();

        string toggleName = string.Empty;
        if (formation == FormationType.Attack)
        {
            toggleName = "1btnToggleAttack";
        }
        else if (formation == FormationType.Balance)
        {
            toggleName = "3btnToggleBalance";
        }
        else if (formation == FormationType.Defence)
        {
            toggleName = "4btnToggleDefence";
        }
        else
        {
            toggleName = "2btnToggleNormal";
        }

        // This is the reverse of the name mapping in OnCheckFormation; Normal and any unmatched
        // formation both select "2btnToggleNormal".
        UIToggle targetToggle = UI_Utill.findGameObjectRecursively(this.gameObject, toggleName).GetComponent<UIToggle>();
        targetToggle.startsActive = true;
        targetToggle.value = true;

        SetFomationLabel(formation, pMember);

        isInit = true;
    }

    public virtual void SetOneData(int ind)
    {

    }

    
    /// <summary>
    /// Reads the formation and members from the store for each party type; for Labyrinth and None
    /// the formation stays PlayerHeros.Formation and the member array stays null.
    /// </summary>
    public void SetFomationLabel()
    {
        FormationType formation = PlayerHeros.Formation;
        CActor[] pMember = null;

        if (CurPartyType == PartyType.Dungeon)
        {
            formation = PlayerHeros.Formation;
            pMember = PlayerHeros.PlayMember;
        }
        else if (CurPartyType == PartyType.Arena)
        {
            // In the arena, the attack or defence team is chosen by the group type that
            // PopArenaParty has currently selected.
            if (PopArenaParty.ArenaGroupType == PopArenaParty.GroupType.Attack)
            {
                formation = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.formation;
                pMember = MonoSingleton<ArenaManager>.instance.MyAttackTeamInfo.group;
            }
            else
            {
                formation = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.formation;
                pMember = MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.group;
            }
        }
        else if (CurPartyType == PartyType.Crusade)
        {
            formation = CrusadeManager.MyBattleTeamInfo.formation;
            pMember = CrusadeManager.MyBattleTeamInfo.group;
        }
        else if (CurPartyType == PartyType.GuildRaid)
        {
            formation = GuildRaidManager.MyBattleTeamInfo.formation;
            pMember = GuildRaidManager.MyBattleTeamInfo.group;
        }

        SetFomationLabel(formation, pMember);
    }

    /// <summary>
    /// BattleManager.MemberBattlePosInfo gives a per-actor flag for the formation, and each filled
    /// panel is told its flag; panels without an actor are left unchanged.
    /// </summary>
    public void SetFomationLabel(FormationType formation, CActor[] pMember)
    {
        if (_partyPanels == null) return;

        Dictionary<CActor, bool> battlePos = BattleManager.MemberBattlePosInfo(formation, pMember);

        for (int i = 0; i < _partyPanels.Length; i++)
        {
            if (_partyPanels[i] != null && _partyPanels[i]._actor != null)
            {
                bool bFormation = battlePos[_partyPanels[i]._actor];
                _partyPanels[i].SetFormation(bFormation);
            }
        }
    }
    

    /// <summary>
    /// Searches by reference equality on the panel's actor and returns the first match, or null
    /// when no panel holds the actor.
    /// </summary>
    public Party_Panel GetPartyPanel(CActor actor)
    {
        for (int i = 0; i < _partyPanels.Length; i++)
        {
            if (_partyPanels[i]._actor == actor)
            {
                return _partyPanels[i];
            }
        }
        return null;
    }

    public virtual bool AddParty(CActor actor, int nI)
    {
        return false;
    }

    public virtual void RemoveParty(Party_Panel partyUI)
    {

    }

    /// <summary>
    /// The panel is tested with Unity's object truth check, so a missing panel does not reach the
    /// virtual RemoveParty.
    /// </summary>
    public void RemoveParty(CActor actor)
    {
        Party_Panel partyUI = GetPartyPanel(actor);
        if (partyUI) RemoveParty(partyUI);
    }

    /// <summary>
    /// Fades the party panel out over 0.3 seconds, changes the layout when the fade ends, waits 0.1
    /// seconds, then fades it back in over 0.3 seconds.
    /// </summary>
    public void MoveUpForPartySelect(bool up)
    {
        // The tweens and positions use the PopParty found under the root, while the child lookups
        // search this object's own hierarchy.
        PopParty party = UI_Utill.GetComponentFromRoot<PopParty>(false);
        if (!party.gameObject.activeSelf) party.gameObject.SetActive(true);

        if (up)
        {
            // The list is rebuilt on each raise, so only objects active at that moment are
            // recorded for restoring.
            _moveHidelist.Clear();

            UI_Tweener.TweenAlpha(party.gameObject, 0.3f, 1, 0, delegate ()
            {
                GameObject go = UI_Utill.findGameObjectRecursively(gameObject, "btnDungeon");

                if (go != null)
                    if (go.activeSelf) _moveHidelist.Add(go);

                go = UI_Utill.findGameObjectRecursively(gameObject, "btnBack");

                if (go != null)
                    if (go.activeSelf) _moveHidelist.Add(go);

                go = UI_Utill.findGameObjectRecursively(gameObject, "Rival");

                if (go != null)
                    if (go.activeSelf) _moveHidelist.Add(go);

                go = UI_Utill.findGameObjectRecursively(gameObject, "FormationBtns");

                if (go != null)
                    if (go.activeSelf) _moveHidelist.Add(go);

                LobbyMain lobbyMainPanel = UI_Utill.GetComponentFromRoot<LobbyMain>(false);

                if (lobbyMainPanel != null)
                {
                    go = lobbyMainPanel.gameObject;

                    if (go != null)
                    {
                        if (go.activeSelf) _moveHidelist.Add(go);
                    }
                }

                // Hiding happens only after collecting, so an object that was already inactive is
                // never recorded and is never turned on later.
                foreach (GameObject display in _moveHidelist)
                {
                    display.SetActive(false);
                }

                GameObject total_stat = UI_Utill.findGameObjectRecursively(gameObject, "atk_power");

                // While raised, the panel sits at y 160 and the attack-power label at y 103;
                // lowering puts them back at y 0 and y 225.
                total_stat.transform.localPosition = new Vector3(0, 103, 0);
                party.gameObject.transform.localPosition = new Vector3(0, 160, 0);

                DelayedCall.delayCall(party.gameObject, 0.1f, delegate()
                {
                    UI_Tweener.TweenAlpha(party.gameObject, 0.3f, 0, 1, null);
                });

                // Set inside the fade callback, so MoveUp only changes once the fade-out has
                // finished.
                MoveUp = "Up";
            });
        }
        else
        {
            // Restores every object hidden by the last raise and empties the list, so a second
            // lowering has nothing to restore.
            UI_Tweener.TweenAlpha(party.gameObject, 0.3f, 1, 0, delegate ()
            {
                foreach (GameObject display in _moveHidelist)
                {
                    display.SetActive(true);
                }
                _moveHidelist.Clear();

                GameObject total_stat = UI_Utill.findGameObjectRecursively(gameObject, "atk_power");
                total_stat.transform.localPosition = new Vector3(0, 225, 0);
                party.gameObject.transform.localPosition = new Vector3(0, 0, 0);

                DelayedCall.delayCall(party.gameObject, 0.1f, delegate ()
                {
                    UI_Tweener.TweenAlpha(party.gameObject, 0.3f, 0, 1, null);
                });

                MoveUp = "Down";
            });
        }

    }

    /// <summary>
    /// Toggles membership: PopAllyParty.GetIndex returns -1 when the actor is not in the current
    /// members, so the actor is added; otherwise it is removed.
    /// </summary>
    public static void CheckAndAddRemove(CActor actor, Action<bool, int> onFinish)
    {
        CActor[] pMember = GetBattleMembers();
        int nI = PopAllyParty.GetIndex(actor, pMember);
        if (nI == -1)
        {
            AddParty(actor, onFinish);
        }
        else
        {
            RemoveParty(actor, onFinish);
        }
    }

    /// <summary>
    /// Places the actor in the first empty slot, found by searching the members for null, subject
    /// to the player-level slot gates.
    /// </summary>
    public static void AddParty(CActor actor, Action<bool, int> onFinish)
    {
        CActor[] pMember = GetBattleMembers();

        int nI = PopAllyParty.GetIndex(actor, pMember);
        if (nI == -1)
        {
            nI = PopAllyParty.GetIndex(null, pMember);

            LevelLimitInfo lv3Data = LevelLimitData.GetDataByTag("ThirdParty");
            LevelLimitInfo lv4Data = LevelLimitData.GetDataByTag("FourthParty");

            // Rejects the add when there is no empty slot (nI < 0) or the slot is locked by level;
            // for example, at player level 10 with a "ThirdParty" level of 15, an empty slot at
            // index 3 is refused.
            if (PlayerHeros.Player.Status.LV < lv3Data.Level && nI >= 3 ||
                PlayerHeros.Player.Status.LV < lv4Data.Level && nI >= 4 ||
                nI < 0)
            {
                popMsgBox.Pop(LocalizeManager.Translate("빈 슬롯이 없습니다."), "MT_OK");
            }

            else
            {
                // The result handler is called directly with result code 0 and no data, so the
                // success path runs at once.
                On_AddMemberToParty(0, null, actor, nI, onFinish);
            }
        }
        else
        {
            // Reaching this branch means the actor is already in the party, which is only logged.
            TELSAVAN.LogError("AddParty(CActor actor, System.Action onFinish)");
        }
    }
            
    /// <summary>
    /// Removes the actor from the slot it holds; an actor that is not a member is only logged.
    /// </summary>
    public static void RemoveParty(CActor actor, Action<bool, int> onFinish)
    {
        CActor[] pMember = GetBattleMembers();
        int nI = PopAllyParty.GetIndex(actor, pMember);
        if (nI == -1)
        {
            TELSAVAN.LogError("RemoveParty(CActor actor, System.Action onFinish)");
        }
        else
        {
            On_DelMemberToParty(0, null, actor, nI, onFinish);
        }
    }

    /// <summary>
    /// Only result code 0 changes anything; for that code the panels, total power, caller callback,
    /// formation and leader effects are updated in that order.
    /// </summary>
    static void On_AddMemberToParty(int rcode, JSONObject data, CActor actor, int index, Action<bool, int> onFinish)
    {
        if (rcode == 0)
        {
            TELSAVAN.Log("몬스터추가 OK");

            PopParty p_Panel = UI_Utill.GetComponentFromRoot<PopParty>(false);
            p_Panel.AddParty(actor, index);
            p_Panel.UpdateTotalStat();

            // The caller learns of the add, with its slot index, before the formation and leader
            // effects are refreshed.
            if (onFinish != null) onFinish(true, index);
            p_Panel.SetFormation();
            p_Panel.UpdateLeaderSkillStat();
        }
    }

    /// <summary>
    /// Mirrors On_AddMemberToParty, but passes false to onFinish so callers can tell a removal from
    /// an add.
    /// </summary>
    static void On_DelMemberToParty(int rcode, JSONObject data, CActor actor, int index, Action<bool, int> onFinish)
    {
        if (rcode == 0)
        {
            TELSAVAN.Log("몬스터삭제 OK");

            PopParty p_Panel = UI_Utill.GetComponentFromRoot<PopParty>(false);
            p_Panel.RemoveParty(actor);
            p_Panel.UpdateTotalStat();

            if (onFinish != null) onFinish(false, index);
            p_Panel.SetFormation();
            p_Panel.UpdateLeaderSkillStat();
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Drops empty slots from the current members before totalling their battle power.
    /// </summary>
    public void UpdateTotalStat()
    {
        CActor[] pMembers = GetBattleMembers();

        List<CActor> tMembers = pMembers.Where(m => m != null).ToList<CActor>();

        UpdateTotalStat(tMembers);
    }

    /// <summary>
    /// A null list is replaced by the non-null PlayerHeros.PlayMember entries; a friend is appended
    /// to the list given, so the caller's own list grows.
    /// </summary>
    public void UpdateTotalStat(List<CActor> Members, CActor friend = null)
    {
        if (Members == null)
            Members = PlayerHeros.PlayMember.Where(m => m != null).ToList<CActor>();

        if (friend != null)
            Members.Add(friend);

        float atk_buff = 0;
        float hp_buff = 0;

        // The attack and HP guild buff values here only decide whether the guild buff mark is
        // shown; for example, attack 0 and HP 5 shows it, and 0 and 0 hides it.
        if (GuildManager._myGuildInfo != null && GuildManager._myGuildInfo.buff_list.Count > 0)
        {
            GuildOwnBuffInfo buffData = GuildManager._myGuildInfo.GetBuff("Attack");

            if (buffData != null)
                atk_buff = buffData.value;

            buffData = GuildManager._myGuildInfo.GetBuff("Hp");

            if (buffData != null)
                hp_buff = buffData.value;

            if ((atk_buff + hp_buff) == 0)
                _sprGuildBuffMark.gameObject.SetActive(false);
            else
                _sprGuildBuffMark.gameObject.SetActive(true);
        }
        else
        {
            _sprGuildBuffMark.gameObject.SetActive(false);
        }

        int battlePoint = 0;
        // The total is the plain sum of each member's GetBattlePoint, with no guild buff added
        // here.
        foreach (CActor pActor in Members)
        {
            battlePoint += pActor.GetBattlePoint();
        }

        string highlight_color = "[FF0000]";
        // The label wraps the translated title in NGUI colour markup, with [FF0000] to start red
        // and [-] to end it, and "N0" groups digits so 12345 shows as "12,345" in English
        // cultures.
        _lblStat.text = highlight_color + LocalizeManager.Translate("전투력") + "[-] " + battlePoint.ToString("N0") + "   ";
    }

    /// <summary>
    /// Filled by CheckLeaderSkill and then read by UpdateLeaderSkillStat, so CheckLeaderSkill must
    /// run first in each update.
    /// </summary>
    protected List<CActor> pMembers = null;
    /// <summary>
    /// Returns the first member whose IsPlayer is true, or null when none is.
    /// </summary>
    protected CActor IsExistLeader(List<CActor> pMembers)
    {
        CActor pLeader = null;

        for (int i = 0; i < pMembers.Count; i++)
        {
            if (pMembers[i].IsPlayer)
            {
                pLeader = pMembers[i];
                break;
            }
        }

        return pLeader;
    }
    /// <summary>
    /// A null leader shows the translated "none" text; a leader whose skill data is missing leaves
    /// the label as it was.
    /// </summary>
    protected void LabelLeaderSkillInfo(CActor leader)
    {
        if (leader != null)
        {
            LeaderSkillInfo info = LeaderSkillData.GetData(leader.Status.LeaderSkillId);

            if (info != null)
            {
                _lblLeaderSkill.text = info.DescStr(leader.Status.LeaderSkillLV);
            }
        }
        else
        {
            _lblLeaderSkill.text = LocalizeManager.Translate("없음");
        }
    }

    /// <summary>
    /// Stores the non-null battle members in pMembers, finds the leader, and updates the leader
    /// skill label.
    /// </summary>
    protected CActor CheckLeaderSkill()
    {
        pMembers = GetBattleMembers().Where(m => m != null).ToList<CActor>();

        CActor pLeader = IsExistLeader(pMembers);

        LabelLeaderSkillInfo(pLeader);

        return pLeader;
    }

    public virtual void UpdateLeaderSkillStat()
    {
        CActor pLeader = CheckLeaderSkill();
        // Without a leader, effects that were applied earlier are cleared and stats recomputed.
        if (pLeader == null)
        {
            // Each member recalculates after the clear, so stats drop the leader bonuses they had
            // before.
            ClearLeaderSkillEffect(pMembers);
            foreach (CActor m in pMembers)
            {
                m.CalcLeaderEffect();
            }
            UpdateTotalStat();
            return;
        }

        // Clearing before applying rebuilds effects from the start on each call, instead of adding
        // to those already present.
        ClearLeaderSkillEffect(pMembers);
        ApplyLeaderSkillEffect(pMembers, pLeader);

        UpdateTotalStat();
    }

    /// <summary>
    /// Works on a filtered copy, so the caller's list is left unchanged; the leader is the first
    /// CHero, not the IsPlayer check used by the instance method.
    /// </summary>
    public static void UpdateLeaderSkillStat(List<CActor> _members)
    {
        _members = _members.Where(m => m != null).ToList<CActor>();

        CActor pLeader = null;

        for (int i = 0; i < _members.Count; i++)
        {
            if (_members[i] is CHero)
            {
                pLeader = _members[i];
                break;
            }
        }

        // With no CHero among the members, existing effects are neither cleared nor recalculated.
        if (pLeader != null)
        {
            ClearLeaderSkillEffect(_members);
            ApplyLeaderSkillEffect(_members, pLeader);
        }
    }
        
    /// <summary>
    /// Writes one warning per target member with the effect type and member name; the type argument
    /// is not part of the message.
    /// </summary>
    protected static void PrintMembers(LeaderEffectInfo einfo, List<CActor> tMembers, string type)
    {
        foreach (CActor m in tMembers)
        {
            TELSAVAN.LogWarning(einfo.Effect_Type + " : " + m.Status.NAME);
        }
    }

    public static void ClearLeaderSkillEffect(List<CActor> pMembers)
    {
        foreach (CActor m in pMembers)
        {
            m.ClearLeaderEffect();
        }
    }

    /// <summary>
    /// For each effect entry, adds one CLeaderEffect to each matching member, so a member matched
    /// by several entries gets several effects; then every member recalculates.
    /// </summary>
    protected static void ApplyLeaderSkillEffect(List<CActor> pMembers, CActor leader)
    {
        if (leader == null) return;

        LeaderSkillInfo info = LeaderSkillData.GetData(leader.Status.LeaderSkillId);

        // Missing skill data returns before any effect is added or recalculated.
        if (info == null)
        {
            TELSAVAN.LogError("LeaderSkillInfo is null = " + leader.Status.LeaderSkillId);
            return;
        }

        List<CActor> tMembers = null;

        foreach (LeaderEffectInfo einfo in info.LeaderEffectList)
        {   
            tMembers = GetLeaderSkillTargetMembers(einfo, pMembers);

            for (int i = 0; i < tMembers.Count; i++)
            {
                tMembers[i].AddLeaderEffect(MakeLeaderEffect(tMembers[i], einfo, info, leader.Status.LeaderSkillLV));
            }
        }

        // Recalculation runs for all members, including those no entry matched.
        foreach (CActor m in pMembers)
        {
            m.CalcLeaderEffect();
        }
    }

    protected static CLeaderEffect MakeLeaderEffect(CActor m, LeaderEffectInfo einfo, 
                                                    LeaderSkillInfo info, int lv)
    {
        return new CLeaderEffect(m, einfo, info, lv);
    }

    /// <summary>
    /// Picks members by Target_Type: "All" copies the list, "Attr" and "Class" match Target_Value
    /// exactly, and the Grade and Level types compare against Target_Value as a number.
    /// </summary>
    protected static List<CActor> GetLeaderSkillTargetMembers(LeaderEffectInfo einfo, 
                                                                List<CActor> pMembers)
    {
        List<CActor> tMembers = null;
        IEnumerable<CActor> matched = null;
        int nValue = 0;

        switch (einfo.Target_Type)
        {
            case "All":
                tMembers = pMembers.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType All");
                break;

            case "Attr":
                matched = pMembers.Where(m => m.Status.ATTR == einfo.Target_Value);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Attr");
                break;

            case "Class":
                matched = pMembers.Where(m => m.Status.CLASS == einfo.Target_Value);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Class");
                break;

            // Bounds are inclusive: a Target_Value of "3" selects members of grade 3 and above,
            // while Grade_Down with "3" selects grade 3 and below; a non-numeric value makes
            // Convert.ToInt32 throw.
            case "Grade_Up":
                nValue = Convert.ToInt32(einfo.Target_Value);
                matched = pMembers.Where(m => m.Status.GRADE >= nValue);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Grade_Up");
                break;

            case "Grade_Down":
                nValue = Convert.ToInt32(einfo.Target_Value);
                matched = pMembers.Where(m => m.Status.GRADE <= nValue);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Grade_Down");
                break;

            case "Level_Up":
                nValue = Convert.ToInt32(einfo.Target_Value);
                matched = pMembers.Where(m => m.Status.LV >= nValue);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Level_Up");
                break;

            case "Level_Down":
                nValue = Convert.ToInt32(einfo.Target_Value);
                matched = pMembers.Where(m => m.Status.LV <= nValue);
                tMembers = matched.ToList<CActor>();

                PrintMembers(einfo, tMembers, "TargetType Level_Down");
                break;

            // An unknown Target_Type logs an error and returns null.
            default:
                TELSAVAN.LogError("wrong LeaderSkill ActiveType = " + einfo.Target_Value);
                break;
        }

        return tMembers;
    }

    #endregion functions
}
