/*
  LobbyMain 로비화면에서 전체 control
*/

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0219

/// <summary>
/// Panel that drives the lobby HUD. Its button handlers open popups or change scenes, HideItem
/// shows or hides HUD groups from a bit mask, and the costume methods switch the player view into
/// and out of costume mode. A single live instance is reachable through the static instance field.
/// </summary>
public class LobbyMain : Panel {

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. SetTutorialData returns early while it is null.
    /// </summary>
    public static LobbyMain instance = null;

    /// <summary>
    /// Bit flags read by HideItem: a set bit hides that HUD item and a clear bit shows it. The
    /// combined values are ORs of the single bits. For example, LOBBY_HEAD_ONLY is 1|2|4|8 = 15.
    /// HIDE_ALL includes every single bit above.
    /// </summary>
    public enum HideType : int
    {
        SHOW_ALL        	= 0,				 
	    MAIN_TOGGLE     	= 1 << 0,			
	    MINIMAP         	= 1 << 1,			
	    HOTTIME_BTN     	= 1 << 2,			
	    TOMORROW_REWARD 	= 1 << 3,			
	    CHATBAR         	= 1 << 4,			
	    ROULETTE_BTN    	= 1 << 5,			
	    VIP_BTN         	= 1 << 6,			
	    PECO_BTN        	= 1 << 7,			
	    FRIEND_PT       	= 1 << 8,		
		LOBBY_HEAD_ONLY		= MAIN_TOGGLE|MINIMAP|HOTTIME_BTN|TOMORROW_REWARD,
		WORLD_HEAD_ONLY		= MINIMAP|HOTTIME_BTN|TOMORROW_REWARD|ROULETTE_BTN|VIP_BTN|PECO_BTN|FRIEND_PT,
	    HIDE_ALL        	= 0xFFFFFFF         
    }
    /// <summary>
    /// Holds the mask most recently passed to HideItem. The initial HIDE_ALL value is only stored;
    /// Start does not apply it.
    /// </summary>
    public int 		_hideItemFlag = (int)HideType.HIDE_ALL;

    public GameObject mainFunc;
    public GameObject miniMap;
    public GameObject chatBar;
    public PecoNotifyUI	pecoNotifyUI = null;
    public PecoButton pecoButton = null;
	
    public UIToggle _mainBtn = null;
    public GameObject 	_mainBtnRoot;

    public UserProperty head_info;


    public UILabel newGuildRequester;
    public UILabel newNoti;
	public UILabel  _lblNewCollectCount;

    public GameObject   _summonBtns;
    public UIButton btnMiniMapZoomIn;
    public UIButton btnMiniMapZoomOut;

    public UILabel channelName;
    public UIButton btnVIP;

    /// <summary>
    /// Static content keys (checked: "Labyrinth1", "Guild", "Farm", "PVP") that the next
    /// SetButtonEffect pass marks with a new badge. That pass empties the list, so the pass after
    /// it hides the badge again unless the key is added again.
    /// </summary>
    public static List<string>  _btnEfftsList = new List<string>();
    /// <summary>
    /// Template for the new badges. Start deactivates it and reparents it under this panel, and
    /// AddNewSprite clones it onto buttons.
    /// </summary>
    public GameObject _newSpriteTtemplate;

    public GameObject btnHotTime;
    

	/// <summary>
	/// Each true assignment pushes one entry and each false assignment pops one, so the state stays
	/// open until every opener has closed. Example: set true, set true, set false leaves Count at
	/// 1, so IsPopOpen is still true. A false assignment on an empty stack is ignored.
	/// </summary>
	private static Stack<bool> popStack = new Stack<bool> ();
	public static bool IsPopOpen // pop 상태 조절하는 코드
	{
		get{
			if (popStack.Count > 0)
				return true;
			return false;
		}
		set{
			if (value == true) {
				popStack.Push (value);
			} else {
				if (popStack.Count > 0) {
					popStack.Pop ();
				}
			}
		}
	}

    /// <summary>
    /// Registers the singleton in Awake, so other scripts can reach instance before this panel's
    /// Start runs.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    /// <summary>
    /// Sets the initial HUD state: the badge template, summon buttons, hot-time button and peco
    /// notice all start hidden, and the channel label, VIP bar and button badges are filled in.
    /// </summary>
    private void Start ()
    {
        _newSpriteTtemplate.gameObject.SetActive(false);
        _newSpriteTtemplate.transform.parent = transform;

        _summonBtns.SetActive(false);	

        channelName.text = WebSocket.channelName;

        btnHotTime.SetActive(false);

        pecoNotifyUI.initData();
        pecoNotifyUI.gameObject.SetActive(false);

        RedDotMgr.instance.RemoveRedDot(null);
        GuildManager.GuildInfoUpdate(null);

        SetVIP_Btn();

        SetButtonEffect();
    }


