/*
 * Runs the equipment summon popup. Start looks up four products and fills the price labels,
 * replacing a price with a ticket notice when the matching ticket item is in the inventory. Each
 * click handler stores the chosen product in _info, checks currency and opens a confirmation whose
 * OK calls onBuy. On success, onBuy sends the request built from _info, loads the GachaEffect
 * scene and queues the result list for the next onLobbyScene event. The free button's label counts
 * down from PopSummon.free_equip_gacha_reset, a static counter that PopSummon lowers from its own
 * SecTimer listener. A static instance lets tutorial code focus buttons on whichever popup is
 * open.
 */
using UnityEngine;
using System;
using System.Collections;
using fastJSON;

/// <summary>
/// 장비 소환 팝업.
/// </summary>
public class LotteryItem : MonoBehaviour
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

    /// <summary>
    /// Product picked by the last click handler that got past its checks. onBuy reads this field
    /// and ignores its argument, so the field must be set before onBuy runs.
    /// </summary>
    ProductInfo _info = null;
    ProductInfo _freeInfo = null;
    ProductInfo _10serialInfo = null;
    ProductInfo _friendInfo = null;
    /// <summary>
    /// Set only in Start, when the normal equipment ticket is owned. OnClickNomal then skips the
    /// friendship-point check and asks about the ticket instead.
    /// </summary>
    bool _friendTicket = false;
    ProductInfo _crystalInfo = null;
    /// <summary>
    /// Set only in Start, when the rare equipment ticket is owned. OnClickRare then skips the
    /// crystal check.
    /// </summary>
    bool _crystalTicket = false;
    InvenItem _itm = null;

    GachaEffect m_GachaEff;

    UILabel freeSummonTime;

    /// <summary>
    /// Static, so other code can read it without a reference. Awake clears it for each new popup,
    /// and it stays false until OnTweenEnd runs.
    /// </summary>
    public static bool IsOpenTweenEnd = false;
    /// <summary>
    /// The most recently awakened popup. SetTutorialData returns early while this is null.
    /// </summary>
    static LotteryItem instance = null;
    void Awake()
    {
        instance = this;
        IsOpenTweenEnd = false;
    }

    #region fade
    void Start()
    {
        // The free button's description label, which UpdateFreeTime rewrites every second.
        freeSummonTime = UI_Utill.findGameObjectRecursively(_btnFree.gameObject, "LabelDesc").GetComponent<UILabel>();

        // The back key closes the popup the same way as the close button. OnDestroy removes this
        // subscription.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);

        PlayerControlManager.ActivateJoystick(false);
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
        _freeInfo = ProductData.GetProduct("ProductGachaEquipFree");
        _10serialInfo = ProductData.GetProduct("ProductGachaEquip10Serial");
        _friendInfo = ProductData.GetProduct("ProductGachaEquipNormal");
        _crystalInfo = ProductData.GetProduct("ProductGachaEquipRare");
        UILabel lbl = UI_Utill.findGameObjectRecursively(_btnNormal.gameObject, "Price").GetComponent<UILabel>();
        // The ticket lookup happens only here, so the label and _friendTicket keep whatever state
        // the inventory had when the popup opened.
        if (PlayerInventory.GetItemByID("Ticket_Equip_Normal") == null)
        {
            lbl.text = _friendInfo.PriceInfo[0].Price.ToString();
        }
        else
        {
            lbl.text = LocalizeManager.Translate("소환서사용");
            _friendTicket = true;
        }
        lbl = UI_Utill.findGameObjectRecursively(_btnRare.gameObject, "Price").GetComponent<UILabel>();
        if (PlayerInventory.GetItemByID("Ticket_Equip_Rare") == null)
        {
            lbl.text = _crystalInfo.PriceInfo[0].Price.ToString();
        }
        else
        {
            lbl.text = LocalizeManager.Translate("소환서사용");
            _crystalTicket = true;
        }
        lbl = UI_Utill.findGameObjectRecursively(_btnFree.gameObject, "Price").GetComponent<UILabel>();
        lbl.text = string.Format("Free");
        lbl = UI_Utill.findGameObjectRecursively(_btnSerial10.gameObject, "Price").GetComponent<UILabel>();
        lbl.text = _10serialInfo.PriceInfo[0].Price.ToString();

        // The countdown starts only while the free draw is on cooldown; otherwise the red dot is
        // shown.
        SetTimer();
    }

    /// <summary>
    /// Reads the shared counter each second instead of keeping its own count, so the label follows
    /// PopSummon's SecTimer decrements and any new value from SetRecv. Once the counter is zero or
    /// below, it shows the ready text in the smaller font, lights the red dot and ends.
    /// </summary>
    IEnumerator UpdateFreeTime()
    {
        while (true)
        {
            if (PopSummon.free_equip_gacha_reset <= 0)
            {
                freeSummonTime.fontSize = 19;
                freeSummonTime.text = LocalizeManager.Translate("3등급~4등급 몬스터를 소환");
                _btnFree.transform.Find("RedDot").gameObject.SetActive(true);
                yield break;
            }
            else
            {
                freeSummonTime.fontSize = 30;
                freeSummonTime.text = LocalizeManager.Translate("남은시간") + "\n" + UI_Utill.SecToTimeStr(PopSummon.free_equip_gacha_reset);
            }
            yield return new WaitForSeconds(1);
        }
    }

    void SetTimer()
    {
        if (PopSummon.free_equip_gacha_reset > 0)
        {
            _btnFree.transform.Find("RedDot").gameObject.SetActive(false);
            // Stopping first means a second call, such as the one from onBuy after a paid draw,
            // never leaves two loops writing the same label.
            StopAllCoroutines();
            StartCoroutine(UpdateFreeTime());
        }
        else
        {
            _btnFree.transform.Find("RedDot").gameObject.SetActive(true);
        }
    }

    void OnDestroy()
    {
        // During the tutorial's CloseBtn step the joystick stays off, and On_CloseToLobby pauses
        // control and advances the step instead.
        if (TutorialManager.IsPrgsEvent("CloseBtn") == false)
        {
            PlayerControlManager.ActivateJoystick(true);
        }
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClickClose);
    }
    #endregion 

    public void OnTweenEnd()
    {
        // Marks the fade-in as finished. Only Awake sets it back to false.
        IsOpenTweenEnd = true; 
    }
       

    /// <summary>
    /// Maps a tutorial event name to the button to highlight. OKBtn targets the shared message
    /// box's OK button rather than this popup, and any other name does nothing.
    /// </summary>
    public static void SetTutorialData(string prgsEvent)
    {
        if (instance == null)
        {
            return;
        }

        if (prgsEvent == "NormalItem")
        {
            TutorialManager.SetFocusData(instance._btnNormal);
        }
        else if (prgsEvent == "RareItem")
        {
            TutorialManager.SetFocusData(instance._btnRare);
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

    /// <summary>
    /// 닫기버튼을 눌렀을때.
    /// </summary>
    public void OnClickClose()
    {
        // The popup is destroyed only when the fade finishes, in On_CloseToLobby.
        AutoFade.StartFade(0, 0.7f, 0.7f, Color.black, On_CloseToLobby);

        if (ChatObject.IsOpened)
        {
            ChatObject.CloseChat();
        }
    }

    /// <summary>
    /// Destroys the popup, reopens the lobby main panel if it exists, and in the CloseBtn tutorial
    /// step pauses player control before advancing the tutorial.
    /// </summary>
    void On_CloseToLobby()
    {
        NGUITools.Destroy(gameObject);
        PlayerHeros.Player.On_CloseDialog();

        // 로비 메인을 표시한다.
        LobbyMain lobby = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (lobby != null)
        {
            lobby.Open();
            lobby.HideItem();
        }
        if (TutorialManager.IsPrgsEvent("CloseBtn"))
        {
            PlayerControlManager.Pause();
            TutorialManager.OnNextStep();
        }
    }

    /// <summary>
    /// 일반 소환버튼.
    /// </summary>
    public void OnClickNomal()
    {
        gachaColor = "Blue";
        // With a ticket the check is skipped entirely. Without one, points below the first price
        // entry's amount stop here with a notice.
        if (_friendTicket == false && PlayerHeros.FriendshipPoint < _friendInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("우정 포인트가 부족합니다."), "MT_OK");
            return;
        }
        _info = _friendInfo;
        string msg = string.Empty;
        if (_friendTicket)
        {
            msg = LocalizeManager.Translate("일반 장비 티켓으로 장비를 소환하시겠습니까?");
        }
        else
        {
            msg = LocalizeManager.Translate("우정포인트로 장비를 소환하시겠습니까?");
        }
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy);
    }

    /// <summary>
    /// 레어 소환버튼.
    /// </summary>
    public void OnClickRare()
    {
        gachaColor = "Red";

        // The tutorial's rare draw is free: it goes through the tutorial's own request.
        if (TutorialManager.IsPrgsEvent("RareItem"))
        {
            popMsgBox.Pop(LocalizeManager.Translate("크리스탈로 장비를 소환하시겠습니까?"), popMsgBox.MT_OK_CANCEL, onTutorialGacha);
            return;
        }

        // Set only when the tutorial branch above is not taken. If the crystal check below then
        // fails, the click returns without opening a confirmation.
        _info = _crystalInfo;
        string msg = string.Empty;
        if (_crystalTicket == false && PlayerHeros.Crystal < _crystalInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("크리스탈이 부족합니다."), "MT_OK");
            return;
        }

        if (_crystalTicket)
        {
            msg = LocalizeManager.Translate("레어 장비 티켓으로 장비를 소환하시겠습니까?");
        }
        else
        {
            msg = LocalizeManager.Translate("크리스탈로 장비를 소환하시겠습니까?");
        }
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy);
    }

    public void OnClickFree()
    {
        // While the cooldown runs, the click is ignored. When the draw is free, onBuy runs at once
        // with no confirmation and a null argument, which it never reads.
        if (PopSummon.free_equip_gacha_reset > 0)
        {
            return;
        }
        gachaColor = "Blue";
        _info = _freeInfo;
        onBuy(null);
    }

    public void OnClick10Serial()
    {
        gachaColor = "Red";
        _info = _10serialInfo;
        string msg = string.Empty;
        // The 10-draw has no ticket path, so it always compares crystals with the first price
        // entry.
        if (PlayerHeros.Crystal < _10serialInfo.PriceInfo[0].Price)
        {
            popMsgBox.Pop(LocalizeManager.Translate("크리스탈이 부족합니다."), "MT_OK");
            return;
        }
        msg = LocalizeManager.Translate("크리스탈로 장비를 소환하시겠습니까?");
        popMsgBox.Pop(msg, popMsgBox.MT_OK_CANCEL, onBuy);
    }
    string gachaColor = string.Empty;
    /// <summary>
    /// The tutorial draw makes no currency check and no quest update, and its reward is granted in
    /// the fade callback rather than on return to the lobby.
    /// </summary>
    void onTutorialGacha(object data)
    {
        ClientNet.webServer.REQ_TutorialGachaItem((rcode, jdata) =>
        {
            if (rcode == 0)
            {
                JsonData jsonData = JSON.Parse(jdata.ToString()) as JsonData;
                GachaEffectScene.GachaResult = jsonData.GetObject("gacha_list");

                AutoFade.LoadLevel("GachaEffect", 0, 0.3f, 0.3f, Color.white,
                    () =>
                    {
                        PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                        PlayerHeros.Player.On_CloseDialog();
                        UI_Utill.RecvReward(jdata);
                    }
                );
            }
        });
    }

    /// <summary>
    /// Sends _info's Id and the SubId of its first price entry. Only on rcode 0 does it update
    /// quests, store the new cooldowns through SetRecv, restart the countdown if the free draw is
    /// on cooldown, hand gacha_list to GachaEffectScene and load the effect scene. Any other rcode
    /// leaves the popup unchanged.
    /// </summary>
    void onBuy(object data)
    {
        ClientNet.webServer.REQ_GachaItem(_info.Id, _info.PriceInfo[0].SubId, (rcode, jdata) =>
        {
            if (rcode == 0)
            {
                QuestManager.updateQuestEvent("ItemGacha");
                QuestManager.updateQuestEvent("Gacha");
                PopSummon.SetRecv(jdata);
                if (PopSummon.free_equip_gacha_reset > 0)
                {
                    SetTimer();
                }
                JsonData jsonData = JSON.Parse(jdata.ToString()) as JsonData;
                GachaEffectScene.GachaResult = jsonData.GetObject("gacha_list");

                AutoFade.LoadLevel("GachaEffect", 0, 0.3f, 0.3f, Color.white,
                    () =>
                    {
                        PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                        PlayerHeros.Player.On_CloseDialog();
                    }
                );
                // Clearing first leaves only this listener, so the return to the lobby opens one
                // NPC dialog and one result list. The listener removes itself the first time it
                // fires and uses the jdata captured here.
                EventManager.clearEventListener("onLobbyScene");
                EventManager.addEventListener("onLobbyScene", (e) =>
                {
                    EventManager.removeEventListener(e);
                    LobbyScene.NPC_OpenDialog("Toby", "ItemGacha");
                    popItemGetList.popShowList(jdata, "gacha_list", LocalizeManager.Translate("소환 결과"));
                    UI_Utill.RecvReward(jdata);
                });
            }
        });
    }
}
