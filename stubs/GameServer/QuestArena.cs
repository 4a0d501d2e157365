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
        return Ok(reply);
    }

    /// <summary>Gives the rewards (gold, crystal, exp, arena points, materials) and answers with the new totals, the changed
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
            if (key == "arena_point") { c["arena_point"] = ((int?)c["arena_point"] ?? 0) + count; reply[key] = (int)c["arena_point"]; }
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
                stack["count"] = (int)stack["count"] + count;
                var sent = stack.DeepClone().AsObject();
                sent["count"] = count;
                changed.Add(sent);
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

    void AddArenaRoutes()
    {
    }
}
