/*
 * Runs the monster summon popup: Start loads four summon products, labels each button with a
 * ticket notice or a price, and starts the free-summon countdown. The button handlers check the
 * player's balance, then show a confirm box that calls onBuy (or, at one tutorial step,
 * onTuturoalGacha) with the chosen ProductInfo. After a successful server reply, the result list
 * is stored for the GachaEffect scene and the game fades there. A one-shot onLobbyScene listener
 * shows the results and rewards on return. A static instance lets tutorial code focus buttons, and
 * closing fades to black before destroying the popup and reopening the lobby.
 */
using UnityEngine;
using System;
using System.Collections;
using fastJSON;

/// <summary>
/// 몬스터 소환 팝업.
/// </summary>
public class LotteryUnit : MonoBehaviour
{
    /// <summary>
    /// 무료소환 버튼.
    /// </summary>
    public UIButton _btnFree;
    /// <summary>
    /// 10연속 소환 버튼.
    /// </summary>
    public UIButton _btnSerial10;
    /// <summary>
    /// 일반 소환 버튼.
    /// </summary>
    public UIButton _btnNormal;
    /// <summary>
    /// 레어 소환 버튼.
    /// </summary>
    public UIButton _btnRare;
    /// <summary>
    /// 닫기 버튼.
    /// </summary>
    public UIButton _btnClose;

    ProductInfo _freeInfo = null;
    ProductInfo _10serialInfo = null;
    ProductInfo _friendInfo = null;
    /// <summary>
    /// Set in Start when a normal monster ticket is in the inventory; while true, OnClickNomal
    /// skips the friendship point check and shows the ticket prompt instead.
    /// </summary>
    bool _friendTicket = false;
    ProductInfo _crystalInfo = null;
    /// <summary>
    /// Same as _friendTicket, but for the rare ticket and the crystal check in OnClickRare.
    /// </summary>
    bool _crystalTicket = false;
    InvenItem _itm = null;

    GachaEffect m_GachaEff;
    string gachaColor = string.Empty;

    UILabel freeSummonTime;

    /// <summary>
    /// Reset in Awake and set by OnTweenEnd, so it is only true once the current popup's open tween
    /// has finished.
    /// </summary>
    public static bool IsOpenTweenEnd = false;
    /// <summary>
    /// Set in Awake so the static SetTutorialData can reach this popup's buttons.
    /// </summary>
    static LotteryUnit instance = null;
    void Awake()
    {
        instance = this;
        IsOpenTweenEnd = false;
    }

    #region fade
    void Start()
    {
        // Found before SetTimer runs, because the countdown coroutine writes to this label.
        freeSummonTime = UI_Utill.findGameObjectRecursively(_btnFree.gameObject, "LabelDesc").GetComponent<UILabel>();

        // Paired with the Unsubscribe in OnDestroy, so the back key closes the popup only while it
        // exists.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);

        // The joystick stays off while the popup is open and is turned back on in OnDestroy.
        PlayerControlManager.ActivateJoystick(false);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);

