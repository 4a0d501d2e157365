// Stand-in for the game server: quests (kept per character, goals as QuestInfoList sets them, daily quests
// renewed each day), the stage clear rewards, and the arena (records, opponents among the other accounts'
// characters, fights, ranks, histories and rewards).
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    static readonly string[] MaterialTypes = { "Evolve", "Reinforce", "Grow", "Seed", "Special", "Ticket", "Etc", "Core",
        "LeaderSkillCore", "MonsterCore", "ArmorCore", "WeaponCore", "AccessoryCore", "Material" };

    partial void AddQuestArenaRoutes()
    {
        routes["/quest_list"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? Ok(QuestList(c)) : Error(202, "no such character"));
        routes["/quest_start"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? QuestStart(c, r["quest_id"]) : Error(202, "no such character"));
        routes["/quest_update"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? QuestUpdate(c, r["quest_data"]) : Error(202, "no such character"));
        routes["/quest_end"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? QuestEnd(c, r["quest_id"]) : Error(202, "no such character"));
        routes["/stage_reward"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? StageReward(c, r["stage"], r["type"]) : Error(202, "no such character"));
        AddArenaRoutes();
    }

    static JsonObject QuestRow(JsonArray table, string id) => table.FirstOrDefault(q => (string)q["Id"] == id) as JsonObject;

    /// <summary>The character's quests; the daily quests of its level are given anew on a new day.</summary>
    JsonArray Quests(JsonObject c)
    {
        if (c["quests"] is not JsonArray list) c["quests"] = list = new JsonArray();
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        if ((string)c["quest_day"] != today)
        {
            c["quest_day"] = today;
            foreach (var q in list.Where(q => (string)q["type"] == "Daily").ToList()) list.Remove(q);
            foreach (var row in Table("QuestInfoList").Where(q => (string)q["Type"] == "Daily" && (int)q["ShowLevel"] <= (int)c["info"]["level"]))
                list.Add(NewQuest(row.AsObject()));
        }
        return list;
    }

    JsonObject QuestList(JsonObject c) => new() { ["quest_list"] = Quests(c).DeepClone() };

    static JsonObject NewQuest(JsonObject row) => new()
    {
        ["id"] = (string)row["Id"], ["type"] = (string)row["Type"], ["state"] = "Progress",
        ["quest"] = new JsonArray(row["Quest"].AsArray().Select(g => (JsonNode)new JsonObject
        { ["clear_id"] = (string)g["Id"], ["clear_type"] = (string)g["ClearType"], ["count"] = 0, ["clear_count"] = (int)g["Count"] }).ToArray()),
        ["reward"] = new JsonArray(row["Reward"].AsArray().Select(w => (JsonNode)new JsonObject
        { ["id"] = (string)w["Id"], ["reward_type"] = (string)w["RewardType"], ["count"] = (int)w["Count"] }).ToArray()),
    };

    JsonNode QuestStart(JsonObject c, string id)
    {
        var row = QuestRow(Table("QuestInfoList"), id);
        if (row == null) return Error(401, "no such quest");
        var list = Quests(c);
        if (list.Any(q => (string)q["id"] == id)) return Error(402, "the quest is already taken");
        if ((int)c["info"]["level"] < (int)row["OpenLevel"]) return Error(403, "the level is too low for the quest");
        string before = (string)row["Before"] ?? "";
        if (before != "" && !list.Any(q => (string)q["id"] == before && (string)q["state"] == "Complete")) return Error(404, "the quest before it isn't finished");
        var quest = NewQuest(row);
        list.Add(quest);
        return Ok(new JsonObject { ["quest"] = quest.DeepClone() });
    }

    /// <summary>Progress as the game reports it: {"data":[{quest_id, update_id, update_type, count}]}; each goal stops at its count.</summary>
    JsonNode QuestUpdate(JsonObject c, string questData)
    {
        JsonArray updates;
        try { updates = JsonNode.Parse(questData)?["data"] as JsonArray; } catch (System.Text.Json.JsonException) { updates = null; }
        if (updates == null) return Error(405, "no quest data");
        var list = Quests(c);
        foreach (var u in updates)
        {
            var quest = list.FirstOrDefault(q => (string)q["id"] == (string)u["quest_id"] && (string)q["state"] == "Progress");
            if (quest == null) return Error(406, "the quest isn't in progress: " + (string)u["quest_id"]);
            var goal = quest["quest"].AsArray().FirstOrDefault(g => (string)g["clear_id"] == (string)u["update_id"] && (string)g["clear_type"] == (string)u["update_type"]);
            if (goal == null) return Error(407, "the quest has no such goal: " + (string)u["update_id"]);
            goal["count"] = Math.Min((int)goal["clear_count"], (int)goal["count"] + Math.Max(0, (int)u["count"].AsValue().GetValue<double>()));
        }
        return Ok(QuestList(c));
    }

    /// <summary>An event the server itself sees (an arena win, a daily quest finished) advances the daily quests' goals of that
    /// type; the game reports the other quests' progress itself (/quest_update).</summary>
    void QuestEvent(JsonObject c, string clearType, int n = 1)
    {
        foreach (var goal in Quests(c).Where(q => (string)q["state"] == "Progress" && (string)q["type"] == "Daily").SelectMany(q => q["quest"].AsArray())
                     .Where(g => (string)g["clear_type"] == clearType))
            goal["count"] = Math.Min((int)goal["clear_count"], (int)goal["count"] + n);
    }

    static JsonArray Materials(JsonObject c) => c["data"]["material"].AsArray();
    static int MaterialCount(JsonObject c, string id) => Materials(c).Where(m => (string)m["id"] == id).Sum(m => (int)m["count"]);
    static int BagCount(JsonObject c) => new[] { "weapon", "armor", "accessory", "material" }.Sum(k => c["data"][k]?.AsArray().Count ?? 0);

    JsonNode QuestEnd(JsonObject c, string id)
    {
        var quest = Quests(c).FirstOrDefault(q => (string)q["id"] == id);
        if (quest == null) return Error(401, "no such quest taken");
        if ((string)quest["state"] != "Progress") return Error(408, "the quest is already finished");
        var goals = quest["quest"].AsArray();
        bool Met(JsonNode g) => MaterialTypes.Contains((string)g["clear_type"]) ? MaterialCount(c, (string)g["clear_id"]) >= (int)g["clear_count"] : (int)g["count"] >= (int)g["clear_count"];
        if (!goals.All(Met)) return Error(409, "the quest's goal isn't met");
        var reply = GiveRewards(c, quest["reward"].AsArray().Select(w => ((string)w["reward_type"], (string)w["id"], (int)w["count"])));
        if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
        // The materials the goals asked for are handed in.
        foreach (var g in goals.Where(g => MaterialTypes.Contains((string)g["clear_type"]))) TakeMaterial(c, (string)g["clear_id"], (int)g["clear_count"]);
        quest["state"] = "Complete";
        if ((string)quest["type"] == "Daily") QuestEvent(c, "DailyQuestClear");
        if ((string)quest["type"] == "Tutorial") TutorialQuestEnd(c, QuestRow(Table("QuestInfoList"), id));
        return Ok(reply);
    }

    /// <summary>Gives the rewards (gold, crystal, exp, arena points, materials) and answers with the new totals, the grown
    /// material stacks and char_info; a full bag refuses them all.</summary>
    JsonNode GiveRewards(JsonObject c, IEnumerable<(string type, string id, int count)> rewards)
    {
        var info = c["info"].AsObject();
        var list = rewards.ToList();
        int newStacks = list.Where(w => MaterialTypes.Contains(w.type) && MaterialCount(c, w.id) == 0).Select(w => w.id).Distinct().Count();
        if (BagCount(c) + newStacks > (int)info["max_inven"]) return Error(410, "the bag is full");
        var reply = new JsonObject();
        var changed = new JsonArray();
        foreach (var (type, id, count) in list)
        {
            string key = type switch { "Gold" => "gold", "Crystal" => "crystal", "Exp" => "exp", "ArenaPoint" => "arena_point", _ => null };
            if (key == "arena_point") { Record(c)["point"] = (int)Record(c)["point"] + count; reply[key] = (int)Record(c)["point"]; }
            else if (key != null) { info[key] = (int)info[key] + count; reply[key] = (int)info[key]; }
            else if (MaterialTypes.Contains(type) && QuestRow(Table("MaterialInfoList"), id) is JsonObject row)
            {
                var stack = Materials(c).FirstOrDefault(m => (string)m["id"] == id) as JsonObject;
                if (stack == null)
                {
                    stack = new JsonObject
                    {
                        ["item_id"] = "i" + nextId++, ["char_id"] = (string)info["char_id"], ["type"] = (string)row["Type"], ["id"] = id, ["grade"] = (string)row["Grade"],
                        ["sell_price"] = (int)row["SellPrice"], ["count"] = 0, ["exp"] = (int?)row["Exp"] ?? 0, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    };
                    Materials(c).Add(stack);
                }
                // The record carries the stack's new count, which the game takes as it is.
                stack["count"] = (int)stack["count"] + count;
                changed.Add(stack.DeepClone());
            }
        }
        if (changed.Count > 0) reply["material"] = changed;
        reply["char_info"] = new JsonObject { ["gold"] = (int)info["gold"], ["crystal"] = (int)info["crystal"], ["exp"] = (int)info["exp"], ["level"] = (int)info["level"] };
        return reply;
    }

    /// <summary>A StageClearEventInfoList reward: the stage (or labyrinth floor) cleared, and given once.</summary>
    JsonNode StageReward(JsonObject c, string stage, string type)
    {
        var row = Table("StageClearEventInfoList").FirstOrDefault(s => (string)s["Stage"] == stage && (string)s["Type"] == type);
        if (row == null) return Error(411, "no reward for the stage");
        var clear = c["data"]["stage_list"].AsArray().FirstOrDefault(s => (string)s["stage_clear"] == stage);
        bool cleared = type == "Labyrinth" ? int.TryParse(stage, out int floor) && (int)c["info"]["labyrinth_clear"] >= floor : clear != null;
        if (!cleared) return Error(412, "the stage isn't cleared");
        if (c["stage_rewards"] is not JsonArray taken) c["stage_rewards"] = taken = new JsonArray();
        if (taken.Any(t => (string)t == type + ":" + stage)) return Error(413, "the reward is already taken");
        var reply = GiveRewards(c, row["Reward"].AsArray().Select(w => ((string)w["RewardType"], (string)w["Id"], (int)w["Count"])));
        if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
        taken.Add(type + ":" + stage);
        if (type == "Stage") clear["reward"] = true;
        if (type == "World") clear["event_reward"] = true;
        return Ok(reply);
    }

    // The arena: points start at 1000 and rank the characters that have a record; a fight takes one of the day's tickets.
    const int ArenaStartPoint = 1000, ArenaTickets = 5, ArenaWinPoint = 20, ArenaLosePoint = 10, ArenaWinGold = 100, ArenaDefenceGold = 200, ArenaNearLevel = 5;
    static readonly string[] ArenaSlots = { "monster_one", "monster_two", "monster_three", "monster_four", "monster_five" };

    void AddArenaRoutes()
    {
        JsonNode Arena(Request r, Func<JsonObject, JsonNode> handler) => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));
        routes["/arena_info"] = r => Arena(r, c => Ok(ArenaInfo(c)));
        routes["/arena_group"] = r => Arena(r, c => ArenaGroup(c, r));
        routes["/arena_search"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? ArenaSearch(a, c) : Error(202, "no such character"));
        routes["/arena_start"] = r => Arena(r, c => ArenaStart(c, r["target_id"], r["random_str"]));
        routes["/arena_end"] = r => Arena(r, c => ArenaEnd(c, r["target_id"], r["random_str"], r["battle_result"].Equals("true", StringComparison.OrdinalIgnoreCase)));
        routes["/arena_rank"] = r => Arena(r, c => Ok(new JsonObject { ["arena_rank"] = new JsonArray(ArenaRanking().Take(50).Select(x => (JsonNode)RankEntry(x)).ToArray()) }));
        routes["/arena_history"] = r => Arena(r, c => Ok(new JsonObject { ["history"] = Record(c)["history"].DeepClone() }));
        routes["/arena_defence_reward"] = r => Arena(r, c =>
        {
            var h = Record(c)["history"].AsArray().FirstOrDefault(x => (string)x["history_id"] == r["history_id"]);
            if (h == null || (string)h["reward"]["reward_id"] == "") return Error(505, "no defence reward for the record");
            h["reward"]["reward_id"] = "";
            c["info"]["gold"] = (int)c["info"]["gold"] + ArenaDefenceGold;
            return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"] });
        });
        routes["/arena_reward"] = r => Arena(r, c =>
        {
            var reward = TodayReward(c);
            if (reward == null) return Error(506, "no rank reward to take today");
            var reply = GiveRewards(c, reward.Select(w => ((string)w["reward_type"], (string)w["id"], (int)w["count"])));
            if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
            Record(c)["reward_day"] = DateTime.Today.ToString("yyyy-MM-dd");
            return Ok(reply);
        });
    }

    /// <summary>The character's arena record, made on first need with the hero alone in both teams; the tickets renew each day.</summary>
    JsonObject Record(JsonObject c)
    {
        JsonObject Team() => new() { ["ally_formation"] = "Normal", ["monster_one"] = "player", ["monster_two"] = "", ["monster_three"] = "", ["monster_four"] = "", ["monster_five"] = "" };
        if (c["arena"] is not JsonObject rec)
            c["arena"] = rec = new JsonObject { ["point"] = ArenaStartPoint, ["since"] = nextId++, ["attack"] = Team(), ["defence"] = Team(), ["history"] = new JsonArray(), ["search"] = new JsonObject() };
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        if ((string)rec["day"] != today) { rec["day"] = today; rec["limit"] = ArenaTickets; }
        return rec;
    }

    List<JsonObject> ArenaRanking() => accounts.Values.SelectMany(a => a.Chars).Where(c => c["arena"] != null)
        .OrderByDescending(c => (int)c["arena"]["point"]).ThenBy(c => (int)c["arena"]["since"]).ToList();
    int ArenaRank(JsonObject c) { Record(c); return ArenaRanking().IndexOf(c) + 1; }

    JsonObject ArenaInfo(JsonObject c)
    {
        var rec = Record(c);
        var info = new JsonObject
        {
            ["arena_limit"] = (int)rec["limit"], ["max_arena_limit"] = ArenaTickets, ["arena_point"] = (int)rec["point"], ["rank"] = ArenaRank(c), ["prog_time"] = 0,
            ["attack"] = rec["attack"].DeepClone(), ["defence"] = rec["defence"].DeepClone(),
        };
        if (TodayReward(c) is JsonArray reward) info["today_reward"] = reward;
        return info;
    }

    /// <summary>The ArenaRewardInfoList row of the character's rank, unless taken today.</summary>
    JsonArray TodayReward(JsonObject c)
    {
        if ((string)Record(c)["reward_day"] == DateTime.Today.ToString("yyyy-MM-dd")) return null;
        int rank = ArenaRank(c);
        var row = Table("ArenaRewardInfoList").FirstOrDefault(x => (int)x["Rank"]["Min"] <= rank && rank <= (int)x["Rank"]["Max"]);
        return row == null ? null : new JsonArray(row["Reward"].AsArray().Select(w => (JsonNode)new JsonObject
        { ["reward_type"] = (string)w["RewardType"], ["id"] = (string)w["Id"], ["count"] = (int)w["Count"] }).ToArray());
    }

    JsonNode ArenaGroup(JsonObject c, Request r)
    {
        if (r["type"] != "Attack" && r["type"] != "Defence") return Error(507, "no such arena team");
        var slots = ArenaSlots.Select(k => r[k]).ToList();
        foreach (string id in slots.Where(id => id != ""))
        {
            if (slots.Count(x => x == id) > 1) return Error(508, "a member is in the team twice");
            if (id != "player" && !c["data"]["monster"].AsArray().Any(m => (string)m["item_id"] == id)) return Error(509, "no such monster");
        }
        var team = new JsonObject { ["ally_formation"] = r["ally_formation"] == "" ? "Normal" : r["ally_formation"] };
        foreach (var k in ArenaSlots) team[k] = r[k];
        Record(c)[r["type"] == "Attack" ? "attack" : "defence"] = team;
        return Ok();
    }

    /// <summary>A team's members as the screens read them: the hero as {"id":"player"}, a monster with its stats.</summary>
    static JsonArray TeamMonsters(JsonObject c, JsonObject team) => new(ArenaSlots.Select(k => (string)team[k] ?? "").Where(id => id != "").Select(id =>
    {
        if (id == "player") return (JsonNode)new JsonObject { ["id"] = "player" };
        var m = c["data"]["monster"].AsArray().FirstOrDefault(x => (string)x["item_id"] == id);
        if (m == null) return null;
        var mon = new JsonObject { ["id"] = (string)m["id"], ["class"] = (string)m["class"] ?? "", ["skill_list"] = m["skill_list"]?.DeepClone() ?? new JsonArray() };
        foreach (var k in new[] { "grade", "level", "attack", "defence", "hp", "evade", "cri", "cri_dmg", "battle_point" }) mon[k] = (int?)m[k] ?? 0;
        return mon;
    }).Where(m => m != null).ToArray());

    static int BattlePoint(JsonObject c, JsonObject team) => TeamMonsters(c, team).Sum(m => (string)m["id"] == "player"
        ? (int)c["info"]["attack"] + (int)c["info"]["defence"] + (int)c["info"]["hp"] / 10
        : Math.Max((int)m["battle_point"], (int)m["attack"] + (int)m["defence"] + (int)m["hp"] / 10));

    /// <summary>The character as the rank list and the histories show it, with its rank.</summary>
    JsonObject CharView(JsonObject c)
    {
        var i = c["info"];
        var view = new JsonObject { ["rank"] = ArenaRank(c), ["leader"] = (string)i["leader_skill"] ?? "", ["armor_view"] = "Newbie", ["weapon_view"] = "Sword_Newbie" };
        foreach (var k in new[] { "char_id", "nick_name", "char_class", "class", "gender", "face_type", "hair_style", "hair_color" }) view[k] = (string)i[k];
        view["level"] = (int)i["level"];
        view["grade"] = (int)i["grade"];
        return view;
    }

    JsonObject RankEntry(JsonObject c) => new() { ["char"] = CharView(c), ["monster"] = TeamMonsters(c, Record(c)["defence"].AsObject()), ["battle_point"] = BattlePoint(c, Record(c)["defence"].AsObject()) };
    JsonObject TeamView(JsonObject c, string team) => new() { ["char"] = CharView(c), ["monster"] = TeamMonsters(c, Record(c)[team].AsObject()), ["battle_point"] = BattlePoint(c, Record(c)[team].AsObject()) };

    /// <summary>Up to three other accounts' characters of near level, the nearest in points first, each with its defence team.</summary>
    JsonNode ArenaSearch(Account a, JsonObject c)
    {
        var rec = Record(c);
        int level = (int)c["info"]["level"], point = (int)rec["point"];
        var rivals = accounts.Values.Where(x => x != a).SelectMany(x => x.Chars).Where(x => Math.Abs((int)x["info"]["level"] - level) <= ArenaNearLevel)
            .OrderBy(x => Math.Abs((x["arena"] == null ? ArenaStartPoint : (int)x["arena"]["point"]) - point)).Take(3).ToList();
        var search = new JsonObject();
        var list = new JsonArray();
        foreach (var x in rivals)
        {
            var defence = Record(x)["defence"].AsObject();
            string token = Guid.NewGuid().ToString("N");
            search[(string)x["info"]["char_id"]] = token;
            var target = x["info"].DeepClone().AsObject();
            target["ally_formation"] = (string)defence["ally_formation"];
            // The equipped items themselves, from which the game gives the rival hero its weapon's attack.
            foreach (var k in new[] { "weapon", "armor" })
                if (x["data"][k].AsArray().FirstOrDefault(i => (string)i["item_id"] == (string)target[k + "_id"]) is JsonNode item) target[k] = item.DeepClone();
            list.Add(new JsonObject { ["target_info"] = target, ["monster"] = TeamMonsters(x, defence), ["rank"] = ArenaRank(x), ["battle_point"] = BattlePoint(x, defence), ["random_str"] = token });
        }
        rec["search"] = search;
        var reply = ArenaInfo(c);
        foreach (var k in new[] { "attack", "defence", "today_reward" }) reply.Remove(k);
        reply["rival"] = list;
        return Ok(reply);
    }

    JsonNode ArenaStart(JsonObject c, string targetId, string token)
    {
        var rec = Record(c);
        if ((string)rec["search"][targetId] != token || token == "" || FindChar(targetId) is not JsonObject target) return Error(501, "the opponent is no longer offered; search again");
        if ((int)rec["limit"] <= 0) return Error(502, "no arena tickets left today");
        if (TeamMonsters(c, rec["attack"].AsObject()).Count == 0) return Error(503, "the attack team is empty");
        rec["limit"] = (int)rec["limit"] - 1;
        rec["search"].AsObject().Remove(targetId);
        rec["fight"] = new JsonObject { ["target_id"] = targetId, ["random_str"] = token };
        return Ok(new JsonObject { ["arena_limit"] = (int)rec["limit"], ["history_str"] = new JsonObject { ["char_info"] = TeamView(c, "attack"), ["target_info"] = TeamView(target, "defence") } });
    }

    /// <summary>The fight's result: points and ranks of both sides, gold for a win, a record in both histories (the defender's
    /// with a defence reward when it held), and the daily quests.</summary>
    JsonNode ArenaEnd(JsonObject c, string targetId, string token, bool win)
    {
        var rec = Record(c);
        if (rec["fight"] is not JsonObject fight || (string)fight["target_id"] != targetId || (string)fight["random_str"] != token || FindChar(targetId) is not JsonObject target)
            return Error(504, "no such arena fight");
        rec.Remove("fight");
        var other = Record(target);
        int before = ArenaRank(c);
        JsonObject mine = TeamView(c, "attack"), theirs = TeamView(target, "defence");
        rec["point"] = Math.Max(0, (int)rec["point"] + (win ? ArenaWinPoint : -ArenaLosePoint));
        other["point"] = Math.Max(0, (int)other["point"] + (win ? -ArenaLosePoint : ArenaLosePoint));
        if (win) c["info"]["gold"] = (int)c["info"]["gold"] + ArenaWinGold;
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        JsonObject Entry(bool result, JsonObject me, JsonObject them, string reward) => new()
        { ["history_id"] = "h" + nextId++, ["battle_result"] = result, ["created"] = now, ["char_info"] = me.DeepClone(), ["target_info"] = them.DeepClone(), ["reward"] = new JsonObject { ["reward_id"] = reward } };
        rec["history"].AsArray().Insert(0, Entry(win, mine, theirs, ""));
        other["history"].AsArray().Insert(0, Entry(!win, theirs, mine, win ? "" : "Gold"));
        QuestEvent(c, "ArenaClear");
        var reply = ArenaInfo(c);
        foreach (var k in new[] { "attack", "defence", "today_reward", "rank" }) reply.Remove(k);
        reply["before_rank"] = before;
        reply["after_rank"] = ArenaRank(c);
        reply["gold"] = (int)c["info"]["gold"];
        reply["quest_list"] = Quests(c).DeepClone();
        return Ok(reply);
    }
}
