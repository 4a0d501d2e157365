// Stand-in for the game server: the routes the game calls, answered from the request and the in-memory state.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed class Account
{
    public string Id, Password, Usn, AuthToken, Platform;
    public List<JsonObject> Chars = new();
}

public sealed partial class Server
{
    readonly Dictionary<string, Account> sessions = new();
    readonly Dictionary<string, Account> accounts = new();
    int nextUsn = 1000, nextId = 1;
    public int ClientDataNumber = 1;
    JsonObject gameData;

    /// <summary>The game data file this server serves as the patch server; new characters take their kit from it.</summary>
    JsonArray Table(string name)
    {
        gameData ??= JsonNode.Parse(File.ReadAllText(Path.Combine(patchDir, "client_game_data.json")))["data"].AsObject();
        return gameData[name] as JsonArray ?? new JsonArray();
    }

    void AddRoutes()
    {
        routes["/select_server"] = r => Ok(new JsonObject { ["server"] = WebURL });
        routes["/get_version_list"] = r => Ok(new JsonObject
        {
            ["BundleNumber"] = 1,
            ["ClientNumber"] = ClientDataNumber,
            ["PatchURL"] = WebURL + "/patch/",
            ["Channel"] = "1",
            ["MoveSyncRate"] = 1,
            ["MonsterCoreCompletedOne"] = CoreCount(1), ["MonsterCoreCompletedTwo"] = CoreCount(2), ["MonsterCoreCompletedThree"] = CoreCount(3),
            // The battle's damage corrections (ServerValueListData): defence rate, and per level of difference.
            ["CorrectionValue"] = 100, ["CorrectionDmg"] = 0.01, ["CorrectionCri"] = 1, ["CorrectionEvade"] = 1,
        });
        routes["/client_Log"] = r => Ok();
        routes["/create"] = Create;
        routes["/auth"] = Auth;
        routes["/user_char_info"] = r => Authed(r, a => a.Chars.Count == 0 ? Error(201, "no character")
            : Ok(new JsonArray(a.Chars.Select(c => c["info"].DeepClone()).ToArray())));
        routes["/user_char_add"] = r => Authed(r, a => CharAdd(r, a));
        routes["/user_char_nick_name"] = r => Authed(r, a => NickName(r, a));
        routes["/user_char_select"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c
            ? Ok(new JsonObject { ["char_info"] = c["info"].DeepClone(), ["char_data"] = CharData(c) }) : Error(202, "no such character"));
        // The lobby's first requests: the selected character's timers, notices, quests, guild and attendance.
        routes["/user_char_stamina"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? Ok(new JsonObject
        {
            ["stamina_prog_time"] = Stamina(c["info"]), ["stamina"] = (int)c["info"]["stamina"], ["skill_point_prog_time"] = SkillPoints(c["info"]), ["skill_point"] = (int)c["info"]["skill_point"],
        }) : Error(202, "no such character"));
        routes["/month_data"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? Ok(Month(c)) : Error(202, "no such character"));
        routes["/month_reward"] = r => Authed(r, a =>
        {
            if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
            if ((bool)Month(c)["reward_check"]) return Error(301, "today's reward is already taken");
            c["month_days"] = ((int?)c["month_days"] ?? 0) + 1;
            c["month_last"] = DateTime.Today.ToString("yyyy-MM-dd");
            c["info"]["gold"] = (int)c["info"]["gold"] + MonthGold((int)c["month_days"]);
            return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"] });
        });
        routes["/other_char_info"] = r => Authed(r, a => Ok(new JsonObject
        {
            ["type"] = r["type"],
            // The ids come as {"data":[char_id, ...]}; each with the rest left after helping the asker in a stage.
            ["info"] = new JsonArray(((JsonNode.Parse(r["other_char_id"] == "" ? "{}" : r["other_char_id"])["data"] as JsonArray) ?? new JsonArray())
                .Select(id => FindChar((string)id) is JsonObject c ? Looks(c) : null).Where(c => c != null)
                .Select(c => { c["last_stage_time"] = Char(a, r["char_id"]) is JsonObject me ? RestLeft(me, (string)c["char_id"]) : 0; return c; }).ToArray()),
        }));
        AddTownRoutes();
        AddHeroRoutes();
        AddBagRoutes();
        AddDungeonRoutes();
        AddShopRoutes();
        AddQuestArenaRoutes();
        AddCrusadeLabyrinthRoutes();
        AddGuildRoutes();
        AddFarmRoutes();
        AddOptionRoutes();
    }

