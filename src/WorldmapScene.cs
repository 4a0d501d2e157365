/*
 * Runs the world map screen, where the player browses chapters ("groups") of ten stages in normal
 * or hero grade and picks one to enter. Awake restores the last stage from the saved
 * "group_sub_grade" string, or from DungeonScene's IDs on a retry, and InitScene prepares the
 * lobby panel and the shown chapter. UpdateFieldInfo paints every stage slot from the
 * open/cleared/closed state that GetOpenType derives from the player's clear list. Chapter moves,
 * difficulty toggles and stage taps all end in UpdateFieldInfo or in the dungeon popups that lead
 * to OnEnter. The current group and grade are shared through DungeonScene's static IDs and several
 * static flags that other scenes set before this one loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldmapScene : Scene
{
    public static int maxGroup = 11; // 월드맵 챕터 총 갯수
    public static int maxField = 10; // 월드맵 스테이지 총 갯수
    public static int maxGrade = 2;  // 월드맵 난이도 총 갯수
    /// <summary>
    /// Static fields here outlive the scene, so values set by other scenes before loading (retry,
    /// first clear, new elite, dungeon type) are read here on the next visit.
    /// </summary>
    public static string m_SelectFieldScene = string.Empty;
	public static string ToNPC = string.Empty;
	/// <summary>
	/// Holds "World" or "Daily"; OnEnter and the retry path in Start choose their ticket checks and
	/// server requests by this value.
	/// </summary>
	public static string ms_strDungeonType = string.Empty;

    public GameObject m_PartyBg = null;
    public GameObject m_CenceptRoot = null;

    public GameObject m_BtnPrev = null;  // 이전 버튼
    public GameObject m_BtnNext = null;  // 다음 버튼

    public GameObject m_BtnBack = null;  // 뒤로가기
    public GameObject m_Arrow = null;    // 다음 진행 화살표
    public UILabel m_MapName = null;
    public TweenPosition m_ConceptTween = null;
    public GameObject _sprNoticeTemplate = null;

    public UISprite m_sprTitleBG = null;
    public UISprite m_sprDifficultyBG = null; // 영웅모드 배경

    public UIToggle m_ToggleNormalMode = null;
    public UIToggle m_ToggleHeroMode = null;

    public UIButton m_btnClose = null;

    /// <summary>
    /// Null until the first UpdateFieldInfo; the chapter buttons, SelectGrade and OnSelectDungeon
    /// return early while it is null.
    /// </summary>
    WorldMapInfo m_CurrentGroup = null; // 현재 WorldmapGroup 정보
    /// <summary>
    /// Group, stage and grade numbers are all 1-based; Awake clamps each to at least 1 before
    /// InitScene uses _nGroup as an array index.
    /// </summary>
    int _nGroup;
    int _nSubField;
    int _nGrade;
    public static bool ms_ShowFirstClear = false;
    public static bool ms_OpenNewElite = false;
    [HideInInspector]
    public static WorldmapScene instance = null;
    /// <summary>
    /// When true, Awake takes the stage from DungeonScene instead of prefs and Start re-enters that
    /// dungeon without a tap; OnEnter clears it after use.
    /// </summary>
    public static bool ms_retry = false;

    /// <summary>
    /// Set by SetMove and cleared by OnTweenEnd; most handlers refuse input while the chapter tween
    /// runs.
    /// </summary>
    bool isMoving = false;

    /// <summary>
    /// One local position for m_CenceptRoot per group, indexed by group - 1, so its 11 entries line
    /// up with maxGroup; InitScene and SetMove read it with that offset.
    /// </summary>
    private Vector3[] m_ConceptPostions = new Vector3[11] {
        new Vector3(-1756f, 966f, 0f  ), new Vector3(  50, 2726f, 0f), new Vector3( 580, 1282f, 0f), new Vector3(-2418, -921f, 0f),
        new Vector3( -465, 1769f, 0f  ), new Vector3(-315,  -172f, 0f), new Vector3(-2436, 1455f, 0f), new Vector3( 187, 2245f, 0f),
        new Vector3( -270,  520f, 0f  ), new Vector3(-2769,  -256f, 0f), new Vector3( -3464, 828f, 0f),
    };


    #region show_info
    /// <summary>
    /// Sets up the scene state before Start; the saved stage string must hold three integers joined
    /// by underscores, e.g. "3_4_2" gives group 3, stage 4, hero grade 2, and "1_1_1" is used when
    /// nothing is saved.
    /// </summary>
    void Awake()
    {
        string strCurInfo = ExtendPlayerPrefs.GetString("stage", "1_1_1");
        var infos = strCurInfo.Split('_');
        if (ms_retry)
        {
            _nGroup = DungeonScene.ms_DungeonGroupID;
            _nSubField = DungeonScene.ms_DungeonSubID;
            _nGrade = DungeonScene.ms_DungeonGradeID;
        }
        else
        {
            _nGroup = int.Parse(infos[0]);
            _nSubField = int.Parse(infos[1]);
            _nGrade = int.Parse(infos[2]);
        }

        // Clamping keeps m_ConceptPostions[_nGroup - 1] in InitScene from indexing below zero when
        // the stored or retry values are 0.
        if (_nGroup < 1)
            _nGroup = 1;

        if (_nSubField < 1)
            _nSubField = 1;

        if (_nGrade < 1)
            _nGrade = 1;

        _sprNoticeTemplate.SetActive(false);

        // 로비에서 들어왔을 때 레벨 스테이지만 진행 가능하다고 서버에서 알려준다.
        if (SceneHistoryManager.GetPrevScene() == "Lobby")
        {
            // Only arrivals from the lobby ask the server for dungeon entry info; returns from a
            // dungeon skip the request.
            ClientNet.webSocket.REQ_Dungeon_Enter();
        }

        instance = this;

        AutoResolution.ResolutionView();

        //BGM
        AudioLive.PlayBgMusic("bgm_DungeonSelect", 0f, 0f);

        NGUIScene.ResetNGUI();
        // The back key sends the player to the lobby through OnBtnTown; OnDestroy removes the same
        // handler so it does not fire after the scene is gone.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

        GuildManager.GuildInfoUpdate(null);

        InitScene();

        // Analytics
        AnalyticsManager.Get().SendView("WorldmapScene", string.Empty);

        // A forced generation-0 collection followed by unloading unreferenced assets frees memory
        // left by the previous scene once setup is done.
        System.GC.Collect(0, System.GCCollectionMode.Forced);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Closes the lobby notify popup on a background touch, if one is showing.
    /// </summary>
    public void OnTouch()
    {
        if (LobbyMain.instance.pecoNotifyUI != null)
        {
            LobbyMain.instance.pecoNotifyUI.OnClick_Close();
        }
    }

    /// <summary>
    /// Polls once per frame until ResourceDB reports assets loaded, then runs InitScene one time
    /// and stops.
    /// </summary>
    IEnumerator WaitForAssetDownload()
    {
        while (true)
        {
            if (ResourceDB.IsLoadedAssets)
            {
                InitScene();
                break;
            }
            yield return null;
        }
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);
    }

    /// <summary>
    /// Maps a tutorial step name to the object the tutorial should highlight: a stage slot on
    /// chapter 1, the enter button of the open stage dialog, or the close button; other names do
    /// nothing.
    /// </summary>
    public static void SetTutorialData(string prgsEvent)
    {
        var lm = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        switch (prgsEvent)
        {
            case "Dungeon_1_1":
                {
                    var fieldSlot = GetStageFieldSlot(1, 1, 1);
                    TutorialManager.SetFocusData(fieldSlot);
                }
                break;
            case "Dungeon_1_2":
                {
                    var fieldSlot = GetStageFieldSlot(1, 2, 1);
                    TutorialManager.SetFocusData(fieldSlot);
                }
                break;
            case "DungeonInfo_Enter":
                {
                    var diag = UI_Utill.GetComponentFromRoot<DungeonInfoDialog>(false);
                    TutorialManager.SetFocusData(diag.m_btnEnter);
                }
                break;
            case "ToLobby":
                {
                    TutorialManager.SetFocusData(instance.m_btnClose);
                }
                break;
        }
    }

    /// <summary>
    /// Finds a stage slot by searching the children of "Concepts/&lt;group&gt;" for one whose name
    /// parses to fieldNum; returns null when no child matches.
    /// </summary>
    public static Transform GetStageFieldSlot(int groupNum, int fieldNum, int gradeNum)
    {
        int number = 0;

        GameObject obj = NGUIScene.GetUIRoot();
        Transform conceptTr = obj.transform.Find("Concepts/" + groupNum);

        foreach (Transform concept in conceptTr)
        {
            if (int.TryParse(concept.gameObject.name, out number))
            {
                if (number == fieldNum)
                {
                    return concept;
                }
            }
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Builds the scene's UI: ensures LobbyMain exists, hides the player and control, shows the
    /// concept for _nGroup, closes stage dialogs left open and fires the map-open event.
    /// </summary>
    void InitScene()
    {
        if (LobbyMain.instance == null)
        {
            NGUIScene.AddChild("Prefabs/Lobby/LobbyMain", true);
        }

        var lm = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        lm.Open();
        if (TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_FirstField))
        {
            TutorialManager.ContinueTutorial(null);
        }

        lm.Open();
        lm.HideItem((int)LobbyMain.HideType.WORLD_HEAD_ONLY);

        m_PartyBg.gameObject.SetActive(false);

        PlayerHeros.DelFriend();
        PlayerHeros.Prepare();
        PlayerHeros.Player.SetActive(false);

        PlayerControlManager.EndControl();

        // 현재 씬을 표시
        m_CenceptRoot.transform.localPosition = m_ConceptPostions[_nGroup - 1];
        // Each group's concept is a child named by its number; only the current one is activated
        // here, and SetMove swaps them later.
        m_CenceptRoot.transform.Find(_nGroup.ToString()).gameObject.SetActive(true);

        // Destroy dlg
        UI_Utill.Destroy<DungeonInfoDialog>();
        UI_Utill.Destroy<WeekDungeonDlg>();

        // The first-clear flag is reset before the quest event is sent so it is reported once per
        // clear.
        if (ms_ShowFirstClear)
        {
            ms_ShowFirstClear = false;
            QuestManager.updateQuestEvent("NewStageClear", 1);
        }

        EventManager.dispatchEvent("OnOpenWorlMap", null);

        // The red dot refresh and the elite notice run 0.3 seconds later on this object, after the
        // lobby panel has opened.
        DelayedCall.delayCall(this.gameObject, 0.3f, () =>
        {
            MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(lm);

            if (ms_OpenNewElite)
            {
                // Open new elite stage when all hard mode stages are cleared
                // for first time
                ms_OpenNewElite = false;
                popSmallNotice.Pop("Congratulations! Now Elite Dungeon is open. Go Check it Out!", 3f);
            }
        });
    }

    /// <summary>
    /// Sets the difficulty toggles and paints the chapter, then on a retry re-enters the last
    /// dungeon according to its type.
    /// </summary>
    void Start()
    {
        if (_nGrade == 1)
        {
            m_ToggleNormalMode.value = true;
        }
        else
        {
            m_ToggleHeroMode.value = true;
            m_sprDifficultyBG.gameObject.SetActive(true);
        }
        
        UpdateFieldInfo(_nGroup, _nGrade);

        if (ms_retry)
        {
            // Normal-grade world stages need no ticket data, so they are entered directly.
            if (_nGrade == 1 && ms_strDungeonType == "World")
            {
				OnEnter();
            }
            else if (ms_strDungeonType == "World")
            {
                // Hero-grade stages first refresh the ticket counts from the server, since OnEnter
                // refuses entry when _curCount is 0; nothing happens if the request fails.
                ClientNet.webServer.REQ_StageCheck(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID, 
                    (int rcode, JSONObject data) =>
                    {
                        if (rcode == (int)RCODE.rnSuccess)
                        {
                            int curCount = (int)data["stage_info"]["limit"].n;
                            int maxCount = (int)data["stage_info"]["max_limit"].n;

                            DungeonInfoDialog._curCount = curCount;
                            DungeonInfoDialog._maxCount = maxCount;

                            OnEnter();
                        }
                    });
            }
            else if (ms_strDungeonType == "Daily")
            {
                // 요일 던전
                ClientNet.webServer.REQ_SpecialStage("Daily", (int rcode, JSONObject data) =>
                {
                    if (rcode == (int)RCODE.rnSuccess)
                    {
                        WeekDungeonDlg.daily_gold_stage = (int)data["daily_gold_stage"].n;
                        WeekDungeonDlg.max_daily_gold_stage = (int)data["max_daily_gold_stage"].n;
						// The wait time is reset to 0 so a reply without that field counts as no
						// waiting.
						WeekDungeonDlg.daily_gold_prog_time = 0;
						if(data.HasField("daily_gold_prog_time"))
							WeekDungeonDlg.daily_gold_prog_time = (int)data["daily_gold_prog_time"].n;

                        OnEnter();
                    }
                });
            }
        }
    }

    #region Open and Display
    /// <summary>
    /// 열린 스테이지 중에 가장 높은 던전의 필드(스테이지) 번호를 반환해 준다.
    /// </summary>
    /// <returns></returns>
    static public int[] GetOpenField(int grade)
    {
        // Scans groups 1..maxGroup and stages 1..maxField in order and returns the first stage of
        // the given grade that is "opened"; if none is, it returns stage 1 of group 1.
        int[] nRet = new int[3]; // Group, SubField, Grade

        for (int group = 1; group <= maxGroup; group++)
        {
            for (int field = 1; field <= maxField; field++)
            {
                string retType = GetOpenType(group, field, grade);
                if (retType == "opened")
                {
                    // A first opened stage in group 8 or higher is reported with group 1 and the
                    // same stage number, matching SetMove, which refuses groups 8 and above.
                    if (group >= 8) group = 1;

                    nRet[0] = group;
                    nRet[1] = field;
                    nRet[2] = grade;
                    return nRet;
                }
            }
        }

        nRet[0] = 1;
        nRet[1] = 1;
        nRet[2] = grade;
        return nRet;
    }
    /// <summary>
    /// A stage is reachable if the player's level passes the gate of the previous group and the
    /// stage is not closed; e.g. "3_1_1" checks group 2, which needs level 10.
    /// </summary>
    static public bool isCanGo(string stage)
    {
        int[] nums = UI_Utill.getStageNums(stage);
        int limitLv = 1;
        if (nums[0] > 1)
        {
            if (CheckCanGoNextStageLevel(nums[0] - 1, ref limitLv) == false)
            {
                return false;
            }
        }

        if (GetOpenType(nums[0], nums[1], nums[2]) == "closed")
        {
            return false;
        }

        return true;
    }

    static public string GetOpenType(string stage)
    {
        int[] nums = UI_Utill.getStageNums(stage);
        return GetOpenType(nums[0], nums[1], nums[2]);
    }

    /// <summary>
    /// 월드맵의 정보를 보고 현재 Group의 SubField가 
    /// 열린 상태인지 아닌지 여부를 체크해서 알려준다
    /// </summary>
    /// <param name="group"></param>
    /// <param name="field_Num"></param>
    /// <param name="gradeNum"></param>
    /// <returns></returns>
    static public string GetOpenType(int group, int field_Num, int gradeNum)
    {
        // A cleared stage is always reported "cleared", whatever the unlock rules below would say.
        if (PlayerHeros.IsStageClear(group, field_Num, gradeNum))
        {
            return "cleared";
        }

        // Stage 1 of group 1 in normal grade is the starting stage and is open without any clear.
        if (group == 1 && field_Num == 1 && gradeNum == 1)
        {
            return "opened";
        }
        int[] nums = new int[3];
        nums[0] = group;
        nums[1] = field_Num;
        nums[2] = gradeNum;

        // 일반모드
        if (gradeNum == 1)
        {            
            int[] prevNums = new int[3];
            prevNums[0] = group;
            prevNums[1] = field_Num - 1;
            prevNums[2] = gradeNum;

            if (prevNums[1] < 1)
            {
                prevNums[1] = maxField;
                prevNums[0] = group - 1;

                if (prevNums[0] <= 0)
                    return "closed";
            }

            if (PlayerHeros.IsStageClear(prevNums[0], prevNums[1], prevNums[2]))
            {
                return "opened";
            }            
        }
        // 영웅모드
        else
        {
            // 일반모드 10스테이지를 클리어 하지 않았으면 닫힘
            if (PlayerHeros.IsStageClear(group, maxField, gradeNum - 1) == false)
            {
                return "closed";
            }

            // 일반모드 10스테이지를 클리어 했으면
            if (field_Num == 1)
            {
                if (group == 1)
                {
                    return "opened";
                }
                else
                {
                    // Stage 1 of a later group in hero grade also needs the previous group's last
                    // hero stage; e.g. 2_1_2 needs 1_10_2 besides 2_10_1.
                    if (PlayerHeros.IsStageClear(group - 1, maxField, gradeNum) == false)
                    {
                        return "closed";
                    }
                    return "opened";
                }
            }
            else
            {
                int[] prevNums = new int[3];
                prevNums[0] = group;
                prevNums[1] = field_Num - 1;
                prevNums[2] = gradeNum;

                if (prevNums[1] < 1)
                {
                    prevNums[1] = maxField;
                    prevNums[0] = group - 1;

                    if (prevNums[0] <= 0)
                        return "closed";
                }

                // Other hero stages open when the previous stage of the same group and grade is
                // cleared.
                if (PlayerHeros.IsStageClear(prevNums[0], prevNums[1], prevNums[2]))
                {
                    return "opened";
                }
            }
        }
        // Anything not unlocked above is closed.
        return "closed";
    }

    /// <summary>
    /// 선택한 Group의 정보를 갱신해준다.
    /// </summary>
    /// <param name="nGroupNum"></param>
    public void UpdateFieldInfo(int nGroupNum, int nGradeNum)
    {
        // Repaints every stage slot of a group for a grade; it returns early when both the group
        // and the grade recorded in DungeonScene are unchanged.
        bool isNewGroup = ((m_CurrentGroup == null || m_CurrentGroup.Group != nGroupNum));

        if ((isNewGroup == false) && (DungeonScene.ms_DungeonGradeID == nGradeNum))
            return;

        m_Arrow.SetActive(false);
        _nGrade = nGradeNum;
        m_CurrentGroup = WorldMapData.GetData(nGroupNum);
       
        // Both prefabs are loaded once per call and instantiated only for slots that lack a score
        // object or material icon.
        var _lvScore = (GameObject)Resources.Load("Prefabs/UI/world/FieldScore", typeof(GameObject));
        GameObject _prfIcon = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem", typeof(GameObject));

        GameObject obj = NGUIScene.GetUIRoot();
        Transform conceptTr = obj.transform.Find("Concepts/" + nGroupNum);
        // Only children whose names parse as integers are stage slots, and the number is the stage
        // index used by GetOpenType.
        foreach (Transform concept in conceptTr)
        {
            int number = 0;
            if (int.TryParse(concept.gameObject.name, out number))
            {
                bool isFirstOpen = false;
                if (PlayerHeros.StageClearList.Count == 0 &&
                    nGroupNum == 1 && number == 1 && nGradeNum == 1)
                {
                    isFirstOpen = true;
                }

                Transform t2 = concept.Find("FieldScore");
                GameObject lvObj = null;
                // Score and material icon are hidden first so a slot shows them only when this
                // pass decides it should.
                if (t2 != null)
                {
                    lvObj = t2.gameObject;
                    lvObj.SetActive(false);
                }

                Transform coreIconTr = concept.Find("matIcon");
                GameObject matIconObj = null;
                if (coreIconTr != null)
                {
                    matIconObj = coreIconTr.gameObject;
                    matIconObj.SetActive(false);
                }

                // In hero grade, the first monster drop containing "Core" that has material data
                // is shown as a small icon on the slot; the loop stops after that one.
                if (nGradeNum == 2)
                {
                    var GradeInfo = WorldMapData.GetGradeInfo(nGroupNum, number, nGradeNum);
                    for (int coreIndex = 0; coreIndex < GradeInfo.MonsterCore.Count; coreIndex++)
                    {
                        if (GradeInfo.MonsterCore[coreIndex].Contains("Core"))
                        {
                            var materialInfo = MaterialData.GetData(GradeInfo.MonsterCore[coreIndex]);
                            if (materialInfo != null)
                            {
                                if (matIconObj == null)
                                {
                                    matIconObj = NGUITools.AddChild(concept.gameObject, _prfIcon);
                                    matIconObj.name = "matIcon";
                                }

                                matIconObj.SetActive(true);
                                matIconObj.transform.localScale = new Vector3(0.45f, 0.45f, 1);
                                matIconObj.transform.localPosition = new Vector3(44, 37, 0);

                                InvenItemInfo lv_ItemInfo = matIconObj.GetComponent<InvenItemInfo>();
                                lv_ItemInfo.SetData(materialInfo, 1, this.gameObject, "icon");
                                break;
                            }
                        }
                    }
                }

                string retType = GetOpenType(nGroupNum, number, nGradeNum);
                // Cleared slots are shown in full color with their stored score.
                if (retType == "cleared")
                {
                    List<UISprite> spriteList = UI_Utill.GetComponentsRecursively<UISprite>(concept.gameObject, false);
                    foreach (var v in spriteList)
                    {
                        v.GrayScale(false);
                    }

                    if (lvObj == null)
                    {
                        lvObj = NGUITools.AddChild(concept.gameObject, _lvScore);
                        lvObj.name = "FieldScore";
                    }

                    lvObj.SetActive(true);
                    StageClearInfo clearData = PlayerHeros.GetStageClearInfo(nGroupNum, number, nGradeNum);
                    FieldScore lv_Score = lvObj.GetComponent<FieldScore>();
                    lv_Score.SetData(clearData.Score);
                }
                else if (isFirstOpen || retType == "opened")
                {
                    List<UISprite> spriteList = UI_Utill.GetComponentsRecursively<UISprite>(concept.gameObject, false);
                    foreach (var v in spriteList)
                    {
                        v.GrayScale(false);
                    }

                    if (!_sprNoticeTemplate.gameObject.activeSelf)
                    {
                        m_Arrow.SetActive(true);
                    }
                    m_Arrow.transform.parent = concept.transform;
                }
                else
                {
                    // Closed slots are grayed, then the material icon is restored to color so the
                    // reward stays readable; reversing these two steps would gray the icon too.
                    List<UISprite> spriteList = UI_Utill.GetComponentsRecursively<UISprite>(concept.gameObject, false);
                    foreach (var v in spriteList)
                    {
                        v.GrayScale(true);
                    }

                    if (matIconObj != null)
                    {
                        spriteList = UI_Utill.GetComponentsRecursively<UISprite>(matIconObj, false);
                        foreach (var v in spriteList)
                        {
                            v.GrayScale(false);
                        }
                    }
                }
            }
        }

        // The grade is recorded in DungeonScene after painting, which is what the early-return
        // check compares on the next call.
        DungeonScene.ms_DungeonGradeID = nGradeNum;

        if (isNewGroup == true)
        {
            // Group ID, title and chapter buttons change only when the group changed; a grade-only
            // change leaves them as they are.
            DungeonScene.ms_DungeonGroupID = _nGroup = m_CurrentGroup.Group;
            m_MapName.text = m_CurrentGroup.Name;

            UpdateArrow();
        }
    }

    /// <summary>
    /// 월드맵을 다른 것으로 교체. 트윈 처리
    /// </summary>
    /// <param name="nGroupNum"></param>
    /// <returns></returns>
    private bool SetMove(int nGroupNum)
    {
		if (nGroupNum >= 8)
			return false;

        if (m_CenceptRoot.transform.Find(nGroupNum.ToString()) == null)
            return false;

        // With no current group yet, the tween starts from group 1's position.
        int groupNum = 1;
        if (m_CurrentGroup != null)
        {
            groupNum = m_CurrentGroup.Group;
        }

        m_CenceptRoot.transform.Find(groupNum.ToString()).gameObject.SetActive(false);

        // isMoving stays true until the tween calls OnTweenEnd, blocking other input during the
        // slide.
        isMoving = true;

        m_CenceptRoot.transform.Find(nGroupNum.ToString()).gameObject.SetActive(true);

        m_ConceptTween.from = m_ConceptPostions[groupNum - 1];
        m_ConceptTween.to = m_ConceptPostions[nGroupNum - 1];
        m_ConceptTween.ResetToBeginning();
        m_ConceptTween.PlayForward();
        return true;
    }

    #endregion

    #region background movement (start stage)
    /// <summary>
    /// Places the notice circle over the slot of the given stage string and hides the arrow;
    /// nothing happens when the string is empty or the slot is missing.
    /// </summary>
    public void setNotiCircle(string stage)
    {
        if (string.IsNullOrEmpty(stage))
            return;

        Transform tr = GetFieldBtn(stage);
        if (tr == null)
            return;

        _sprNoticeTemplate.SetActive(true);

        Transform tr2 = _sprNoticeTemplate.transform;
        tr2.position = tr.position;
        tr2.localRotation = Quaternion.identity;
        tr2.localScale = Vector3.one;

        // The circle takes the concept root's layer so it renders with the map.
        _sprNoticeTemplate.layer = m_CenceptRoot.layer;
        m_Arrow.SetActive(false);
    }

    public void clearNotiCircle()
    {
        _sprNoticeTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Jumps to a stage string such as "4_2_2": moves to its group, sets the toggle for its grade
    /// and repaints; the result of SetMove is not checked.
    /// </summary>
    public void moveScene(string stage)
    {
        if (string.IsNullOrEmpty(stage))
            return;

        int[] nums = UI_Utill.getStageNums(stage);
        SetMove(nums[0]);
        _nGrade = nums[2];
		if (_nGrade == 1)
		{
			m_ToggleNormalMode.value = true;
		}
		else 
		{
			m_ToggleHeroMode.value = true;
		}
		UpdateFieldInfo(nums[0], nums[2]);
    }

    /// <summary>
    /// Joins the three numbers into the "group_stage_grade" form that the string overload parses.
    /// </summary>
    public Transform GetFieldBtn(int[] nums)
    {
        return GetFieldBtn(nums[0] + "_" + nums[1] + "_" + nums[2]);
    }

    /// <summary>
    /// Finds a slot under the stage's group by matching its stage number; the grade part does not
    /// affect the lookup, and null is returned when nothing matches.
    /// </summary>
    public Transform GetFieldBtn(string stage)
    {
        int[] nums = UI_Utill.getStageNums(stage);
        GameObject obj = NGUIScene.GetUIRoot();
        Transform conceptTr = obj.transform.Find("Concepts/" + nums[0]);

        foreach (Transform concept in conceptTr)
        {
            int number = 0;
            if (int.TryParse(concept.gameObject.name, out number))
            {
                if (nums[1] == number)
                {
                    return concept;
                }
            }
        }

        return null;
    }
    #endregion

    #region Events

    public void OnTweenEnd()
    {
        isMoving = false;
    }

    /// <summary>
    /// Moving to the next chapter needs both the current group's level gate and a clear of its
    /// stage 10 in the current grade.
    /// </summary>
    public void OnBtnNextConcept()
    {
        if (isMoving || m_CurrentGroup == null)
            return;

        int limitLv = 1;
        if (CheckCanGoNextStageLevel(m_CurrentGroup.Group, ref limitLv) == false)
        {
            // limitLv was filled by the check above, so the notice shows the level that blocked
            // the move.
            string noticeMsg = LocalizeManager.Translate("리더 레벨 {0}이상이어야 다음 스테이지로 진행 할 수 있습니다.", limitLv);
            popSmallNotice.Pop(noticeMsg, 2f);
            return;
        }

        if (PlayerHeros.IsStageClear(m_CurrentGroup.Group, 10, DungeonScene.ms_DungeonGradeID) == false)
        {
            popSmallNotice.Pop(LocalizeManager.Translate("{0}챕터를 완료해야 합니다.", DungeonScene.ms_DungeonGroupID), 2f);
            return;
        }

        // The next chapter is repainted only if SetMove accepted it, so groups 8 and above stay
        // unreachable here.
        if (SetMove(m_CurrentGroup.Group + 1))
            UpdateFieldInfo(m_CurrentGroup.Group + 1, DungeonScene.ms_DungeonGradeID);
    }
    
    public void OnBtnPrevConcept()
    {
        if (isMoving || m_CurrentGroup == null)
            return;

        // Group 1 has no earlier concept child, so SetMove returns false and nothing changes.
        if (SetMove(m_CurrentGroup.Group - 1))
            UpdateFieldInfo(m_CurrentGroup.Group - 1, DungeonScene.ms_DungeonGradeID);
    }

    //챕터에 진입하기위한 레벨 조건 체크
    public static bool CheckCanGoNextStageLevel(int group, ref int limitLv)
    {
        if (group == 1)
        {
            limitLv = 0;
        }
        else if (group == 2)
        {
            limitLv = 10;
        }
        else if (group == 3)
        {
            limitLv = 20;
        }
        else if (group == 4)
        {
            limitLv = 30;
        }
		else if (group == 5)
		{
			limitLv = 35;
		}
		else if (group == 6)
		{
			limitLv = 40;
		}
		else if (group == 7)
		{
			limitLv = 43;
		}
		else if (group == 8)
		{
			limitLv = 56;
		}
		else if (group == 9)
		{
			limitLv = 59;
		}
		else if (group == 10)
		{
			limitLv = 62;
		}
        else
        {
			limitLv = 65;
        }

        if (PlayerHeros.Player.Status.LV < limitLv)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 화살표 부분을 갱신 시켜준다.
    /// </summary>
    void UpdateArrow()
    {
        // 이전 버튼 체크
        m_BtnPrev.SetActive(m_CurrentGroup.Group != 1);

        if (PlayerHeros.IsStageClear(m_CurrentGroup.Group, 10, DungeonScene.ms_DungeonGradeID) == true)
        {
            var sprite = m_BtnNext.GetComponent<UISprite>();
            int limitLv = 1;
            if (CheckCanGoNextStageLevel(m_CurrentGroup.Group, ref limitLv) == false)
            {
                return;
            }           
        }
    }
    #endregion

    #region Send Data
    /// <summary>
    /// Enters the selected dungeon by opening the party setup, after checks that depend on
    /// ms_strDungeonType.
    /// </summary>
    public void OnEnter()
    {
        if (isMoving)
            return;

        if (!PlayerHeros.CheckDungeonEnter())
            return;

        if (ms_strDungeonType == "World")
        {
            // Hero world stages need a remaining ticket count loaded by OnSelectDungeon or the
            // retry path.
            if (DungeonScene.ms_DungeonGradeID > 1 && DungeonInfoDialog._curCount == 0)
            {
                popMsgBox.Pop(LocalizeManager.Translate("영웅 던전 티켓 소진"), "MT_OK");
                return;
            }

            // Tells the dungeon whether this stage was cleared before; daily dungeons always set
            // it to true.
            RandomeTile.ms_isCleard = PlayerHeros.IsStageClear(DungeonScene.ms_DungeonGroupID, DungeonScene.ms_DungeonSubID, DungeonScene.ms_DungeonGradeID);
        }
        else if (ms_strDungeonType == "Daily")
        {
            if (WeekDungeonDlg.daily_gold_stage == 0)
            {
                popMsgBox.Pop(LocalizeManager.Translate("요일 던전 티켓 소진"), "MT_OK");
                return;
            }

			// A positive wait time from the server blocks daily entry even when runs remain.
			if (WeekDungeonDlg.daily_gold_prog_time > 0)
			{
				popMsgBox.Pop(LocalizeManager.Translate("대기 시간이 지나야 합니다."), "MT_OK");
				return;
			}

            RandomeTile.ms_isCleard = true;
        }

        // Destroy dlg
        UI_Utill.Destroy<DungeonInfoDialog>();
        UI_Utill.Destroy<WeekDungeonDlg>();

        if (ms_strDungeonType == "World")
        {
            PopParty.needStamina = DungeonInfoDialog.NeedStamina;
        }
        else
        {
            PopParty.needStamina = DungeonInfoDialog.NeedStamina;
        }

        // A retry skips the party dialog and enters with the current party; the flag is cleared
        // first so later visits use the normal path.
        if (ms_retry)
        {
            ms_retry = false;
            PopParty.On_EnterPartyInfo();
        }
        else
        {
            PopParty.OpenPartyInfo(true);
        }

        TELSAVAN.Log("PopParty.needStamina  = " + PopParty.needStamina);
    }

    #endregion

    #region Return Town
    /// <summary>
    /// Resets the stored group and grade and loads the lobby with a black fade, closing chat if
    /// open.
    /// </summary>
    public void OnBtnTown()
    {
        if (isMoving)
            return;

        _nGroup = 0;
        _nGrade = 1;

        AutoFade.LoadLevelAdditive("Lobby", Color.black);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }

    /// <summary>
    /// Static route to OnBtnTown on the current instance.
    /// </summary>
    public static void ReturnTown()
    {
        instance.OnBtnTown();
    }
    #endregion

    #region Stage State
    /// <summary>
    /// The tapped button's name is the stage index; a name that is not an integer makes int.Parse
    /// throw.
    /// </summary>
    public void TouchDungeon()
    {
        if (isMoving)
            return;

        string name = UIButton.current.name;

        OnSelectDungeon(int.Parse(name));
    }

    /// <summary>
    /// Shows why a closed stage is locked, otherwise opens its info dialog, fetching hero ticket
    /// counts from the server first.
    /// </summary>
    public void OnSelectDungeon(int nIndex)
    {
        if (GetOpenType(DungeonScene.ms_DungeonGroupID, nIndex, DungeonScene.ms_DungeonGradeID) == "closed")
        {
            if (DungeonScene.ms_DungeonGradeID == 1)
            {
                popSmallNotice.Pop(LocalizeManager.Translate("이전 던전을 클리어해야 열립니다."), 2f);
            }
            else
            {
                // For hero grade, the message tells the player whether the normal chapter is
                // unfinished or only the previous hero stage is missing.
                if (GetOpenType(DungeonScene.ms_DungeonGroupID, maxField, DungeonScene.ms_DungeonGradeID - 1) != "cleared")
                {
                    popSmallNotice.Pop(LocalizeManager.Translate("일반모드 {0}챕터를 완료해야 합니다.", DungeonScene.ms_DungeonGroupID), 2f);
                }
                else
                {
                    popSmallNotice.Pop(LocalizeManager.Translate("이전 던전을 클리어해야 열립니다."), 2f);
                }
            }
            return;            
        }

        if (m_CurrentGroup == null)
        {
            TELSAVAN.LogError("OnSelectDungeon m_CurrentGroup == null");
            return;
        }

        if (_nGrade == 1)
        {
            // Normal grade has no tickets, so -1 is passed for both counts.
            OnSelectDungeon2(nIndex, -1, -1);
        }
        else
        {
            ClientNet.webServer.REQ_StageCheck(DungeonScene.ms_DungeonGroupID, nIndex, DungeonScene.ms_DungeonGradeID,
                (int rcode, JSONObject data) =>
                {
                    if (rcode == (int)RCODE.rnSuccess)
                    {
                        int curCount = (int)data["stage_info"]["limit"].n;
                        int maxCount = (int)data["stage_info"]["max_limit"].n;

                        OnSelectDungeon2(nIndex, curCount, maxCount);
                    }
                });
        }
    }

    /// <summary>
    /// Records the stage as the selected world dungeon and opens its info popup; stage numbers are
    /// 1-based while SubFields is 0-based.
    /// </summary>
    void OnSelectDungeon2(int nIndex, int curCount, int maxCount)
    {
		ms_strDungeonType = "World";
        DungeonScene.ms_DungeonSubID = nIndex;
        DungeonInfo macthData = m_CurrentGroup.SubFields[nIndex - 1];
        RandomeTile.ms_SceneTag = macthData.Tag;

        GameObject go = NGUIScene.AddChild("Prefabs/UI/world/DungeonPopup");
        DungeonInfoDialog cmp = go.GetComponent<DungeonInfoDialog>();
        // 스테이지 정보 대화상자를 열어 준다.
        cmp.SetData(macthData, curCount, maxCount);
    }

    /// <summary>
    /// Compares type with the translated normal label; any other text is treated as hero, idx 2.
    /// </summary>
    public void SetDifficulty(string type, bool goOpened = false)
    {
        int idx = 0;
        if (type == LocalizeManager.Translate("일반모드"))
        {
            idx = 1;
            m_sprDifficultyBG.gameObject.SetActive(false);
            UI_Utill.setTexture(m_sprTitleBG, "WorldMap_Atlas", "worldmap_title", true);
        }
        else
        {
            idx = 2;
            m_sprDifficultyBG.gameObject.SetActive(true);
            UI_Utill.setTexture(m_sprDifficultyBG, "WorldMap_Atlas", "bg_mode_hero", true);
            UI_Utill.setTexture(m_sprTitleBG, "WorldMap_Atlas", "worldmap_title2", true);
        }

        // The background and title change even while moving, but the grade switch waits until the
        // tween ends.
        if (isMoving)
            return;

        SelectGrade(idx, goOpened);
    }

    /// <summary>
    /// With goOpened and a reachable stage, jumps to the first opened stage of that grade;
    /// otherwise repaints the current group in the new grade.
    /// </summary>
    private void SelectGrade(int nGrade, bool goOpened = false)
    {
        if (m_CurrentGroup == null)
        {
            return;
        }

        // The notice circle is removed so UpdateFieldInfo can show the arrow again.
        clearNotiCircle();

        int[] nums = GetOpenField(nGrade);
        string stage = nums[0] + "_" + nums[1] + "_" + nums[2];
        if (goOpened && isCanGo(stage))
        {
            moveScene(stage);
        }
        else
        {
            UpdateFieldInfo(m_CurrentGroup.Group, nGrade);
        }
    }
    #endregion

    // 데일리 던전 입장
    public void OnBtnWeekDungeon()
    {
        // The daily dungeon needs its level unlock first; the popup opens only after a successful
        // server reply and sets the dungeon type to "Daily".
        if (!LevelLimitData.IsOpen("WeekDungeon1", true))
            return;

        if (isMoving)
            return;

        ClientNet.webServer.REQ_SpecialStage("Daily", (int rcode, JSONObject data) =>
        {
            if (rcode == (int)RCODE.rnSuccess)
            {
				ms_strDungeonType = "Daily";
				
                GameObject go = NGUIScene.AddChild("Prefabs/UI/world/WeekDungeonPopup");
                var weekDlg = go.GetComponent<WeekDungeonDlg>();

                weekDlg.SetWeekData(data);
            }
        });
    }

    public void OnToggleHeroMode()
    {
        // The toggle's own sprite is shown only while it is off; the handler goes on only when it
        // turns on and the grade changes.
        m_ToggleHeroMode.GetComponent<UISprite>().enabled = !m_ToggleHeroMode.value;
        if (!m_ToggleHeroMode.value)
            return;

        if (_nGrade == 2)
            return;

        // On a retry goOpened is false, so the map stays on the current group instead of jumping.
        OnSwitchDifficultMode(!ms_retry);
    }

    public void OnToggleNormalMode()
    {
        m_ToggleNormalMode.GetComponent<UISprite>().enabled = !m_ToggleNormalMode.value;
        if (!m_ToggleNormalMode.value)
            return;

        if (_nGrade == 1)
            return;

        OnSwitchDifficultMode(!ms_retry);
    }

    /// <summary>
    /// Reads the label of whichever toggle is on and passes it to SetDifficulty, which compares it
    /// with the translated mode names.
    /// </summary>
    private void OnSwitchDifficultMode(bool goOpened = false)
    {
        string type = string.Empty;
        if (m_ToggleHeroMode.value)
        {
            type = m_ToggleHeroMode.GetComponentInChildren<UILabel>().text;
        }
        else if (m_ToggleNormalMode.value)
        {
            type = m_ToggleNormalMode.GetComponentInChildren<UILabel>().text;
        }

        SetDifficulty(type, goOpened);
    }
}