        _freeInfo = ProductData.GetProduct("ProductGachaMonsterFree");
        _10serialInfo = ProductData.GetProduct("ProductGachaMonster10Serial");
        _friendInfo = ProductData.GetProduct("ProductGachaMonsterNormal");
        _crystalInfo = ProductData.GetProduct("ProductGachaMonsterRare");
        UILabel lbl = UI_Utill.findGameObjectRecursively(_btnNormal.gameObject, "Price").GetComponent<UILabel>();
        // Ticket checks look up the monster tickets, named as LotteryItem's equipment ones are.
        if (PlayerInventory.GetItemByID("Ticket_Monster_Normal") == null)
        {
            // Only the first PriceInfo entry is used for display, for balance checks and for the
            // SubId sent by onBuy.
            lbl.text = _friendInfo.PriceInfo[0].Price.ToString();
        }
        else
        {
            lbl.text = LocalizeManager.Translate("소환서사용");
            _friendTicket = true;
        }
        lbl = UI_Utill.findGameObjectRecursively(_btnRare.gameObject, "Price").GetComponent<UILabel>();
        if (PlayerInventory.GetItemByID("Ticket_Monster_Rare") == null)
        {
            lbl.text = _crystalInfo.PriceInfo[0].Price.ToString();
        }
        else
        {
            lbl.text = LocalizeManager.Translate("소환서사용");
            _crystalTicket = true;
        }
        lbl = UI_Utill.findGameObjectRecursively(_btnFree.gameObject, "Price").GetComponent<UILabel>();
        // The free button always reads "Free"; whether it can be used shows in the countdown label
        // and the red dot.
        lbl.text = string.Format("Free");
        lbl = UI_Utill.findGameObjectRecursively(_btnSerial10.gameObject, "Price").GetComponent<UILabel>();
        lbl.text = _10serialInfo.PriceInfo[0].Price.ToString();

