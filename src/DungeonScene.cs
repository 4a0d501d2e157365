/*
 * Runs one dungeon visit in Unity. It builds the random tile map, the UI panels, the minimap and
 * the hero. It then turns hero callbacks for collisions, finished collect animations and battle
 * readiness into item pickups, trigger actions and battle starts. Control follows OnBattleReady, a
 * fade, BattleScenePrepare, DungeonBattle, BattleEnd, PlayItemAnimation and MonsterDieEvent; a
 * boss kill continues through FinishStage, OnStageFinish, the reward panel and CleanEndToWorldmap
 * back to Worldmap. Static flags (IsBattle, IsPlayerDie), the shared battleMonster/dieMonster pair
 * and the dungeon ids are the state these steps hand to each other, and InitScene must run before
 * any hero callback fires.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class DungeonScene : Scene {
    /// <summary>
    /// Monster the hero is about to fight; set in OnBattleReady, read in BattleScenePrepare, and
    /// moved into dieMonster when a battle is won.
    /// </summary>
    private static CMonster battleMonster = null;
    /// <summary>
    /// Monster defeated in the last won battle; cleared by MonsterDieEvent, or hidden and removed
    /// from the field at the start of the next battle if still set.
    /// </summary>
    private static CMonster dieMonster = null;

    private Transform m_BattleField;

    private DungeonBattle m_BattleManager;

    /// <summary>
    /// Captured in OnBattleReady; decides the boss music, releasing auto move, skipping the resume
    /// after a win, and whether MonsterDieEvent finishes the stage.
    /// </summary>
    private bool m_LastHitMonsterIsBoss = false;
    /// <summary>
    /// Object the hero last touched (field item or trigger root); CollectAnimEnd consumes it and
    /// sets it back to null.
    /// </summary>
    GameObject m_LastHitItem = null;
    /// <summary>
    /// Result of RandomTile.GetBattleData for the current monster; BattleEnd reads its drop, exp,
    /// gold and monster list.
    /// </summary>
    RandomeTile.BattleData m_BattleData = null;
    GetItemDlg m_kGetItemDlg = null;


    public static bool IsBattle = false;
    public static bool IsPlayerDie = false;
    /// <summary>
    /// Set on every hero collision and not reset anywhere in this class.
    /// </summary>
    public static bool IsCollisionHit = false;

    /// <summary>
    /// Group, sub and grade ids together form the "group_sub_grade" stage key used for saving,
    /// quests and clear records.
    /// </summary>
    public static int ms_DungeonGroupID;
    public static int ms_DungeonSubID;
    public static int ms_DungeonGradeID;
    public int _miniMapStartAng;
    MiniMapRenderer _miniMapRender;
    GameObject miniMapObj;
    public static RandomeTile m_RandomTile = null;
    DungeonPanel panelDungeon;
    DungeonParty panelDungeonParty;
    RewardPanel rewardPanel = null;
    LoseRewardPanel loseRewardPanel = null;
    /// <summary>
    /// Exp and gold summed over each won battle; they are only shown by the defeat panel in
    /// PlayerDieEvent.
    /// </summary>
    private int m_nExp;
    private int m_nGold;
    /// <summary>
    /// Kept from updateQuestWithTemporary so OnQuestUpdate can read the updated quest list when the
    /// server answers.
    /// </summary>
    JSONObject m_updatedQuest;


    public static DungeonScene ms_Instance;

    /// <summary>
    /// Global setup (settings, resolution, NGUI reset, network) runs before InitScene, which builds
    /// NGUI panels and starts play.
    /// </summary>
    void Awake() {
        ms_Instance = this;
        GameSetting.Init(); 
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();
        ClientNet.InitNet();

        InitScene();

        AnalyticsManager.Get().SendView("DungeonScene", string.Empty);

        EventManager.dispatchEvent("OnOpenBattleField", null);
    }

    /// <summary>
    /// Toggles the dungeon panel, the party panel and the NameLabels child of the UI root together.
    /// </summary>
    public void ShowUI(bool bShow)
    {
        panelDungeon.gameObject.SetActive(bShow);
        panelDungeonParty.gameObject.SetActive(bShow);
        NGUIScene.GetUIRoot().transform.Find("NameLabels").gameObject.SetActive(bShow);
    }

    /// <summary>
    /// Clears the static instance and the hit label pool, zooms out the auto-move camera and
    /// unloads audio clips when the scene goes away.
    /// </summary>
    void OnDestroy()
    {
        ms_Instance = null;
        Label_HITPool.Clear();
        PlayerControlManager.AutoMove_ZoomOut();
        AudioLive.UnloadClips();
    }

    /// <summary>
    /// Polls once per frame until ResourceDB reports its assets loaded, then runs InitScene a
    /// single time.
    /// </summary>
    IEnumerator WaitForAssetDownload() {
        while (true) {
            if (ResourceDB.IsLoadedAssets)
            {
                InitScene();
                break;
            }
            yield return null;
        }
    }

    private Vector3 focusTarget;
    private GameObject focusObject;
    /// <summary>
    /// While focusObject is set, focusTarget is converted from main-camera viewport space into NGUI
    /// camera world space each frame so the UI marker stays over it.
    /// </summary>
    void Update() {
        if (focusObject != null)
        {
            Camera camera = Camera.main;
            Vector3 point = Vector3.zero;
            point = camera.WorldToViewportPoint(focusTarget);
            point = NGUIScene.GetCamera().ViewportToWorldPoint(point);
            // Zero depth keeps the marker on the UI plane.
            point.z = 0;
            
            focusObject.transform.position = point;

            // Only taps that do not land on NGUI widgets are treated as world taps.
            if (Input.GetMouseButtonDown(0) && NGUIScene.IsTouchHoverNGUI(Input.mousePosition) == false)
            {
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                // The mask 1 << layer index limits the ray to the Item layer within 100 units.
                bool isCheck = Physics.Raycast(ray, out hit, 100.0f, 1 << LayerMask.NameToLayer("Item"));

                if (isCheck)
                {
                    PlayerHeros.Player.MoveAndHit(hit.point, hit.transform.gameObject);
                }
            }
        }
    }

    void OnTutorialStep(ZEvent evt) {
    }

    void InitScene() {
        // World dungeons save the current stage key, e.g. group 3, sub 2, grade 1 is stored as
        // "3_2_1".
        if (WorldmapScene.ms_strDungeonType == "World")
        {
            string stageInfo = string.Format("{0}_{1}_{2}", ms_DungeonGroupID, ms_DungeonSubID, ms_DungeonGradeID);
            ExtendPlayerPrefs.SetString("stage", stageInfo);
        }


        ResetBgEffect();

        this.gameObject.AddComponent<Label_HITPool>();
        m_BattleManager = this.gameObject.AddComponent<DungeonBattle>();
        // DungeonBattle reports wins and losses through this delegate into BattleEnd.
        m_BattleManager.onBattleEndDelegator = BattleEnd;

        BattleManager.IsBattle = false;
        BattleManager.IsPlayerTurn = false;

        // Panels are created up front and the result panels closed at once; their callbacks lead
        // to On_CloseReward, On_Retry and On_CloseEvent.
        panelDungeon = DungeonPanel.Create();
        panelDungeon.ShowMiniMap(true);
        panelDungeonParty = DungeonParty.Create();
        panelDungeonParty.InitData(PlayerHeros.PlayMember);
        rewardPanel = RewardPanel.Create();
        rewardPanel.On_Click = On_CloseReward;
        rewardPanel.Close();
        loseRewardPanel = LoseRewardPanel.Create();
        loseRewardPanel.On_Retry = On_Retry;
        loseRewardPanel.On_Click = On_CloseEvent;
        loseRewardPanel.Close();

        m_kGetItemDlg = NGUIScene.AddChild("Prefabs/Dungeon/GetItemDlg").GetComponent<GetItemDlg>();
        m_kGetItemDlg.gameObject.SetActive(false);

        NGUIScene.ResetNGUI();

        // An existing RandomeTile on this object is reused, otherwise one is added; the reference
        // is static so other code can reach the map.
        m_RandomTile = this.GetComponent<RandomeTile>();
        if (m_RandomTile == null)
        {
            m_RandomTile = this.gameObject.AddComponent<RandomeTile>();
        }

        PlayDungeonSound(WorldmapScene.ms_strDungeonType);

        // 파티 로드
        PlayerHeros.Prepare();
        PlayerHeros.StartDungeon();
        PlayerHeros.DeactivateMember();

        CHero hero = PlayerHeros.Player;
        hero.SetActive(true);
        hero.ShowNickname(true); 
        hero.SetMoveSpeed(1f);

        // The map is cleared before Init so no earlier layout remains; the battle field transform
        // is cached for PrepareBattle.
        m_RandomTile.ClearMap();
        m_RandomTile.Init();
        m_BattleField = m_RandomTile.GetBattleField().transform;

        // Hero is placed at the map's start position and rotation before monsters begin to stroll.
        Transform st_pos = m_RandomTile.GetStartPosition();
        hero.transform.position = st_pos.position;
        hero.transform.rotation = st_pos.rotation;

        m_RandomTile.MonsterStartStroll();

        // Hero callbacks wire collisions, collect animation ends and battle readiness into this
        // scene.
        hero.onColliderHit = OnCollision;
        hero.mCollectAnimCallback = CollectAnimEnd;

        hero.onBattleReady = OnBattleReady;


        PlayerControlManager.StartControl();


        // Minimap prefab is instantiated and initialised with 20 and the start angle, the hero
        // gets a mark, and the map is handed the renderer.
        GameObject minimapObj = (GameObject)Resources.Load("Prefabs/UI/miniMapRenderer", typeof(GameObject));
        miniMapObj = GameObject.Instantiate(minimapObj) as GameObject;
        _miniMapRender = miniMapObj.GetComponent<MiniMapRenderer>();
        _miniMapRender.gameObject.SetActive(true);
        _miniMapRender.Init(20, _miniMapStartAng);
        _miniMapRender.addMark(PlayerHeros.Player, "MiniMap/markHero");
        m_RandomTile.SetOnMiniMap(_miniMapRender);

        // Shaders of the Field and Battle objects are refreshed only if those objects exist.
        GameObject rtMapObj = null;
        rtMapObj = GameObject.Find("Field");
        if (rtMapObj) { AssetBundleManager.RefreshShader(rtMapObj); }
        rtMapObj = GameObject.Find("Battle");
        if (rtMapObj) { AssetBundleManager.RefreshShader(rtMapObj); }

        PopBattlePause.On_ExitFunc = null;

        // Requires an object named SceneMain carrying SceneSetting for the camera view.
        SceneSetting sceneCamera = GameObject.Find("SceneMain").GetComponent<SceneSetting>();
        PlayerControlManager.StartCameraView(sceneCamera);

        TELSAVAN.Log("DUNGEON ENTER!!!");

        StartCoroutine(ShowGoArrow());

        // Effect preloading is skipped in dungeon test mode.
        if (GameSetting.IsDungeonTest == false)
        {
            StartCoroutine(EffectPreloading());
        }
    }

    /// <summary>
    /// A temporary BackgroundEffect is added only to call Reset and is destroyed right away.
    /// </summary>
    void ResetBgEffect()
    {
        BackgroundEffect background = this.gameObject.AddComponent<BackgroundEffect>();
        background.Reset();
        Destroy(background);
    }

    /// <summary>
    /// Warms up skill effects: it collects effect names from each non-passive skill of the party
    /// and of every dungeon monster, then spawns each name 30 units in front of the camera, waits
    /// 0.02 s and destroys it. Repeated names are spawned once per occurrence.
    /// </summary>
    IEnumerator EffectPreloading() {
        if (PlayerHeros.PlayMember == null)
            yield break;

        List<string> effectList = new List<string>();
        // Empty party slots are filtered out before reading skills.
        List<CActor> members = PlayerHeros.PlayMember.Where(m => m != null).ToList();
        foreach (CActor m in members) {
            foreach (SkillItem s in m.SkillItems) {
                if (s.SkillType != "Passive") {
                    var info = ActiveSkillData.GetData(s.Id);
                    if (info != null) {
                        AddEffectList(effectList, info);
                    }
                }

            }
        }

        int nCount = RandomeTile.DungeonMonsterList.Count;
        for (int i = 0; i < nCount; i++)
        {
            CMonster monster = RandomeTile.DungeonMonsterList[i].go.GetComponent<CMonster>();

            foreach (SkillItem s in monster.SkillItems)
            {
                if (s.SkillType != "Passive")
                {
                    var info = ActiveSkillData.GetData(s.Id);
                    if (info != null)
                    {
                        AddEffectList(effectList, info);
                    }
                }

            }
        }

        GameObject fcamera = PlayerControlManager.MainCamera;
        Vector3 pos = fcamera.gameObject.transform.position + fcamera.gameObject.transform.forward * 30f;

        for (int i = 0; i < effectList.Count; i++) {
            if (string.IsNullOrEmpty(effectList[i]) == false) {
                GameObject go = ResourceDB.GetInstance(effectList[i], pos, Quaternion.identity);
                if (go != null) {
                    // The wait only happens for a created instance, so a failed load costs no
                    // frame.
                    yield return new WaitForSeconds(0.02f);
                    Destroy(go);                
                }
            }
        }        
    }

    /// <summary>
    /// Walks each key's KeyEffectList and appends every non-empty Effect name; a null KeyList adds
    /// nothing.
    /// </summary>
    private void AddEffectList(List<string> effectList, ActiveSkillInfo info)
    {
        if (info.KeyList == null)
        {
            return;
        }

        for (int i = 0; i < info.KeyList.Count; i++)
        {
            for (int j = 0; j < info.KeyList[i].KeyEffectList.Count; j++)
            {
                string e = info.KeyList[i].KeyEffectList[j].Effect;
                if (string.IsNullOrEmpty(e) == false)
                {
                    effectList.Add(e);
                }
            }
        }
    }

    /// <summary>
    /// Shows the BG_arrow_01 marker at the hero until the hero first moves away from the start
    /// position, waits 0.5 s more, then removes it.
    /// </summary>
    IEnumerator ShowGoArrow()
    {
        Transform t = PlayerHeros.Player.transform;
        Vector3 pos = t.position;

        GameObject go = ResourceDB.GetInstance("BG_arrow_01", t.position, t.rotation);
        while (true)
        {
            if (pos != t.position)
            {
                yield return new WaitForSeconds(0.5f);
                break;
            }
            yield return null;
        }

        if (go != null)
        {
            Destroy(go);
        }
    }

    /// <summary>
    /// Remembers the item and starts the hero's gathering; CollectAnimEnd finishes the pickup when
    /// that animation ends.
    /// </summary>
    void OnHitItem(GameObject kObj) {
        m_LastHitItem = kObj;
        PlayerHeros.Player.gettingFieldItem(kObj); 
    }

    /// <summary>
    /// Runs as the fade callback started in OnBattleReady.
    /// </summary>
    void BattleScenePrepare() {
        TELSAVAN.LogWarning("BattleScenePrepare = " + battleMonster.Status.NAME);
        // Boss fights switch to boss music, reset the monster's camera, bring the UI and hero back
        // and stop auto move.
        if (m_LastHitMonsterIsBoss) {
            TELSAVAN.Log("booss battle");
            PlayDungeonSound("Boss");
            battleMonster.ResetPcam();
            ms_Instance.ShowUI(true);
            PlayerHeros.Player.SetActive(true);

            BossEffect.Remove();
            PlayerControlManager.ReleaseAutoMove();
        }
        else {
            PlayDungeonSound("Battle");
        }
        Vector3 dir = battleMonster.transform.position;
        PlayerHeros.Player.transform.LookAt(dir);

        // A dead monster still left from the previous battle is hidden and removed from the field
        // here.
        if (dieMonster != null) {
            dieMonster.SetActive(false);
            m_RandomTile.RemoveFieldMonster(dieMonster);
            dieMonster = null;
        }
        m_RandomTile.InBattle();
        IsBattle = true;

        // The minimap is hidden during battle and restored in BattleEnd after a win.
        miniMapObj.SetActive(false);
        panelDungeon.ShowMiniMap(false);

        // prepare monster group
        m_BattleData = m_RandomTile.GetBattleData(battleMonster);
        m_BattleManager.PrepareBattle(m_BattleField, m_LastHitMonsterIsBoss, m_BattleData.monster_list);

        PlayerHeros.Player.IsBattleReady = false;
    }

    /// <summary>
    /// On a win the fought monster becomes dieMonster, music and minimap come back, and drops, exp
    /// and gold are recorded. On a loss follow control is turned off and PlayerDieEvent takes over.
    /// </summary>
    void BattleEnd(bool isWin) {
        PlayerHeros.unbeatable = false;
        if (isWin) {
            dieMonster = battleMonster;
            battleMonster = null;

            if( dieMonster != null)
                dieMonster.Status.IsDie = true;

            PlayDungeonSound(WorldmapScene.ms_strDungeonType);
            m_RandomTile.OutBattle();

            miniMapObj.SetActive(true);
            panelDungeon.ShowMiniMap(true);

            if (m_BattleData != null) {
                if (m_BattleData.DropData != null) {
                    // The drop is recorded on the defeat panel, which is the panel PlayerDieEvent
                    // shows later.
                    loseRewardPanel.AddItem(new RewardPanel.GetItemData( m_BattleData.DropData.type, m_BattleData.DropData.id, m_BattleData.DropData.Count, null));
                    
                }
                m_nExp += m_BattleData.monster_exp;
                m_nGold += m_BattleData.monster_gold;

                // For monsters that start a field trigger, PlayItemAnimation is deferred until the
                // trigger ends; otherwise it runs at once.
                if (m_RandomTile.IsTriggerEvent(dieMonster))
                {
                    PlayerControlManager.StartFieldTrigger(0.0f);
                    m_RandomTile.StartMonsterTriggerEvent(dieMonster, 1.0f);
                    MonoSingleton<PlayerControlManager>.instance.On_EndTrigger = PlayItemAnimation;
                }
                else
                {
                    PlayItemAnimation();

                    // Boss wins do not resume control here, because the boss death leads to the
                    // stage finish, which pauses control.
                    if ( m_LastHitMonsterIsBoss == false )
                        PlayerControlManager.Resume();
                }


                // Each monster in the group counts as a temporary kill before the quest update is
                // sent.
                for (int i = 0; i < m_BattleData.monster_list.Count; i++) {
                    QuestManager.addKillMonsterTemporary(m_BattleData.monster_list[i].Id);
                }

                m_updatedQuest = QuestManager.updateQuestWithTemporary(OnQuestUpdate);
                m_RandomTile.StartFlameTrap();

                TELSAVAN.Log("BattleEnd = Win");
            }
        }
        else {
            TELSAVAN.Log("BattleEnd = Lose");            
            PlayerControlManager.SetFollowControl(false);
            PlayerDieEvent();            
        }
    }

    /// <summary>
    /// Builds one line from the stored m_updatedQuest, not from the data argument. Each entry's
    /// quest_id and clear_id, or update_id when clear_id is absent, give a progress string; the
    /// strings are joined with spaces and shown in a speech bubble over the player.
    /// </summary>
    public void OnQuestUpdate(int rcode, JSONObject data) {
        if (rcode == 0 && m_updatedQuest != null) {
            JSONObject updatedquests = m_updatedQuest["data"];
            // Nothing is shown when no quest changed.
            if (updatedquests.Count == 0)
                return;
            string questUpdatedStr = string.Empty;

            for (int i = 0; i < updatedquests.Count; i++) {
                string quest_id = updatedquests[i]["quest_id"].str;
                string clear_id = string.Empty;
                if (updatedquests[i].HasField("clear_id"))
                    clear_id = updatedquests[i]["clear_id"].str;
                else if (updatedquests[i].HasField("update_id"))
                    clear_id = updatedquests[i]["update_id"].str;

                QuestInfoOngoing questInfo = QuestManager.getQuest(quest_id);
                string str = questInfo.getPrgsStr(clear_id, 0);
                questUpdatedStr += str;
                questUpdatedStr += " ";
            }

            // Blue tint applied to every sprite of the bubble.
            Color color = new Color(0.27f, 0.48f, 1f);

            GameObject newBallon = NGUIScene.AddChild("Prefabs/SpeechBubble");
            SpeechBubble speechBubble = newBallon.GetComponent<SpeechBubble>();

            var sprites = speechBubble.GetComponentsInChildren<UISprite>();
            foreach (var sprite in sprites) {
                sprite.color = color;
            }

            speechBubble.Text(PlayerHeros.Player, questUpdatedStr, Color.black);
        }
    }

    /// <summary>
    /// Called when the battle-end camera view finishes.
    /// </summary>
    void OnBattleEndCamViewDone()
    {
        rewardPanel.ShowResult();
    }

    /// <summary>
    /// Passed to BattleDie; a boss death also sends the stage finish request, answered in
    /// OnStageFinish.
    /// </summary>
    IEnumerator MonsterDieEvent(bool isBoss) {
        if( isBoss)
            m_RandomTile.FinishStage(OnStageFinish);

        IsBattle = false;
        m_RandomTile.RemoveFieldMonster(dieMonster);
        dieMonster = null;
        yield return null;
    }

    /// <summary>
    /// On success it saves the next stage key and applies rewards, drops, gold, exp, level and
    /// quest updates, then plays the end camera view that opens the reward panel. On failure it
    /// ends the dungeon and fades to Worldmap.
    /// </summary>
    void OnStageFinish(int rcode,JSONObject kData) {
        if ( rcode == 0)
        {
            #region 다음 스테이지 정보 처리
            // 다음 스테이지 처리
            string nextstage = string.Empty;
            int nnextgradelv = 1;
            // Last field of a group that may advance moves to the next group's first field with
            // the same grade, capped at maxGroup; e.g. group 2 with maxGroup 5 gives "3_1_grade",
            // otherwise the current key is kept.
            if (ms_DungeonSubID == WorldmapScene.maxField && WorldmapScene.CheckCanGoNextStageLevel(ms_DungeonGroupID, ref nnextgradelv))
            {
                int nnext = ms_DungeonGroupID + 1;
                if (nnext >= WorldmapScene.maxGroup)
                    nnext = WorldmapScene.maxGroup;

                nextstage = string.Format("{0}_{1}_{2}", nnext, 1, ms_DungeonGradeID);
            }
            else
            {
                nextstage = string.Format("{0}_{1}_{2}", ms_DungeonGroupID, ms_DungeonSubID, ms_DungeonGradeID);
            }
            ExtendPlayerPrefs.SetString("stage", nextstage);

            #endregion



            MonoSingleton<PlayerHeros>.instance.adventure.transform.DetachChildren();

            JSONObject char_info = kData["char_info"];
            // Friend point is taken from char_info before rewards are applied.
            PlayerHeros.FriendshipPoint = (int)char_info["friend_point"].n;
            UI_Utill.RecvReward(kData);


            // 아이템 처리
            JSONObject rewards = kData["reward"];
            // Id is read from "Id" or else "id"; only Material and Monster rewards are added to
            // the reward panel here.
            for (int i = 0; i < rewards.Count; i++)
            {
                JSONObject reward = rewards[i];
                string type = reward["type"].str;
                string id = string.Empty;
                if( reward.HasField("Id") ) id = reward["Id"].str;
                else if( reward.HasField("id") ) id = reward["id"].str;
                int count = (int)reward["count"].n;

                if (type == "Material" || type == "Monster")
                    rewardPanel.AddItem(new RewardPanel.GetItemData(type, id, count, null));
            }
            
            // Weapon, armor and accessory drop arrays are merged; each drop is added with count 1
            // and its item_id.
            if (kData.HasField("drop_item"))
            {
                List<JSONObject> itemList = new List<JSONObject>();
                JSONObject itemArray = null;
                JSONObject dropArray = kData["drop_item"];
                if (dropArray.HasField("weapon"))
                {
                    itemArray = dropArray["weapon"];
                    if (itemArray.IsArray)
                    {
                        for (int i = 0; i < itemArray.Count; ++i)
                            itemList.Add(itemArray[i]);
                    }
                }

                if (dropArray.HasField("armor"))
                {
                    itemArray = dropArray["armor"];
                    if (itemArray.IsArray)
                    {
                        for (int i = 0; i < itemArray.Count; ++i)
                            itemList.Add(itemArray[i]);
                    }
                }

                if (dropArray.HasField("accessory"))
                {
                    itemArray = dropArray["accessory"];
                    if (itemArray.IsArray)
                    {
                        for (int i = 0; i < itemArray.Count; ++i)
                            itemList.Add(itemArray[i]);
                    }
                }

                for (int i = 0; i < itemList.Count; i++)
                {
                    JSONObject item = itemList[i];
                    string id = item["id"].str;
                    string item_id = item["item_id"].str;
                    string type = item["type"].str;

                    rewardPanel.AddItem(new RewardPanel.GetItemData(type, id, 1, item_id));
                }
            }

           
            // 돈, 경험치 처리
            int nAddGold = 0;
            int nAddExp = 0;
            
            int nNowExp = 0;
            int nNowGold = 0;
            int nCurStamina = 0;

            char_info.GetField(ref nAddExp, "earn_exp");
            char_info.GetField(ref nAddGold, "earn_gold");
            char_info.GetField(ref nNowExp, "exp");
            char_info.GetField(ref nNowGold, "gold");
            char_info.GetField(ref nCurStamina, "stamina");

            // A crystal field marks a first clear; the stored crystal total is replaced by the
            // server's.
            WorldmapScene.ms_ShowFirstClear = char_info.HasField("crystal");
            if (WorldmapScene.ms_ShowFirstClear)
            {
                int nTotalCrystal = (int)char_info.GetField("crystal").n;
                int nAddCrystal = nTotalCrystal - PlayerHeros.Crystal;
                PlayerHeros.Crystal = nTotalCrystal;
            }


            CBaseStat kStat = PlayerHeros.Player.Stat;
            int nNowLevel = PlayerHeros.Player.Status.LV;
            // Level before any update, passed to the reward panel later.
            int nOldLevel = nNowLevel;

            // A level field means a level up: stats come from the server, equipped stats are
            // recalculated, and a hidden level-up popup is handed to the reward panel.
            if (char_info.HasField("level"))
            {
                char_info.GetField(ref nNowLevel, "level");
                int nAtk = 0;
                int nDef = 0;
                int nHp = 0;
                int nEvade = -1;
                int nCri = -1;
                int nCriDg = -1;
                int nBp = -1;
                int nMst = 0;
                int nMfr = 0;

                char_info.GetField(ref nAtk, "attack");
                char_info.GetField(ref nDef, "defence");
                char_info.GetField(ref nHp, "hp");
                char_info.GetField(ref nEvade, "evade");
                char_info.GetField(ref nCri, "cri");
                char_info.GetField(ref nCriDg, "cri_dmg");
                char_info.GetField(ref nBp, "battle_point");

                kStat.ATK = nAtk;
                kStat.DEF = nDef;
                kStat.HP = nHp;
                kStat.EVADE = nEvade;
                kStat.CRI = nCri;
                kStat.CRIDG = nCriDg;

                PlayerHeros.Player.CalcEquipedStat();
                PlayerHeros.Player.Status.BattlePoint = nBp;

                char_info.GetField(ref nMst, "max_stamina");
                char_info.GetField(ref nMfr, "max_friend");

                PopLevelUp kPopUp = PopLevelUp.Create();
                kPopUp.SetLevel(nNowLevel);
                PlayerHeros.Player.Status.LV = nNowLevel;
                PlayerHeros.Player.UpdateNickname();
                PopLevelUp.LevelupBenefit eBt = PopLevelUp.LevelupBenefit.NONE;
                // Each changed limit adds its own benefit line to the popup, using the old and new
                // values.
                if (PlayerHeros.MaxFriend != nMfr)
                {
                    eBt = PopLevelUp.LevelupBenefit.FRIEND;
                    kPopUp.SetBenfit(eBt, PlayerHeros.MaxFriend, nMfr);
                    PlayerHeros.MaxFriend = nMfr;
                }
                if (PlayerHeros.MaxStamina != nMst)
                {
                    eBt = PopLevelUp.LevelupBenefit.MAX_STAMINA;
                    kPopUp.SetBenfit(eBt, PlayerHeros.MaxStamina, nMst);
                    PlayerHeros.MaxStamina = nMst;
                }

                // The popup lists current stamina only when it rose; the value itself is set below
                // in every case.
                if (PlayerHeros.CurStamina < nCurStamina)
                {
                    eBt = PopLevelUp.LevelupBenefit.CUR_STAMINA;
                    kPopUp.SetBenfit(eBt, PlayerHeros.CurStamina, nCurStamina);
                    PlayerHeros.CurStamina = nCurStamina;
                }

                kPopUp.gameObject.SetActive(false);
                rewardPanel._UIlevelUp = kPopUp;
            }


            PlayerHeros.CurStamina = nCurStamina;
            PlayerHeros.Gold = nNowGold;

            if (WorldmapScene.ms_strDungeonType == "World")
            {
                QuestManager.updateSomeQuestFromSrv(kData);

                // Grade 1 counts as a normal clear; grade 2 counts as both a normal and a magic
                // clear.
                if (ms_DungeonGradeID == 1)
                {
                    QuestManager.updateQuestEvent("NormalStageClear", 1, string.Empty, null);
                }
                else if (ms_DungeonGradeID == 2)
                {
                    QuestManager.updateQuestEvent("NormalStageClear", 1, string.Empty, null);
                    QuestManager.updateQuestEvent("MagicStageClear", 1, string.Empty, null);
                }

                string stageStr = string.Format("{0}_{1}_{2}", ms_DungeonGroupID, ms_DungeonSubID, ms_DungeonGradeID);
                QuestManager.updateQuestEvent("Stage", 1, stageStr, null);


                // First clears add a record; later clears keep the best score, e.g. stored 80 with
                // a new 95 becomes 95, while a new 70 leaves 80.
                int score = RandomeTile.GetScore();
                if (PlayerHeros.IsStageClear(stageStr) == false)
                {
                    if (stageStr == "1_1_2")
                        AnalyticsManager.Get().LogEvent("Elite Dungeon 1 Complete");

                    StageClearInfo sc = new StageClearInfo(stageStr, score, false, false);
                    PlayerHeros.StageClearList.Add(sc);
                }
                else
                {
                    StageClearInfo sc = PlayerHeros.GetStageClearInfo(stageStr);
                    if (score > sc.Score)
                        sc.Score = score;
                }

                // A first clear of sub 10 below the last group opens a new elite entry on the
                // world map.
                if (RandomeTile.ms_isCleard == false && ms_DungeonGroupID < WorldmapScene.maxGroup && ms_DungeonSubID == 10)
                    WorldmapScene.ms_OpenNewElite = true;

            }
            else
            {
                QuestManager.updateSomeQuestFromSrv(kData);
                QuestManager.updateQuestEvent("DailyStageClear", 1, string.Empty, null);
            }

            // Exp is stored only after the reward panel gets the gains and old level.
            rewardPanel.AcqGoldAndExp(nAddGold, nAddExp, nOldLevel);
            PlayerHeros.EXP = nNowExp;

            // Control is paused and the panels closed; the hero is revived with full HP before the
            // end camera view, whose callback shows the reward panel.
            PlayerControlManager.Pause();

            panelDungeonParty.Close();
            panelDungeon.Close();
            PlayerHeros.Player.Status.IsDie = false;
            PlayerHeros.Player.Revival(RefuelHP.Full, true);
            PlayerControlManager.SetBattleEndView(OnBattleEndCamViewDone);
        }
        else
        {
            // A failed finish request resets the battle flags and ends the dungeon without
            // rewards.
            BattleManager.IsBattle = false;
            IsBattle = false;
            IsPlayerDie = true;
            PlayerHeros.EndBattle(RefuelHP.Full, true);
            PlayerHeros.EndDungeon();


            AutoFade.LoadLevelAdditive("Worldmap", Color.black);

        }

        // An ongoing tutorial continues after either outcome.
        if (TutorialManager.IsPrgsTutorial(-1))
        {
            TutorialManager.ContinueTutorial();
        }
    }

    /// <summary>
    /// Clears the hero's current foe, restarts field auto move for normal kills when boss auto move
    /// is on, disables the corpse's box collider and plays the death, which calls MonsterDieEvent.
    /// Needs dieMonster set by BattleEnd.
    /// </summary>
    void PlayItemAnimation()
    {
        PlayerHeros.Player.CurBattleMonster = null;

        if (!m_LastHitMonsterIsBoss)
        {
            if (DungeonPanel.IsBossAutoMove)
            {
                PlayerHeros.Player.AutoMoveInField();
            }
        }

        Collider collider = dieMonster.GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.enabled = false;
        }
        if (dieMonster.Status.IsBOSS)
        {
            panelDungeon.AutoMoveOff();
        }
        dieMonster.BattleDie(MonsterDieEvent);
    }

    /// <summary>
    /// Plays an item gain effect one second later.
    /// </summary>
    IEnumerator PlayItemGainEffct(Vector3 monPos ,string type, int nCount) {
        yield return new WaitForSeconds(1.0f);
        ItemGainEffect.PlayEffect(monPos, type, nCount, null);
     }

    /// <summary>
    /// A battle timeout goes straight back to Worldmap; otherwise the defeat panel shows the gold
    /// and exp gathered so far at the current level.
    /// </summary>
    void PlayerDieEvent() {
        IsBattle = false;
        IsPlayerDie = true;
        PlayerControlManager.SetFollowControl(false);

        if (BattleGroup.BattleTimeOut)
        {
            CleanEndToWorldmap();
            AutoFade.LoadLevelAdditive("Worldmap", Color.black);
        }
        else
        {
            loseRewardPanel.AcqGoldAndExp(m_nGold, m_nExp, PlayerHeros.Player.Status.LV);
            loseRewardPanel.ShowResult();
        }            
    }

    /// <summary>
    /// Shared teardown: clears flags, cleans up the battle, refills HP and ends the dungeon.
    /// </summary>
    void CleanEndToWorldmap()
    {
        IsBattle = false;
        IsPlayerDie = true;
        DungeonBattle.CleanEndBattle();
        PlayerHeros.EndBattle(RefuelHP.Full, true);
        PlayerHeros.EndDungeon();
    }

    void On_CloseEvent(object data)
    {
        CleanEndToWorldmap();

        int fortchance = 100;
        // With fortchance at 100 and a roll between 1 and 100, this comparison holds for every
        // such roll, so the event popup branch is taken.
        if ( fortchance >= Utils.RandomRange(1, 100))
        {
            EventPopup.Create();
        }
        else
        {
            AutoFade.LoadLevelAdditive("Worldmap", Color.black);
        }

        loseRewardPanel.Close();
    }

    /// <summary>
    /// Also used as the OK callback of the error box.
    /// </summary>
    public void On_CloseReward(object data) {

        CleanEndToWorldmap();

        AutoFade.LoadLevelAdditive("Worldmap", Color.black);
    }

    /// <summary>
    /// Retry spends crystals through the server before the battle restarts.
    /// </summary>
    void On_Retry()
    {
        ClientNet.webServer.REQ_CrystalUse("Stage", string.Empty, On_RetryOK, On_Error);
    }

    void On_Error(int rcode, string data)
    {
        // Accounts with grade 0 see only the message; others also see the return code.
        if (UserAccount.Grade == 0)
            popMsgBox.Pop(data, popMsgBox.MT_OK, On_CloseReward);
        else
            popMsgBox.Pop("RCODE(" + rcode + ")\n" + data, popMsgBox.MT_OK, On_CloseReward);
    }

    /// <summary>
    /// On success the crystal total is replaced, the battle restarts and VIP info is refreshed.
    /// </summary>
    void On_RetryOK(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            int nAfterCrystal = (int)data["crystal"].n;
            int nUsedCrystal = nAfterCrystal - PlayerHeros.Crystal;

            PlayerHeros.Crystal = nAfterCrystal;
            m_BattleManager.RetryBattle();

            VIP_Manager.GetVipInfo();
        }
    }

    /// <summary>
    /// Item hits pass the item's parent object on. Trigger hits find the trigger root and act by
    /// trigger type, ignoring finished triggers. "Others" hits do nothing.
    /// </summary>
    void OnCollision(GameObject hit)
    {
        IsCollisionHit = true;

        if (hit.CompareTag("Item"))
        {
            OnHitItem(hit.transform.parent.gameObject);
        }
        else if (hit.CompareTag("Trigger"))
        {
            Transform trigger = hit.transform.parent;
            // Climbs until the node whose parent is named Function_Object; e.g. hit under A under
            // B under Function_Object gives B.
            for (; trigger != null && trigger.parent != null && trigger.parent.gameObject.name != "Function_Object"; trigger = trigger.parent)
                ;

            TriggerObject kTrigger = trigger.gameObject.GetComponent<TriggerObject>();
            if (kTrigger != null && kTrigger.IsDone == false)
            {
                // Stored so CollectAnimEnd can fire the trigger once the hero's lever animation
                // ends.
                m_LastHitItem = kTrigger.gameObject;
                switch (kTrigger.m_TriggerType)
                {
                    case StaticTriggerType.LEVER:
                    case StaticTriggerType.DYNAMITE:
                        {
                            m_LastHitItem = trigger.gameObject;
                            PlayerHeros.Player.Pull_Lever(trigger.gameObject);
                        }
                        break;
                    case StaticTriggerType.BUTTON:
                        {
                            ButtonTriggerObject kBtnTrigger = (ButtonTriggerObject)kTrigger;
                            if (kBtnTrigger.CanHit())
                            {
                                m_LastHitItem = trigger.gameObject;
                                PlayerHeros.Player.Pull_Lever(trigger.gameObject, false);
                            }
                        }
                        break;
                    case StaticTriggerType.KEY:
                        {
                            kTrigger.OnTrigger(false);
                            OnGetGoldenKey();
                            this._miniMapRender.removeMark(kTrigger.gameObject);
                        }
                        break;
                    case StaticTriggerType.GATE:
                        {
                            // Gates open with a sound and animation only when their condition is
                            // met; otherwise the trigger is fired as is.
                            if (kTrigger.IsConditionDone())
                            {
                                AudioLive.PlayClip("unlock", true);
                                PlayerHeros.Player.Open_Gate(trigger.gameObject);
                            }
                            else
                            {
                                kTrigger.OnTrigger(false);
                            }
                        }
                        break;
                    case StaticTriggerType.PORTAL:
                        {
                            kTrigger.OnTrigger(false);
                        }
                        break;
                    case StaticTriggerType.GUIDE:
                        {
                            GuideTriggerObject kGuideTrigger = (GuideTriggerObject)kTrigger;
                            if (kGuideTrigger.CanHit())
                            {
                                kGuideTrigger.OnTrigger(false);
                            }
                        }
                        break;
                }
            }
        }
        else if (hit.CompareTag("Others"))
        {

        }
    }

    /// <summary>
    /// Runs when the hero's collect animation ends. Triggers fire and are forgotten. Field items
    /// are resolved by RandomTile into gold, a mimic, a harm or good trap, or a material. Finished
    /// items lose their collider and are destroyed.
    /// </summary>
    void CollectAnimEnd(bool isTriggerObject, bool resume = true)
    {
        if (resume)
        {
            PlayerHeros.Player.SetWeaponVisible(true);
            PlayerHeros.Player.ClearCollectItem();
        }

        if (isTriggerObject)
        {
            TriggerObject kTrigger = m_LastHitItem.GetComponent<TriggerObject>();
            if (kTrigger != null)
            {
                kTrigger.OnTrigger(false);
            }
            m_LastHitItem = null;
        }
        else
        {
            // A null drop means nothing to grant; control resumes and the method stops.
            RandomeTile.FieldItemDropData itemData = m_RandomTile.OnHitItem(m_LastHitItem);
            if (itemData == null)
            {
                PlayerControlManager.Resume();
                return;
            }

            if (itemData.Id == "Gold")
            {
                GainItemList.AddItem(GainItemType.Gold, itemData.Count);

                // Coin effect appears at the item and is destroyed after 5 s.
                GameObject getChest = ResourceDB.GetInstance("Item_GoldCoin");
                getChest.transform.position = m_LastHitItem.transform.position;

                Destroy(getChest, 5.0f);
            }
            else
            {
                if (itemData.Id == "Mimic")
                {
                    // The Mimic sibling is revealed and animated and the chest removed; damage
                    // follows 0.18 s later, and control resumes later in WaitMimicDamage.
                    Transform mimicTr = m_LastHitItem.transform.parent.Find("Mimic");
                    aMimicObj = mimicTr.gameObject;
                    aMimicObj.SetActive(true);
                    aMimicObj.animation.Play();

                    Destroy(m_LastHitItem);
                    m_LastHitItem = null;

                    Invoke("DamageByMimic", 0.18f);

                    return;
                }
                else if (itemData.Id == "Harm")
                {
                    // Harm deals 10 trap damage and resumes control.
                    PlayerHeros.TrapDamage(10, "Harm");
                    PlayerControlManager.Resume();

                    Destroy(m_LastHitItem);
                    m_LastHitItem = null;

                    return;
                }
                else if (itemData.Id == "Good")
                {
                    // Good calls TrapDamage with 30 and returns without resuming control here.
                    PlayerHeros.TrapDamage(30, "Good", true);
                    Destroy(m_LastHitItem);
                    m_LastHitItem = null;

                    return;
                }
                else
                {
                    // Materials show the dialog and effect, are listed on the defeat panel and are
                    // reported to quests.
                    ShowGetItemDlg("Material", itemData.Id, itemData.Count, itemData.grade);
                    ItemGainEffect.PlayEffect(m_LastHitItem.transform.position, "Material", itemData.Count);

                    loseRewardPanel.AddItem(new RewardPanel.GetItemData("Material", itemData.Id, itemData.Count, null));
                    QuestManager.QuestInformTemporaryInDungeon(itemData.Id);
                }
            }

            Collider collider = m_LastHitItem.GetComponentInChildren<Collider>();
            if (collider != null)
                collider.enabled = false;

            // Objects named "box" play open_01 and are destroyed after 1.09 s; other items are
            // destroyed at once.
            if (m_LastHitItem.name == "box")
            {
                m_LastHitItem.GetComponent<Animation>().Play("open_01");
                Destroy(m_LastHitItem, 1.09f);
                m_LastHitItem = null;
            }
            else
            {

                Destroy(m_LastHitItem);
                m_LastHitItem = null;
            }

            AudioLive.PlayClip("UI_ItemGet", true);
        }
		
        if( resume && BattleManager.IsBattle == false && TutorialManager.ms_TutorialId != 63 ) //엘릭서제조 튜토리얼용 스킵
            PlayerControlManager.Resume();
    }

    void ShowGetItemDlg(string _type, string _id, int _count, string grade)
    {
        m_kGetItemDlg.SetData(_type, _id, _count, grade);
        m_kGetItemDlg.ShowGetItemDlg();
    }

    /// <summary>
    /// Mimic revealed in CollectAnimEnd, removed 0.2 s after it deals damage.
    /// </summary>
    GameObject aMimicObj = null;

    /// <summary>
    /// Deals 10 mimic damage, plays the hit sound, effect and damage animation, and checks one
    /// second later whether control may resume.
    /// </summary>
    void DamageByMimic()
    {
        PlayerHeros.TrapDamage(10, "Mimic"); //이 시점에 ai_mimic01 모듈이 폭발하듯 터지는 모션 보여주기 위해

        AudioLive.PlayClip("C_Damage_Eff_bothhand_00", true);
        Destroy(aMimicObj, 0.2f);
        aMimicObj = null;
        // The hit effect is placed at the player and removed by DelayDestroy after 2 s.
        GameObject eff = ResourceDB.GetInstance("Hit_01");
        if (eff != null)
        {
            eff.transform.position = PlayerHeros.Player.CurPosition;
            DelayDestroy dd = eff.AddComponent<DelayDestroy>();
            dd.delayTime = 2.0f;
        }
        PlayerHeros.Player.ScenarioAnimation("damage_01");

        Invoke("WaitMimicDamage", 1.0f);
    }

    /// <summary>
    /// Resumes control only if no battle started during the delay, and restarts field auto move
    /// when boss auto move is on.
    /// </summary>
    void WaitMimicDamage()
    {
        if (BattleManager.IsBattle == false)
        {
            PlayerControlManager.Resume();

            if (DungeonPanel.IsBossAutoMove)
            {
                PlayerHeros.Player.AutoMoveInField();
            }
        }

    }

    public void OnGetGoldenKey()
    {
        AudioLive.PlayClip("UI_ItemGet", true);

        // Key dialog uses count 0 and grade "Normal".
        ShowGetItemDlg("Key", string.Empty, 0, "Normal");
    }

    /// <summary>
    /// The hero is invincible until BattleEnd clears it; the fade to black calls
    /// BattleScenePrepare.
    /// </summary>
    void OnBattleReady(CMonster monster) {
        PlayerHeros.unbeatable = true;
        battleMonster = monster;
        m_LastHitMonsterIsBoss = monster.Status.IsBOSS;

        AutoFade.StartFade(Color.black, BattleScenePrepare);
    }

    /// <summary>
    /// World plays the BGM of the current group and sub from the world map data, Daily plays the
    /// week dungeon BGM, and Battle and Boss play fixed tracks; any other state leaves the music
    /// unchanged.
    /// </summary>
    void PlayDungeonSound(string state)
    {
        switch (state)
        {
            case "World":
                WorldMapInfo tempWorldmap = WorldMapData.GetData(ms_DungeonGroupID);
                if (tempWorldmap != null)
                {
                    DungeonInfo tempDungeon = tempWorldmap.GetField(ms_DungeonSubID);
                    if (tempDungeon != null)
                    {
                        AudioLive.PlayBgMusic(tempDungeon.Bgm, 0.0f, 0.0f);
                    }
                }

                break;

            case "Daily": // 데일리 단일에서만 사용되므로 worldmap은 World유지
                if (WeekDungeonDlg.ms_WeekDungeon != null)
                {
                    AudioLive.PlayBgMusic(WeekDungeonDlg.ms_WeekDungeon.Bgm, 0.0f, 0.0f);
                }

                break;

            case "Battle":
                AudioLive.PlayBgMusic("bgm_Battle", 0.0f, 0.0f);

                break;

            case "Boss":
                AudioLive.PlayBgMusic("bgm_BossBattle", 0.0f, 0.0f);

                break;
        }
    }
}
