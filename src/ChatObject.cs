/*
 * Runs the chat panel. It opens and closes the window with a tween plus camera and HUD changes,
 * sends typed lines to the server on the all or guild channel, and shows lines in one of two
 * ChatList views and a one-line ticker. Incoming messages arrive through static handlers. When no
 * panel instance exists, they go into a static per-channel backlog that Awake replays into the
 * lists. Lines containing "/" are commands: "/w" whispers, "/s" toggles other players, "/dbg" runs
 * test commands, and other slash lines play a character action instead of being listed. Channel
 * codes are strings: "1" all, "2" guild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatObject : Panel
{
	/// <summary>
	/// Selects the visible list and the channel code used for outgoing and self-shown lines: All
	/// maps to "1", Guild to "2".
	/// </summary>
	public enum ChatType
	{
		All,
		Guild,
	}

	public UISprite _chatWindow;

	[HideInInspector]
	public ChatList _chatList_Guild;
	[HideInInspector]
	public ChatList _chatList_All;

	public UIWidget _oneLineChatRoot;
	public UILabel _oneLineChatLable;
	public UISprite _oneLineChatBg;

	public UIInput mInput;

	public UILabel channelName;

	/// <summary>
	/// Reset to zero each time the one-line ticker text is replaced.
	/// </summary>
	private float oneLineTime;
	/// <summary>
	/// Static so other systems can check it without an instance; set true in On_Show and false on
	/// close, and on disable outside dungeon scenes.
	/// </summary>
	public static bool IsChatting = false;

	public GameObject emotionBtnPrefab;
	public GameObject emotionList;

	public GameObject allChatView;
	public GameObject guildChatView;

	public UIToggle allChatToggle;
	public UIToggle guildChatToggle;

	/// <summary>
	/// Lobby hide flag saved when the window opens outside dungeons and restored by On_CloseEnd
	/// after the slide-out finishes.
	/// </summary>
	private int prevLobbyBagState;

	private ChatType currentChat;
	public ChatType CurrentChatType => currentChat;

	/// <summary>
	/// Whisper target set by OnClick_Whisper; REQ_Whisper always sends to ctCharId, whatever name
	/// is typed after "/w".
	/// </summary>
	private bool isWhisper = false;
	private string ctCharId = string.Empty;
	private string ctName = string.Empty;
	/// <summary>
	/// Flipped by each "/s" line and passed to LobbyManager.ShowOtherPlayer.
	/// </summary>
	private bool showOthers = true;

	private static bool _isShow = false;
	public static bool IsOpened => _isShow;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static receive handlers use it to choose between
	/// displaying a line and adding it to the backlog.
	/// </summary>
	public static ChatObject _instance = null;

	//instance 가 생성되Awake되기 전에 불리는 데이터 백채팅
	private static Dictionary<string, Queue<ChatData>> backupChatList = new Dictionary<string, Queue<ChatData>>();

	//***********************************************************
	// Component Event & Logic
	//***********************************************************
	void Awake()
	{
		this.mInput.useNativeKeyboard = true;

		// Registers the instance first, so messages received from here on are displayed instead of
		// backed up.
		_instance = this;
		_isShow = false;

		UI_Utill.findGameObjectRecursively(gameObject, "dimmed").SetActive(false);
		InitEmotionButton();

		// Both lists must be initialised before FillChatList replays the backlog into them.
		_chatList_All = allChatView.GetComponentInChildren<ChatList>();
		_chatList_All.Init();
		_chatList_Guild = guildChatView.GetComponentInChildren<ChatList>();
		_chatList_Guild.Init();

		// The backlog is read but not emptied, so a later instance replays the same entries again.
		FillChatList();
	}

	void Start()
	{
	}

	/// <summary>
	/// Key "2" goes to the guild list and any other key to the all list, matching how
	/// BackupChatList folds channel codes.
	/// </summary>
	private void FillChatList()
	{
		foreach (var item in backupChatList)
		{
			ChatList cmp = null;
			if (item.Key == "2")
				cmp = _chatList_Guild;
			else
				cmp = _chatList_All;

			foreach (var msg in item.Value)
			{
				cmp.OnRecvChat(msg.nick_name, msg.char_id, msg.msg, msg.chatType);
			}
		}
	}

	void OnEnable()
	{
		// Assigns rather than adds the handler, so each enable replaces any previously set receive
		// delegate.
		if (ClientNet.webSocket)
		{
			ClientNet.webSocket.On_RecvChatMsg = On_RecvChatMsg;
		}
	}

	void OnDisable()
	{
		// Any level whose name contains "Dungeon" keeps IsChatting as it is; every other scene
		// clears it.
		if (Application.loadedLevelName.Contains("Dungeon") == false)
		{
			IsChatting = false;
		}

		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	void OnDestroy()
	{
		_instance = null;
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	void Update()
	{
		// Return submits whether or not the window is open; OnSubmit_ChatInput ignores empty
		// input, so an idle press does nothing.
		if (Input.GetKeyDown(KeyCode.Return))
		{
			OnClick_SendBtn();
		}
	}

	/// <summary>
	/// Prefills the input with the whisper prefix, e.g. name "Aria" gives "/w Aria ", and opens the
	/// window if it is closed.
	/// </summary>
	public void OnClick_Whisper(string char_id, string name)
	{
		isWhisper = true;
		ctCharId = char_id;
		ctName = name;

		mInput.value = "/w " + ctName + " ";
		mInput.isSelected = true;

		if (IsOpened == false)
			OnClick_ChatBtn();
	}

	/// <summary>
	/// Toggles the window. It does nothing while the player is waiting on a hit object, and it only
	/// shows a popup when chat is banned.
	/// </summary>
	public void OnClick_ChatBtn()
	{
		if (PlayerHeros.Player.IsWaitHitObject)
			return;

		if (UserAccount.DoChatBanned)
		{
			popMsgBox.Pop(LocalizeManager.Translate("채팅 금지 되었으니 운영자에게 문의하세요."), "MT_OK", null, null, null);
			return;
		}

		// The flag flips before branching: the open path fades the ticker out, shows the dimmer
		// and starts On_Show, and the close path runs On_BtnClose.
		_isShow = !_isShow;

		if (_isShow)
		{
			UI_Tweener.TweenAlpha(_oneLineChatRoot.gameObject, 0.4f, 1f, 0f, null);
			UI_Utill.findGameObjectRecursively(gameObject, "dimmed").SetActive(true);
			StartCoroutine(On_Show());
		}
		else
		{
			On_BtnClose();
		}
	}

	public void OnSubmit_ChatInput()
	{
		// Strips NGUI markup before the emptiness check, so text made only of markup is not sent.
		string chatMsg = NGUIText.StripSymbols(this.mInput.value);
		if (string.IsNullOrEmpty(chatMsg) == false)
		{
			if (isWhisper)
			{
				// Whisper mode ends on the first send, and OnClick_ChatBtn then toggles the
				// window, which closes it when open.
				isWhisper = false;
				OnClick_ChatBtn();
			}

			On_SendChatMsg(PlayerHeros.Player.Status.NAME, chatMsg, Utils.ColorInt(255f, 220f, 0f));

			this.mInput.value = string.Empty;
			mInput.isSelected = false;
		}
	}

	public void OnClick_SendBtn()
	{
		OnSubmit_ChatInput();
	}

	/************************************************************
	 * 채팅 메세지 로직
	 ************************************************************/
	public void On_SendChatMsg(string name, string chatMsg, Color color)
	{
		// The slang filter masks words with "●" before any command check; OnCheatKey falls back to
		// splitting on that character.
		chatMsg = ChatAction.CheckChatSlang(chatMsg, "●");

		if (chatMsg.StartsWith("/w "))
		{
			// Splits on single spaces and needs at least three tokens. Example: "/w Aria hi there"
			// gives ["/w","Aria","hi","there"], and tokens from index 2 rejoin as "hi there". With
			// fewer tokens nothing is sent.
			string[] whisper = chatMsg.Split(' ');
			string say = string.Empty;
			if (whisper.Length >= 3)
			{
				for (int i = 2; i < whisper.Length; i++)
				{
					say += whisper[i] + " ";
				}
				say = say.Trim();

				ClientNet.webSocket.REQ_Whisper(ctCharId, say);
				// Shown locally with code "3", which DisplayChatMsg maps to the current tab.
				DisplayChatMsg(say, PlayerHeros.Player.Status.NAME, PlayerHeros.Player.Status.CHARID, "3");
			}
		}
		else if (chatMsg.StartsWith("/s"))
		{
			// Any line starting "/s" toggles other players; it contains "/", so it plays a command
			// action and is not listed.
			showOthers = !showOthers;
			LobbyManager.ShowOtherPlayer(showOthers);
			DisplayChatMsg(chatMsg);
		}
		else if (chatMsg.StartsWith("/dbg"))
		{
			DisplayChatMsg(chatMsg);
		}
		else
		{
			// Own lines are shown right away because On_RecvChatMsg drops server messages carrying
			// the local player's id.
			string channel = (currentChat == ChatType.All ? "1" : "2");
			TELSAVAN.Log("Chat - Send to Server : " + chatMsg);

			ClientNet.webSocket.REQ_Chat(chatMsg, channel);
			DisplayChatMsg(chatMsg);
		}
	}

	/// <summary>
	/// Routes a locally typed line. "/dbg" lines run OnCheatKey on the Internal_ZQ server, or
	/// elsewhere when UserAccount.Grade is nonzero, and grade 0 ignores them. Other lines are
	/// attributed to the local player on the current tab.
	/// </summary>
	private void DisplayChatMsg(string chatMsg)
	{
		TELSAVAN.Log("DisplayChatMsg : " + chatMsg);
		if (chatMsg.StartsWith("/dbg"))
		{
			if (GameSetting.ConnectServer == ServerConnect.Internal_ZQ)
			{
				OnCheatKey(chatMsg);
			}
			else if (UserAccount.Grade == 0)
			{
				return;
			}
			else
			{
				OnCheatKey(chatMsg);
			}
		}
		else
		{
			string name = PlayerHeros.Player.Status.NAME;
			string id = PlayerHeros.Player.Status.CHARID;
			string chatType = (currentChat == ChatType.All ? "1" : "2");

			DisplayChatMsg(chatMsg, name, id, chatType);
		}
	}

	/// <summary>
	/// 알림 전용 ( 운영자 공지 )
	/// </summary>
	public void DisplayChannelMsg(string msg, string id)
	{
		// The ticker shows the notice only when it comes from someone else. The all list and the
		// backlog always receive it under a fixed label, with an empty id and name.
		if (id != PlayerHeros.Player.Status.CHARID)
		{
			// 운영자 공지일 경우 하단 채팅창에도 뜨도록
			oneLineTime = 0f;
			_oneLineChatLable.text = msg;
		}

		_chatList_All.OnRecvChat("[알림]", string.Empty, msg, "1");
		BackupChatList(string.Empty, string.Empty, msg, "1");
	}

	/// <summary>
	/// Shows one line for a sender. It plays the sender's action or speech bubble, then, unless the
	/// line is a command, adds it to a list, the ticker and the backlog.
	/// </summary>
	private void DisplayChatMsg(string chatMsg, string nickname, string char_Id, string chat_type)
	{
		string displayChannel = chat_type;
		// Codes other than "1" and "2", such as the whisper code "3" or system notice types,
		// display on the current tab.
		if (displayChannel != "1" && displayChannel != "2")
		{
			displayChannel = (currentChat == ChatType.All ? "1" : "2");
		}

		// Both the literal backslash-n sequence and a real newline become spaces, so a message
		// stays on one row.
		chatMsg = chatMsg.Replace("\\n", " ");
		chatMsg = chatMsg.Replace("\n", " ");

		// 방출처
		ChatList chatViewListBox = null;
		CHero chatChar = null;

		string actionName = string.Empty;
		bool isCmdAction = false;

		// 채팅을 방출한 캐릭터를 찾는다.( 자기 자신 or 다른 플레이어 )
		if (PlayerHeros.Player.Status.CHARID == char_Id)
		{
			// The sender is the local player or a lobby player found by id; if neither is found,
			// no bubble or action plays.
			chatChar = PlayerHeros.Player;
		}
		else
		{
			OtherPlayer otherPlayer = LobbyManager.FindOtherPlayer(char_Id);
			if (otherPlayer != null && otherPlayer.Hero != null)
			{ 
				chatChar = otherPlayer.Hero;
			}
		}

		// 채팅을 방출한 캐릭터를 찾았는지.
		if (chatChar != null)
		{
			// A "/" anywhere in the text counts as a command, so it is kept out of the list,
			// ticker and backlog even when no sender was found.
			if (chatMsg.Contains("/"))
			{
				actionName = ChatAction.CmdAction(chatMsg);
				isCmdAction = true;
			}
			else
			{
				// 캐릭터 머리에 대사를 표시한다.
				actionName = ChatAction.WordAction(chatMsg);
				chatChar.ChatSpeechBubble(chatMsg);
			}

			chatChar.ChatAction(actionName, false);
		}
		else
		{
			if (chatMsg.Contains("/"))
				isCmdAction = true;
		}

		// 이모션일경우 채팅창에 출력 안함.
		if (isCmdAction == false)
		{
			if (displayChannel == "1")	// 일반채팅
			{
				chatViewListBox = _chatList_All;
			}
			else if (displayChannel == "2")	// 길드 채팅
			{
				chatViewListBox = _chatList_Guild;
			}

			// By this point displayChannel is "1" or "2", so a list is always chosen; the original
			// chat_type is still what gets stored.
			chatViewListBox.OnRecvChat(nickname, char_Id, chatMsg, chat_type);

			_oneLineChatLable.text = nickname + " : " + chatMsg;
			oneLineTime = 0f;

			// 채팅창이 닫혀있을때도 백업 (채팅창 창을 다시 열 때 값을 주입해준다)
			BackupChatList(char_Id, nickname, chatMsg, chat_type);
		}
	}

	/// <summary>
	/// Lines containing "/" are never stored. Codes other than "2" are filed under "1", but the
	/// original code is kept in ChatData.
	/// </summary>
	public static void BackupChatList(string char_id, string nick_name, string msg, string chatType)
	{
		if (msg.Contains("/"))
			return;

		string type = chatType;
		if (chatType != "2")
			type = "1";

		if (backupChatList.ContainsKey(type) == false)
			backupChatList[type] = new Queue<ChatData>();

		backupChatList[type].Enqueue(new ChatData(char_id, nick_name, msg, chatType));
		// Caps each queue at 100: the 101st enqueue drops the oldest entry.
		if (backupChatList[type].Count > 100)
			backupChatList[type].Dequeue();
	}

	public static void On_RecvChatMsg(JSONObject data)
	{
		TELSAVAN.Log("Chat - Receive Message");
		string msg = data["msg"].str;
		string char_id = data["char_id"].str;
		string nick_name = data["nick_name"].str;
		string type = data["type"].str;

		TELSAVAN.Log("[RES_Chat] = " + data);
		// Skips echoes of the local player's own lines, which were already shown when sent.
		if (PlayerHeros.Player.Status.CHARID != char_id)
		{
			if (_instance != null)
			{
				_instance.DisplayChatMsg(msg, nick_name, char_id, type);
			}
			else
			{
				BackupChatList(char_id, nick_name, msg, type);
			}
		}
	}

	/// <summary>
	/// 시스템 공지
	/// </summary>
	public static void On_RecvSystemNotice(JSONObject data)
	{
		string msg = data["msg"].str;
		string char_id = string.Empty;
		string nick_name = data["nick_name"].str;
		// The type arrives as a number and is converted, e.g. 2 becomes "2" for guild. Other
		// values show on the current tab, and the backlog files them under "1".
		string type = ((int)data["type"].n).ToString();

		if (_instance != null)
		{
			_instance.DisplayChatMsg(msg, nick_name, char_id, type);
		}
		else
		{
			BackupChatList(char_id, nick_name, msg, type);
		}
	}

	//***********************************************************
	// Component Control & Logic
	//***********************************************************
	IEnumerator On_Show()
	{
		// Coroutine opening the window; the 0.1 s wait comes before the slide-in tween starts.
		IsChatting = true;
		_isShow = true;

		// The emotion button is hidden in every scene not named exactly "Lobby".
		if (Application.loadedLevelName != "Lobby")
			UI_Utill.findGameObjectRecursively(gameObject, "BtnEmotion").SetActive(false);

		yield return new WaitForSeconds(0.1f);

		TweenPosition tween = _chatWindow.GetComponent<TweenPosition>();
		tween.PlayForward();

		PlayerControlManager.ActivateJoystick(false);

		if (Application.loadedLevelName.Contains("Dungeon") == false)
		{
			// Outside dungeons it stops auto-move, moves the camera to a close side view, saves
			// the lobby hide flag and hides everything but the head HUD.
			PlayerHeros.Player.StopAutoMove(true);

			ViewInfo view = new ViewInfo();
			view.distance = 8f;
			view.vertical = 30f;
			view.horizontal = 180f;
			view.relativeHorizontalPos = 2f;
			view.relativeVerticalPos = 0f;
			MonoSingleton<PlayerControlManager>.instance.ChangeView(view, true);

			LobbyMain lobbyMain = LobbyMain.instance;
			prevLobbyBagState = lobbyMain._hideItemFlag;
			lobbyMain.HideItem((int)LobbyMain.HideType.LOBBY_HEAD_ONLY);

			// Without a guild, the all tab is forced and any guild backlog and list entries are
			// cleared.
			if (GuildManager._myGuildInfo == null)
			{
				allChatToggle.value = true;
				if (backupChatList.ContainsKey("2"))
					backupChatList["2"].Clear();
				_chatList_Guild.Clear();
			}
		}

		guildChatToggle.gameObject.SetActive(GuildManager._myGuildInfo != null);

		ChangeChannelName();

		// The back key closes the window only after this point, so it does nothing during the 0.1
		// s wait.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	/// <summary>
	/// Reverses On_Show: it fades the ticker back in, hides the dimmer, clears the flags and slides
	/// the window out, with On_CloseEnd finishing the work when the tween ends.
	/// </summary>
	public void On_BtnClose()
	{
		UI_Tweener.TweenAlpha(_oneLineChatRoot.gameObject, 0.4f, 0f, 1f, null);
		UI_Utill.findGameObjectRecursively(gameObject, "dimmed").SetActive(false);
		IsChatting = false;

		_isShow = false;

		TweenPosition tween = _chatWindow.GetComponent<TweenPosition>();
		tween.PlayReverse();
		tween.SetOnFinished(On_CloseEnd);

		// Only the scene named exactly "Lobby" gets the camera back, using the distance and angles
		// from SceneMain's SceneSetting.
		if (Application.loadedLevelName.Contains("Dungeon") == false
		    && Application.loadedLevelName == "Lobby")
		{
			SceneSetting sceneSetting = GameObject.Find("SceneMain").GetComponent<SceneSetting>();

			ViewInfo view = new ViewInfo();
			view.distance = sceneSetting.distance;
			view.vertical = sceneSetting.vertical;
			view.horizontal = sceneSetting.horizontal;
			view.relativeHorizontalPos = 0f;
			view.relativeVerticalPos = 0f;

			MonoSingleton<PlayerControlManager>.instance.ChangeView(view, true);
		}

		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	private void On_CloseEnd()
	{
		PlayerControlManager.ActivateJoystick(true);
		TweenPosition tween = _chatWindow.GetComponent<TweenPosition>();
		// Detaches itself from the tween's finish event, so the next open does not run it again.
		tween.RemoveOnFinished(new EventDelegate(On_CloseEnd));
		
		_oneLineChatLable.gameObject.SetActive(true);

		if (Application.loadedLevelName.Contains("Dungeon") == false)
		{
			// Restores the hide flag saved in On_Show, which is only saved outside dungeons as
			// well.
			LobbyMain.instance.HideItem(prevLobbyBagState);
		}
	}

	public void On_BtnChannel()
	{
		ChannelListPop.pop();
	}

	public void On_BtnEmotion()
	{
		emotionList.SetActive(!emotionList.activeSelf);
	}

	private void InitEmotionButton()
	{
		// The list is briefly activated because GetComponentInChildren skips inactive children by
		// default, then hidden again.
		emotionList.SetActive(true);
		UIGrid grid = emotionList.GetComponentInChildren<UIGrid>();
		emotionList.SetActive(false);
		foreach (ChatActionInfo data in ChatActionData.ChatActionInfoList)
		{
			// Only entries of type "Command" get a button, and each button drags the emotion
			// list's scroll view.
			if (data.Type == "Command")
			{
				GameObject btn = NGUITools.AddChild(grid.gameObject, emotionBtnPrefab);

				EmotionButton button = btn.GetComponent<EmotionButton>();
				button.SetData(data);

				UIDragScrollView scrollView = btn.GetComponent<UIDragScrollView>();
				scrollView.scrollView = emotionList.GetComponent<UIScrollView>();
			}
		}
		grid.Reposition();
	}

	public void On_BtnAllChatList()
	{
		// Toggle callbacks also fire when a toggle turns off, so only the toggle that is now on
		// switches the view.
		if (allChatToggle.value == false)
			return;

		allChatView.SetActive(true);
		guildChatView.SetActive(false);

		currentChat = ChatType.All;
		ChangeChannelName();
	}

	public void On_BtnGuildChatList()
	{
		if (guildChatToggle.value == false)
			return;

		allChatView.SetActive(false);
		guildChatView.SetActive(true);

		currentChat = ChatType.Guild;
		ChangeChannelName();
	}

	/// <summary>
	/// Static close usable from anywhere; it does nothing when no panel exists.
	/// </summary>
	public static void CloseChat()
	{
		if (_instance != null)
		{
			_instance.On_BtnClose();
		}
	}

	private void ChangeChannelName()
	{
		if (currentChat == ChatType.All)
		{
			// The all tab shows the websocket's current channel name, and the guild tab shows a
			// fixed label.
			channelName.text = WebSocket.channelName;
		}
		else if (currentChat == ChatType.Guild)
		{
			channelName.text = "Guild";
		}
	}

	//=================================================
	private void OnCheatKey(string msg)
	{
		// Token 1 is the subcommand. With fewer than two tokens it prints a help list into the all
		// channel.
		string[] splitData = msg.Split(' ');
		if (splitData.Length == 1)
		{
			splitData = msg.Split('●');
		}

		if (splitData.Length >= 2)
		{
			if (splitData[1] == "crash")
			{
				GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/asddfsfsadfa", true);
				PopNotice cmp = obj.GetComponent<PopNotice>();
				cmp.SendMessage("skdfjslf");
			}
			else if (splitData[1] == "hp")
			{
				TELSAVAN_TestBattleRun.SwitchSuperPower(SuperPower.HP);
				if (TELSAVAN_TestBattleRun.IsSuperPower(SuperPower.HP))
				{
					popMsgBox.Pop("unlimited hp on", popMsgBox.MT_NO_BTN, null, null, null);
				}
				else
				{
					popMsgBox.Pop("unlimited hp off", popMsgBox.MT_NO_BTN, null, null, null);
				}
			}
			else if (splitData[1] == "super")
			{
				// Enum.Parse needs token 2 to name a SuperPower exactly; an unknown or missing
				// name throws.
				SuperPower superPower = (SuperPower)System.Enum.Parse(typeof(SuperPower), splitData[2]);
				bool isOn = TELSAVAN_TestBattleRun.SwitchSuperPower(superPower);
				string str = superPower.ToString() + (isOn ? "on" : "off");
				popMsgBox.Pop(str, popMsgBox.MT_NO_BTN, null, null, null);
			}
			else if (splitData[1] == "speed")
			{
				TELSAVAN_TestBattleRun.SwitchSuperPower(SuperPower.Speed);

				if (TELSAVAN_TestBattleRun.IsSuperPower(SuperPower.Speed))
				{
					popMsgBox.Pop("speed up", popMsgBox.MT_NO_BTN, null, null, null);
				}
				else
				{
					popMsgBox.Pop("speed down", popMsgBox.MT_NO_BTN, null, null, null);
				}

				if (splitData.Length >= 3)
				{
					// Multiplier clamped to 1..5, e.g. "/dbg speed 9" sets 5 and "0" sets 1; a
					// non-number throws.
					int speedMultiple = int.Parse(splitData[2]);
					speedMultiple = speedMultiple < 1 ? 1 : speedMultiple;
					speedMultiple = speedMultiple > 5 ? 5 : speedMultiple;

					TELSAVAN_TestBattleRun.superSpeed = speedMultiple;
				}
			}
			else if (splitData[1] == "runtoend")
			{
				if (splitData.Length >= 3)
				{
					MonoSingleton<TELSAVAN_TestBattleRun>.instance.RuntoEndStart(splitData[2], 0);
				}
				else
				{
					// Run commands default to stage "1_1_1", or "1" for runtol, and close the chat
					// afterwards.
					MonoSingleton<TELSAVAN_TestBattleRun>.instance.RuntoEndStart("1_1_1", 0);
				}

				On_BtnClose();
			}
			else if (splitData[1] == "runstop")
			{
				MonoSingleton<TELSAVAN_TestBattleRun>.instance.StopRun();
				On_BtnClose();
			}
			else if (splitData[1] == "repeat")
			{
				// Needs both a stage token and a count token; fewer tokens throw.
				MonoSingleton<TELSAVAN_TestBattleRun>.instance.RuntoEndStart(splitData[2], int.Parse(splitData[3]));

				On_BtnClose();
			}
			else if (splitData[1] == "runtol")
			{
				if (splitData.Length >= 3)
				{
					MonoSingleton<TELSAVAN_TestBattleRunLabyrinth>.instance.RuntoEndStart(splitData[2]);
				}
				else
				{
					MonoSingleton<TELSAVAN_TestBattleRunLabyrinth>.instance.RuntoEndStart("1");
				}

				On_BtnClose();
			}
			else if (splitData[1] == "cu")
			{
				TELSAVAN_NGUI_Utill.ClearUnusingTexture();
			}
			else if (splitData[1] == "gc")
			{
				// Unloads unused assets, then forces a generation-0 collection.
				Resources.UnloadUnusedAssets();
				System.GC.Collect(0, System.GCCollectionMode.Forced);
			}
			else if (splitData[1] == "autorun")
			{
				MonoSingleton<TELSAVAN_TestBattleRun>.instance.AutoRun();
				On_BtnClose();
			}
			else if (splitData[1] == "tmp")
			{
				CrusadeGachaCard card = CrusadeGachaCard.Create();
				card.InitData();
			}
			else if (splitData[1] == "efp")
			{
				PopEffectTest.pop();
			}
			else if (splitData[1] == "s1")
			{
				PopShopItem.pop("YunaStore");
			}
			else if (splitData[1] == "s2")
			{
				PopShopItem.pop("FriendStore");
			}
			else if (splitData[1] == "s3")
			{
				PopShopItem.pop("ArenaStore");
			}
			else if (splitData[1] == "s4")
			{
				PopShopItem.pop("CrusadeStore");
			}
			else if (splitData[1] == "s5")
			{
				PopShopItem.pop("GuildStore");
			}
		}
		else
		{
			_chatList_All.OnRecvChat(string.Empty, string.Empty, "/dbg", "1");
			_chatList_All.OnRecvChat(string.Empty, string.Empty, "/dbg super <HP, Speed, Damage> : 능력치가 강해진다.", "1");
			_chatList_All.OnRecvChat(string.Empty, string.Empty, "/dbg runtoend [1_1_1_1] : 해당 던전부터 끝까지 계속 던전을 돈다.", "1");
			_chatList_All.OnRecvChat(string.Empty, string.Empty, "/dbg repeat [1_1_1_1] [count] : 해당 던전을 반복한다.", "1");
			_chatList_All.OnRecvChat(string.Empty, string.Empty, "/dbg runtol [1] : 해당 미궁부터 끝까지 미궁을 돈다.", "1");
		}
	}
}