    // Each area of the game registers its routes in a file of its own.
    partial void AddTownRoutes();
    partial void AddHeroRoutes();
    partial void AddBagRoutes();
    partial void AddDungeonRoutes();
    partial void AddShopRoutes();
    partial void AddQuestArenaRoutes();
    partial void AddCrusadeLabyrinthRoutes();
    partial void AddGuildRoutes();
    partial void AddFarmRoutes();
    partial void AddOptionRoutes();

    /// <summary>The attendance month: a gold reward a day, the days taken so far marked Clear, and whether today's is taken.</summary>
    static JsonObject Month(JsonObject c) => new()
    {
        ["reward_check"] = (string)c["month_last"] == DateTime.Today.ToString("yyyy-MM-dd"),
        ["month_reward"] = new JsonArray(Enumerable.Range(1, 7).Select(day => (JsonNode)new JsonObject
        {
            ["Id"] = day, ["Clear"] = day <= ((int?)c["month_days"] ?? 0),
            ["Reward"] = new JsonObject { ["Id"] = "Gold", ["RewardType"] = "Gold", ["Count"] = MonthGold(day) },
        }).ToArray()),
    };
    static int MonthGold(int day) => 100 * day;

    /// <summary>Seconds the server's clock runs ahead of the real one where stamina comes back (a test moves it rather than wait).</summary>
    public long ClockAhead;