        SetTimer();
    }

    /// <summary>
    /// Reads PopSummon.free_monster_gacha_reset once a second and never changes it, so the
    /// countdown only moves if that value is updated elsewhere. When it reaches zero or below, the
    /// label switches to the free-summon text at a smaller font, the red dot appears, and the
    /// coroutine ends.
    /// </summary>
    IEnumerator UpdateFreeTime()
    {
        while (true)
        {
            if (PopSummon.free_monster_gacha_reset <= 0)
            {
                freeSummonTime.fontSize = 19;
                freeSummonTime.text = LocalizeManager.Translate("무료 가챠");
                _btnFree.transform.Find("RedDot").gameObject.SetActive(true);
                yield break;
            }
            freeSummonTime.fontSize = 30;
            freeSummonTime.text = LocalizeManager.Translate("남은시간") + "\n" + UI_Utill.SecToTimeStr(PopSummon.free_monster_gacha_reset);
            yield return new WaitForSeconds(1);
        }
    }

    void SetTimer()
    {
        if (PopSummon.free_monster_gacha_reset > 0)
        {
            _btnFree.transform.Find("RedDot").gameObject.SetActive(false);
            // Stops every coroutine on this component, so repeated SetTimer calls from onBuy do
            // not leave two loops writing the same label.
            StopAllCoroutines();
            StartCoroutine(UpdateFreeTime());
        }
        else
        {
            _btnFree.transform.Find("RedDot").gameObject.SetActive(true);
        }
    }

    #endregion

    public void OnTweenEnd()
    {
        IsOpenTweenEnd = true;
    }

    /// <summary>
    /// Maps a tutorial event name to the control to highlight. It does nothing when no popup exists
    /// or the name is not one of the four. "OKBtn" points at the message box's button, not at this
    /// popup.
    /// </summary>
    public static void SetTutorialData(string prgsEvent)
    {
        if (instance == null)
        {
            return;
        }

        if (prgsEvent == "FriendMirror")
        {
            Transform tData = instance._btnNormal.gameObject.transform;
            TutorialManager.SetFocusData(tData);
        }
        else if (prgsEvent == "CristalMirror")
        {
            Transform tData = instance._btnRare.gameObject.transform;

            TutorialManager.SetFocusData(tData);
        }
        else if (prgsEvent == "OKBtn")
        {
            TutorialManager.SetFocusData(popMsgBox.g_Inst._btnOk);
        }
        else if (prgsEvent == "CloseBtn")
        {
            TutorialManager.SetFocusData(instance._btnClose);
        }
    }

    void Open()
    {
        // 로비 메인을 표시한다.
        LobbyMain lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lobby != null)
        {
            lobby.Open();
            lobby.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);
        }
    }

    void OnDestroy()
    {
        PlayerControlManager.ActivateJoystick(true);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickBackBtn);
    }

    /// <summary>
    /// Confirm callback for the tutorial rare summon; the product argument is not used. A non-zero
    /// rcode does nothing.
    /// </summary>
    void onTuturoalGacha(object product)
    {
        ClientNet.webServer.REQ_TutorialGachaMonster((rcode, jdata) =>
        {
            if (rcode == 0)
            {
                TutorialManager.OnNextStep();
                gachaColor = "Red";
                // Saved with an empty id first, then once per summoned monster id in the loop
                // below.
                TutorialManager.SaveTutorialData("SummonMonster", string.Empty);

                JsonData rootData = JSON.Parse(jdata.ToString()) as JsonData;
                JsonData gachaData = rootData.GetObject("gacha_list");

                GachaEffectScene.GachaResult = gachaData;
                // Before leaving, the callback records the player's lobby position and closes the
                // player's dialog.
                AutoFade.LoadLevel("GachaEffect", 0, 0.3f, 0.3f, Color.white,
                    () =>
                    {
                        PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                        PlayerHeros.Player.On_CloseDialog();
                    }
                );

                var list = gachaData.m_ListData;
                foreach (JsonData tGachaInfo in list)
                {
                    string monsterID = (string)tGachaInfo["id"];
                    TutorialManager.SaveTutorialData("SummonMonster", monsterID);
                }

                // The listener removes itself on its first call, so the results are shown only on
                // the next lobby load.
                EventManager.addEventListener("onLobbyScene", (e) =>
                {
                    EventManager.removeEventListener(e);
                    LobbyScene.NPC_OpenDialog("Toby", "UnitGacha");
                    popItemGetList.popShowList(jdata, "gacha_list", LocalizeManager.Translate("소환 결과"));
                    // Only while the summon tutorial waits for its reward does closing the result
                    // list resume the tutorial.
                    if (TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_SummonMonster) && 
                        TutorialManager.IsPrgsEvent("WaitForGachaReward"))
                    {
                        popItemGetList.OnClickCallback = () =>
                        {
                            TutorialManager.ContinueTutorial(null);
                        };
                    }
                    UI_Utill.RecvReward(jdata);
                });
            }
        });
    }

    /// <summary>
    /// 일반 소환버튼.
    /// </summary>
    public void OnClickNomal()
    {
        gachaColor = "Blue";
        string msg = string.Empty;
        // Example: with a price of 200 and 150 friendship points and no ticket, the shortage
        // message is shown and nothing is bought. The same _friendInfo is passed to onBuy whether
        // a ticket or points are used.
        if (_friendTicket == false && PlayerHeros.FriendshipPoint < _friendInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("우정 포인트가 부족합니다."), "MT_OK");
            return;
        }
        if (_friendTicket)
        {
            msg = LocalizeManager.Translate("우정마경 소환서로 몬스터를 소환하시겠습니까?");
        }
        else
        {
            msg = string.Format(LocalizeManager.Translate("우정포인트 {0:#,0}으로 몬스터룰 소환하시겠습니까?"), _friendInfo.PriceInfo[0].Price.ToString());
        }
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy, null, _friendInfo);
    }

    /// <summary>
    /// 레어 소환버튼.
    /// </summary>
    public void OnClickRare()
    {
        gachaColor = "Red";
        string msg = string.Empty;

        // During any tutorial, this button acts only at the CristalMirror step and routes to the
        // tutorial summon. At every other step it returns without doing anything.
        if (TutorialManager.IsPrgsTutorial() == true)
        {
            if (TutorialManager.IsPrgsEvent("CristalMirror"))
            {
                msg = LocalizeManager.Translate("크리스탈마경 소환서로 몬스터를 소환하시겠습니까?");
                popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onTuturoalGacha);
            }
            return;
        }

     
        if (_crystalTicket == false && PlayerHeros.Crystal < _crystalInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("크리스탈이 부족합니다."), "MT_OK");
            return;
        }
        if (_crystalTicket)
        {
            msg = LocalizeManager.Translate("크리스탈마경 소환서로 몬스터를 소환하시겠습니까?");
        }
        else
        {
            msg = string.Format(LocalizeManager.Translate("크리스탈 {0:#,0}으로 몬스터를 소환하시겠습니까?"), _crystalInfo.PriceInfo[0].Price.ToString());
        }
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy, null, _crystalInfo);
    }

    public void OnClickFree()
    {
        // Ignored while the countdown runs. When it is free, it buys at once with no confirm box.
        if (PopSummon.free_monster_gacha_reset > 0)
        {
            return;
        }
        gachaColor = "Blue";
        onBuy(_freeInfo);
    }

    public void OnClick10Serial()
    {
        gachaColor = "Red";
        string msg = string.Empty;
        // The 10-summon has no ticket path and always checks crystals.
        if (PlayerHeros.Crystal < _10serialInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("크리스탈이 부족합니다."), "MT_OK");
            return;
        }
        msg = string.Format(LocalizeManager.Translate("크리스탈 {0:#,0}으로 몬스터를 소환하시겠습니까?"), _10serialInfo.PriceInfo[0].Price.ToString());
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy, null, _10serialInfo);
    }

    void onBuy(object product)
    {
        ProductInfo product_info = product as ProductInfo;
        // Sends the product Id and the first price's SubId. On success, the quest events are
        // counted and PopSummon takes the reply, after which a positive free reset restarts the
        // countdown.
        ClientNet.webServer.REQ_GachaItem(product_info.Id, product_info.PriceInfo[0].SubId, (rcode, jdata) =>
        {
            if (rcode == 0)
            {
                TELSAVAN.Log(jdata.ToString());
                QuestManager.updateQuestEvent("MonsterGacha");
                QuestManager.updateQuestEvent("Gacha");
                PopSummon.SetRecv(jdata);
                if (PopSummon.free_monster_gacha_reset > 0)
                {
                    SetTimer();
                }
                JsonData rootData = JSON.Parse(jdata.ToString()) as JsonData;

                GachaEffectScene.GachaResult = rootData.GetObject("gacha_list");

                AutoFade.LoadLevel("GachaEffect", 0, 0.3f, 0.3f, Color.white,
                    () =>
                    {
                        PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                        PlayerHeros.Player.On_CloseDialog();
                    }
                );
                // Drops any earlier onLobbyScene listeners, so only this purchase's results are
                // shown on return.
                EventManager.clearEventListener("onLobbyScene");
                EventManager.addEventListener("onLobbyScene", (e) =>
                {
                    EventManager.removeEventListener(e);
                    LobbyScene.NPC_OpenDialog("Toby", "UnitGacha");
                    popItemGetList.popShowList(jdata, "gacha_list", LocalizeManager.Translate("소환 결과"));
                    UI_Utill.RecvReward(jdata);
                });
            }
        });
    }

    public void OnClickBackBtn()
    {
        // Fades to black over 0.7 seconds before On_CloseToLobby runs. An open chat is closed
        // right away, not after the fade.
        AutoFade.StartFade(0, 0.7f, 0.7f, Color.black, On_CloseToLobby);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }

    void On_CloseToLobby()
    {
        // Destroying the popup triggers OnDestroy, which re-enables the joystick and unsubscribes
        // the back key.
        NGUITools.Destroy(gameObject);
        PlayerHeros.Player.On_CloseDialog();

        // 로비 메인을 표시한다.
        LobbyMain lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lobby != null)
        {
            lobby.Open();
            // Called here with no argument, unlike Open, which passes LOBBY_HEAD_ONLY.
            lobby.HideItem();
        }
        // Advances the tutorial only when its current step was waiting for the close button.
        if (TutorialManager.IsPrgsEvent("CloseBtn"))
        {
            TutorialManager.OnNextStep();
        }
    }
}
