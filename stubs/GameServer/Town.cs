// Stand-in for the game server: the lobby town's routes (friends, mail and notices) and the operator's console
// lines (notice, channel, mail, vip), answered from the request and the in-memory state.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    /// <summary>Each account's mail (by usn): a mail out of the list (attachment taken, request accepted, or deleted) stays
    /// marked "taken"; the operators' notices, newest first.</summary>
    readonly Dictionary<string, List<JsonObject>> mailBoxes = new();
    readonly JsonArray notices = new();
    int nextMail = 1;

    List<JsonObject> MailBox(Account a) => mailBoxes.TryGetValue(a.Usn, out var m) ? m : mailBoxes[a.Usn] = new();
    Account Owner(string charId) => accounts.Values.FirstOrDefault(a => Char(a, charId) != null);
    List<JsonObject> Shown(Account a) => MailBox(a).Where(m => !(bool)m["taken"]).ToList();

    /// <summary>A mail to the account; a reward is {reward_type, reward_id, count}.</summary>
    void Send(Account to, string type, JsonObject sender, string message, JsonObject reward = null)
    {
        MailBox(to).Add(new JsonObject
        {
            ["notification_id"] = "n" + nextMail++, ["type"] = type, ["sender_char_id"] = (string)sender?["char_id"] ?? "",
            ["sender_name"] = (string)sender?["nick_name"] ?? "GM", ["message"] = message, ["unread"] = false, ["unreward"] = false,
            ["reward"] = reward ?? new JsonObject(), ["taken"] = false,
        });
    }

    /// <summary>Adds a mail's attachment to the character; the reply fields hold the new totals.</summary>
    static void Give(JsonObject c, JsonObject reward, JsonObject reply)
    {
        string field = (string)reward["reward_id"] switch { "Gold" => "gold", "Crystal" => "crystal", "Friend" => "friend_point", "Potion" => "potion", "Stamina" => "stamina", _ => null };
        if (field == null) return;
        c["info"][field] = ((int?)c["info"][field] ?? 0) + (int)reward["count"];
        reply[field] = (int)c["info"][field];
    }

    partial void AddTownRoutes()
    {
        AddFriendRoutes();
        routes["/lobby_enter"] = r => Authed(r, a => Ok(new JsonObject { ["notification"] = Shown(a).Count(m => !(bool)m["unread"]) }));
        routes["/notification"] = r => Authed(r, a => Ok(new JsonObject { ["notification"] = new JsonArray(Shown(a).Select(m => m.DeepClone()).ToArray()) }));
        routes["/game_notice_list"] = r => Authed(r, a => Ok(new JsonObject { ["notice_list"] = notices.DeepClone() }));
        // A taken mail may still be marked read: the game asks for both at once when a mail is opened and taken or deleted.
        routes["/notification_read"] = r => Authed(r, a => MailOf(r, a, m => { m["unread"] = true; return Ok(); }, true));
        routes["/notification_reward"] = r => Authed(r, a => MailOf(r, a, m =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if (((JsonObject)m["reward"]).Count == 0) return Error(402, "the mail has nothing attached");
            var reply = new JsonObject();
            Give(c, (JsonObject)m["reward"], reply);
            m["unreward"] = true; m["taken"] = true;
            return Ok(reply);
        }));
        routes["/notification_reward_all"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            var gifts = Shown(a).Where(m => ((JsonObject)m["reward"]).Count > 0).ToList();
            if (gifts.Count == 0) return Error(402, "no mail has anything attached");
            var reply = new JsonObject();
            foreach (var m in gifts) { Give(c, (JsonObject)m["reward"], reply); m["unreward"] = true; m["taken"] = true; }
            return Ok(reply);
        });
        routes["/notification_del"] = r => Authed(r, a =>
        {
            if (r["notification_id"] == "All") { foreach (var m in Shown(a).Where(m => ((JsonObject)m["reward"]).Count == 0)) m["taken"] = true; return Ok(); }
            return MailOf(r, a, m =>
            {
                if (((JsonObject)m["reward"]).Count > 0) return Error(404, "take the attachment first");
                m["taken"] = true;
                return Ok();
            });
        });
        routes["/notification_write"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if (r["msg"].Trim() == "") return Error(405, "the mail is empty");
            if (Owner(r["target_id"]) is not Account to || !Friends(c).Any(f => (string)f == r["target_id"])) return Error(406, "mail goes to friends only");
            Send(to, r["type"] == "" ? "Letter" : r["type"], (JsonObject)c["info"], r["msg"]);
            return Ok();
        });
    }

    /// <summary>Friends: lists of char ids kept on both characters; a request is a "Friend" mail to the other account.</summary>
    void AddFriendRoutes()
    {
        routes["/friend_list"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? Ok(new JsonObject { ["friend_list"] = Friends(c).DeepClone() }) : Error(202, "no such character"));
        routes["/friend_recommend"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            var friends = Friends(c).Select(f => (string)f).ToList();
            return Ok(new JsonObject { ["recommend_list"] = new JsonArray(accounts.Values.Where(o => o != a).SelectMany(o => o.Chars)
                .Where(o => !friends.Contains((string)o["info"]["char_id"])).Take(10).Select(o => o["info"].DeepClone()).ToArray()) });
        });
        routes["/friend_request"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if (FindChar(r["target_id"]) == null) return Error(202, "no such character");
            var to = Owner(r["target_id"]);
            if (to == a) return Error(501, "you cannot befriend your own character");
            if (Friends(c).Any(f => (string)f == r["target_id"])) return Error(502, "already friends");
            if (Friends(c).Count >= (int)c["info"]["max_friend"]) return Error(503, "your friend list is full");
            if (Shown(to).Any(m => (string)m["type"] == "Friend" && (string)m["sender_char_id"] == r["char_id"])) return Error(504, "the request is already sent");
            Send(to, "Friend", (JsonObject)c["info"], "would like to be friends");
            return Ok();
        });
        routes["/friend_ok"] = r => Authed(r, a => MailOf(r, a, m =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if ((string)m["type"] != "Friend" || FindChar((string)m["sender_char_id"]) is not JsonObject from) return Error(401, "no such friend request");
            if (Friends(c).Count >= (int)c["info"]["max_friend"] || Friends(from).Count >= (int)from["info"]["max_friend"]) return Error(503, "the friend list is full");
            m["taken"] = true;
            if (!Friends(c).Any(f => (string)f == (string)from["info"]["char_id"])) Friends(c).Add((string)from["info"]["char_id"]);
            if (!Friends(from).Any(f => (string)f == r["char_id"])) Friends(from).Add(r["char_id"]);
            return Ok(new JsonObject { ["info"] = from["info"].DeepClone() });
        }));
        routes["/friend_del"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            var f = Friends(c).FirstOrDefault(x => (string)x == r["friend_id"]);
            if (f == null) return Error(505, "not a friend");
            Friends(c).Remove(f);
            if (FindChar(r["friend_id"]) is JsonObject other && Friends(other).FirstOrDefault(x => (string)x == r["char_id"]) is JsonNode back) Friends(other).Remove(back);
            return Ok();
        });
    }

    /// <summary>A friend still resting from a stage is called early for one crystal per started half hour of its rest
    /// (FriendList); /crystal_use is registered with the dungeon's revival.</summary>
    JsonNode FriendCrystalUse(Request r) => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if (FindChar(r["target_id"]) is not JsonObject f || !Friends(c).Any(x => (string)x == r["target_id"])) return Error(505, "not a friend");
            int price = ((int?)f["info"]["last_stage_time"] ?? 0) / 1800 + 1;
            if ((int)c["info"]["crystal"] < price) return Error(302, "not enough crystal");
            c["info"]["crystal"] = (int)c["info"]["crystal"] - price;
            return Ok(new JsonObject { ["crystal"] = (int)c["info"]["crystal"] });
        });

    /// <summary>Runs the handler on the account's mail that the request names, or refuses an unknown one.</summary>
    JsonNode MailOf(Request r, Account a, Func<JsonObject, JsonNode> handler, bool taken = false) =>
        (taken ? MailBox(a) : Shown(a)).FirstOrDefault(m => (string)m["notification_id"] == r["notification_id"]) is JsonObject m ? handler(m) : Error(401, "no such mail");

    /// <summary>The character's friends' char ids.</summary>
    static JsonArray Friends(JsonObject c) => c["info"]["friend_list"] as JsonArray ?? (JsonArray)(c["info"]["friend_list"] = new JsonArray());

    /// <summary>An operator's console line: "notice text" pushes a system message to every player in the lobby and
    /// keeps it in the notice list, "channel n text" tells the players in that channel, "mail nick gold" sends that
    /// player a gift mail. Returns what was done.</summary>
    public string Command(string line)
    {
        string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        lock (gate)
        {
            if (w.Length == 2 && w[0] == "notice")
            {
                notices.Insert(0, new JsonObject { ["num"] = notices.Count + 1, ["subject"] = w[1], ["date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm"), ["msg"] = w[1], ["icon"] = "" });
                foreach (var p in peers) p.Push("onSystemMsg", new JsonObject { ["data"] = new JsonObject { ["msg"] = w[1], ["nick_name"] = "GM", ["type"] = 1 } });
                return $"notice sent; players in the lobby: {peers.Count}";
            }
            string[] m = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (m.Length == 3 && m[0] == "channel")
            {
                var there = peers.Where(p => p.Channel == m[1]).ToList();
                foreach (var p in there) p.Push("onChannelMsg", new JsonObject { ["data"] = new JsonObject { ["msg"] = m[2], ["char_id"] = "" } });
                return $"channel message sent; players in channel {m[1]}: {there.Count}";
            }
            if (m.Length == 3 && (m[0] == "mail" || m[0] == "vip") && int.TryParse(m[2], out int count) && count > 0)
            {
                // Characters get their nick name in the tutorial, which new ones skip here: the login name finds them too.
                var c = accounts.Values.SelectMany(a => a.Chars).FirstOrDefault(x => (string)x["info"]["nick_name"] == m[1])
                    ?? (accounts.TryGetValue(m[1], out var byId) ? byId.Chars.FirstOrDefault() : null);
                if (c == null) return "no player named " + m[1];
                // VIP exp counts the crystals bought for money, which only the store's payment sells.
                if (m[0] == "vip") return $"{m[1]} has {AddCount(ShopState(c), "vip_exp", count)} VIP exp, VIP level {VipState(c)["vip_lv"]}";
                Send(Owner((string)c["info"]["char_id"]), "Gift", null, "A gift from the operators", new JsonObject { ["reward_type"] = "Gold", ["reward_id"] = "Gold", ["count"] = count });
                return $"mail with {count} gold sent to {m[1]}";
            }
            return "commands: notice <text> | channel <n> <text> | mail <nick> <gold> | vip <nick> <exp>";
        }
    }
}
