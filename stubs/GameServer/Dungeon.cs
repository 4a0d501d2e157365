// Stand-in for the game server: the world map's stages (cleared list, entry, the run's end and the clear rewards),
// sweeps, the daily dungeon, potions and revival in the dungeon, and the tutorial's draws and progress.
// Each answer is computed from the request, the character's kept state and the game data file.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    const int HeroStageLimit = 3, ReviveCrystal = 30, DailyTickets = 3;

    partial void AddDungeonRoutes()
    {
        routes["/stage_check"] = r => OnChar(r, c => Stage(r, out _) is JsonObject ? Ok(new JsonObject { ["stage_info"] = StageInfo(c, StageKey(r)) }) : Error(401, "no such stage"));
        routes["/stage_start"] = r => OnChar(r, c => StageStart(r, c));
        routes["/stage_end"] = r => OnChar(r, c => StageEnd(r, c));
        routes["/stage_ticket"] = r => OnChar(r, c => StageTicket(r, c));
        AddTutorialRoutes();
        routes["/special_stage"] = r => OnChar(r, c => Ok(Special(c)));
        routes["/potion_use"] = r => OnChar(r, c =>
        {
            if ((int)c["info"]["potion"] <= 0) return Error(411, "no potion left");
            c["info"]["potion"] = (int)c["info"]["potion"] - 1;
            return Ok(new JsonObject { ["potion"] = (int)c["info"]["potion"] });
        });
        // The revival in a dungeon; the friend list's crystal use is the lobby town's (Town.cs).
        routes["/crystal_use"] = r => r["type"] == "Friend" ? FriendCrystalUse(r) : OnChar(r, c =>
        {
            if (r["type"] != "Stage") return Error(412, "unknown use " + r["type"]);
            if ((int)c["info"]["crystal"] < ReviveCrystal) return Error(413, "not enough crystals");
            c["info"]["crystal"] = (int)c["info"]["crystal"] - ReviveCrystal;
            return Ok(new JsonObject { ["crystal"] = (int)c["info"]["crystal"] });
        });
    }

    JsonNode OnChar(Request r, Func<JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));

    static string StageKey(Request r) => $"{r["map_group"]}_{r["map_sub"]}_{r["grade_num"]}";
    static JsonArray Cleared(JsonObject c) => c["data"]["stage_list"].AsArray();
    static JsonObject ClearOf(JsonObject c, string stage) => Cleared(c).FirstOrDefault(s => (string)s["stage_clear"] == stage) as JsonObject;

    /// <summary>The stage's grade row of WorldMapInfoList, and the stage's row, or null for an unknown stage.</summary>
    JsonObject Stage(Request r, out JsonObject field) => Stage(r["map_group"], r["map_sub"], r["grade_num"], out field);
    JsonObject Stage(string group, string sub, string grade, out JsonObject field)
    {
        field = Table("WorldMapInfoList").FirstOrDefault(g => g["Group"].ToString() == group)?["SubFields"].AsArray()
            .FirstOrDefault(f => f["Id"].ToString() == sub) as JsonObject;
        return field?["GradeData"].AsArray().FirstOrDefault(g => g["Id"].ToString() == grade) as JsonObject;
    }
    int LastField(int group) => Table("WorldMapInfoList").FirstOrDefault(g => (int)g["Group"] == group)?["SubFields"].AsArray().Count ?? 0;

    /// <summary>As the world map opens stages: each after the one before it (the group's first after the last of the
    /// group before), and a harder grade once the group's last stage of the grade below is cleared.</summary>
    bool IsOpen(JsonObject c, int group, int sub, int grade)
    {
        if (grade > 1 && ClearOf(c, $"{group}_{LastField(group)}_{grade - 1}") == null) return false;
        if (sub > 1) return ClearOf(c, $"{group}_{sub - 1}_{grade}") != null;
        return group == 1 || ClearOf(c, $"{group - 1}_{LastField(group - 1)}_{grade}") != null;
    }

    /// <summary>Entries used today, by stage: a new day starts them again.</summary>
    static JsonObject StageLimits(JsonObject c)
    {
        if ((string)c["stage_limit_day"] != Today) { c["stage_limit_day"] = Today; c["stage_limit"] = new JsonObject(); }
        return (JsonObject)c["stage_limit"];
    }

    /// <summary>Entries left today: harder grades have a few a day, normal stages no limit (-1).</summary>
    static JsonObject StageInfo(JsonObject c, string stage)
    {
        bool limited = !stage.EndsWith("_1");
        int used = (int?)StageLimits(c)[stage] ?? 0;
        return new JsonObject { ["limit"] = limited ? HeroStageLimit - used : -1, ["max_limit"] = limited ? HeroStageLimit : -1 };
    }

    bool IsHeroStage(string stage) => stage.Split('_') is [var group, var sub, var grade] && grade != "1" && Stage(group, sub, grade, out _) != null;

    /// <summary>The hero stage's entries of the day given back; the reset row that the stage's dialog reads.</summary>
    static JsonArray StageReset(JsonObject c, string stage)
    {
        StageLimits(c).Remove(stage);
        return new JsonArray(new JsonObject { ["id"] = stage, ["count"] = HeroStageLimit });
    }

    /// <summary>A monster of the stage with its stats from its class stat row, by its level and its StatValue.</summary>
    JsonObject Monster(JsonNode m)
    {
        var row = Table("MonsterEnemyInfoList").FirstOrDefault(e => (string)e["Id"] == (string)m["Id"]);
        var stat = Table("ClassStatInfoList").FirstOrDefault(s => (string)s["Id"] == (string)row?["Stat"]);
        int level = (int)m["Level"];
        // Low levels are weaker than their class's row (a third at level 1, a half at level 2), so a new hero wins its first stage.
        double scale = ((double?)row?["StatValue"] ?? 1) * level / (level + 2.0);
        int Val(string k) => (int)(((int?)stat?[k] ?? 10) * scale + ((int?)stat?["Var" + k] ?? 0) * (level - 1) / 10.0);
        return new JsonObject
        {
            ["id"] = (string)m["Id"], ["level"] = level, ["grade"] = (int)m["Grade"], ["attack"] = Val("Attack"), ["defence"] = Val("Defence"),
            ["hp"] = Val("Hp"), ["evade"] = Val("Evade"), ["cri"] = Val("Cri"), ["cri_dmg"] = Val("CriDmg"),
        };
    }

    /// <summary>Enters a stage: stamina taken by its Energy, the field laid out from its monsters (the first is the boss,
    /// each other one a battle on the field), the run kept for the stage's end.</summary>
    JsonNode StageStart(Request r, JsonObject c)
    {
        JsonObject grade, field;
        string stage;
        if (r["type"] == "Daily")
        {
            var today = Special(c);
            if ((int)today["daily_gold_stage"] <= 0) return Error(406, "no daily dungeon tickets left today");
            field = today["special_map_info"]["SubFields"].AsArray().FirstOrDefault(f => f["Id"].ToString() == r["map_sub"]) as JsonObject;
            grade = field;
            stage = "Daily_" + r["map_sub"];
        }
        else
        {
            grade = Stage(r, out field);
            stage = StageKey(r);
            if (grade != null && !IsOpen(c, int.Parse(r["map_group"]), int.Parse(r["map_sub"]), int.Parse(r["grade_num"])))
                return Error(402, "the stage before must be cleared first");
            if (grade != null && (int)StageInfo(c, stage)["limit"] == 0) return Error(403, "no entries left today");
        }
        if (grade == null) return Error(401, "no such stage");
        int energy = (int)grade["Energy"];
        Stamina(c["info"]);
        if ((int)c["info"]["stamina"] < energy) return Error(404, "not enough stamina");
        if (TakeHelper(c, r["target_id"]) is JsonNode resting) return resting;
        c["info"]["stamina"] = (int)c["info"]["stamina"] - energy;
        var monsters = grade["Monsters"].AsArray();
        var battles = new JsonArray();
        for (int i = 1; i < monsters.Count; i++)
            battles.Add(new JsonObject
            {
                ["key"] = i, ["monster_center"] = (string)monsters[i]["Id"], ["monster_gold"] = 10 * (int)monsters[i]["Level"],
                ["monster_list"] = new JsonArray(Monster(monsters[i])),
            });
        var boss = monsters[0];
        string random = Guid.NewGuid().ToString("N");
        c["run"] = new JsonObject
        {
            ["stage"] = stage, ["type"] = r["type"], ["random_str"] = random, ["exp"] = monsters.Sum(m => 20 * (int)m["Level"]),
            ["boss_gold"] = 20 * (int)boss["Level"], ["battles"] = battles.DeepClone(),
        };
        return Ok(new JsonObject
        {
            ["stamina"] = (int)c["info"]["stamina"], ["stamina_prog_time"] = Stamina(c["info"]), ["name"] = (string)field["Name"], ["random_str"] = random,
            ["field_item_data"] = new JsonArray(), ["field_battle_data"] = battles,
            ["boss_battle_data"] = new JsonObject
            {
                ["Key"] = 0, ["boss"] = (string)boss["Id"], ["monster_gold"] = 20 * (int)boss["Level"], ["boss_scale"] = 1.5,
                ["monster_list"] = new JsonArray(Monster(boss)),
            },
        });
    }

    /// <summary>The run's end: gold of the boss and of the battles won, the run's exp, the stage's drops, the level from
    /// LevelExpInfoList, and the stage marked cleared with its best score.</summary>
    JsonNode StageEnd(Request r, JsonObject c)
    {
        if (c["run"] is not JsonObject run || (string)run["random_str"] != r["random_str"]) return Error(405, "no such run");
        c.Remove("run");
        var won = (JsonNode.Parse(r["drop_data"] == "" ? "{}" : r["drop_data"])["data"]?["field_battle_data"] as JsonArray ?? new JsonArray())
            .Select(k => (int)k).ToHashSet();
        int gold = (int)run["boss_gold"] + run["battles"].AsArray().Where(b => won.Contains((int)b["key"])).Sum(b => (int)b["monster_gold"]);
        string stage = (string)run["stage"];
        var info = new JsonObject { ["earn_exp"] = (int)run["exp"], ["earn_gold"] = gold };
        var drops = new JsonObject();
        if ((string)run["type"] != "Daily")
        {
            var n = stage.Split('_');
            var grade = Stage(n[0], n[1], n[2], out _);
            drops = Drops(c, grade, 1);
            int score = Math.Clamp(int.TryParse(r["score"], out int s) ? s : 0, 0, 3);
            if (ClearOf(c, stage) is JsonObject clear) clear["score"] = Math.Max((int)clear["score"], score);
            else
            {
                Cleared(c).Add(new JsonObject { ["stage_clear"] = stage, ["score"] = score, ["reward"] = false, ["event_reward"] = false });
                info["crystal"] = (int)c["info"]["crystal"];
            }
            if (!stage.EndsWith("_1")) StageLimits(c)[stage] = ((int?)StageLimits(c)[stage] ?? 0) + 1;
        }
        else c["daily_used"] = ((int?)c["daily_used"] ?? 0) + 1;
        Earn(c, info, (int)run["exp"], gold);
        return Ok(new JsonObject { ["char_info"] = info, ["reward"] = new JsonArray(), ["drop_item"] = drops });
    }

    /// <summary>Gold and exp added; each level that the exp passes (LevelExpInfoList's Req_Exp, counted from the
    /// start) raises the stats and the maxima and fills the stamina, and the reply then tells the new values.</summary>
    void Earn(JsonObject c, JsonObject reply, int exp, int gold)
    {
        var ci = c["info"];
        ci["gold"] = (int)ci["gold"] + gold;
        ci["exp"] = (int)ci["exp"] + exp;
        var levels = Table("LevelExpInfoList");
        int level = (int)ci["level"], old = level;
        while (levels.FirstOrDefault(l => (int)l["Lv"] == level + 1) is JsonNode next
               && (int)ci["exp"] >= levels.Where(l => (int)l["Lv"] <= level).Sum(l => (int)l["Req_Exp"]))
        {
            level++;
            ci["max_stamina"] = (int)next["Max_Stamina"];
            ci["max_friend"] = (int)next["Max_Friend"];
        }
        if (level > old)
        {
            ci["level"] = level;
            ci["attack"] = (int)ci["attack"] + 10 * (level - old);
            ci["defence"] = (int)ci["defence"] + 5 * (level - old);
            ci["hp"] = (int)ci["hp"] + 100 * (level - old);
            ci["stamina"] = Math.Max((int)ci["stamina"], (int)ci["max_stamina"]);
            foreach (string k in new[] { "level", "attack", "defence", "hp", "evade", "cri", "cri_dmg", "battle_point", "max_stamina", "max_friend" })
                reply[k] = ci[k].DeepClone();
        }
        foreach (string k in new[] { "exp", "gold", "stamina", "friend_point" }) reply[k] = ci[k].DeepClone();
    }

    /// <summary>The stage grade's weapons, armor and accessories (one each a run) and materials (one each a run), put in
    /// the character's bag; a material comes back as the bag's row with its new count.</summary>
    JsonObject Drops(JsonObject c, JsonObject grade, int runs)
    {
        var drops = new JsonObject();
        string charId = (string)c["info"]["char_id"];
        foreach (var (key, table) in new[] { ("weapon", "WeaponInfoList"), ("armor", "ArmorInfoList"), ("accessory", "AccessoryInfoList") })
        {
            var got = new JsonArray();
            foreach (var id in grade?[char.ToUpper(key[0]) + key[1..]]?.AsArray() ?? new JsonArray())
                for (int i = 0; i < runs; i++)
                    if (Item(new JsonArray(Table(table).Where(t => (string)t["Id"] == (string)id).Select(t => t.DeepClone()).ToArray()), "", charId) is JsonObject item)
                    {
                        c["data"][key].AsArray().Add(item);
                        got.Add(item.DeepClone());
                    }
            drops[key] = got;
        }
        var mats = new JsonArray();
        foreach (var id in grade?["Material"]?.AsArray() ?? new JsonArray())
        {
            var row = Table("MaterialInfoList").FirstOrDefault(m => (string)m["Id"] == (string)id);
            if (row == null) continue;
            var bag = c["data"]["material"].AsArray();
            if (bag.FirstOrDefault(m => (string)m["id"] == (string)id) is not JsonObject mat)
                bag.Add(mat = new JsonObject
                {
                    ["item_id"] = "i" + nextId++, ["char_id"] = charId, ["type"] = (string)row["Type"], ["id"] = (string)id, ["grade"] = (string)row["Grade"],
                    ["sell_price"] = (int)row["SellPrice"], ["count"] = 0, ["exp"] = (int)row["Exp"], ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                });
            mat["count"] = (int)mat["count"] + runs;
            mats.Add(mat.DeepClone());
        }
        drops["material"] = mats;
        return drops;
    }

    /// <summary>A sweep of a stage cleared with three stars: each run's exp, gold and drops given at once and its stamina
    /// taken, paid with sweep tickets (Clear_Dungeon) or a crystal a run.</summary>
    JsonNode StageTicket(Request r, JsonObject c)
    {
        var grade = Stage(r, out _);
        if (grade == null) return Error(401, "no such stage");
        string stage = StageKey(r);
        int count = int.TryParse(r["count"], out int n) ? n : 0;
        if (count <= 0) return Error(407, "no sweep count");
        if (ClearOf(c, stage) is not JsonObject clear || (int)clear["score"] < 3) return Error(408, "only a stage cleared with three stars can be swept");
        var limit = StageInfo(c, stage);
        if ((int)limit["max_limit"] > 0 && (int)limit["limit"] < count) return Error(403, "no entries left today");
        int energy = (int)grade["Energy"] * count;
        Stamina(c["info"]);
        if ((int)c["info"]["stamina"] < energy) return Error(404, "not enough stamina");
        var ticket = c["data"]["material"].AsArray().FirstOrDefault(m => (string)m["id"] == "Clear_Dungeon");
        if (r["type"] == "Crystal")
        {
            if ((int)c["info"]["crystal"] < count) return Error(413, "not enough crystals");
            c["info"]["crystal"] = (int)c["info"]["crystal"] - count;
        }
        else if (ticket == null || (int)ticket["count"] < count) return Error(409, "not enough sweep tickets");
        else ticket["count"] = (int)ticket["count"] - count;
        c["info"]["stamina"] = (int)c["info"]["stamina"] - energy;
        if ((int)limit["max_limit"] > 0) StageLimits(c)[stage] = ((int?)StageLimits(c)[stage] ?? 0) + count;
        var monsters = grade["Monsters"].AsArray();
        int exp = monsters.Sum(m => 20 * (int)m["Level"]), gold = monsters.Sum(m => 10 * (int)m["Level"]) + 10 * (int)monsters[0]["Level"];
        var drops = Drops(c, grade, count);
        var info = new JsonObject { ["earn_exp"] = exp * count, ["earn_gold"] = gold * count, ["crystal"] = (int)c["info"]["crystal"] };
        Earn(c, info, exp * count, gold * count);
        var each = new JsonArray(Enumerable.Range(0, count).Select(_ => (JsonNode)new JsonObject
        {
            ["item_data"] = new JsonArray(drops.SelectMany(d => d.Value.AsArray()).Select(i => (JsonNode)new JsonObject
            { ["id"] = (string)i["id"], ["type"] = (string)i["type"], ["item_id"] = (string)i["item_id"], ["count"] = 1 }).ToArray()),
        }).ToArray());
        return Ok(new JsonObject
        {
            // The bag's counts as RecvReward reads them (the stamina the game takes off itself).
            ["char_info"] = info, ["ticket_drop_item"] = each, ["ticket_normal_drop"] = new JsonArray(), ["drop_item"] = drops,
            ["gold"] = (int)c["info"]["gold"], ["crystal"] = (int)c["info"]["crystal"],
        });
    }

    /// <summary>A clear reward of StageClearEventInfoList (type Stage or World), once, for a cleared stage.</summary>
    /// <summary>Today's special dungeon (SpecialStageInfoList's row for the day of the week) with today's tickets.</summary>
    JsonObject Special(JsonObject c)
    {
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        if ((string)c["daily_day"] != today) { c["daily_day"] = today; c["daily_used"] = 0; }
        var rows = Table("SpecialStageInfoList");
        var map = rows.FirstOrDefault(s => s["Days"].AsArray().Any(d => (int)d == (int)DateTime.Today.DayOfWeek)) ?? rows.FirstOrDefault();
        return new JsonObject
        {
            ["daily_gold_stage"] = DailyTickets - (int)c["daily_used"], ["max_daily_gold_stage"] = DailyTickets, ["daily_gold_prog_time"] = 0,
            ["prog_time"] = (int)(DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds, ["special_map_info"] = map?.DeepClone(),
        };
    }
}