    void OnDestroy () {	
        instance = null;
    }

    void Update ()
    {
        
    }


    private void CheckDungeonBtnEffect()
    {


    }

    private void CheckRewardBtnEffect()
    {
    }

    /// <summary>
    /// The minimap renderer is instantiated with no parent, so it does not follow this panel's
    /// active state. Open and Close switch it explicitly.
    /// </summary>
    public override void Open ()
    {
        gameObject.SetActive(true);
        EventManager.dispatchEvent("onLobbyOpen");
        head_info.OnOpen();

        if (_miniMapRender != null)
        {
            _miniMapRender.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Also closes the chat if it is open, so the chat is not left over a hidden lobby.
    /// </summary>
    public override void Close () {
        gameObject.SetActive(false);

        if (_miniMapRender != null)
        {
            _miniMapRender.gameObject.SetActive(false);
        }

        if (ChatObject.IsOpened == true)
        {
            ChatObject.CloseChat();
        }
    }

    //==============================================================================
    // 미니맵 ...
    //==============================================================================
    [HideInInspector]
    public MiniMapRenderer _miniMapRender = null;
    /// <summary>
    /// Root object instantiated from the minimap prefab. _miniMapRender is the component on it.
    /// </summary>
    GameObject _miniMap = null;

    /// <summary>
    /// Creates the renderer only once, guarded by the null check. The size saved under "minimap"
    /// (default 18) is applied after Init, so the last zoom chosen with the zoom buttons overrides
    /// the Init value.
    /// </summary>
    public void CreateMiniMapRenderrer()
    {
        if (_miniMapRender == null)
        {
            GameObject asset		= (GameObject) Resources.Load("Prefabs/UI/miniMapRenderer", typeof(GameObject));
            _miniMap			= Instantiate(asset) as GameObject;
            _miniMapRender		= _miniMap.GetComponent<MiniMapRenderer>();

            _miniMapRender.gameObject.SetActive(true);
            _miniMapRender.Init(18, 180f);
            _miniMapRender.addMark(PlayerHeros.Player, "MiniMap/markHero");

            float size = ExtendPlayerPrefs.GetFloat("minimap", 18f);
            _miniMapRender.SetSize(size);
        }
    }

    /// <summary>
    /// Applies a HideType mask one item at a time: each bit tested as zero shows its item and a set
    /// bit hides it. Example: LOBBY_HEAD_ONLY (15) hides the main toggle with mainFunc, the minimap
    /// and the hot-time button, while friend points (256), roulette (32), VIP (64), peco (128) and
    /// the chat bar (16) stay shown.
    /// </summary>
    public void HideItem(int type = 0)
    {
        _hideItemFlag = type;

        if (((int)type & (int)HideType.MAIN_TOGGLE) == 0) {
            _mainBtn.gameObject.SetActive(true);
            mainFunc.SetActive(true);
        } else {
            _mainBtn.gameObject.SetActive(false);
            mainFunc.SetActive(false);

            // Hiding mainFunc also hides a peco button parented under it, so the open peco notice
            // is closed rather than left without its button.
            if (pecoNotifyUI.gameObject.activeSelf == true
                && pecoButton.transform.parent == mainFunc.transform)
            {
                pecoNotifyUI.OnClick_Close();
            }
        }

        head_info.ShowFriendPoint (((int)type & (int)HideType.FRIEND_PT) == 0);


        // Buttons are found by GameObject name on every call, so renaming them in the prefab
        // breaks this lookup.
        GameObject roulette_btn = UI_Utill.findGameObjectRecursively(gameObject, "1Button_Roulette");
        if (((int)type & (int)HideType.ROULETTE_BTN) == 0) {
                roulette_btn.SetActive(true);
        }
        else {
            roulette_btn.SetActive(false);
        }

        GameObject vip_btn = UI_Utill.findGameObjectRecursively(gameObject, "4Button_VIP");
        if (((int)type & (int)HideType.VIP_BTN) == 0) {
            vip_btn.SetActive(true);
        }
        else {
            vip_btn.SetActive(false);
        }

        if (((int)type & (int)HideType.PECO_BTN) == 0) {
            pecoButton.gameObject.SetActive(true);
        }
        else {
            pecoButton.gameObject.SetActive(false);
        }
        
        if (((int)type & (int)HideType.MINIMAP) == 0) {
            miniMap.gameObject.SetActive(true);
        }
        else {
            miniMap.gameObject.SetActive(false);
        }

        // A clear bit does not force the button on. CheckHotTimeEvt still shows it only while an
        // event is running.
        if (((int)type & (int)HideType.HOTTIME_BTN) == 0) {
            CheckHotTimeEvt();
        }
        else {
            btnHotTime.SetActive(false);
        }

        if (((int)type & (int)HideType.CHATBAR)  == 0) {
            chatBar.gameObject.SetActive(true);
        }
        else {
            chatBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles the "desc" child of the hot-time button open or closed.
    /// </summary>
    public void OnBtnHotTime()
    {
        Transform notice = btnHotTime.transform.Find("desc");
        if (notice.gameObject.activeSelf == true)
        {
            notice.gameObject.SetActive(false);
        }
        else
        {
            notice.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the button with its description collapsed and copies the event text into the label. It
    /// reads ServerValueListData.EventData.desc, so EventData must be non-null; CheckHotTimeEvt
    /// checks this before calling.
    /// </summary>
    public void SetHotTimeEvt()
    {
        if (btnHotTime != null)
        {
            btnHotTime.SetActive(true);
            Transform notice = btnHotTime.transform.Find("desc");
            Transform text = notice.Find("Text");
            notice.gameObject.SetActive(false);

            text.GetComponent<UILabel>().text = ServerValueListData.EventData.desc;
        }
    }

    /// <summary>
    /// The button is shown only when event data exists and its prog_time is positive; otherwise it
    /// is hidden.
    /// </summary>
    private void CheckHotTimeEvt()
    {
        if (ServerValueListData.EventData != null && ServerValueListData.EventData.prog_time > 0f) {
            SetHotTimeEvt();
        } else {
            btnHotTime.SetActive(false);
        }
    }

    public void OnClick_Notice() {
        TELSAVAN.LogWarning("OnClick_Notice");
        PlayerHeros.Player.StopAutoMove();

        GameObject popNotice = NGUIScene.AddChild("Prefabs/UI/lobby/PopNotice");
        PopNotice noticeCafe = popNotice.GetComponent<PopNotice>();
        noticeCafe.ShowWebView(ServerValueListData.CafeLink);
    }

    public void OnClick_Roulette() {
        TELSAVAN.LogWarning("OnClick_Roulette");
   
        PopAttendanceEvent.ShowPopup();
    }

    public void OnClick_VIP(){
        PopVIP.pop();
        
    }

    /// <summary>
    /// The load callback saves the player position only when the previous scene was Lobby, so a
    /// position from another scene does not overwrite the stored lobby spot.
    /// </summary>
    public void OnClick_Labyrinth() {
        TELSAVAN.LogWarning("OnClick_Labyrinth");

        if(LevelLimitData.IsOpen("Labyrinth1", true) == false){
            return;
        }

        AutoFade.LoadLevelAdditive("Labyrinth", Color.black, (() => {

            if (SceneHistoryManager.GetPrevScene() == "Lobby") 
                PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
            PlayerHeros.Player.On_CloseDialog();
        }));
    }

    public void OnClick_DailyDungeon() {
        TELSAVAN.LogWarning("OnClick_DailyDungeon");

        if(LevelLimitData.IsOpen("WeekDungeon1", true) == false){
            return;
        }

        // Unlike the labyrinth path, this callback stores the position without checking the
        // previous scene.
        PlayerHeros.LobbyToDungeonMap("Worldmap", () => {
            
            PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
            PlayerHeros.Player.On_CloseDialog();
            
        });
        
    }

    public void OnClick_Guild() {
        TELSAVAN.LogWarning("OnClick_Guild");

        if(LevelLimitData.IsOpen("Guild", true) == false){
            return;
        }

        PlayerHeros.Player.StopAutoMove();

        GuildPop.pop();
    }

    public void OnClick_Farm(){
        TELSAVAN.LogWarning("OnClick_Farm");

        if(LevelLimitData.IsOpen("Farm", true) == false){
            return;
        }        
        
        AutoFade.LoadLevelAdditive("Farm",Color.black,()=>{});

    }
   
    public void OnClick_Shop() {
        TELSAVAN.LogWarning("OnClick_Shop");

        if (ChatObject.IsOpened == true)
            ChatObject.CloseChat();

        PlayerHeros.Player.StopAutoMove();

        PopShop.pop();
    }

    /// <summary>
    /// Holding Left Control sends REQ_CharLvUp instead of opening the summon dialog. Otherwise, in
    /// Lobby the player talks to the NPC directly. Elsewhere, a one-shot "onLobbyScene" listener is
    /// registered before the Lobby load starts, so the event cannot fire before anything is
    /// listening. The listener removes itself first, so it runs once.
    /// </summary>
    public void OnClick_Summon() {
        
        if( Input.GetKey(KeyCode.LeftControl) == true ){
            ClientNet.webServer.REQ_CharLvUp(null);
            return;
        }

        if(Application.loadedLevelName == "Lobby")
        {          	
            CNPC npc = LobbyScene.GetNpc("Toby");
            PlayerHeros.Player.TalkToNPC(npc, () =>{
            });
        }
        else 
        {
            EventManager.addEventListener("onLobbyScene", (ZEvent e)=>{
                EventManager.removeEventListener(e);

                CNPC npc = LobbyScene.GetNpc("Toby");
                PlayerHeros.Player.TalkToNPC(npc, () =>{
                });
            
            });
            AutoFade.LoadLevelAdditive("Lobby", Color.black, null);

            if (ChatObject.IsOpened == true)
            {
                ChatObject.CloseChat();
            }
        }
        
    }
	
	public void OnClick_SummonBtnHide() {
        _summonBtns.SetActive(false);
	}

	/// <summary>
	/// Follows the same Lobby-or-load pattern as OnClick_Summon. Once the NPC talk finishes, the
	/// dialog goes through UnitManage_And_Forge and then On_CloseToItemGacha.
	/// </summary>
	public void OnClick_SummonItem() {
        _summonBtns.SetActive(false);	

        TELSAVAN.LogWarning("OnClick_SummonItem");
        
        if(Application.loadedLevelName == "Lobby")
        {                  
            CNPC npc = LobbyScene.GetNpc("Toby");
            PlayerHeros.Player.TalkToNPC(npc, () => {
                NPCDialogBox in_game_D = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);  
                in_game_D.UnitManage_And_Forge(() => {
                    in_game_D.On_CloseToItemGacha();
                });
            });
        }
        else 
        {
            EventManager.addEventListener ("onLobbyScene", ( ZEvent e ) => {
                EventManager.removeEventListener(e);
                CNPC npcObj = LobbyScene.GetNpc("Toby");
                PlayerHeros.Player.TalkToNPC(npcObj, () => {
                    NPCDialogBox in_game_D = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);  
                    in_game_D.UnitManage_And_Forge(() => {
                        in_game_D.On_CloseToItemGacha();
                    });
                });
            });
            AutoFade.LoadLevelAdditive("Lobby", Color.black, null);

            if (ChatObject.IsOpened == true)
            {
                ChatObject.CloseChat();
            }
        }
	}

	/// <summary>
	/// Same flow as OnClick_SummonItem, but it ends in On_CloseToUnitGacha.
	/// </summary>
	public void OnClick_SummonMonster() {
        _summonBtns.SetActive(false);	

        TELSAVAN.LogWarning("OnClick_SummonMonster");
        if(Application.loadedLevelName == "Lobby")
        {          	

            CNPC npc = LobbyScene.GetNpc("Toby");
            PlayerHeros.Player.TalkToNPC(npc, () => {
                NPCDialogBox in_game_D = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);
                in_game_D.UnitManage_And_Forge(() => {
                    in_game_D.On_CloseToUnitGacha();
                });
            });
            
        }
        else 
        {
            EventManager.addEventListener ("onLobbyScene", ( ZEvent e ) => {
                EventManager.removeEventListener(e);
                CNPC npcObj = LobbyScene.GetNpc("Toby");
                PlayerHeros.Player.TalkToNPC(npcObj, ()=>{
                    NPCDialogBox in_game_D = UI_Utill.GetComponentFromRoot<NPCDialogBox>(false);
                    in_game_D.UnitManage_And_Forge(() => {
                        in_game_D.On_CloseToUnitGacha();
                    });
                });
            });
            AutoFade.LoadLevelAdditive("Lobby", Color.black, null);
            if (ChatObject.IsOpened == true)
            {
                ChatObject.CloseChat();
            }
        }
	}

	/// <summary>
	/// The lobby position is saved only when leaving from Lobby, so it is a point in the lobby
	/// scene that can be restored later.
	/// </summary>
	public void OnClick_Arena() {
        TELSAVAN.LogWarning("OnClick_Arena");

        if(LevelLimitData.IsOpen("PVP", true) == false){
            return;
        }

        PlayerHeros.Player.StopAutoMove();

        if(Application.loadedLevelName == "Lobby")
            PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;

        AutoFade.LoadLevelAdditive("Arena", 0.0f, 1.0f, 0.0f, Color.black, () => {});
	}


	public void OnClick_Item() {
        TELSAVAN.LogWarning("OnClick_Item");

        GameObject popItem = NGUIScene.AddChild("Prefabs/UI/lobby/ItemList/PopMyBag", false);
	}

    /// <summary>
    /// Refreshes notifications from the server first and builds the post popup only when the result
    /// code is 0, so a failed refresh opens nothing.
    /// </summary>
    public void OnClick_Post() {
        TELSAVAN.LogWarning("OnClick_Post");

        PlayerHeros.Player.StopAutoMove();
        PlayerHeros.Player.FieldStand();

        NotificationManager.UpdateFromSrv((int rcode, JSONObject data) =>  {
            if (rcode == 0) 
            {
                GameObject popPost = NGUIScene.AddChild("Prefabs/UI/lobby/Post/PostPop");
                PostPop postPop = popPost.GetComponent<PostPop>();
                postPop.setData("post");
            }
        });
        
          
    }

    public void OnClick_MyBag() {
        TELSAVAN.LogWarning("OnClick_MyBag");

        PlayerHeros.Player.StopAutoMove();

        GameObject popPost = NGUIScene.AddChild("Prefabs/UI/lobby/PartyManager/PopPartyManager");
        PopPartyManager PopPartyManager = popPost.GetComponent<PopPartyManager>();
        PopPartyManager.SetData();

    }

    /// <summary>
    /// Does nothing on the world map.
    /// </summary>
    public void OnClick_MyInfo() {
        TELSAVAN.LogWarning("OnClick_MyInfo");

        if(Application.loadedLevelName == "Worldmap") {
            return;
        }

        PlayerHeros.Player.StopAutoMove();

        LobbyMyBag.pop(()=>{});
    }

    public void OnClick_Book() {
        TELSAVAN.LogWarning("OnClick_Book");
        
        PlayerHeros.Player.StopAutoMove();
        PopBook3.Pop();
    }

    public void OnClick_Quest(){
        TELSAVAN.LogWarning("OnClick_Quest");
        PlayerHeros.Player.StopAutoMove();
        PlayerHeros.Player.FieldStand();
        
        // The quest popup is created whatever result code the server refresh returns.
        QuestManager.UpdateQuestFromSrv((int rcode, JSONObject data) =>  {

            GameObject popQuest = NGUIScene.AddChild("Prefabs/UI/lobby/Quest/QuestPop");

        });
        

    }

    public void OnClick_Event(){
        PlayerHeros.Player.StopAutoMove();
        PlayerHeros.Player.FieldStand();
        PopShop.pop(false, "event");
    }

    /// <summary>
    /// Writes the toggle only on a real change. OnClick_Main reads _mainBtn.value to decide which
    /// way to slide the panel.
    /// </summary>
    public void ShowMainBtnPanel(bool isSHow)
    {
        if (_mainBtn.value == isSHow)
        {
            return;
        }

        _mainBtn.value = isSHow;
    }

    /// <summary>
    /// Keeps at most one "newSprite" badge per button. It clones the template only when none exists
    /// and show is true, and otherwise just sets the existing badge's active state. With no badge
    /// and show false, it does nothing.
    /// </summary>
    public void AddNewSprite(GameObject parent, bool show)
    {
        GameObject newSprite = UI_Utill.findGameObjectRecursively(parent, "newSprite");

        if (newSprite == null && show == true)
        {
            newSprite = NGUITools.AddChild(parent, _newSpriteTtemplate);
            newSprite.name = "newSprite";
            newSprite.transform.localPosition = new Vector3(-31, 39, 0);
        }

        if(newSprite != null)
        {
            newSprite.SetActive(show);
        }
    }

    /// <summary>
    /// Greys out buttons whose content is locked or already current and toggles their new badges
    /// from _btnEfftsList. Example: while in the Labyrinth scene, the labyrinth button is grey even
    /// when it is unlocked. IsOpen is called here with false as its second argument, where the
    /// click handlers pass true.
    /// </summary>
    public void SetButtonEffect()
    {

        UISprite spr;

        spr = UI_Utill.findGameObjectRecursively(gameObject, "10Button_Dungeon").GetComponent<UISprite>();

        if ( Application.loadedLevelName == "Worldmap")
            spr.GetComponent<UISprite>().GrayScale(true);
        else
            spr.GetComponent<UISprite>().GrayScale(false);

        spr = UI_Utill.findGameObjectRecursively(gameObject, "11Button_Labyrinth").GetComponent<UISprite>();

        if (LevelLimitData.IsOpen("Labyrinth1", false) == false || Application.loadedLevelName == "Labyrinth")
            spr.GrayScale(true);
        else
            spr.GrayScale(false);
        
        if(_btnEfftsList.Contains("Labyrinth1") == true)
        {
            AddNewSprite(spr.gameObject, true);
        }
        else
        {
            AddNewSprite(spr.gameObject, false);
        }
        
        spr = UI_Utill.findGameObjectRecursively(gameObject, "05Button_Guild").GetComponent<UISprite>();


        if (LevelLimitData.IsOpen("Guild", false) == false)
            spr.GrayScale(true);
        else
            spr.GrayScale(false);

        if (_btnEfftsList.Contains("Guild") == true)
        {
            AddNewSprite(spr.gameObject, true);
        }
        else
        {
            AddNewSprite(spr.gameObject, false);
        }
        

        spr = UI_Utill.findGameObjectRecursively(gameObject, "03Button_Farm").GetComponent<UISprite>();

        if (LevelLimitData.IsOpen("Farm", false) == false)
            spr.GrayScale(true);
        else
            spr.GrayScale(false);

        if (_btnEfftsList.Contains("Farm") == true)
        {
            AddNewSprite(spr.gameObject, true);
        }
        else
        {
            AddNewSprite(spr.gameObject, false);
        }


        spr = UI_Utill.findGameObjectRecursively(gameObject, "07Button_Arena").GetComponent<UISprite>();
        if (LevelLimitData.IsOpen("PVP", false) == false)
            spr.GrayScale(true);

        if (_btnEfftsList.Contains("PVP") == true)
        {
            AddNewSprite(spr.gameObject, true);
        }
        else
        {
            AddNewSprite(spr.gameObject, false);
        }

        // Emptying the list here means each recorded key drives its badge for only this pass.
        _btnEfftsList.Clear();

    }

    /// <summary>
    /// Slides the panel in or out according to the toggle value. Opening refreshes button effects
    /// and tweens the root from x 365 to 109 over 0.5 s; in Lobby the minimap also moves from x 0
    /// to 240. Closing plays the reverse. On the world map, the back button fades from 1 to 0 and
    /// is then deactivated, or is reactivated before fading from 0 to 1.
    /// </summary>
    public void OnClick_Main() {
        if (_mainBtn.value == true)
        {
            SetButtonEffect();

            _mainBtnRoot.transform.position = new Vector3(365, -98, 0);
            Vector3 pos = new Vector3(109, -98, 0);
            UI_Tweener.TweenPos(_mainBtnRoot, 0.5f, pos, delegate { });

            if (Application.loadedLevelName == "Lobby")
            {
                GameObject miniMap = UI_Utill.findGameObjectRecursively(gameObject, "MiniMap");
                miniMap.transform.position = new Vector3(0, -52, 0);
                pos = new Vector3(240, -52, 0);
                UI_Tweener.TweenPos(miniMap, 0.5f, pos, delegate { });
            }

            if (WorldmapScene.instance != null)
            {
                UI_Tweener.TweenAlpha(WorldmapScene.instance.m_BtnBack, 0.4f, 1.0f, 0.0f, () =>
                {
                    WorldmapScene.instance.m_BtnBack.SetActive(false);
                });
            }


        }
        else
        {
            _mainBtnRoot.transform.position = new Vector3(109, -98, 0);

            Vector3 pos = new Vector3(365, -98, 0);
            UI_Tweener.TweenPos(_mainBtnRoot, 0.5f, pos, delegate { });

            if (Application.loadedLevelName == "Lobby")
            {
                GameObject miniMap = UI_Utill.findGameObjectRecursively(gameObject, "MiniMap");
                miniMap.transform.position = new Vector3(240, -52, 0);
                pos = new Vector3(0, -52, 0);
                UI_Tweener.TweenPos(miniMap, 0.5f, pos, delegate { });
            }

            if (WorldmapScene.instance != null)
            {
                WorldmapScene.instance.m_BtnBack.SetActive(true);
                UI_Tweener.TweenAlpha(WorldmapScene.instance.m_BtnBack, 0.4f, 0.0f, 1.0f, null);
            }
        }
    }

    /// <summary>
    /// Zoom returning false disables this button, while the opposite button is always re-enabled.
    /// The resulting size is saved under "minimap", which CreateMiniMapRenderrer reads back.
    /// </summary>
    public void OnClickMiniMapZoomIn()
    {
        if (_miniMapRender.Zoom(true) == false)
        {
            btnMiniMapZoomIn.isEnabled = false;
        }

        btnMiniMapZoomOut.isEnabled = true;

        float size = _miniMapRender.GetSize();
        ExtendPlayerPrefs.SetFloat("minimap", size);
    }

    /// <summary>
    /// Mirrors the zoom-in handler: at the limit this button is disabled, the opposite one is
    /// re-enabled, and the size is saved.
    /// </summary>
    public void OnClickMiniMapZoomOut()
    {
        if (_miniMapRender.Zoom(false) == false)
        {
            btnMiniMapZoomOut.isEnabled = false;
        }

        btnMiniMapZoomIn.isEnabled = true;

        float size = _miniMapRender.GetSize();
        ExtendPlayerPrefs.SetFloat("minimap", size);
    }

    /// <summary>
    /// Uses a full LoadLevel rather than an additive load and closes this panel in the callback.
    /// The lobby position is saved only if Lobby is still the loaded level when the callback runs.
    /// </summary>
    public void OnClick_Dungeon() {
        if (Application.loadedLevelName == "Worldmap") {
            return;
        }

        AudioLive.PlayClip("UI_Worldmap");
        AutoFade.LoadLevel("Worldmap", Color.black, () => {
            
            Close();
            if(Application.loadedLevelName == "Lobby")
                PlayerHeros.LastLobbyPosition = PlayerHeros.Player.transform.position;
        });
    }
    
    public void OnClick_Friends(){
		PlayerHeros.Player.FieldStand();
        PopFriends.pop();
	}

    public void OnClick_Option(){
		PlayerHeros.Player.FieldStand();

        GameObject popOption = NGUIScene.AddChild("Prefabs/UI/Option/LobbyOptionMain", false);
        LobbyOptionMain lobbyOption = popOption.GetComponent<LobbyOptionMain>();
        lobbyOption.SetType("lobby");
    }

    public void OnClick_Costume()
    {
        GoCostume();
    }

    /// <summary>
    /// Bar value is exp_crystal / (MaxExpCrystal + 1). Example: 50 crystals with a max of 99 gives
    /// 50 / 100 = 0.5. The +1 also keeps the divisor above zero when the max is 0. The level label
    /// is set even when no VipInfo is found.
    /// </summary>
    public void SetVIP_Btn()
    {
        VipInfo Data = VipInfoData.GetData(VIP_Manager.vip_lv);
        if(Data != null)
        {
            UISlider Button_Bar = UI_Utill.GetComponentRecursively<UISlider>(btnVIP.gameObject);
            Button_Bar.value = Convert.ToSingle(VIP_Manager.exp_crystal) / Convert.ToSingle(Data.MaxExpCrystal+1);
        }            
            UILabel v = UI_Utill.GetComponentRecursively<UILabel>(btnVIP.gameObject);
            v.text = ("VIP Lv " + VIP_Manager.vip_lv);
    }

    /// <summary>
    /// Maps a tutorial step name to the button transform the tutorial should focus. An unlisted
    /// name leaves setdata null, and that null is passed to SetFocusData.
    /// </summary>
    public static void SetTutorialData(string prgsEvent)
    {
        if (instance == null)
        {
            return;
        }

        Transform setdata = null;

        switch (prgsEvent)
        {
            case "MainButton":
                setdata = instance._mainBtn.transform;
                break;
            case "QuestButton":
                setdata = UI_Utill.findGameObjectRecursively(instance.mainFunc.gameObject, "2Button_Quest").transform;
                break;
            case "DungeonButton":
                setdata = UI_Utill.findGameObjectRecursively(instance.mainFunc.gameObject, "10Button_Dungeon").transform;
                break;
            case "BagButton":
                setdata = UI_Utill.findGameObjectRecursively(instance.mainFunc.gameObject, "09Button_MyBag").transform;
                break;


        }

        TutorialManager.SetFocusData(setdata);
    }

    /// <summary>
    /// Static entry point. In Lobby it opens costume mode on the current LobbyMain with a fade.
    /// Elsewhere it loads Lobby with the one-shot "onLobbyScene" listener and opens costume mode
    /// 0.2 s after the scene arrives, without its own fade.
    /// </summary>
    public static void GoCostume()
    {
        if (Application.loadedLevelName == "Lobby")
        {
            PlayerHeros.Player.StopAutoMove();

            LobbyMain instance = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
            instance.OpenCostume(true);
        }
        else
        {
            EventManager.addEventListener("onLobbyScene", (ZEvent e) =>
            {

                EventManager.removeEventListener(e);
                LobbyMain lm = UI_Utill.GetComponentFromRoot<LobbyMain>(false);

                DelayedCall.delayCall(lm.gameObject, 0.2f, ()=>
                {
                    lm.OpenCostume(false);
                });
                
            });
            AutoFade.LoadLevelAdditive("Lobby", Color.black, null);

            if (ChatObject.IsOpened == true)
            {
                ChatObject.CloseChat();
            }
        }
    }

    /// <summary>
    /// Freezes the player, pauses control, zooms the camera in and shows the wait indicator. With
    /// isFade, On_EnterCostume runs inside the fade and the indicator is hidden in the final
    /// callback; without it, On_EnterCostume runs at once.
    /// </summary>
    public void OpenCostume(bool isFade)
    {
        TELSAVAN.Log("OpenCostume = " + PlayerControlManager.IsCamerazoom);
        PlayerHeros.Player.FieldStand();
        
        PlayerControlManager.Pause();

        PlayerControlManager.MainCameraZoom(CameraZoom.In, 4f);

        WaitPrgs.show(false, false);

        if (isFade == true)
        {
            AutoFade.StartFade(Color.black, null, On_EnterCostume, () =>
            {
                WaitPrgs.hide();
            });
        }
        else
        {
            On_EnterCostume();
        }


    }

    /// <summary>
    /// Reloads Lobby and runs On_ExitCostume in the load callback. The camera zoom-out starts right
    /// away and does not wait for the load.
    /// </summary>
    public void CloseCostume()
    {
        WaitPrgs.show(false, false);
        AutoFade.LoadLevel("Lobby", 0, 1, 1, Color.black, () =>
        {
            On_ExitCostume();

            WaitPrgs.hide();
            
        });

        TELSAVAN.Log("OpenCostume = " + PlayerControlManager.IsCamerazoom);
        PlayerControlManager.MainCameraZoom(CameraZoom.Out, 4f);
    }

    /// <summary>
    /// Hides the head items with LOBBY_HEAD_ONLY, poses the player on the "Player" layer, turns off
    /// the main camera, and hides the CharMenu panel, the NPC talk button and the name labels.
    /// On_ExitCostume undoes each of these steps.
    /// </summary>
    public void On_EnterCostume()
    {
        HideItem((int)HideType.LOBBY_HEAD_ONLY);

        PlayerHeros.Player.SetMyInfoPose();
        PlayerHeros.Player.ChangeLayerMask("Player");

        PlayerControlManager.EnableMainCamera(false);

        LobbyCostume.ShowCostume();

        CharMenu panel = (CharMenu)NGUIScene.GetPanel("CharMenu");
        if (panel != null) panel.Close();

        Transform NPC_talk = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
        if (NPC_talk != null)
        {
            NPC_talk.gameObject.SetActive(false);
        }

        GameObject nameLabels = GameObject.Find("NameLabels");
        if (nameLabels != null)
        {
            nameLabels.SetActive(false);
        }

    }

    /// <summary>
    /// Resets the LobbyCostume camera before destroying the LobbyCostume, then restores the
    /// "Character" layer and the hidden objects. It ends with HideItem(SHOW_ALL), so every HUD item
    /// is shown again.
    /// </summary>
    void On_ExitCostume()
    {
        PlayerControlManager.Resume();

        PlayerControlManager.EnableMainCamera(true);

        PlayerHeros.Player.ChangeLayerMask("Character");

        LobbyCostume instance = UI_Utill.GetComponentFromRoot<LobbyCostume>(false);
        if (instance != null) instance.ResetCamera();

        UI_Utill.Destroy<LobbyCostume>();

        GameObject nameLabels = GameObject.Find("NameLabels");
        if (nameLabels != null)
        {
            nameLabels.SetActive(true);
        }

        Transform NPC_talk = NGUIScene.GetUIRoot().transform.Find("NPC_TALK_BTN");
        if (NPC_talk != null)
        {
            NPC_talk.gameObject.SetActive(true);
        }

         HideItem((int)HideType.SHOW_ALL);
    }


}
