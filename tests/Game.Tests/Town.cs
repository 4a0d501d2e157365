// The lobby town: channels, chat, whispers and notices, friends, mail and notices, NPCs; Peco and the VIP
// popup's walk. The other player is a second account of the same server: made by an earlier start, then
// in the lobby socket by hand.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Town
{
    /// <summary>Another player's device on the lobby socket: its pushes are read on a thread of its own.</summary>
    internal sealed class Other : IDisposable
    {
        /// <summary>
        /// The lobby connection for this player; closing it in Dispose ends the reader thread,
        /// since ReadLine then throws or returns null.
        /// </summary>
        readonly TcpClient lobby;
        readonly StreamWriter io;
        /// <summary>
        /// Every line the server has sent so far, oldest first. The reader thread adds to it and
        /// Got reads it, both under a lock on the list itself. Nothing is ever removed.
        /// </summary>
        readonly List<string> pushes = new();
        /// <summary>
        /// The request id for the next Send. It starts at 1, so the enter message is request 1 and
        /// the first later Send is request 2.
        /// </summary>
        int id = 1;
        public readonly string CharId;

        /// <summary>
        /// Logs in over HTTP with the fixed password "pw", then opens the lobby socket and enters
        /// channel "1". When at is null, the player stands at the origin.
        /// </summary>
        public Other(string web, string account, string charId, JsonArray at = null)
        {
            CharId = charId;
            // The client and its cookie store live only through this constructor; they are used
            // for the one auth request.
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            // Blocks on .Result for the reply. Its "data" object carries the lobby port, usn and
            // auth token that the socket entry needs.
            var auth = JsonNode.Parse(http.PostAsync(web + "/auth", new FormUrlEncodedContent(new Dictionary<string, string> { ["account"] = account, ["pwd"] = "pw" }))
                .Result.Content.ReadAsStringAsync().Result)["data"];
            // Connects to the lobby on loopback, at the port the auth reply named.
            lobby = new TcpClient("127.0.0.1", (int)auth["lobby_port"]);
            // AutoFlush is on, so each Send reaches the server at once without a separate flush.
            io = new StreamWriter(lobby.GetStream()) { AutoFlush = true };
            var reader = new StreamReader(lobby.GetStream());
            // A background thread, so it won't keep the test process alive. It stops when the
            // stream ends, and it swallows only the IOException or ObjectDisposedException that
            // Dispose causes; any other exception would escape the thread.
            new Thread(() => { try { string l; while ((l = reader.ReadLine()) != null) lock (pushes) pushes.Add(l); } catch (Exception e) when (e is IOException or ObjectDisposedException) { } }) { IsBackground = true }.Start();
            // The enter request has to be the first message on the socket. It puts this player in
            // lobby channel "1", the channel the channel test counts on.
            Send("connector.entryHandler.enter", new JsonObject { ["usn"] = (string)auth["usn"], ["auth_token"] = (string)auth["auth_token"], ["char_id"] = charId, ["nick_name"] = account, ["lobby_channel"] = "1", ["location"] = new JsonObject { ["pos1"] = at ?? new JsonArray(0, 0, 0) } });
        }
        /// <summary>
        /// Each request is one JSON line: id, route and body. For example, the first call after the
        /// constructor writes {"id":2,"route":"...","body":{...}}, and the id then becomes 3.
        /// </summary>
        public void Send(string route, JsonObject body) => io.WriteLine(new JsonObject { ["id"] = id++, ["route"] = route, ["body"] = body }.ToJsonString());
        /// <summary>
        /// A substring match against any push received so far. Two calls can therefore be satisfied
        /// by different lines, or by a line that came long before.
        /// </summary>
        public bool Got(string text) { lock (pushes) return pushes.Any(p => p.Contains(text)); }
        /// <summary>
        /// Closing the socket is how this player leaves the lobby; the server then reports her gone
        /// to the other clients.
        /// </summary>
        public void Dispose() => lobby.Close();
    }

    /// <summary>A player made in a start of its own; returns its char id.</summary>
    static string Player(Device device, string account)
    {
        // The account name goes in through AppContext and is read back inside the run, so the
        // lambda captures no local. The key keeps its value afterwards, and LogIn reads the same
        // key, so the last Player call decides which account LogIn uses.
        AppContext.SetData("account", account);
        return device.Run(game =>
        {
            game.NewPlayer((string)AppContext.GetData("account"), "pw");
            // The character id of the player that NewPlayer has just made in this run.
            return PlayerHeros.Player.Status.CHARID;
        });
    }

    /// <summary>
    /// Types the text into the chat input and presses send, so any chat command in the text, such
    /// as "/w name " or "/s", goes through the chat box's own handling.
    /// </summary>
    static void Say(Game game, string text)
    {
        game.Type("mInput", text);
        game.Tap("ChatObject", "OnClick_SendBtn");
    }

    [Fact]
    public void ChatReachesTheChannelWhispersAndNoticesComeInAndTheChannelChanges()
    {
        using var device = new Device();
        // Carol is made in an earlier run of the same device, so the server already knows her
        // account when she logs in by hand below.
        AppContext.SetData("other", Player(device, "carol"));
        // The server object is handed into the run through AppContext, like the other values here.
        AppContext.SetData("server", device.Server);
        device.Run(game =>
        {
            game.NewPlayer("dave", "pw");
            // Dave must have completed his own lobby entry before carol connects, so that her
            // arrival is pushed to him.
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry, "the lobby socket's entry never completed");
            // Carol's socket stays open until the end of this run, when using closes it.
            using var carol = new Other(GameSetting.ConnectWebURL, "carol", (string)AppContext.GetData("other"));
            game.Wait(() => LobbyManager.FindOtherPlayer(carol.CharId) != null, "carol never appeared");
            var chat = ChatObject._instance;

            Say(game, "hello carol");
            // Checks for both the quoted route name and the text. Because Got matches any push,
            // the two can be found on different lines.
            game.Wait(() => carol.Got("\"onChatTo\"") && carol.Got("hello carol"), "carol never saw the line");
            carol.Send("chat.chatHandler.chatTo", new JsonObject { ["message"] = "hi dave", ["type"] = "1" });
            // Other players' lines appear in the one-line label as "nick : message".
            game.Wait(() => chat._oneLineChatLable.text == "carol : hi dave", "dave never saw carol's line");

            // The whisper's target is dave's own character id.
            carol.Send("chat.chatHandler.whisper", new JsonObject { ["target"] = PlayerHeros.Player.Status.CHARID, ["message"] = "psst" });
            game.Wait(() => chat._oneLineChatLable.text == "carol : psst", "dave never got carol's whisper");
            // Fills the input with "/w carol " and its trailing space, so the next Say sends "/w
            // carol back at you".
            chat.OnClick_Whisper(carol.CharId, "carol");
            Assert.Equal("/w carol ", chat.mInput.value);
            Say(game, chat.mInput.value + "back at you");
            game.Wait(() => carol.Got("onChatWhisperTo") && carol.Got("back at you"), "carol never got dave's whisper");

            ((GameServer.Server)AppContext.GetData("server")).Command("notice the server restarts at noon");
            // A server notice appears in the chat with the "GM : " prefix, and in the system
            // notice label without it.
            game.Wait(() => chat._oneLineChatLable.text == "GM : the server restarts at noon", "the notice never came to the chat");
            Assert.Equal("the server restarts at noon", Object.FindObjectOfType<systemNotice>().m_lblMsg.text);
            ((GameServer.Server)AppContext.GetData("server")).Command("channel 1 Fishing contest at the fountain");
            // A channel message sent to channel 1 appears in the chat with no name prefix.
            game.Wait(() => chat._oneLineChatLable.text == "Fishing contest at the fountain", "the channel message never came");

            // After "/s", carol's hero is hidden but still known to the lobby, so the lookup finds
            // it with activeSelf false.
            Say(game, "/s");
            Assert.False(LobbyManager.FindOtherPlayer(carol.CharId).Hero.gameObject.activeSelf);

            chat.On_BtnChannel();
            ChannelListPop pop = null;
            // Waits until the popup has listed three channel slots before any slot is read.
            game.Wait(() => (pop = Object.FindObjectOfType<ChannelListPop>()) != null && pop.GetComponentsInChildren<ChannelSlot>().Length == 3, "no channel list");
            // Channel 1 holds two players, dave and carol, so its num_of_count is 2.
            Assert.Equal(2, (int)pop.GetComponentsInChildren<ChannelSlot>().First(s => s._info["channel"].str == "1")._info["num_of_count"].n);
            // Selects channel 2, asks for the change, and confirms the popup that follows.
            pop.GetComponentsInChildren<ChannelSlot>().First(s => s._info["channel"].str == "2").onClick();
            pop.OnClickChange();
            game.Popup.OnOK();
            // Both the socket's static channel name and the lobby's label must show "2".
            game.Wait(() => WebSocket.channelName == "2" && LobbyMain.instance.channelName.text == "2", "the channel never changed");
            // Carol stays on channel 1, so the server tells her that dave left, and dave no longer
            // has her in his lobby.
            game.Wait(() => carol.Got("\"onLeave\""), "carol was never told dave left the channel");
            Assert.Null(LobbyManager.FindOtherPlayer(carol.CharId));
        });
    }

    /// <summary>The saved account's second start, into the lobby.</summary>
    static void Again(Game game)
    {
        // The second start of an account this device has already logged in. Neither field of the
        // id and password popup is typed into, so the login depends on the saved credentials.
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
    }

    /// <summary>
    /// Opens the mail box from the lobby and waits until its popup exists.
    /// </summary>
    static PostPop Post(Game game)
    {
        game.Tap("LobbyMain", "OnClick_Post");
        PostPop post = null;
        game.Wait(() => (post = Object.FindObjectOfType<PostPop>()) != null, "the mail box never opened");
        return post;
    }

    [Fact]
    public void GiftMailIsTakenOnceAndTheNoticesShow()
    {
        using var device = new Device();
        // Erin's first run makes the account; the mail and the notice are then queued on the
        // server before her second start.
        Player(device, "erin");
        // Sends erin a gift mail; the test later expects it to carry 500 gold.
        device.Server.Command("mail erin 500");
        device.Server.Command("notice Maintenance at six");
        device.Run(game =>
        {
            Again(game);
            // Waits for both the new-mail count of 1 and the month reward reply, so the lobby's
            // start-up requests have come back before the mail box opens.
            game.Wait(() => PlayerHeros._newNotification == 1 && game.Reply("/month_reward") != null, "the lobby never told of the new mail");
            var post = Post(game);
            // The gift is the only mail.
            Assert.Equal(1, NotificationManager.notification.Count);
            // Opening the box marks the mail read, and the server's reply must be exactly an empty
            // success.
            game.Wait(() => game.Reply("/notification_read") == "{\"rcode\":0,\"data\":{}}", "the mail was never marked read");
            // A gift can't be deleted before its gold is taken.
            NotificationManager.DelNoti("n1");
            // The refusal comes back as a popup with this exact message.
            game.Wait(() => game.Popup?._msg.text == "take the attachment first", "deleting the gift was not refused");
            game.Popup.OnOK();
            // The gold is read before the take, so the check is exact: for example, 1200 before
            // must become 1700.
            int gold = PlayerHeros.Gold;
            post.OnClickReward();
            game.Wait(() => PlayerHeros.Gold == gold + 500, "the gold never came");
            // Taking the attachment also removes the mail from the list.
            Assert.Equal(0, NotificationManager.notification.Count);

            // The notice tab shows the server notice's text as its title.
            post.OnClickNoticeMail();
            game.Wait(() => post._noticeTitle.text == "Maintenance at six", "the notice never showed");
        });
    }

    /// <summary>A start that logs in to the account by the login popup, into the lobby.</summary>
    internal static void LogIn(Game game)
    {
        // Types whatever account AppContext last held, with the shared password "pw".
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        game.Type("inputID", (string)AppContext.GetData("account"));
        game.Type("inputPW", "pw");
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
    }

    /// <summary>
    /// Also waits until the popup's object has started, so its list is built before the caller
    /// reads the slots.
    /// </summary>
    static PopFriends Friends(Game game)
    {
        game.Tap("LobbyMain", "OnClick_Friends");
        PopFriends pop = null;
        game.Wait(() => (pop = Object.FindObjectOfType<PopFriends>()) != null && EngineLoop.Started(pop.gameObject), "the friends never opened");
        return pop;
    }

    [Fact]
    public void FriendRequestArrivesAsMailAndOnceAcceptedBothHoldEachOtherForLettersAndStageHelpUntilDeleted()
    {
        using var device = new Device();
        // Both accounts are made first. Dave is made last, so the first LogIn below enters as
        // dave.
        AppContext.SetData("carol", Player(device, "carol"));
        AppContext.SetData("dave", Player(device, "dave"));
        device.Run(game =>
        {
            LogIn(game);
            var pop = Friends(game);
            // Dave invites the first player the recommend list offers.
            game.Tap("PopFriends", "OnClickRecommend");
            Friend_Slot slot = null;
            game.Wait(() => (slot = pop.GetComponentsInChildren<Friend_Slot>().FirstOrDefault()) != null, "no recommendation");
            slot.OnClickInvite();
            game.Wait(() => game.Reply("/friend_request") == "{\"rcode\":0,\"data\":{}}", "dave's request was refused");
        });
        // The account key is switched before each later start, so LogIn enters as the named
        // player.
        AppContext.SetData("account", "carol");
        device.Run(game =>
        {
            LogIn(game);
            var post = Post(game);
            // Dave's request is carol's only mail, of type "Friend".
            Assert.Equal("Friend", NotificationManager.notification.Single().type);
            // Taking the request's reward is what accepts it, and then dave is carol's friend.
            post.OnClickReward();
            string dave = (string)AppContext.GetData("dave");
            game.Wait(() => PlayerFriends.GetFriend(dave) != null, "dave never became carol's friend");
            // Writes a letter: opens the form, sets the text, fires the input's submit handler
            // through SendMessage, then sends.
            post.OnClickWrite();
            post._input.value = "see you at the fountain";
            post.SendMessage("OnSubmitText");
            post.OnWriteSend();
            game.Wait(() => game.Reply("/notification_write") == "{\"rcode\":0,\"data\":{}}", "the letter was refused");
            // Dave's row in her friends shows his hero in place of the list.
            post.OnClickClose();
            var pop = Friends(game);
            Friend_Slot slot = null;
            // Only a slot with its actor set counts as dave's row.
            game.Wait(() => (slot = pop.GetComponentsInChildren<Friend_Slot>().FirstOrDefault(f => f._actor != null)) != null, "dave is not in the list");
            slot.OnClickGo();
            // Going to the row opens dave's hero info and hides the friends popup.
            Assert.Equal(dave, Object.FindObjectOfType<PopCharInfo>()._charInfo._actor.Status.CHARID);
            Assert.False(pop.gameObject.activeSelf);
        });
        AppContext.SetData("account", "dave");
        device.Run(game =>
        {
            LogIn(game);
            string carol = (string)AppContext.GetData("carol");
            var post = Post(game);
            // Carol's letter is dave's only mail.
            Assert.Equal("see you at the fountain", NotificationManager.notification.Single().message);
            game.Wait(() => game.Reply("/notification_read") != null, "the letter was never marked read");
            // Deleting the read letter empties the list.
            post.OnClickDel();
            game.Wait(() => NotificationManager.notification.Count == 0, "the letter was never deleted");
            post.OnClickClose();

            // Carol's hero, taken from the party popup's friends, helps in a stage; taken again, it still rests, and is
            // called back for a crystal a started half hour of its rest (2 of the hour).
            game.Tap("LobbyMain", "OnClick_Dungeon");
            // Two entries into the same stage with carol's hero as the helper. Only the second one
            // meets the call-back popup and the crystal cost.
            for (int run = 0; run < 2; run++)
            {
                // Waits up to 900 for the world map, both on the first entry and after each exit
                // from the stage.
                game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the world map never opened", 900);
                // The condition never holds, so this only lets the limit of 15 pass before the
                // stage is tapped.
                game.Until(() => false, 15);
                game.Tap("Concepts/1/1", "OnClick");
                game.Tap("DungeonPopup", "OnEnter");
                game.Wait(() => Object.FindObjectOfType<PopDungeonParty>() != null && !AutoFade.isFading, "the party popup never opened");
                game.Tap("PartyPanel(Clone)", "OnShortClick");
                game.Tap("btnToggleFriend", "OnClick");
                PartyFriendSlot helper = null;
                game.Wait(() => (helper = Object.FindObjectsOfType<PartyFriendSlot>().FirstOrDefault(f => f._actor != null)) != null, "carol is not among the helpers");
                // Crystals are read before the pick. On the second run, 30 before would make the
                // expected reply {"rcode":0,"data":{"crystal":28}}.
                int crystal = PlayerHeros.Crystal;
                helper.onClick();
                if (run == 1)
                {
                    game.Popup.OnOK();
                    // The doubled braces in the interpolated string produce literal braces in the
                    // expected JSON.
                    game.Wait(() => game.Reply("/crystal_use") == $"{{\"rcode\":0,\"data\":{{\"crystal\":{crystal - 2}}}}}", "the resting friend was not called back for 2 crystals");
                }
                // Carol's hero must be among the party members before the party popup closes.
                game.Wait(() => PlayerHeros.PlayMember.Contains(helper._actor), "carol's hero never joined the party");
                game.Tap("PopAllyParty", "OnClickClose");
                game.Tap("PopDungeonParty", "OnClickEnter");
                game.Wait(() => Application.loadedLevelName == "Dungeon_Forest" && !AutoFade.isFading, "the stage never started", 900);
                // The client log must name carol's character as the stage's target_id; the double
                // space is part of the logged text.
                Assert.True(game.Logged("stage_start  {target_id:" + carol), "carol's hero never went in as the helper");
                // Leaves the stage through the options and confirms, which returns to the world
                // map for the next run.
                game.Tap("panelDungeon", "OnClick_Option");
                game.Tap("LobbyOptionMain", "OnClickExitDungeon");
                game.Popup.OnOK();
            }
            game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the options never led out of the stage", 900);
            // From the world map back to town.
            Object.FindObjectOfType<WorldmapScene>().OnBtnTown();
            game.Wait(() => Application.loadedLevelName == "Lobby" && !AutoFade.isFading, "the lobby never came back", 900);

            // The popup lists the friends as it opens.
            var pop = Friends(game);
            Friend_Slot slot = null;
            // Carol must be listed both in the popup and in the friend data before she is deleted.
            game.Wait(() => (slot = pop.GetComponentsInChildren<Friend_Slot>().FirstOrDefault()) != null, "carol is not in the list");
            Assert.NotNull(PlayerFriends.GetFriend(carol));
            slot.OnClickDel();
            // Confirms the delete popup; carol then drops out of the friend data.
            game.Popup.OnOK();
            game.Wait(() => PlayerFriends.GetFriend(carol) == null, "carol was never deleted");
        });
    }

    /// <summary>The NPC's talk button pressed, as the player standing near it would; the dialog box that opens.</summary>
    static NPCDialogBox Talk(Game game, string npc)
    {
        // Runs every onClick delegate of the talk button, inactive ones included, so distance to
        // the NPC plays no part.
        LobbyScene.GetNpc(npc).TalkButton.GetComponentInChildren<UIButton>(true).onClick.ForEach(d => d.Execute());
        NPCDialogBox box = null;
        // Until gives up after 150. The box is whatever was last found, which can be null, or a
        // box without text yet.
        game.Until(() => (box = Object.FindObjectOfType<NPCDialogBox>()) != null && box.lalDialog.text != "" && !AutoFade.isFading, 150);
        return box;
    }

    [Fact]
    public void LobbyNpcsTalkTheirLinesAndTheirButtonsLeadOnOrRefuseBelowTheLevel()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("fay", "pw");
            // Waits for the NPCs to be in place and for any popup to be gone before talking.
            game.Wait(() => LobbyScene.GetNpc("Roadwin") != null && game.Popup == null, "no NPCs in the lobby");
            var box = Talk(game, "Toby");
            Assert.Equal("Toby", box.lalName.text);
            Assert.Equal("Feeling lucky today?", box.lalDialog.text);
            box.OnClick_OK();
            // Closing the dialog must also bring the lobby's main panel back.
            game.Wait(() => Object.FindObjectOfType<NPCDialogBox>() == null && LobbyMain.instance.gameObject.activeSelf, "the dialog never closed to the lobby");

            // Were Ortar's farm to open at level 5, a new character would be told so and no dialog would open.
            LevelLimitData.GetDataByTag("Farm").Level = 5;
            // Presses Ortar's button directly, as Talk does, but with the farm's level now above
            // the new character's.
            LobbyScene.GetNpc("Ortar").TalkButton.GetComponentInChildren<UIButton>(true).onClick.ForEach(d => d.Execute());
            // The refusal shows the level data's own deny message in a small notice.
            game.Wait(() => Object.FindObjectOfType<popSmallNotice>()?._msg.text == LevelLimitData.GetDataByTag("Farm").DenyMsg, "no word of the farm's level");
            // Until returns false here: within 60, no dialog box opened.
            Assert.False(game.Until(() => Object.FindObjectOfType<NPCDialogBox>() != null, 60));

            // At level 5 Ortar talks, and his farm button takes the hero to the farm.
            PlayerHeros.Player.Status.LV = 5;
            // With the player now at level 5, the same press opens Ortar's dialog.
            box = Talk(game, "Ortar");
            Assert.Equal("Seeds grow best with care.", box.lalDialog.text);
            // Ortar's first function button is labelled "Farm", and pressing it loads the farm
            // level.
            Assert.Equal("Farm", box.FuncBtn1.GetComponentInChildren<UILabel>().text);
            box.OnClick_Func1();
            game.Wait(() => Application.loadedLevelName == "Farm", "the farm button never led to the farm");
        });
    }

    [Fact]
    public void AnotherPlayerMovesAndTappingItOrItsNameOpensItsMenu()
    {
        using var device = new Device();
        AppContext.SetData("other", Player(device, "carol"));
        device.Run(game =>
        {
            game.NewPlayer("dave", "pw");
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry, "the lobby socket's entry never completed");
            Vector3 me = PlayerHeros.Player.CurPosition;
            // Carol enters one unit along x from dave's position.
            using var carol = new Other(GameSetting.ConnectWebURL, "carol", (string)AppContext.GetData("other"), new JsonArray(me.x + 1, me.y, me.z));
            CHero hero = null;
            game.Wait(() => (hero = LobbyManager.FindOtherPlayer(carol.CharId)?.Hero) != null, "carol never appeared");
            // Tapping carol: the hero walks up to her and her menu opens; its friend button asks her.
            PlayerHeros.Player.MoveAndMenu(hero.gameObject);
            CharMenu menu = null;
            game.Wait(() => (menu = Object.FindObjectOfType<CharMenu>()) != null, "carol's menu never opened");
            menu.OnClick_CharInfo();
            // A new character's class and level label starts with " Lv.1 ".
            Assert.StartsWith(" Lv.1 ", Object.FindObjectOfType<PopCharInfo>()._charInfo._labelClassLevel.text);
            Object.FindObjectOfType<PopCharInfo>().OnClickClose();
            menu.OnClick_VS();
            // The versus button only answers with this fixed message in a popup.
            Assert.Equal("나중에 이용해 주세요.", game.Popup._msg.text);
            game.Popup.OnOK();
            menu.OnClick_AddFriend();
            // The first friend request from this menu succeeds.
            game.Wait(() => game.Reply("/friend_request") == "{\"rcode\":0,\"data\":{}}", "the friend request was refused");

            // Her moves: to a target, then by joystick. Walking off closes her menu.
            carol.Send("chat.moveToHandler.moveToTarget", new JsonObject { ["location"] = new JsonObject { ["pos1"] = new JsonArray(me.x, me.y, me.z), ["pos2"] = new JsonArray(me.x + 4, me.y, me.z) } });
            // Compares at the hero's own height, so only x and z count, within 0.5 of the target.
            game.Wait(() => Vector3.Distance(hero.transform.position, new Vector3(me.x + 4, hero.transform.position.y, me.z)) < 0.5f, "carol never walked to her target");
            game.Wait(() => Object.FindObjectOfType<CharMenu>() == null, "carol's menu stayed open as she walked off");
            // In the joystick message, the array's second element carries z. Sending (me.x+1,
            // me.z+1, 0) puts her at me.x+1 on x and me.z+1 on z.
            carol.Send("chat.moveToHandler.moveByJoystick", new JsonObject { ["location"] = new JsonObject { ["pos1"] = new JsonArray(me.x + 1, me.z + 1, 0) } });
            // Checks the lobby's record of her position for x and z, each within 0.01.
            game.Wait(() => LobbyManager.FindOtherPlayer(carol.CharId).Position is var at && Mathf.Abs(at.x - me.x - 1) < 0.01f && Mathf.Abs(at.z - me.z - 1) < 0.01f, "carol's joystick move never came");

            // Her name in the chat opens the user menu: its friend button asks her (again, so the server refuses), its
            // whisper button starts a whisper to her, its info button shows her hero.
            carol.Send("chat.chatHandler.chatTo", new JsonObject { ["message"] = "over here", ["type"] = "1" });
            ChatMessage line = null;
            // Finds her chat line by its label text "carol : over here".
            game.Wait(() => (line = Object.FindObjectsOfType<ChatMessage>().FirstOrDefault(m => m.userChat.GetComponentInChildren<UILabel>(true).text == "carol : over here")) != null, "carol's line never showed");
            line.OnClickName();
            var select = Object.FindObjectOfType<PopUserSelect>();
            Assert.Equal("carol", select.name.text);
            select.On_BtnAddFriend();
            // The server answers this repeated request with rcode 504.
            game.Wait(() => game.Reply("/friend_request").Contains("\"rcode\":504"), "the second request never reached the server");
            select.On_BtnWhisper();
            // The whisper button fills the chat input the same way the chat box's own whisper
            // does.
            Assert.Equal("/w carol ", ChatObject._instance.mInput.value);
            line.OnClickName();
            // The name is tapped again to reopen the user menu, and a limit of 2 passes before its
            // info button is pressed.
            game.Until(() => false, 2);
            Object.FindObjectOfType<PopUserSelect>().On_BtnUserInfo();
            // The info must show carol's hero itself, and the user menu must be closed.
            game.Wait(() => Object.FindObjectOfType<PopCharInfo>()?._charInfo._actor == hero && Object.FindObjectOfType<PopUserSelect>() == null, "her hero's info never showed");

            // Closes her socket before the run ends, so her departure from dave's lobby can be
            // awaited.
            carol.Dispose();
            game.Wait(() => LobbyManager.FindOtherPlayer(carol.CharId) == null, "carol never went");
        });
    }

    /// <summary>The NPC's talk button shows: the hero stands by it.</summary>
    static bool By(string npc) => LobbyScene.GetNpc(npc).TalkButton.activeSelf;

    [Fact]
    public void VipPopupWalksToTheShopsNpcAndPecoTellsTheNewsLeadsBackAndAdvisesWhenLeftAlone()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("gil", "pw");
            // Waits until the quest data has been logged and no fade is running.
            game.Wait(() => game.Logged("CurrQuestData") && !AutoFade.isFading, "the lobby never settled");
            // The VIP popup's cards step a level to the right; its charge walks the hero to the shop's NPC.
            game.Tap("LobbyMain", "OnClick_VIP");
            // The popup is found at once after the tap, and a limit of 10 passes before its cards
            // are stepped.
            var vip = Object.FindObjectOfType<PopVIP>();
            game.Until(() => false, 10);
            vip.OnClickVipRightBtn();
            // One step right moves the card scroll bar to exactly 0.5.
            game.Wait(() => vip._scrollView.horizontalScrollBar.value == 0.5f, "the cards never stepped");
            vip.OnClickCharge();
            // The hero has arrived when the shop NPC's talk button shows and Roadwin's no longer
            // does.
            game.Wait(() => By("CraftWorker") && !By("Roadwin"), "the hero never reached the shop's NPC");

            // Peco's news: the new character's two quests, its empty farm and the farm's expansion, one after another.
            game.Tap("pecoButton", "OnClick_Show");
            var news = Object.FindObjectOfType<PecoNewsPanel>();
            // The first item of four, checked by its exact text.
            Assert.Equal("[Roadwin]의 전언이야.  (1/4)", news.pecoMsgLabel.text);
            news.OnBtnNextNews();
            Assert.Equal("Come and prove yourself in the arena.", news.npcMsgLabel.text);
            // The move button walks the hero to the NPC named in the news.
            news.OnBtnMove();
            game.Wait(() => By("Hougenwuei") && !By("CraftWorker"), "the news never led back to Hougenwuei");

            // Left alone for half a minute (sped up here), Peco opens its advice by itself.
            Time.timeScale = 10f;
            // Found while it is still inactive, by including inactive children.
            var advice = LobbyMain.instance.pecoNotifyUI.GetComponentInChildren<PecoAdvicePanel>(true);
            game.Wait(() => advice.gameObject.activeInHierarchy, "the advice never opened by itself");
            // The text shown must be one of the messages of type "Advice".
            Assert.Contains(advice.textLable.text, PecoMessageData.GetInfosOfType("Advice").Select(a => a.Message));
        });
    }
}