    /// <summary>Stamina comes back one point each 360 seconds up to the most (more, bought or given, stays); the seconds to the next one.</summary>
    int Stamina(JsonNode info)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockAhead, at = (long?)info["stamina_at"] ?? now;
        int max = (int)info["max_stamina"], points = (int)info["stamina"], back = (int)((now - at) / 360);
        if (points < max) info["stamina"] = points = Math.Min(max, points + back);
        info["stamina_at"] = at = points >= max ? now : at + 360L * back;
        return points >= max ? 0 : (int)(360 - (now - at));
    }

    JsonNode Create(Request r)
    {
        if (r["account"] == "" || r["pwd"] == "") return Error(101, "account and password are needed");
        if (accounts.ContainsKey(r["account"])) return Error(102, "the account already exists");
        accounts[r["account"]] = new Account { Id = r["account"], Password = r["pwd"], Platform = r["platform"], Usn = (nextUsn++).ToString() };
        return Ok();
    }

    JsonNode Auth(Request r)
    {
        if (!accounts.TryGetValue(r["account"], out var a)) return Error(103, "no such account");
        if (a.Password != r["pwd"]) return Error(104, "wrong password");
        a.AuthToken = Guid.NewGuid().ToString("N");
        sessions[r.Session] = a;
        return Ok(new JsonObject
        {
            ["usn"] = a.Usn, ["auth_token"] = a.AuthToken, ["lobby_ip"] = "127.0.0.1", ["lobby_port"] = LobbyPort,
            ["grade"] = GameMasters.Contains(a.Id) ? 1 : 0, ["slogin"] = 0, ["chat_banned"] = false, ["first_billing"] = false, ["review"] = false, ["start_package"] = false,
        });
    }

    /// <summary>Routes past login need the session's account and the auth token it was given.</summary>
    static JsonNode Authed(Request r, Func<Account, JsonNode> handler) =>
        r.Account == null || r["auth_token"] != r.Account.AuthToken ? Error(903, "not logged in") : handler(r.Account);

    static JsonObject Char(Account a, string id) => a.Chars.FirstOrDefault(c => (string)c["info"]["char_id"] == id);
    JsonObject FindChar(string id) => accounts.Values.Select(a => Char(a, id)).FirstOrDefault(c => c != null);

    JsonNode NickName(Request r, Account a)
    {
        string nick = r["nick_name"];
        if (nick == "") return Error(204, "empty nickname");
        if (accounts.Values.SelectMany(x => x.Chars).Any(c => (string)c["info"]["nick_name"] == nick)) return Error(203, "nickname in use");
        if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
        c["info"]["nick_name"] = nick;
        return Ok(new JsonObject { ["nick_name"] = nick });
    }

    /// <summary>A new character of the asked class, with the class's first weapon and armor (worn), its second weapon,
    /// an accessory, leader skill cores and the hero's skills from the game data.</summary>
    JsonNode CharAdd(Request r, Account a)
    {
        string cls = r["class"], charId = "c" + nextId++;
        int level = int.TryParse(r["level"], out int l) && l > 0 ? l : 1;
        JsonObject weapon = Item(Table("WeaponInfoList"), cls, charId), armor = Item(Table("ArmorInfoList"), cls, charId);
        JsonObject weapon2 = Item(Table("WeaponInfoList"), cls, charId, 1), accessory = Item(Table("AccessoryInfoList"), cls, charId);
        var hero = Table("HeroStatInfoList").FirstOrDefault(h => (string)h["Id"] == r["char_class"]);
        var skills = new JsonArray((hero?["SkillList"] as JsonArray ?? new JsonArray()).Select(s => (JsonNode)new JsonObject
        { ["id"] = (string)s["Id"], ["level"] = (int?)s["Level"] ?? 1, ["skill_type"] = (string)s["SkillType"], ["action"] = (bool?)s["Action"] ?? false, ["weapon_type"] = (string)s["WeaponType"] }).ToArray());
        var info = new JsonObject
        {
            ["char_id"] = charId, ["nick_name"] = "", ["char_class"] = r["char_class"], ["class"] = cls, ["grade"] = 1, ["level"] = level,
            ["crystal"] = 20, ["exp"] = 0, ["gold"] = 1000, ["friend_point"] = 0, ["gender"] = r["gender"], ["face_type"] = r["face_type"],
            ["hair_style"] = r["hair_style"], ["hair_color"] = r["hair_color"],
            ["armor_id"] = (string)armor?["item_id"] ?? "", ["weapon_id"] = (string)weapon?["item_id"] ?? "",
            ["earring_id"] = "", ["necklace_id"] = "", ["bracelet_id"] = "", ["ring_id"] = "", ["costume_body_id"] = "",
            ["attack"] = 10 * level + ((int?)weapon?["attack"] ?? 0), ["defence"] = 5 * level + ((int?)armor?["defence"] ?? 0), ["hp"] = 100 * level,
            ["evade"] = 0, ["cri"] = 0, ["cri_dmg"] = 0, ["battle_point"] = 0, ["leader_skill"] = "",
            // With the Tutorial setting off, the tutorial counts as done, so a new character goes from creation to the lobby.
            ["tutorial"] = Tutorial ? 1 : 0, ["tutorial_clear"] = Tutorial ? 0 : 1,
            ["potion"] = 3, ["roulette_coin"] = 1, ["max_stamina"] = 30, ["stamina"] = 30, ["max_friend"] = 20, ["max_inven"] = 50, ["max_ally"] = 20,
            ["guild_force_exit"] = 0, ["labyrinth_clear"] = 0, ["skill_list"] = skills, ["skill_point"] = 10, ["skill_point_max"] = 10, ["head_view"] = true, ["friend_list"] = new JsonArray(),
        };
        var data = new JsonObject
        {
            ["weapon"] = new JsonArray(new[] { weapon, weapon2 }.Where(i => i != null).ToArray()),
            ["armor"] = new JsonArray(armor == null ? Array.Empty<JsonNode>() : new JsonNode[] { armor }),
            ["accessory"] = new JsonArray(accessory == null ? Array.Empty<JsonNode>() : new JsonNode[] { accessory }), ["costume_list"] = new JsonArray(),
            ["material"] = StarterCores(charId), ["leader"] = new JsonArray(),
            ["monster"] = new JsonArray(Table("MonsterAllyInfoList").Take(3).Select(m => (JsonNode)Monster(m, charId)).ToArray()),
            ["stage_list"] = new JsonArray(), ["labyrinth_list"] = new JsonArray(),
        };
        if (Material("Reinforce_Stone", 5, charId) is JsonObject stone) data["material"].AsArray().Add(stone);
        a.Chars.Add(new JsonObject { ["info"] = info, ["data"] = data });
        return Ok(new JsonObject { ["char_id"] = charId });
    }

    /// <summary>An owned item made from the first (or nth) row of the table that the class may use.</summary>
    JsonObject Item(JsonArray table, string cls, string charId, int nth = 0)
    {
        var row = table.Where(t => (string)t["Class"] == cls).Skip(nth).FirstOrDefault() ?? (nth == 0 ? table.FirstOrDefault() : null);
        if (row == null) return null;
        return new JsonObject
        {
            ["item_id"] = "i" + nextId++, ["char_id"] = charId, ["type"] = (string)row["Type"] ?? "", ["id"] = (string)row["Id"],
            ["item_lv"] = 1, ["item_max_lv"] = 10, ["attack_id"] = (string)row["AttackID"] ?? "", ["upgrade_point"] = 0, ["battle_point"] = 0,
            ["grade"] = (string)row["Grade"] ?? "Normal", ["attack"] = (int?)row["AttackMin"] ?? 0, ["defence"] = (int?)row["DefenceMin"] ?? 0,
            ["cri"] = 0, ["hp"] = 0, ["evade"] = 0, ["cri_dmg"] = 0, ["sell_price"] = (int?)row["SellPrice"] ?? 0, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        };
    }
}
