// The guild and the guild raid from the lobby: two or three accounts on one server are the guild's members, each
// start of the game one of them.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

/// <summary>
/// Guild tests drive the game's own lobby screens, and each device.Run is a separate start of the
/// game as one account on the Device's server. State passes between runs only through the server. A
/// test therefore reads what an earlier run did by logging in again and looking at GuildManager or
/// at a reply.
/// </summary>
public class Guild
{
    /// <summary>
    /// The first start of a fresh account. It returns once the lobby socket has entered and both
    /// the /guild_info and /month_reward replies are in, because the helpers after it read guild
    /// state and message boxes.
    /// </summary>
    static void NewPlayer(Game game, string id)
    {
        game.NewPlayer(id, "pw");
        game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && game.Reply("/guild_info") != null && game.Reply("/month_reward") != null, "the lobby never settled");
        // Until is given a condition that never holds, so this step only lets a span of 15 pass
        // before the test goes on.
        game.Until(() => false, 15);
    }

    /// <summary>A later start of an account, into the lobby with its socket entered and its guild known.</summary>
    static void Login(Game game, string id)
    {
        game.Ready();
        game.Tap("LoginScene", "OnBtnLogin");
        game.Type("inputID", id);
        game.Type("inputPW", "pw");
        game.Tap("PopIDAndPW", "OnBtnLogin");
        game.Enter("Lobby");
        // Login waits for the same things as NewPlayer except /month_reward.
        game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && game.Reply("/guild_info") != null, "the lobby never settled");
        game.Until(() => false, 15);
    }

    /// <summary>The guild popup from the lobby's button.</summary>
    static void Open(Game game)
    {
        game.Tap("LobbyMain", "OnClick_Guild");
        // The popup is found by type, so any GuildPop in the scene counts. The short Until after
        // it again only lets time pass.
        game.Wait(() => Object.FindObjectOfType<GuildPop>() != null, "the guild popup never opened");
        game.Until(() => false, 5);
    }

    /// <summary>A tab's toggle under the object pressed and handed to its method, as the host's "tap object method button".</summary>
    static void Press(Game game, string name, string method, string button)
    {
        // The object is waited for by name, then looked up again, because the lambda keeps
        // nothing. transform.Find then takes the button from its children by name and returns null
        // if there is none.
        game.Wait(() => GameObject.Find(name) != null, name + " never appeared");
        var target = GameObject.Find(name);
        var b = target.transform.Find(button).gameObject;
        // The toggle takes its click before the tab's method runs, so the method is handed a
        // button that is already switched.
        b.GetComponent<UIToggle>().SendMessage("OnClick");
        target.SendMessage(method, b);
        game.Until(() => false, 5);
    }

    /// <summary>The newest message box's OK; the route's answer is awaited.</summary>
    static void Ok(Game game, string route)
    {
        game.Wait(() => game.Popup != null, "no message box");
        // Among all open message boxes, the last one after sorting by name length and then by name
        // is taken as the newest. A clone such as "popMsgBox(Clone)" sorts after the shorter
        // "popMsgBox". The Wait above ensures there is at least one box, so Last does not throw.
        Object.FindObjectsOfType<popMsgBox>().OrderBy(p => p.name.Length).ThenBy(p => p.name).Last().OnOK();
        game.Wait(() => game.Reply(route) != null, route + " never answered");
        game.Until(() => false, 5);
    }

    /// <summary>
    /// Picks the same box as Ok, by the same ordering, and returns its text. It returns null when
    /// no box is open.
    /// </summary>
    static string Message(Game game) => Object.FindObjectsOfType<popMsgBox>().OrderBy(p => p.name.Length).ThenBy(p => p.name).LastOrDefault()?._msg.text;

    /// <summary>
    /// Create always ends in Ok waiting on /guild_created. A refused creation, such as an empty or
    /// taken name, must therefore still leave a message box and that reply for this helper to
    /// return.
    /// </summary>
    static void Create(Game game, string name)
    {
        Open(game);
        game.Tap("GuildPop", "OnClickGuildCreate");
        game.Type("_uiInput", name);
        game.Tap("popInputBox", "OnOK");
        Ok(game, "/guild_created");
    }

    /// <summary>One of my guild's menu slots, by its title.</summary>
    static void Slot(Game game, string title)
    {
        var slots = Object.FindObjectsOfType<MyGuildSlot>();
        // When no slot matches, the failure message lists the titles that are shown, the player's
        // guild name and the last 30 log lines.
        Assert.True(slots.Any(s => s._title.text == LocalizeManager.Translate(title)), string.Join(",", slots.Select(s => s._title.text)) + " " + PlayerHeros.Player.Status.GuildName + string.Join("\n", game.Log.TakeLast(30)));
        // The translated title is matched a second time to pick the slot, and its onClick is
        // called directly rather than tapped.
        slots.First(s => s._title.text == LocalizeManager.Translate(title)).onClick();
        game.Until(() => false, 5);
    }

    /// <summary>alice makes the guild "Wolves", bob finds it by a part of its name and asks to join, alice accepts.</summary>
    static void Found(Device device)
    {
        // The three runs must go in this order: alice creates the guild, bob asks to join, and
        // then alice, on a later start, sees the request and accepts it.
        device.Run(game => { NewPlayer(game, "alice"); Create(game, "Wolves"); });
        device.Run(game =>
        {
            NewPlayer(game, "bob");
            Open(game);
            Press(game, "GuildPop", "OnClickGuildSearch", "checkGuildSearch");
            // The keyword is a lowercase part of "Wolves". The join below acts on whatever guild
            // the search put into _guildInfo.
            game.Type("_uiInput", "wol");
            game.Tap("_guildSearch", "OnClickGuildSearchWithKeword");
            game.Wait(() => game.Reply("/guild_search") != null, "the search never answered");
            game.Until(() => false, 5);
            game.Tap("_guildInfo", "OnClickJoin");
            Ok(game, "/guild_request");
        });
        device.Run(game =>
        {
            Login(game, "alice");
            Open(game);
            Slot(game, "길드원");
            // This switches the member slot to its list of join requests.
            Press(game, "_guildMember", "OnClickIncruitList", "checkGuildIncruit");
            game.Wait(() => Object.FindObjectsOfType<MemberSlot>().Any(m => m._requestUserInfo != null), "no request listed");
            // Only bob has asked to join, so the first row that holds a request is his.
            Object.FindObjectsOfType<MemberSlot>().First(m => m._requestUserInfo != null).onClickAccept();
            Ok(game, "/guild_request_ok");
        });
    }

    /// <summary>
    /// The character id of whichever account the current run is playing.
    /// </summary>
    static string Id(Game game) => PlayerHeros.Player.Status.CHARID;

    [Fact]
    public void AGuildFoundByTheSearchAcceptsTheRequestAndTheNewMemberIsInIt()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "bob");
            // bob's new start reads the guild that alice accepted him into: two people, with her
            // as Master.
            Assert.Equal("Wolves", GuildManager._myGuildInfo.guild_name);
            Assert.Equal(2, GuildManager._myGuildInfo.people);
            Open(game);
            // Grades are sorted by string, so "Master" comes before "Normal" and the order shown
            // is fixed.
            Assert.Equal(new[] { "Master", "Normal" }, GuildManager.guild_people_list.Select(m => m.grade).OrderBy(g => g));
            Assert.Equal("Normal", GuildManager.GetGuildMemberInfo(Id(game)).grade);
            // The master's row shows her hero, which the server sends as she is not in the lobby.
            Slot(game, "길드원");
            MemberSlot master = null;
            // The assignment inside the lambda keeps the row that was found, so the lines after it
            // use that same slot. The row must be the Master's and must already have its actor,
            // which is the hero the server sent.
            game.Wait(() => (master = Object.FindObjectsOfType<MemberSlot>().FirstOrDefault(m => m._userInfo?.grade == "Master" && m._actor != null)) != null, "the master's row never showed her hero");
            master.OnClickInfo();
            Assert.Equal(master._userInfo.char_id, Object.FindObjectOfType<PopCharInfo>()._charInfo._actor.Status.CHARID);
            // The hero shown in the info popup and the /other_char_info reply both carry the
            // master's character id.
            Assert.Contains(master._userInfo.char_id, game.Reply("/other_char_info"));
        });
    }

    /// <summary>
    /// The title label of the guild info panel, which shows the guild currently selected by a
    /// search or the ranking. It throws if no GuildInfo is open.
    /// </summary>
    static string Selected() => Object.FindObjectOfType<GuildInfo>()._lblGuildTitle.text;

    [Fact]
    public void ARequestFromTheConditionSearchIsRefusedTheMasterWritesTheNoticeAndTheRankingFindsOnesOwnGuild()
    {
        using var device = new Device();
        // alice's new guild is level 1, so a level 2 search finds nothing.
        device.Run(game => { NewPlayer(game, "alice"); Create(game, "Wolves"); });
        device.Run(game =>
        {
            NewPlayer(game, "bob");
            Open(game);
            Press(game, "GuildPop", "OnClickGuildSearch", "checkGuildSearch");
            game.Tap("checkLv2", "OnClick");
            game.Tap("_guildSearch", "OnClickGuildSearchWithCondition");
            game.Wait(() => Message(game) == LocalizeManager.Translate("검색된 길드가 없습니다."), "a level 2 guild was found");
            // Tapping checkLv2 a second time clears it, so the next search uses level 1 alone.
            game.Tap("checkLv2", "OnClick");
            game.Tap("checkLv1", "OnClick");
            game.Tap("_guildSearch", "OnClickGuildSearchWithCondition");
            game.Wait(() => Selected().Contains("Wolves"), "no level 1 guild was found");
            game.Tap("_guildInfo", "OnClickJoin");
            Ok(game, "/guild_request");
        });
        device.Run(game =>
        {
            Login(game, "alice");
            Open(game);
            // The master changes the notice through the input box. This step waits on the label,
            // not on a reply.
            game.Tap("_guildInfo", "OnClickChangeNotice");
            game.Type("_uiInput", "Wolves hunt at dawn");
            game.Tap("popInputBox", "OnOK");
            game.Wait(() => Object.FindObjectOfType<GuildInfo>()._lblNotice.text == "Wolves hunt at dawn", "the notice was never changed");
            Slot(game, "길드원");
            Press(game, "_guildMember", "OnClickIncruitList", "checkGuildIncruit");
            game.Wait(() => Object.FindObjectsOfType<MemberSlot>().Any(m => m._requestUserInfo != null), "no request listed");
            // Refusing answers on /guild_request_ok, the same route as accepting. After it, no row
            // may still hold a request.
            Object.FindObjectsOfType<MemberSlot>().First(m => m._requestUserInfo != null).onClickRefuse();
            Ok(game, "/guild_request_ok");
            Assert.DoesNotContain(Object.FindObjectsOfType<MemberSlot>(), m => m._requestUserInfo != null);
        });
        device.Run(game =>
        {
            Login(game, "bob");
            // Because the request was refused, bob's next start has no guild, so he may create
            // "Bears".
            Assert.Null(GuildManager._myGuildInfo);
            Create(game, "Bears");
            Press(game, "GuildPop", "OnClickGuildList", "checkGuildList");
            // The ranking first selects Wolves. Only the button for one's own rank moves the
            // selection to bob's Bears.
            game.Wait(() => Selected().Contains("Wolves"), "the ranking never showed its first guild");
            game.Tap("_guildRank", "OnClickMyGuildRank");
            game.Wait(() => Selected().Contains("Bears"), "the ranking never found bob's guild");
        });
    }

    [Fact]
    public void CreationRefusesBelowTheGuildLevelAnEmptyOrTakenNameAndTooLittleGold()
    {
        using var device = new Device();
        device.Run(game =>
        {
            NewPlayer(game, "alice");
            // The client's level limit for the "Guild" tag is raised to 2, so the new level 1
            // player is denied the popup with that tag's DenyMsg. It is set back to 1 before the
            // creations below.
            LevelLimitData.GetDataByTag("Guild").Level = 2;
            game.Tap("LobbyMain", "OnClick_Guild");
            game.Wait(() => Object.FindObjectOfType<popSmallNotice>()?._msg.text == LevelLimitData.GetDataByTag("Guild").DenyMsg, "no level message");
            Assert.Null(Object.FindObjectOfType<GuildPop>());
            LevelLimitData.GetDataByTag("Guild").Level = 1;

            // Gold is kept so the test can show that a refused creation costs nothing and a
            // successful one costs 800.
            int gold = PlayerHeros.Gold;
            Create(game, "");
            Assert.Equal("the guild name is empty", Message(game));
            Assert.Equal(gold, PlayerHeros.Gold);
            Create(game, "Wolves");
            Assert.Equal("Wolves", GuildManager._myGuildInfo.guild_name);
            Assert.Equal(gold - 800, PlayerHeros.Gold);
            // The number of logged create requests is taken before the third attempt. That attempt
            // is then refused by the client with the gold message formatted with 800, and the
            // count staying the same shows no request went out.
            int asked = game.Log.Count(l => l.Contains("[REQ]_GuildCreate"));
            game.Tap("GuildPop", "OnClickGuildCreate");
            game.Until(() => false, 5);
            Assert.Equal(LocalizeManager.Translate("길드창설에는 {0}골드가 필요합니다.", 800), Message(game));
            Assert.Equal(asked, game.Log.Count(l => l.Contains("[REQ]_GuildCreate")));
        });
        device.Run(game =>
        {
            NewPlayer(game, "bob");
            // bob's creation of the same name is refused by the server, so he stays without a
            // guild.
            Create(game, "Wolves");
            Assert.Equal("the guild name is taken", Message(game));
            Assert.Null(GuildManager._myGuildInfo);
        });
    }

    /// <summary>Another device of a member: logs in over the web API, enters the lobby and its guild's chat.</summary>
    static (TcpClient, StreamReader) Member(string web, string account)
    {
        // The cookie container keeps the session's cookies across every post this member makes.
        var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        // Each post blocks on .Result and returns only the "data" node of the JSON reply.
        JsonNode Post(string route, Dictionary<string, string> form) =>
            JsonNode.Parse(http.PostAsync(web + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result)["data"];
        var auth = Post("/auth", new() { ["account"] = account, ["pwd"] = "pw" });
        // The account's first character is used.
        string token = (string)auth["auth_token"], charId = (string)Post("/user_char_info", new() { ["auth_token"] = token })[0]["char_id"];
        // guild_info may be absent. When it is, guild_id is sent as null.
        var guild = Post("/guild_info", new() { ["auth_token"] = token, ["char_id"] = charId })["guild_info"];
        // The lobby socket opens on the loopback address, at the lobby port that the auth reply
        // names.
        var lobby = new TcpClient("127.0.0.1", (int)auth["lobby_port"]);
        // AutoFlush sends each WriteLine at once. The lobby speaks one JSON object per line.
        var io = new StreamWriter(lobby.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(lobby.GetStream());
        io.WriteLine(new JsonObject { ["id"] = 1, ["route"] = "connector.entryHandler.enter", ["body"] = new JsonObject { ["usn"] = (string)auth["usn"], ["auth_token"] = token, ["char_id"] = charId, ["nick_name"] = account, ["lobby_channel"] = "1", ["guild_id"] = (string)guild?["guild_id"] } }.ToJsonString());
        // The first line read must be the answer to the enter request, with rcode 0. The caller
        // owns the returned client and disposes of it.
        Assert.Contains("\"rcode\":0", reader.ReadLine());
        return (lobby, reader);
    }

    /// <summary>The pushes a device got within a few seconds, up to the one on the route.</summary>
    static List<string> Pushes(StreamReader reader, string route)
    {
        var got = new List<string>();
        // Lines are read on a background task and kept, including the one that contains the route.
        // Reading stops at that line or when the stream ends.
        var read = Task.Run(() => { string l; while ((l = reader.ReadLine()) != null) { got.Add(l); if (l.Contains(route)) return; } });
        // Wait returns after 5 seconds at most whether or not the route came. A route that never
        // arrives therefore gives back the lines read so far instead of throwing.
        read.Wait(TimeSpan.FromSeconds(5));
        return got;
    }

    [Fact]
    public void TheGuildChatReachesOnlyMembersAndABannedMemberIsToldOverTheSocket()
    {
        using var device = new Device();
        Found(device);
        // carol has an account but is not in the guild. She is the member who must see nothing.
        device.Run(game => NewPlayer(game, "carol"));
        device.Run(game =>
        {
            Login(game, "alice");
            // bob and carol are raw lobby sockets, while alice plays the game in this run.
            var (bob, bobSays) = Member(GameSetting.ConnectWebURL, "bob");
            var (carol, carolSays) = Member(GameSetting.ConnectWebURL, "carol");
            using (bob)
            using (carol)
            {
                ClientNet.webSocket.REQ_Chat("wolves meet", "2");   // what ChatObject's guild tab sends
                // The pushes bob receives, up to the chat text, include an onChatTo line that
                // carries it.
                Assert.Contains(Pushes(bobSays, "wolves meet"), l => l.Contains("onChatTo") && l.Contains("wolves meet"));

                Open(game);
                Slot(game, "길드원");
                // bob is the only Normal member.
                var member = GuildManager.guild_people_list.First(m => m.grade == "Normal");
                PopManageGuild.pop(member).onClickBan();
                Ok(game, "/guild_force_exit");
                Assert.Contains(Pushes(bobSays, "onGuildForceLeave"), l => l.Contains("onGuildForceLeave"));
                // Once the ban is answered, bob is gone from alice's member list.
                Assert.Null(GuildManager.GetGuildMemberInfo(member.char_id));
                // carol's read never meets its route, so it runs the full 5 seconds. In that time
                // she must get neither the chat nor the ban.
                Assert.DoesNotContain(Pushes(carolSays, "onGuildForceLeave"), l => l.Contains("wolves meet") || l.Contains("onGuildForceLeave"));
            }
        });
        device.Run(game =>
        {
            Login(game, "bob");
            Assert.Null(GuildManager._myGuildInfo);
        });
    }

    [Fact]
    public void OnlyTheMasterAppointsAViceMasterAndHandsTheGuildOver()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "alice");
            Open(game);
            Slot(game, "길드원");
            string bob = GuildManager.guild_people_list.First(m => m.grade == "Normal").char_id;
            // alice, as Master, appoints bob as ViceMaster and then hands the guild to him, which
            // makes her Normal.
            PopManageGuild.pop(GuildManager.GetGuildMemberInfo(bob)).OnClickAppoint();
            game.Wait(() => game.Reply("/guild_vice_master") != null, "the appointment never answered");
            game.Until(() => false, 5);
            Assert.Equal("ViceMaster", GuildManager.GetGuildMemberInfo(bob).grade);
            PopManageGuild.pop(GuildManager.GetGuildMemberInfo(bob)).OnClickDelegate();
            game.Wait(() => game.Reply("/guild_master") != null, "the hand-over never answered");
            game.Until(() => false, 5);
            Assert.Equal(("Master", "Normal"), (GuildManager.GetGuildMemberInfo(bob).grade, GuildManager.GetGuildMemberInfo(Id(game)).grade));

            // alice, now Normal, presses appoint on bob. The answer comes on the removal route
            // with the message "only the master may", and bob keeps the Master grade.
            PopManageGuild.pop(GuildManager.GetGuildMemberInfo(bob)).OnClickAppoint();
            game.Wait(() => game.Reply("/guild_vice_master_remove") != null, "the removal never answered");
            game.Until(() => false, 5);
            Assert.Equal("only the master may", Message(game));
            Assert.Equal("Master", GuildManager.GetGuildMemberInfo(bob).grade);
        });
        device.Run(game =>
        {
            Login(game, "bob");
            // The guild's char_id, which the other tests use as the master's id, is now bob's.
            Assert.Equal(Id(game), GuildManager._myGuildInfo.char_id);
        });
    }

    [Fact]
    public void AMemberLeavesAndTheMasterDisbandsTheGuild()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "bob");
            Open(game);
            game.Tap("_guildInfo", "OnClickExit");
            Ok(game, "/guild_exit");
            Assert.Null(GuildManager._myGuildInfo);
            // The log must show the leave request with bob's character id.
            Assert.True(game.Logged("REQ_GuildLeave " + Id(game)));
        });
        device.Run(game =>
        {
            Login(game, "alice");
            // bob's leaving leaves one person. alice then leaves as the last member, the answer
            // comes on /guild_gone, and the ranking list is empty.
            Assert.Equal(1, GuildManager._myGuildInfo.people);
            Open(game);
            game.Tap("_guildInfo", "OnClickExit");
            Ok(game, "/guild_gone");
            Assert.Null(GuildManager._myGuildInfo);
            Press(game, "GuildPop", "OnClickGuildList", "checkGuildList");
            game.Wait(() => game.Reply("/guild_list") != null, "the ranking never answered");
            Assert.Contains("\"guild_list\":[]", game.Reply("/guild_list"));
        });
    }

    [Fact]
    public void CheersGiveStaminaAndGuildPointsThatPayForTheLevelAndTheBuffWhichOnlyTheMasterMayBuy()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "bob");
            int stamina = PlayerHeros.CurStamina, gold = PlayerHeros.Gold;
            string master = GuildManager._myGuildInfo.char_id;
            // The gold cheer for the master gives bob 10 stamina for 100 gold.
            PopGuildSupport.pop(master).onClickGold();
            game.Wait(() => game.Reply("/guild_cheer") != null, "the cheer never answered");
            game.Until(() => false, 5);
            Assert.Equal(stamina + 10, PlayerHeros.CurStamina);
            Assert.Equal(gold - 100, PlayerHeros.Gold);
            // The cheer's reply carries bob's VIP counters: his level's three stamina buys and crusade reset.
            Assert.Equal((3, 1), (VIP_Manager.stamina_buy_count, VIP_Manager.crusade_count));
            PopGuildSupport.pop(master).onClickFree();
            // The free cheer on the same day is refused. Until waits up to 60 for the reply to
            // hold "cheered".
            game.Until(() => game.Reply("/guild_cheer").Contains("cheered"), 60);
            Assert.Equal("you have cheered this member today", Message(game));

            Open(game);
            // bob's level-up press shows the limit message straight away. No reply is waited for.
            game.Tap("_guildInfo", "OnClickLevelUp");
            Assert.Equal(LocalizeManager.Translate("guild lv up limit"), Message(game));
        });
        device.Run(game =>
        {
            Login(game, "alice");
            // The guild's 10 points from bob's cheer pay for level 2, which leaves 0.
            Assert.Equal(10, GuildManager._myGuildInfo.point);
            Open(game);
            game.Tap("_guildInfo", "OnClickLevelUp");
            Ok(game, "/guild_level");
            Assert.Equal(2, GuildManager._myGuildInfo.level);
            Assert.Equal(0, GuildManager._myGuildInfo.point);

            Slot(game, "길드버프");
            var buff = GuildManager._myGuildInfo.buff_list.First(b => b.id == "Attack");
            // The research popup is made from its prefab path and given the buff directly, instead
            // of being opened from the buff slot.
            var research = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopGuildBuffResearch", false).GetComponent<PopGuildBuffResearch>();
            research.SetData(buff);
            // Point research with 0 points is refused, and the buff stays at level 0.
            research.OnPointOK();
            game.Until(() => game.Reply("/guild_buff") != null, 60);
            Assert.Equal("not enough guild points", Message(game));
            Assert.Equal(0, buff.level);

            MemberSupport support = UI_Utill.GetComponentFromRoot<MemberSupport>();
            int gold = PlayerHeros.Gold;
            // The master's cheer reward adds 100 gold.
            support.OnClickReward();
            game.Wait(() => game.Reply("/guild_cheer_reward") != null, "the cheer reward never answered");
            game.Until(() => false, 5);
            Assert.Equal(gold + 100, PlayerHeros.Gold);
        });
    }

    [Fact]
    public void ARaidOpenedForGuildPointsIsEnteredWithAPartyAndWhenTheBossFallsEachFighterIsRewardedOnce()
    {
        using var device = new Device();
        Found(device);
        device.Run(game =>
        {
            Login(game, "bob");
            // bob's free cheer gives the guild the points that alice spends below to open a raid.
            PopGuildSupport.pop(GuildManager._myGuildInfo.char_id).onClickFree();
            game.Wait(() => game.Reply("/guild_cheer") != null, "the cheer never answered");
        });
        device.Run(game =>
        {
            Login(game, "alice");
            Open(game);
            Slot(game, "길드레이드");
            // Two raids are listed. The guild is still level 1, so Earth Golem is refused with the
            // level 2 message.
            game.Wait(() => Object.FindObjectsOfType<GuildRaidSlot>().Length == 2, "the raids were never listed");
            Object.FindObjectsOfType<GuildRaidSlot>().First(s => s._lblName.text == "Earth Golem Raid").OnClickChallenge();
            game.Wait(() => Object.FindObjectOfType<PopRaid>() != null, "the raid's popup never opened");
            Object.FindObjectOfType<PopRaid>().OnBtnChallenge();
            Assert.Equal(LocalizeManager.Translate("길드 {0}레벨 이상 도전 가능.", 2), Message(game));
            Object.FindObjectOfType<PopRaid>().OnBtnClose();
            game.Until(() => false, 2);

            Object.FindObjectsOfType<GuildRaidSlot>().First(s => s._lblName.text == "Goblin King Raid").OnClickChallenge();
            game.Wait(() => Object.FindObjectOfType<PopRaid>() != null, "the raid's popup never opened");
            Object.FindObjectOfType<PopRaid>().OnBtnChallenge();
            // The first challenge opens the raid, which shows as open in the raid info. Opening
            // spends all the guild's points.
            game.Wait(() => game.Reply("/guild_raid_open") != null && game.Reply("/guild_raid_info").Contains("\"is_open\":true"), "the raid never opened");
            game.Until(() => false, 5);
            Assert.Equal(0, GuildManager._myGuildInfo.point);
            // A second challenge on the open raid brings up the party popup, which is waited for
            // up to 300.
            Object.FindObjectOfType<PopRaid>().OnBtnChallenge();
            game.Wait(() => PopGuildRaidParty.g_Inst != null, "the raid's party never opened", 300);
            game.Until(() => false, 10);
            PopGuildRaidParty.g_Inst.OnClickEnter();
            // Entering with no formation is refused. The player's hero is placed at position 0
            // before entering again.
            Assert.Equal(LocalizeManager.Translate("먼저 진형을 편성하셔야 합니다."), Message(game));
            PopGuildRaidParty.g_Inst.AddParty(PlayerHeros.Player, 0);
            PopGuildRaidParty.g_Inst.OnClickEnter();
            game.Wait(() => Application.loadedLevelName == "GuildRaidBattle", "the raid's fight never loaded", 300);
            Assert.Equal("Goblin King Raid", GuildRaidManager.RaidName);
            Assert.Equal(100, GuildRaidManager.RivalBattleTeamInfo.group[0].Status.MaxHP);

            // The fight runs by itself; its end reports the damage dealt.
            game.Wait(() => game.Reply("/guild_raid_end") != null, "the fight never ended", 4000);
            Assert.True(GuildRaidManager.BattleDamage > 0, "no blow landed");
            // The end report shows the boss at 0 hp, that is, fallen.
            Assert.Contains("\"re_hp\":0", game.Reply("/guild_raid_end"));
            game.Wait(() => Object.FindObjectOfType<PopGuildRaidResult>() != null, "the fight's result never showed");
            Object.FindObjectOfType<PopGuildRaidResult>().OnClick_Close();
            game.Wait(() => Application.loadedLevelName == "Lobby", "the result never went back to the lobby", 300);
        });
        device.Run(game =>
        {
            Login(game, "alice");
            // The crystals are read before the popup opens, because opening the guild popup is
            // what asks for the raid reward.
            int crystal = PlayerHeros.Crystal;
            Open(game);
            game.Wait(() => game.Reply("/guild_raid_reward") != null, "the raid reward was never asked for");
            game.Until(() => false, 10);
            // The reward adds 50 and 20 crystals.
            Assert.Equal(crystal + 50 + 20, PlayerHeros.Crystal);
            Object.FindObjectOfType<GuildPop>().OnClickClose();
            game.Until(() => false, 5);
            // Closing and reopening the popup leaves the crystals where they were, so the reward
            // is paid only once.
            Open(game);
            game.Until(() => false, 10);
            Assert.Equal(crystal + 70, PlayerHeros.Crystal);

            // The crystals pay for the buff research, and the buff is in force.
            Slot(game, "길드버프");
            var buff = GuildManager._myGuildInfo.buff_list.First(b => b.id == "Attack");
            var research = NGUIScene.AddChild("Prefabs/UI/lobby/Guild/PopGuildBuffResearch", false).GetComponent<PopGuildBuffResearch>();
            research.SetData(buff);
            research.OnCrystalOK();
            game.Wait(() => game.Reply("/guild_buff") != null, "the research never answered");
            game.Until(() => false, 5);
            // Crystal research costs 10 of those crystals and sets the Attack buff's value to 2.
            Assert.Equal(crystal + 70 - 10, PlayerHeros.Crystal);
            Assert.Equal(2f, GuildManager._myGuildInfo.GetBuff("Attack").value);
        });
    }
}
