/*
 * Sets up the guild raid party screen. Awake sends a dungeon-enter request only when the previous
 * scene was the Lobby, hooks the back key and builds the scene at once. InitScene hides the
 * player, ends control, makes sure the LobbyMain panel exists with all its items hidden, reloads
 * member and group data when coming from the Lobby, flags the raid battle as open and opens party
 * info. OnDestroy stops coroutines, unhooks the back key and unloads audio clips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GuildRaidScene : MonoBehaviour
{
    public GameObject m_PartyBg;

    public static GuildRaidScene instance = null;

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

        AnalyticsManager.Get().SendView("GuildRaidScene");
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

        m_PartyBg.SetActive(true);

        PlayerHeros.Prepare();
        PlayerHeros.Player.SetActive(false);
        PlayerControlManager.EndControl();

        // LobbyMain is created only when no instance exists; the cast below expects GetPanel to
        // find it.
        if (LobbyMain.instance == null)
        {
            NGUIScene.AddChild("Prefabs/Lobby/LobbyMain", true);
        }

        var pnl_InfinityMap = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        pnl_InfinityMap.Open();
        pnl_InfinityMap.HideItem((int)LobbyMain.HideType.HIDE_ALL);

        LobbyMain.instance.head_info.gameObject.SetActive(false);

        // The member list and group data are rebuilt only on arrival from the Lobby, so returning
        // from any other scene keeps the current group data.
        if (SceneHistoryManager.GetPrevScene() == "Lobby")
        {
            PlayerHeros.RefreshAllMemberList();

            GuildRaidManager.SetGroupData();
        }

        //GuildRaid 여부
        GuildRaidManager.IsOpenRaidBattle = true;

        PopParty.OpenPartyInfo(false);
    }

    public void OnBtnTown()
    {
    }
}
