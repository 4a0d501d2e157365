/*
 * Drives the labyrinth map scene. Awake sends a dungeon-enter request only when coming from the
 * Lobby, hooks the back key and builds the scene. InitScene sets up the heroes and the LobbyMain
 * panel, then waits for LabyrinthMap to call On_EndInitData. When the previous scene was
 * LabyrinthBattle, that callback records a clear if the battle left "Clear" in
 * Labyrinth_Random_String, then selects the same labyrinth again. Selecting asks the server for
 * the labyrinth's data, and the reply opens PopLabyrinthInfo with its ranking. OnEnter checks
 * progress before it opens party info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LabyrinthScene : Scene
{
    public UILabel _lblTitle;
    public GameObject m_PartyBg;

    private LabyrinthInfo _selected;
    /// <summary>
    /// Reads through instance, so it throws when no LabyrinthScene is alive.
    /// </summary>
    public static LabyrinthInfo CurLabyrinthInfo { get { return instance._selected; } }

    private PopLabyrinthInfo popLabyrinthInfo;

    LabyrinthMap labyrinthMap;

    public static LabyrinthScene instance = null;

    /// <summary>
    /// Set when returning with a clear and used up by the next successful On_LabyrinthInfo, which
    /// resets it.
    /// </summary>
    bool end_clear = false;

    void Awake()
    {
        if (SceneHistoryManager.GetPrevScene() == "Lobby")
        {
            ClientNet.webSocket.REQ_Dungeon_Enter();
        }

        instance = this;
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

        InitScene();

        AnalyticsManager.Get().SendView("LabyrinthScene");
    }

    void OnDestroy()
    {
        StopAllCoroutines();

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnBtnTown);

        AudioLive.UnloadClips();
    }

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

    void InitScene()
    {
        AudioLive.PlayBgMusic("bgm_Infinitemap");

        _lblTitle.text = LocalizeManager.Translate("미 궁");
        m_PartyBg.SetActive(false);

        PlayerHeros.Prepare();
        PlayerHeros.Player.SetActive(false);
        PlayerControlManager.EndControl();

        if (LobbyMain.instance == null)
        {
            NGUIScene.AddChild("Prefabs/Lobby/LobbyMain", true);
        }

        var pnl_InfinityMap = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (pnl_InfinityMap != null)
        {
            pnl_InfinityMap.Open();
            pnl_InfinityMap.HideItem((int)LobbyMain.HideType.HIDE_ALL);
        }

        labyrinthMap = (LabyrinthMap)NGUIScene.GetPanel("LabyrinthMap");
        // The rest of the return handling waits until the map calls this back.
        labyrinthMap.On_EndInitData = On_EndInitData;
    }

    void On_EndInitData()
    {
        if (SceneHistoryManager.GetPrevScene() == "LabyrinthBattle")
        {
            if (LabyrinthBattleScene.Labyrinth_Random_String == "Clear")
            {
                end_clear = true;

                QuestManager.updateQuestEvent("LabyrinthSatgeClear", 1, string.Empty, null);

                //최고 스테이지 갱신
                if (LabyrinthBattleScene.Labyrinth_Id > PlayerHeros.LabyrinthClear)
                {
                    // Raises the best clear by only one. With a best of 3, clearing 4 or 6 both
                    // give 4.
                    PlayerHeros.LabyrinthClear++;
                }

                //라벨 갱신
                labyrinthMap.UpdateLabyrinthInfo();

                //RedDot
                if (!PlayerHeros.IsLabyrinthClear(LabyrinthBattleScene.Labyrinth_Id.ToString()))
                {
                    // A clear entry is added, and red dots refreshed, only when this id is not
                    // already in the clear list.
                    LabyrinthClearInfo ClearInfo = new LabyrinthClearInfo(LabyrinthBattleScene.Labyrinth_Id.ToString(), 3, false, false);
                    PlayerHeros.LabyrinthClearList.Add(ClearInfo);
                    MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
                }
            }

            // Selects the labyrinth just played again, cleared or not, which reopens its info
            // popup through the server.
            OnSelected(LabyrinthMapData.GetData(LabyrinthBattleScene.Labyrinth_Id));
        }
    }

    public void OnBtnTown()
    {
        AutoFade.LoadLevelAdditive("Lobby", Color.black);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }

    public void OnEnter(int cur_labyrinth_id)
    {
        // Entry is allowed up to one beyond the best clear. With LabyrinthClear at 4, id 5 enters
        // and id 6 shows the message.
        if (cur_labyrinth_id > PlayerHeros.LabyrinthClear + 1)
        {
            popMsgBox.Pop(LocalizeManager.Translate("이전 미궁을 클리어해야 입장할 수 있습니다."), "MT_OK");
            return;
        }

        // popLabyrinthInfo is assigned in On_LabyrinthInfo, so this relies on a successful
        // selection reply having arrived.
        popLabyrinthInfo.Close();
        Destroy(popLabyrinthInfo.gameObject);

        PopParty.OpenPartyInfo(true);
    }

    public void OnSelected(LabyrinthInfo info)
    {
        _selected = info;
        // _selected is stored before the request so the reply can be checked against it.
        ClientNet.webServer.REQ_LabyrinthSelect(_selected.Id, On_LabyrinthInfo);
    }

    public void On_LabyrinthInfo(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            int labyrinth_id = (int)data["labyrinth_id"].n;
            bool labyrinth_clear = data["labyrinth_clear"].b;
            bool labyrinth_reward = data["labyrinth_reward"].b;

            int rank_rank = 0;
            string rank_name = string.Empty;
            int rank_score = 0;

            var labyrinth_rank = new List<LabyrinthRankInfo>();

            for (int a = 0; a < data["labyrinth_rank"].list.Count; a++)
            {
                var j = data["labyrinth_rank"].list[a];

                // Ranks follow the server's list order, starting at 1.
                rank_rank = a + 1;
                rank_name = j["nick_name"].str;
                rank_score = (int)j["score"].n;

                TELSAVAN.LogWarning("@@@@@ = " + rank_name + " " + rank_score);

                labyrinth_rank.Add(new LabyrinthRankInfo()
                { 
                    Rank = rank_rank,
                    Name = rank_name,
                    Score = rank_score
                });
            }

            var pb = NGUIScene.AddChild("Prefabs/Labyrinth/PopLabyrinthInfo", true);
            popLabyrinthInfo = pb.GetComponent<PopLabyrinthInfo>();
            popLabyrinthInfo.Open();

            // A mismatch is only logged; the popup still uses the server's id.
            if (_selected.Id != labyrinth_id)
            {
                TELSAVAN.LogError("wrong LabyrinthInfo = " + _selected.Id + " " + labyrinth_id);
            }

            popLabyrinthInfo.InitData(labyrinth_id, labyrinth_clear, labyrinth_reward, labyrinth_rank);

            //업데이트 이벤트. 클리어라면 보상 보여준다
            popLabyrinthInfo.ClearReward(end_clear);
            // Reset so the clear reward shows only once per return from battle.
            end_clear = false;
        }
    }
}
