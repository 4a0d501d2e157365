/*
 * Builds the lobby when the scene object wakes. Awake sets up audio, networking and the UI root,
 * then starts InitScene, which spawns the player, creates one NPC per child of NPC_Dummy and adds
 * a LobbyManager. It then either continues or starts a tutorial, or calls EnterLobby, which binds
 * websocket events to the LobbyManager, requests event data and runs pending notices and popups.
 * NPCs are kept in static collections so the static helpers (GetNpc, GoNpc, UpdateNpcIcon,
 * NPC_OpenDialog) can reach them from other screens. OnDisable empties those collections and
 * destroys the scene root.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LobbyScene : Scene
{
    /// <summary>
    /// 로비 NPC.
    /// </summary>
    static Dictionary<string, CNPC> m_LobbyNPCList = new Dictionary<string, CNPC>();
    /// <summary>
    /// The same NPCs as the dictionary, in creation order; ShowLobbyNPCs walks this list rather
    /// than the dictionary.
    /// </summary>
    static List<CNPC> m_LobbyNPCs = new List<CNPC>();

    private LobbyMain m_lobbyMain = null;
    private LobbyManager m_lobbyManager = null;

    /// <summary>
    /// Set by GameObject.Find("Lobby") in InitScene and destroyed in OnDisable. PlayerSpawn looks
    /// up its spawn_dummy child.
    /// </summary>
    public static GameObject _lobyySceneRoot = null;
    /// <summary>
    /// True until the first EnterLobby, which runs the purchase-error check and opens the event
    /// page once, then clears it.
    /// </summary>
    public static bool FromLogin = true;

	// Use this for initialization
	void Awake ()
    {
        // Reset on every Awake; OnLevelWasLoaded sets it to true afterwards.
        isWasLoaded = false;
        TELSAVAN.Log("Awake");
        AutoResolution.ResolutionView();
        AudioLive.PlayBgMusic("bgm_Main", 0f, 0f);

        ClientNet.InitNet();
        NGUIScene.ResetNGUI();
        StartCoroutine(InitScene());

        AnalyticsManager.Get().SendView("LobbyScene", string.Empty);
	}

    void OnLevelWasLoaded(int level)
    {
        TELSAVAN.Log("OnLevelWasLoaded = " + level);
        isWasLoaded = true;
    }


    void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled lobby stops reacting to costume
        // expiry.
        CostumeTimer.costumeEndCallback += On_CostumeTimeOver;
    }

    void OnDisable()
    {
        // The statics persist across scene loads. Without this clear, the next CreateLobbyNPCs
        // would call Dictionary.Add with the same child names, which throws on duplicate keys.
        m_LobbyNPCList.Clear();
        m_LobbyNPCs.Clear();
        PlayerFriends.Deactivate();
        PlayerAllyMonList.Deactivate();

        Destroy(_lobyySceneRoot);
        _lobyySceneRoot = null;

        LobbyManager.Clear();
        CostumeTimer.costumeEndCallback -= On_CostumeTimeOver;
        AudioLive.UnloadClips();
    }

    void Update()
    {
    }

    /// <summary>
    /// Polls ResourceDB.IsLoadedAssets once per frame, starts InitScene once it is true, then
    /// leaves the loop.
    /// </summary>
    IEnumerator WaitForAssetDownload()
    {
        while(true)
        {
            if(ResourceDB.IsLoadedAssets == true)
            {
                StartCoroutine(InitScene());
                break;
            }
            yield return null;
        }

    }

    void InitLobbyConnection()
    {
        // Every lobby message goes to m_lobbyManager, so InitScene must have added that component
        // before EnterLobby reaches here.
        ClientNet.webSocket.On_RecvEntry = m_lobbyManager.On_Entry;
        ClientNet.webSocket.On_RecvAddOtherPlayer = m_lobbyManager.On_AddOtherPlayer;
        ClientNet.webSocket.On_RecvDelOtherPlayer = m_lobbyManager.On_DelOtherPlayer;
        ClientNet.webSocket.On_RecvMoveToTarget = m_lobbyManager.On_MoveToTarget;
        ClientNet.webSocket.On_RecvMoveByJoystick = m_lobbyManager.On_MoveByJoystick;
        ClientNet.webSocket.On_RecvCharMove = m_lobbyManager.On_CharMove;

        ClientNet.webSocket.LobbyPomeloConnect(false);

        // Coming back from Worldmap, Labyrinth or Farm also sends a dungeon leave request after
        // the lobby connection is made.
        if (SceneHistoryManager.GetPrevScene() == "Worldmap" ||
            SceneHistoryManager.GetPrevScene() == "Labyrinth" ||
            SceneHistoryManager.GetPrevScene() == "Farm")
        {
            ClientNet.webSocket.REQ_Dungeon_Leave();
        }
    }

    IEnumerator InitScene()
    {
        TELSAVAN.Log("InitScene");
        // Must run before PlayerSpawn, which searches this root for spawn_dummy.
        _lobyySceneRoot    = GameObject.Find("Lobby");

        PlayerHeros.Prepare();

        PlayerHeros.Player.SetActive(true);
        PlayerHeros.Player.ShowNickname(true);

        PopLeaderSkill.LeaderSkillUIDToID();

        NGUIScene.AddChild("Prefabs/Lobby/LobbyMain", true);
        m_lobbyMain = NGUIScene.GetPanel("LobbyMain") as LobbyMain;
        if (m_lobbyMain != null)
        {
            m_lobbyMain.Open();
            m_lobbyMain.HideItem((int)LobbyMain.HideType.SHOW_ALL);
            m_lobbyMain.CreateMiniMapRenderrer();
        }
        PlayerSpawn();

        PlayerControlManager.onTarget = PlayerHeros.Player;
        PlayerControlManager.StartControl();

        // Control starts paused. In this class only EnterLobby resumes it, so on the tutorial
        // paths input stays paused here.
        PlayerControlManager.Pause();

        SceneSetting scSet = this.GetComponent<SceneSetting>();
        PlayerControlManager.StartCameraView(scSet);

        if (PlayerHeros.Player.bNeedFaceSnapRefresh == true)
        {
            PlayerHeros.Player.FaceSnapShot(null);
        }
        PlayerHeros.Player.SetLobbyMoveSpeed();

        // Added before EnterLobby, which activates it and binds its handlers to the websocket.
        m_lobbyManager = gameObject.AddComponent<LobbyManager>();

        GameObject LobbyNPCs = new GameObject("LobbyNPCs");
        CreateLobbyNPCs(LobbyNPCs);

        // Three outcomes: an in-progress tutorial continues, or a LobbyEnter tutorial starts, or
        // the normal lobby opens. The empty blocks mean both tutorial paths skip EnterLobby.
        if (CheckContinueTutorial())
        { }
        else if (TutorialManager.StartTutorial(TutorialCondition.LobbyEnter))
        { }
        else
        {
            EnterLobby();
        }
        
        // Dispatched only after the NPCs exist, so a GoNpc listener waiting on this event can find
        // its target.
        EventManager.dispatchEvent("onLobbyScene", null);

        // The login music is unloaded 1.5 seconds after setup, while the main music started in
        // Awake keeps playing.
        yield return new WaitForSeconds(1.5f);
        AudioLive.UnloadClip("bgm_Login");

    }

    bool CheckContinueTutorial()
    {
        // Tuto_SummonMonster resumes as is. Tuto_FirstField is advanced one step before returning
        // true.
        if (TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_SummonMonster) == true) return true;
        if (TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField) == true) 
        {
            TutorialManager.OnNextStep(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Hides the player, NPCs, manager and main panel, the reverse of the first four steps of
    /// EnterLobby.
    /// </summary>
    void TutorialScreen()
    {
        PlayerHeros.Player.SetActive(false);
        ShowLobbyNPCs(false);
        m_lobbyManager.Activate(false);
        m_lobbyMain.Close();
    }

    void EnterLobby()
    {
        TELSAVAN.Log(" = EnterLobby");

        PlayerHeros.Player.SetActive(true);
        ShowLobbyNPCs(true);
        m_lobbyManager.Activate(true);
        m_lobbyMain.Open();

        GuildRaidManager.EndRaidBattleToDialogOpen();

        TELSAVAN.Log("USN: " + UserAccount.USN);        
        // Without a USN, the socket connection and the /lobby_enter request are skipped, but
        // quests and popups below still run.
        if (string.IsNullOrEmpty(UserAccount.USN) == false)
        {
            InitLobbyConnection();

            GetEventData();
        }

        QuestManager.UpdateQuestFromSrv(null);
        // A pending notify action takes precedence, so the event popup target is handled only when
        // there is no action. TargetEvent is cleared whatever its value, and only "Shop_Crystal"
        // opens a shop.
        if (PecoNotifySystem.postAction != PecoNotifyAction.None)
        {
            PlayPecoNotifyAction();
        }
        else if (EventPopup.TargetEvent.IsNullOrEmpty() == false)
        {
            if (EventPopup.TargetEvent == "Shop_Crystal")
            {
                PopShop.pop(false, "crystal");
            }

            EventPopup.TargetEvent = string.Empty;

        }

        FindTimeOverCostume();
        if (PopSummon.free_equip_gacha_reset == -1) PopSummon.check(null);
        // Pairs with the Pause in InitScene.
        PlayerControlManager.Resume();

        // Runs only on the first lobby entry after login.
        if (FromLogin)
        {
            PlatformServiceInst.GetIAP().CheckPurchaseError();
            FromLogin = false;
            EventPageWindow.Open();
        }

        PopAttendance.LobbyPop(null);

        TELSAVAN.Log ("@@@@@@@@@@@@@@@@@@@@@@@@@ Lobby");
    }

	void PlayerSpawn()
    {
        // Vector3.zero means no stored position. The first spawn picks one and stores it, and
        // later entries reuse that stored position.
        if (PlayerHeros.LastLobbyPosition == Vector3.zero)
        {
            Transform trans = _lobyySceneRoot.transform.FindChild("spawn_dummy");
            if (trans != null)
            {
                if (TutorialManager.IsPrgsTutorial(-1) == true)
                {
                    // When IsPrgsTutorial(-1) is true, the player spawns exactly on the dummy,
                    // raised 0.2 units.
                    PlayerHeros.LastLobbyPosition = trans.position + new Vector3(0, 0.2f, 0);
                }
                else
                {
                    // Example: with Range 3, x and z are each offset by a value between -3 and 3
                    // and y by 0.2, so players are spread around the dummy.
                    float range = trans.GetComponent<SpawnRange>().Range;
                    Vector3 rand = new Vector3(
                                    Utils.RandomRange(-range, range),
                                    0.2f,
                                    Utils.RandomRange(-range, range));

                    PlayerHeros.LastLobbyPosition = trans.position + rand;
                }

                PlayerHeros.Player.StartSpawn(PlayerHeros.LastLobbyPosition);
            }
            else
            {
                TELSAVAN.LogError("spawn_dummy not found!");
            }
        }
        else
        {
            PlayerHeros.Player.StartSpawn(PlayerHeros.LastLobbyPosition);
        }
	}

    void GetEventData()
    {
        Dictionary<string, object> dicOpt = new Dictionary<string, object>();
        ClientNet.webServer.PostRqeust("/lobby_enter", dicOpt, OnGetEventData, true, 3f);
    }

    void OnGetEventData(string strData)
    {
        // Success means rcode 0 with a data field. Any other rcode, or a missing data field, goes
        // to the shared return handler. A response without rcode is ignored.
        JSONObject jsonResult = new JSONObject(strData, -2, false, false);
        if (jsonResult.HasField("rcode"))
        {
            int rcode = (int)jsonResult["rcode"].n;
            if (rcode == 0 && jsonResult.HasField("data"))
            {
                JSONObject objData = jsonResult["data"];

                if (objData.HasField("notification"))
                {
                    // The notification count is stored before the red dot refresh that reads it.
                    PlayerHeros._newNotification = (int)objData["notification"].n;
                    RedDotMgr.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
                }

                if (objData.HasField("event"))
                {
                    // Wraps the event payload under an EventData key before passing it to SetEvt.
                    ServerValueListData.SetEvt(
                        "{EventData:" + objData["event"].ToString() + "}"
                        );

                    // The reply arrives asynchronously, so the panel and the parsed data are
                    // checked first.
                    if (ServerValueListData.EventData != null && m_lobbyMain != null)
                    {
                        m_lobbyMain.SetHotTimeEvt();
                    }

                }
            }
            else
            {
                ClientNet.webServer.PublicReturnHandler(strData, null, null);
            }
        }
    }

    void CreateLobbyNPCs(GameObject LobbyNPCs)
    {
        if (LobbyNPCs == null)
        {
            TELSAVAN.LogError("LobbyNPCs is null");
            return;
        }

        // Each child's name picks the NPC to create and becomes its dictionary key, so names must
        // be unique.
        Transform dummy = GameObject.Find("NPC_Dummy").transform;

        for(int i = 0; i < dummy.childCount; ++i)
        {
            Transform element = dummy.GetChild(i);

            CNPC npc = ActorManager.CreateNPC(element.name, element);
            // Uses Unity's object truth test, so a null or destroyed NPC is skipped and not
            // registered.
            if (npc)
            {
                m_LobbyNPCList.Add(element.name, npc);
                m_LobbyNPCs.Add(npc);
                npc.WaitForPlayer();
                npc.transform.parent = LobbyNPCs.transform;
                npc.ShowNickname(true);
            }
        }
    }

    void ShowLobbyNPCs(bool active)
    {
        for(int i = 0; i < m_LobbyNPCs.Count; ++i)
        {
            m_LobbyNPCs[i].SetActive(active);
        }
    }

    /// <summary>
    /// Unknown names are ignored silently.
    /// </summary>
    public static void NPC_OpenDialog(string npcName, string type)
    {
        if (m_LobbyNPCList.ContainsKey(npcName) == false)
        { return; }

        CNPC npc = m_LobbyNPCList[npcName];
        PlayerHeros.Player.OpenDialog(npc, type);
    }

    public static void UpdateNpcIcon()
    {
        // Does nothing unless the LobbyMain panel is present, since every mark goes to its
        // minimap.
        LobbyMain lobby = NGUIScene.GetPanel("LobbyMain") as LobbyMain;
        if(lobby == null)
        {
            return;
        }

        // Each NPC first gets its icon cleared and a minimap mark chosen by its key, with markNpc
        // as the fallback. Quest icons are applied afterwards.
        foreach (var item in m_LobbyNPCList)
        {
            item.Value.ShowStatusIcon(string.Empty);

            if (item.Key == "Toby")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markToby");
            }
            else if (item.Key == "Roadwin")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markRoadwin");
            }
            else if (item.Key == "Nike")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markNike");
            }
            else if(item.Key == "Ortar")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markFarm");
            }
            else if(item.Key == "CraftWorker")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markShop");
            }
            else if(item.Key == "Hougenwuei")
            {                
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markArena");
            }
            else if (item.Key == "Millenia")
            {
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markGuild");
            }
            else
            {
                lobby._miniMapRender.addMark(item.Value, "MiniMap/markNpc");
            }
        }

        // Quest NPCs not in the lobby are skipped because GetNpc returns null for them.
        List<QuestInfo> acceptQuests = QuestManager.GetAcceptableQuestInfos(string.Empty, "Normal", string.Empty);
        for (int i = 0; i < acceptQuests.Count; ++i)
        {
            CNPC npc = GetNpc(acceptQuests[i].QuestNpc);
            if (npc)
            {
                npc.ShowNickname(true);
                npc.ShowStatusIcon("Quest");
                lobby._miniMapRender.addMark(npc, "MiniMap/markQuest");
            }
        }
        // Reward NPCs of completed quests are processed after those with acceptable quests.
        List<QuestInfoOngoing> completeQuests = QuestManager.GetCompleteQuestInfos("Normal", string.Empty);
        for(int i = 0; i < completeQuests.Count; ++i)
        {
            CNPC npc = GetNpc(completeQuests[i].data.RewardNpc);
            if(npc)
            {
                npc.ShowNickname(true);
                npc.ShowStatusIcon("QuestComplete");
                lobby._miniMapRender.addMark(npc, "MiniMap/markQuestComplete");
            }
        }
    }


    /// <summary>
    /// Returns null for names not registered by CreateLobbyNPCs.
    /// </summary>
    public static CNPC GetNpc(string name)
    {
        if (m_LobbyNPCList.ContainsKey(name) == false)
        {
            return null;
        }

        return m_LobbyNPCList[name];
    }

    public static void GoNpc(string npcName)
    {
        // 로비씬으로 넘어간 상태에서만 이동.
        if (Application.loadedLevelName == "Lobby")
        {
            CNPC npc = LobbyScene.GetNpc(npcName);
            if (npc != null)
            {
                PlayerHeros.Player.AutoMoveToPosition(npc);
                PecoNewsPanel.moveNPC = string.Empty;
            }
        }
        // 로비씬으로 넘어가면서 이동.
        else
        {
            // Clearing first leaves a single pending move. The listener removes itself and calls
            // GoNpc again once InitScene dispatches onLobbyScene.
            EventManager.clearEventListener("onLobbyScene");
            EventManager.addEventListener("onLobbyScene", (e) =>
            {
                EventManager.removeEventListener(e);                
                LobbyScene.GoNpc(npcName);
            });

            AutoFade.LoadLevelAdditive("Lobby", Color.black, null);
            if (ChatObject.IsOpened)
            {
                ChatObject.CloseChat();
            }            
        }
    }

    /// <summary>
    /// With a null argument every collision box is enabled. Otherwise every box except the target's
    /// is disabled, and the target's box is left as it is.
    /// </summary>
    public static void SetAutoMoveTarget(CNPC aNPC)
    {
        foreach (var item in m_LobbyNPCList)
        {
            if (item.Value.m_ColliionBox != null)
            {
                if (aNPC == null)
                {
                    item.Value.m_ColliionBox.enabled = true;
                }
                else if (item.Value != aNPC)
                {
                    item.Value.m_ColliionBox.enabled = false;
                }
            }
            else
            {
                TELSAVAN.LogError("m_ColliionBox is null!!!");
            }
        }
    }

    /// <summary>
    /// On entry, each expired costume in the inventory is passed to On_CostumeTimeOver, but only
    /// the equipped one leads to an unequip.
    /// </summary>
    void FindTimeOverCostume()
    {
        foreach (var item in PlayerInventory.CostumeItemList)
        {
            if (item.isTimeOver == true)
            {
                On_CostumeTimeOver(item.Id);
            }
        }
    }

    /// <summary>
    /// Reached both from the timer callback and from FindTimeOverCostume. It acts only when the
    /// expired id matches the equipped costume.
    /// </summary>
    public void On_CostumeTimeOver(string id)
    {
        InvenItem Costumeitem = PlayerHeros.Player.GetDecorationItem(DecorationSlot.Costume);
        if (Costumeitem != null)
        {
            if (Costumeitem.Id != id) return;
            UnEquipCoustum();
        }
        
    }

    void UnEquipCoustum()
    {
        // An empty id for the Body slot asks the server to unequip. The local unequip waits for
        // rcode 0 in On_ResCostumeUnEquip.
        ClientNet.webServer.REQ_CostumeEquip(string.Empty, "Body", On_ResCostumeUnEquip, false);
    }

    public void On_ResCostumeUnEquip(int rcode, JSONObject data)
    {
        if (rcode != 0) return;

        PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);
    }

    public void PlayPecoNotifyAction()
    {
        // OpenBag only falls through to the reset. MoveToNPC reads PecoNotifySystem.moveNPC but
        // clears PecoNewsPanel.moveNPC.
        switch (PecoNotifySystem.postAction)
        {
            case PecoNotifyAction.MoveToNPC:
                CNPC npc = GetNpc(PecoNotifySystem.moveNPC);
                PlayerHeros.Player.AutoMoveToPosition(npc);
                PecoNewsPanel.moveNPC = string.Empty;
                break;
            case PecoNotifyAction.OpenBag:
                break;
            case PecoNotifyAction.OpenQuest_Daily:
                m_lobbyMain.OnClick_Event();
                break;

        }
        // Reset so the same action does not run again on the next lobby entry.
        PecoNotifySystem.postAction = PecoNotifyAction.None;
    }
}
