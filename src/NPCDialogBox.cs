/*
 * Runs the talk panel shown when the player speaks to a lobby NPC. Create instantiates the prefab
 * and InitDialog fills it: a quest script from QuestManager takes priority, otherwise a speech
 * line and up to two function buttons come from NPCTalkData, with each button's action ID stored
 * in btnId. Text is either shown at once or typed out one character at a time while the buttons
 * are disabled. The click handlers switch on btnId and mostly close the box, then fade to a scene,
 * run a camera sequence or open a lobby popup. While the box exists, the joystick is off and the
 * back key maps to OnClick_OK.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NPCDialogBox : Panel
{
	public UISprite DialogBoard;
	public UILabel lalName;
	public UILabel lalDialog;
	public UIButton FuncBtn1;
	public UIButton FuncBtn2;
	public UIButton BackBtn;
	public UIButton TextBtn;
    
	private CHero player;
	private CNPC npc;
    private TalkInfo talkInfo; 

    /// <summary>
    /// Number of quest pages shown so far; checkQuestAndSet increments it before showing page
    /// _curQuestScript - 1.
    /// </summary>
    private int _curQuestScript = 0;
    /// <summary>
    /// Action IDs by slot: 0 for Back, 1 for FuncBtn1, 2 for FuncBtn2. The OnClick_Func handlers
    /// switch on them.
    /// </summary>
    private string[] btnId = new string[3];
    /// <summary>
    /// Set when the NPC has a completed quest; onLobbyOpen uses it to choose the reward popup over
    /// the new-quest bubble.
    /// </summary>
    private QuestInfoOngoing _completeQuestInfo;
    private QuestInfo _currentQuestInfo;
    /// <summary>
    /// Current line with its newlines expanded, kept so onClick can show it whole.
    /// </summary>
    private string _msgString;
    
	/// <summary>
	/// The function and text buttons start hidden until InitDialog or checkQuestAndSet shows what
	/// applies; the joystick stays off until OnDestroy.
	/// </summary>
	void Awake()
	{
		FuncBtn1.gameObject.SetActive(false);
		FuncBtn2.gameObject.SetActive(false);
		TextBtn.gameObject.SetActive(false);
		
		PlayerControlManager.ActivateJoystick(false);

        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_OK);
	}

	void OnDestroy()
	{
        PlayerControlManager.ActivateJoystick(true);

        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.BackToLobby, OnClick_OK);
	}

	public override void Open() { }
	public override void Close()
    {
        // Stops any running typing coroutine before the object is destroyed.
        StopAllCoroutines();
		NGUITools.Destroy(gameObject);
    }

	/// <summary>
	/// Open is empty in this class, so the flag only decides whether that empty call is made.
	/// </summary>
	public static NPCDialogBox Create(bool open = true)
	{
		GameObject go = NGUIScene.AddChild("Prefabs/NPCDialogBox", true);
		NPCDialogBox npcDialogBox = go.GetComponent<NPCDialogBox>();
		if (open)
		{
			npcDialogBox.Open();
		}
		return npcDialogBox;
	}

	public void InitDialog(CHero player, CNPC npc)
	{
		this.player = player;
		this.npc = npc;

        // With no talk data an error is logged and the normal speech setup below is skipped.
        talkInfo = NPCTalkData.GetData(npc.name);
        if (talkInfo != null)
        {
            lalName.text = talkInfo.Name.Replace("\\n", " ");
        }
        else
        {
            TELSAVAN.LogError("talkInfo is null = " + npc.name);
        }

        //버튼 ID초기화
        btnId[0] = "Back";
        btnId[1] = string.Empty;
        btnId[2] = string.Empty;

		// eParam is static, so this clears a value left by an earlier box; _curQuestScript resets
		// so quest scripts start at their first page.
		eParam = string.Empty;
		_curQuestScript = 0;

		// checkQuestAndSet runs first, even with no talk data; the normal speech is set up only
		// when no quest is shown.
		if (!checkQuestAndSet() && talkInfo != null)
		{
			int speechIndex = 0;
			
			string func_ID = talkInfo.Func_1[0];

			// While Labyrinth1 is locked, Nike uses speech 0 and shows no FuncBtn1; once it is
			// open, the index comes from Utils.RandomCount(1,2).
			if (npc.Status.ID == "Nike")
			{
                if (!LevelLimitData.IsOpen("Labyrinth1", false))
                {
					speechIndex = 0;
					func_ID = string.Empty;
                }
                else
				{
					speechIndex = Utils.RandomCount(1,2);
				}
			}
			else if (npc.Status.ID == "Ortar")
			{
				speechIndex = Utils.RandomCount(0,talkInfo.SpeechList.Count - 1);
			}
            else
			{
				speechIndex = Utils.RandomCount(0,talkInfo.SpeechList.Count - 1);
			}

			// For Toby, FuncBtn2 gets a red dot when the monster gacha reset counter is at or
			// below zero, and FuncBtn1 when the equipment one is.
			if(npc.Status.ID == "Toby") {
				if(PopSummon.free_monster_gacha_reset <=0 ) {
					FuncBtn2.transform.Find("RedDot").gameObject.SetActive(true);
				}
				if(PopSummon.free_equip_gacha_reset <=0 ) {
					FuncBtn1.transform.Find("RedDot").gameObject.SetActive(true);
				}
			} 
			if(talkInfo.SpeechList.Count ==0) {
				TELSAVAN.Log("talkInfo.SpeechList Count  =  "+talkInfo.Name +"   "+ talkInfo.SpeechList.Count + "   " + speechIndex);
			}
			// Func_1 and Func_2 hold an action ID at [0] and a button label at [1]. An empty ID
			// hides the button and clears its slot.
			if (!string.IsNullOrEmpty(func_ID)) 
            {
				FuncBtn1.gameObject.SetActive(true);
                FuncBtn1.GetComponentInChildren<UILabel>().text = talkInfo.Func_1[1];
                btnId[1] = talkInfo.Func_1[0];
            }
            else
            {
                btnId[1] = string.Empty;
                FuncBtn1.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(talkInfo.Func_2[0]))
            {
				FuncBtn2.gameObject.SetActive(true);
                FuncBtn2.GetComponentInChildren<UILabel>().text = talkInfo.Func_2[1];
                btnId[2] = talkInfo.Func_2[0];
			}
			else
			{
				btnId[2] = string.Empty;
				FuncBtn2.gameObject.SetActive(false);
			}
            
			// Guards the empty list, whose random range would run from 0 to -1.
			if (talkInfo.SpeechList.Count > 0)
				setText(talkInfo.SpeechList[speechIndex], false);

            // During the summon-monster tutorial, focus moves to FuncBtn2 and the tutorial
            // continues.
            if (npc.name == "Toby" && TutorialManager.IsPrgsTutorial(TutoChapterName.Tuto_SummonMonster))
            {
                TutorialManager.SetFocusData(FuncBtn2);
                TutorialManager.ContinueTutorial();
            }
		}
	}
	/// <summary>
	/// Shows the whole current line at once, which stops any typing and re-enables the active
	/// buttons.
	/// </summary>
	public void onClick()
	{
		setText(_msgString, false);
	}
	/// <summary>
	/// Literal backslash-n sequences become line breaks. With typeChar, the label is cleared and
	/// typed out. Without it, the text is set directly, active buttons are re-enabled and TextBtn
	/// is hidden.
	/// </summary>
	private void setText(string msgString, bool typeChar)
	{
        _msgString = msgString.Replace("\\n", "\n");
		if (typeChar)
		{
			StopAllCoroutines();
            lalDialog.text = string.Empty;            
            StartCoroutine(setTextScript(_msgString));
		}
		else
		{
			if (NGUITools.GetActive(FuncBtn1.gameObject))
				FuncBtn1.isEnabled = true;
			if (NGUITools.GetActive(FuncBtn2.gameObject))
				FuncBtn2.isEnabled = true;
			if (NGUITools.GetActive(BackBtn.gameObject))
				BackBtn.isEnabled = true;
			TextBtn.gameObject.SetActive(false);

			StopAllCoroutines();
            lalDialog.text = _msgString;
		}
	}

	/// <summary>
	/// Each step appends the character at the label's current length, so the label must start
	/// empty. For "Hi" it shows "H", waits 0.04 s, then shows "Hi"; the lengths now match, so it
	/// re-enables the buttons and ends. The typing clip plays for every character except the last.
	/// </summary>
	private IEnumerator setTextScript(string msgString)
	{
		if (NGUITools.GetActive(FuncBtn1.gameObject))
			FuncBtn1.isEnabled = false;
		if (NGUITools.GetActive(FuncBtn2.gameObject))
			FuncBtn2.isEnabled = false;
		if (NGUITools.GetActive(BackBtn.gameObject))
			BackBtn.isEnabled = false;
		TextBtn.gameObject.SetActive(true);

		while (true)
		{
            lalDialog.text += msgString[lalDialog.text.Length];
			if (lalDialog.text.Length == msgString.Length)
			{
				StopAllCoroutines();
				if (NGUITools.GetActive(FuncBtn1.gameObject))
					FuncBtn1.isEnabled = true;
				if (NGUITools.GetActive(FuncBtn2.gameObject))
					FuncBtn2.isEnabled = true;
				if (NGUITools.GetActive(BackBtn.gameObject))
					BackBtn.isEnabled = true;
				TextBtn.gameObject.SetActive(false);
				break;
			}
			AudioLive.PlayClip("U_Menu_Typing");
			yield return new WaitForSeconds(0.04f);
		}
	}

	/// <summary>
	/// A completed quest's RewardDesc pages take priority over an acceptable quest's QuestDesc
	/// pages. Each call advances one page: with three pages, the first two calls set FuncBtn1 to
	/// Next and the third sets it to Reward or Accept. Quest IDs containing "T" return false, so
	/// the NPC talks normally.
	/// </summary>
	private bool checkQuestAndSet() {

        _completeQuestInfo = null;
        _currentQuestInfo = null;

        _completeQuestInfo = QuestManager.GetNpcCompleteQuest(npc.name);
        if (_completeQuestInfo != null )
        {
            _currentQuestInfo = _completeQuestInfo.data;

            _curQuestScript++;
            if (_curQuestScript >= _currentQuestInfo.RewardDesc.Count)
            {
				FuncBtn1.gameObject.SetActive(true);
                FuncBtn1.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("보상");
                btnId[1] = "Reward";
            }
            else
            {
				FuncBtn1.gameObject.SetActive(true);
                FuncBtn1.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("다음");
                btnId[1] = "Next";
            }

            setText(_currentQuestInfo.RewardDesc[_curQuestScript - 1], true);
            
            return true;
        }

        _currentQuestInfo = QuestManager.GetNpcAcceptableQuest(npc.name);
        if (_currentQuestInfo != null)
        {
            // 튜토리얼 퀘스트인 경우
            if ( _currentQuestInfo.Id.Contains("T") )
            {
                return false;
            }
            
            _curQuestScript++;
            if (_curQuestScript >= _currentQuestInfo.QuestDesc.Count)
            {
				FuncBtn1.gameObject.SetActive(true);
                FuncBtn1.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("받기");
                btnId[1] = "Accept";
            }
            else
            {
				FuncBtn1.gameObject.SetActive(true);
                FuncBtn1.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate("다음");
                btnId[1] = "Next";
            }

            setText(_currentQuestInfo.QuestDesc[_curQuestScript - 1], true);

            return true;
        }

        return false;
    }

    public void OnClick_OK()
    {
        AutoFade.StartFade(Color.black, On_CloseToLobby);
    }

	public void OnClick_Func1()
	{
        // Unmatched IDs do nothing. Crusade, Guild and Arena first call LevelLimitData.IsOpen with
        // true and do nothing when it returns false.
        switch (btnId[1])
        {
            case "Farm":
                AutoFade.LoadLevelAdditive("Farm", Color.black, On_CloseToFarm);
                break;
            case "ItemGacha":
				UnitManage_And_Forge(On_CloseToItemGacha);
                break;
            case "UnitManage":
				UnitManage_And_Forge(On_CloseToUnitManage);
                break;
			case "Forge":
				UnitManage_And_Forge(On_CloseToForge);
				break;
			case "Dungeon":
				PlayerHeros.LobbyToDungeonMap("Worldmap", On_CloseToDungeonMap);
				break;
			case "Labyrinth":
				AutoFade.LoadLevelAdditive("Labyrinth", Color.black, () =>
				{
					PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
                    player.On_CloseDialog();			   
				});
				break;
			case "Crusade":
				if (LevelLimitData.IsOpen("Crusade", true)) {
					PlayerHeros.LobbyToDungeonMap("Crusade", On_CloseToDungeonMap);
				}
				break;
			case "Next":
				checkQuestAndSet();
				break;
			case "Accept":
				QuestManager.StartQuest(_currentQuestInfo.Id, OnQuestRecv);
				break;
			case "Reward":
				QuestManager.RecvReward(_currentQuestInfo.Id, OnRewardRecv);
				break;
			case "Guild":
				if (LevelLimitData.IsOpen("Guild",true)) {
					GuildPop.pop();
				}
				break;
			case "Friend":
				PopFriends.pop();
				break;
			case "Arena":
				if (LevelLimitData.IsOpen("PVP",true)) {
					AutoFade.LoadLevelAdditive("Arena",0,1,0,Color.black, () =>
					{
						// The lobby position is saved only when the loaded level is Lobby.
						if (Application.loadedLevelName == "Lobby") PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
						player.On_CloseDialog();
					});
				}
				break;
			case "Shop1":
				UnitManage_And_Forge(delegate() {
					PopShop.pop();
				});
				break;
		}
	}

    public void OnClick_Func2()
    {
        switch (btnId[2])
        {
            case "UnitGacha":
                UnitManage_And_Forge(On_CloseToUnitGacha);
                break;
            case "UnitCompose":
                // eParam is static, so On_CloseToUnitManage can still read it after Close has run.
                eParam = "UnitCompose";
                UnitManage_And_Forge(On_CloseToUnitManage);
                break;
			case "Daily":
				if(LevelLimitData.IsOpen("WeekDungeon1",true)) {
					PlayerHeros.LobbyToDungeonMap("Worldmap", On_CloseToDungeonMap);
				}
				break;
        }
    }

    /// <summary>
    /// On rcode 0, registers a one-time onLobbyOpen listener and then fades back to the lobby; any
    /// other code leaves the box open.
    /// </summary>
    public void OnQuestRecv( int rcode, JSONObject data )
    {
        if (rcode == 0)
        {
            EventManager.addEventListener("onLobbyOpen", onLobbyOpen);
            AutoFade.StartFade(Color.black, On_CloseToLobby);
        }
    }

    public void OnRewardRecv(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            EventManager.addEventListener("onLobbyOpen", onLobbyOpen);
            AutoFade.StartFade(Color.black, On_CloseToLobby);
        }
    }

	/// <summary>
	/// Removes itself first so it runs once per registration. After a reward, the quest reward
	/// popup opens; after an accept, a blue speech bubble with the new_quest text appears over the
	/// player.
	/// </summary>
	public void onLobbyOpen(ZEvent obj)
	{
		EventManager.removeEventListener("onLobbyOpen", onLobbyOpen);

        if (_completeQuestInfo != null)
        {
            popItemGetList.popQuest(_currentQuestInfo);
        }
        else
        {
            Color bgColor = new Color(0.27f, 0.48f, 1.0f);
            GameObject go = NGUIScene.AddChild("Prefabs/SpeechBubble", true);
            SpeechBubble sb = go.GetComponent<SpeechBubble>();
            UISprite[] sprites = sb.GetComponentsInChildren<UISprite>();
            foreach (UISprite sprite in sprites)
            {
                sprite.color = bgColor;
            }

            sb.Text(PlayerHeros.Player, LocalizeManager.Translate("new_quest"), Color.black);
        }
	}

    /// <summary>
    /// Closes the box and reopens LobbyMain showing only its head, then plays the NPC camera
    /// sequence with the joystick off. On_Func runs in the sequence callback, after the joystick is
    /// back on.
    /// </summary>
    public void UnitManage_And_Forge(System.Action On_Func)
    {
		Close();
		LobbyMain LobbyUI = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
		if (LobbyUI != null) {
			LobbyUI.Open();
			LobbyUI.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);
		}

        CNPC.SequenceNPC = npc;
        PlayerControlManager.ActivateJoystick(false);
        CNPC.CameraSequence(CNPC.PCameraStep.Step1, delegate() {
            PlayerControlManager.ActivateJoystick(true);
            On_Func();
        }, true);
    }

	public void On_CloseToLobby()
	{
		Close();
		player.On_CloseDialog();
        LobbyMain LobbyUI = (LobbyMain)NGUIScene.GetPanel("LobbyMain");
        if (LobbyUI != null)
            LobbyUI.Open();
	}

    public void On_CloseToAuction()
    {
    }

    public void On_CloseToItemGacha()
    {
        NGUIScene.AddChild("Prefabs/UI/lobby/pub/LotteryItem", false);
    }

    public void On_CloseToUnitGacha()
    {
        NGUIScene.AddChild("Prefabs/UI/lobby/pub/LotteryUnit", false);
    }

    public void On_CloseToUnitManage()
    {
        // The party manager, as the lobby's bag button opens it; "UnitCompose" opens the compose popup over it.
        ((LobbyMain)NGUIScene.GetPanel("LobbyMain")).OnClick_MyBag();
        if (eParam == "UnitCompose")
            NGUIScene.AddChild("Prefabs/UI/Lobby/AllyMonList/PopCompMonster", true);
    }

    public void On_CloseToForge()
    {
        NGUIScene.AddChild("Prefabs/UI/Lobby/ItemList/PopItemList", false);
    }

	public void On_CloseToShop()
	{
		PopShop.pop();
	}

    public void On_CloseToDungeonMap()
	{
		Close();
        PlayerHeros.LastLobbyPosition = player.transform.position;
        player.On_CloseDialog();
	}

	public void On_CloseToFarm()
	{
		Close();
		// The lobby position is kept only when the previous scene was Lobby.
		if (SceneHistoryManager.GetPrevScene() == "Lobby")
		{
            PlayerHeros.LastLobbyPosition = player.transform.position;
		}
        player.On_CloseDialog();
	}

    private static Dictionary<string, int> appear_npcs;
    private static System.Action on_appear;
    private static Dictionary<string, int> huntAppears;

    /// <summary>
    /// Shared across instances: InitDialog resets it, the UnitCompose button sets it, and
    /// On_CloseToUnitManage reads it.
    /// </summary>
    public static string eParam = string.Empty;

}
