// Stand-in for the game server: the crusade (its stages and progress kept per character as CrusadeInfoList sets them,
// opponents among the other accounts' characters, the party's HP kept between fights, the chests and the daily reset)
// and the labyrinth.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    static readonly int[] CrusadeChests = { 4, 8, 12 };

    partial void AddCrusadeLabyrinthRoutes()
    {
        routes["/crusade"] = r => Crusader(r, (c, k) => Ok(new JsonObject
        {
            ["crusade_id"] = (int)k["id"], ["crusade_clear"] = (bool)k["clear"], ["crusade_reward"] = (bool)k["reward"], ["crusade_monster"] = k["monster"].DeepClone(),
        }));
        routes["/crusade_search"] = r => Crusader(r, (c, k) => CrusadeSearch(c, k, int.TryParse(r["crusade_id"], out int id) ? id : 0));
        routes["/crusade_start"] = r => Crusader(r, (c, k) => CrusadeStart(c, k, r["monster_list"]));
        routes["/crusade_end"] = r => Crusader(r, (c, k) => CrusadeEnd(c, k, r));
        routes["/crusade_reward"] = r => Crusader(r, (c, k) => CrusadeReward(c, k, int.TryParse(r["crusade_id"], out int id) ? id : 0));
        // Each VIP record the routes so far answer (/vip_check's, or a reply's vip_info) counts today's crusade resets as
        // its level's CrusadeCount allows.
        foreach (var (route, handler) in routes.ToList())
            routes[route] = r =>
            {
                var reply = handler(r);
                var data = (reply as JsonObject)?["data"] as JsonObject;
                var v = route == "/vip_check" ? data : data?["vip_info"] as JsonObject;
                if (v?["vip_lv"] != null && r.Account != null && Char(r.Account, r["char_id"]) is JsonObject c)
                {
                    int count = (int?)Table("VipInfoList").FirstOrDefault(l => (int)l["Lv"] == (int)v["vip_lv"])?["CrusadeCount"] ?? 0;
                    v["max_crusade_count"] = count;
                    v["crusade_count"] = count - ((string)c["crusade_reset_day"] == DateTime.Today.ToString("yyyy-MM-dd") ? (int)c["crusade_resets"] : 0);
                }
                return reply;
            };
        // The battles' damage corrections (ServerValueListData) where the version list doesn't give them yet.
        var versions = routes["/get_version_list"];
        routes["/get_version_list"] = r =>
        {
            var reply = versions(r);
            if (reply["data"] is JsonObject d && d["CorrectionValue"] == null)
            {
                d["CorrectionValue"] = 100; d["CorrectionDmg"] = 0.01; d["CorrectionCri"] = 1; d["CorrectionEvade"] = 1;
            }
            return reply;
        };
        routes["/crusade_reset"] = r => Crusader(r, (c, k) =>
        {
            if (((int?)routes["/vip_check"](r)["data"]?["crusade_count"] ?? 0) <= 0) return Error(505, "no crusade resets left today");
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            c["crusade_resets"] = ((string)c["crusade_reset_day"] == today ? (int)c["crusade_resets"] : 0) + 1;
            c["crusade_reset_day"] = today;
            c["crusade"] = null;
            return routes["/vip_check"](r);
        });
        routes["/labyrinth_select"] = r => Labyrinth(r, (c, row) => Ok(new JsonObject
        {
            ["labyrinth_id"] = (int)row["Id"], ["labyrinth_clear"] = Floor(c, (int)row["Id"]) != null, ["labyrinth_reward"] = (bool?)Floor(c, (int)row["Id"])?["reward"] ?? false,
            ["labyrinth_rank"] = new JsonArray(accounts.Values.SelectMany(a => a.Chars).Select(o => (o, f: Floor(o, (int)row["Id"]))).Where(x => x.f != null)
                .OrderByDescending(x => (int)x.f["score"]).Select(x => (JsonNode)new JsonObject { ["nick_name"] = (string)x.o["info"]["nick_name"], ["score"] = (int)x.f["score"] }).ToArray()),
        }));
        routes["/labyrinth_start"] = r => Labyrinth(r, (c, row) => LabyrinthStart(c, row));
        routes["/labyrinth_end"] = r => CharOf(r, c => LabyrinthEnd(c, r["random_str"], int.TryParse(r["turn_num"], out int n) ? n : 0));
        routes["/labyrinth_reward"] = r => Labyrinth(r, (c, row) =>
        {
            var floor = Floor(c, (int)row["Id"]);
            if (floor == null) return Error(604, "the floor isn't cleared");
            if ((bool)floor["reward"]) return Error(605, "the floor's reward is already taken");
            var w = row["Reward"];
            var reply = GiveRewards(c, new[] { ((string)w["RewardType"], (string)w["Id"], (int)w["Count"]) });
            if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
            floor["reward"] = true;
            return Ok(reply);
        });
    }

    /// <summary>A labyrinth floor of LabyrinthMapInfoList, open at the level of its tier (Labyrinth1 to 10, 2 to 20, 3 beyond).</summary>
    JsonNode Labyrinth(Request r, Func<JsonObject, JsonObject, JsonNode> handler) => CharOf(r, c =>
    {
        var row = Table("LabyrinthMapInfoList").FirstOrDefault(l => l["Id"].ToString() == r["labyrinth_id"]) as JsonObject;
        if (row == null) return Error(601, "no such labyrinth");
        int id = (int)row["Id"];
        if ((int)c["info"]["level"] < OpenLevel(id > 20 ? "Labyrinth3" : id > 10 ? "Labyrinth2" : "Labyrinth1")) return Error(602, "the labyrinth isn't open at this level");
        return handler(c, row);
    });

    /// <summary>The character's record of a cleared floor (its best score and whether its reward is taken), null if not cleared.</summary>
    static JsonObject Floor(JsonObject c, int id) => c["data"]["labyrinth_list"].AsArray().FirstOrDefault(f => (int)f["id"] == id) as JsonObject;

    /// <summary>A floor after the ones cleared: its waves (MonsterValue monsters of its list, then the boss with its guards),
    /// their stats scaled by the floor's, and a token that its end must bring back.</summary>
    JsonNode LabyrinthStart(JsonObject c, JsonObject row)
    {
        int id = (int)row["Id"];
        if (id > (int)c["info"]["labyrinth_clear"] + 1) return Error(603, "the floor before it isn't cleared");
        JsonObject Scaled(JsonNode m, double hp, double attack)
        {
            var o = Monster(m);
            o["hp"] = (int)((int)o["hp"] * hp); o["attack"] = (int)((int)o["attack"] * attack);
            return o;
        }
        var kinds = row["Monsters"].AsArray();
        var wave = new JsonArray(Enumerable.Range(0, (int)row["MonsterValue"]).Select(i => (JsonNode)Scaled(kinds[i % kinds.Count], (double)row["HP"], (double)row["Attack"])).ToArray());
        var boss = row["Boss"];
        var guards = new JsonArray(new[] { new JsonObject { ["Id"] = (string)boss["Id"], ["Level"] = (int)kinds[0]["Level"] + 2, ["Grade"] = 3 } }
            .Concat(boss["Monsters"].AsArray().OfType<JsonObject>()).Select(m => (JsonNode)Scaled(m, (double)row["HP"] * (double)boss["HP"], (double)row["Attack"] * (double)boss["Attack"])).ToArray());
        string token = Guid.NewGuid().ToString("N");
        c["labyrinth"] = new JsonObject { ["id"] = id, ["random_str"] = token };
        return Ok(new JsonObject
        {
            ["labyrinth_id"] = id, ["random_str"] = token,
            ["battle_data"] = new JsonArray(new JsonObject { ["key"] = "Battle1", ["monster_list"] = wave },
                new JsonObject { ["key"] = "Boss", ["boss"] = (string)boss["Id"], ["boss_scale"] = (double)boss["BossScale"], ["monster_list"] = guards }),
        });
    }

    /// <summary>The floor's end, with the token of its start: the floor cleared and its score (fewer turns score more) kept when best.</summary>
    JsonNode LabyrinthEnd(JsonObject c, string token, int turns)
    {
        if (c["labyrinth"] is not JsonObject run || (string)run["random_str"] != token) return Error(606, "no labyrinth run under way");
        c["labyrinth"] = null;
        int id = (int)run["id"], score = Math.Max(1, 1000 - 10 * turns);
        c["info"]["labyrinth_clear"] = Math.Max(id, (int)c["info"]["labyrinth_clear"]);
        var floor = Floor(c, id);
        if (floor == null) c["data"]["labyrinth_list"].AsArray().Add(floor = new JsonObject { ["id"] = id, ["score"] = 0, ["reward"] = false, ["event_reward"] = false });
        bool best = score > (int)floor["score"];
        if (best) floor["score"] = score;
        return Ok(new JsonObject { ["labyrinth_id"] = id, ["new_score"] = best, ["score"] = (int)floor["score"] });
    }

    JsonNode CharOf(Request r, Func<JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));

    /// <summary>The place's level from LevelLimitInfoList (the row tagged with it).</summary>
    int OpenLevel(string tag) => (int?)Table("LevelLimitInfoList").FirstOrDefault(l => l["Tags"].AsArray().Any(t => (string)t == tag))?["Level"] ?? 1;

    /// <summary>The character's crusade: the stage reached, whether it is cleared and its chest taken, the party's
    /// lost HP (re_hp, -1 when fallen) and the opponent found for the stage.</summary>
    JsonNode Crusader(Request r, Func<JsonObject, JsonObject, JsonNode> handler) => CharOf(r, c =>
    {
        if ((int)c["info"]["level"] < OpenLevel("Crusade")) return Error(501, "the crusade isn't open at this level");
        var k = c["crusade"] as JsonObject ?? (JsonObject)(c["crusade"] = new JsonObject
        { ["id"] = 1, ["clear"] = false, ["reward"] = false, ["monster"] = new JsonArray(), ["rival"] = null, ["party"] = null });
        return handler(c, k);
    });

    JsonObject CrusadeRow(int id) => Table("CrusadeInfoList").FirstOrDefault(s => (int)s["Crusade"] == id) as JsonObject;

    /// <summary>The stage's opponent: kept once found, else the other account's character nearest the hero's level with
    /// its party (one nearest the stage's level would leave a new hero no stage to win), or the stage's own monsters at
    /// its level when nobody else plays.</summary>
    JsonNode CrusadeSearch(JsonObject c, JsonObject k, int id)
    {
        var row = CrusadeRow(id);
        if (row == null) return Error(502, "no such crusade stage");
        int at = (int)k["id"];
        bool next = (bool)k["clear"] && (!CrusadeChests.Contains(at) || (bool)k["reward"]) && id == at + 1;
        if (id > at && !next) return Error(503, "the stage isn't open yet");
        if (next)
        {
            k["id"] = id; k["clear"] = false; k["reward"] = false; k["rival"] = null;
        }
        if (id == (int)k["id"] && k["rival"] != null) return Ok(new JsonObject { ["target_data"] = k["rival"].DeepClone() });
        var rival = Rival(c, (int)row["Level"]);
        if (id == (int)k["id"]) k["rival"] = rival.DeepClone();
        return Ok(new JsonObject { ["target_data"] = rival });
    }

    JsonObject Rival(JsonObject c, int level)
    {
        var other = accounts.Values.Where(a => !a.Chars.Contains(c)).SelectMany(a => a.Chars)
            .OrderBy(o => Math.Abs((int)o["info"]["level"] - (int)c["info"]["level"])).FirstOrDefault();
        var monsters = new JsonArray();
        JsonObject info;
        if (other != null)
        {
            info = Looks(other).AsObject();
            var group = (other["groups"] as JsonObject)?.Select(g => g.Value).FirstOrDefault();
            info["ally_formation"] = (string)group?["ally_formation"] is string f && f != "" ? f : "Normal";
            info["weapon_view"] = (string)info["weapon"]?["id"] ?? "";
            info["armor_view"] = (string)info["armor"]?["id"] ?? "";
            var ids = group == null ? new[] { "player" }.Concat(other["data"]["monster"].AsArray().Take(2).Select(m => (string)m["item_id"]))
                : Slots.Select(s => (string)group[s]).Where(s => s != "");
            foreach (string id in ids)
                monsters.Add(id == "player" ? new JsonObject { ["id"] = "player" }
                    : other["data"]["monster"].AsArray().FirstOrDefault(m => (string)m["item_id"] == id)?.DeepClone());
        }
        else
        {
            info = new JsonObject
            {
                ["char_id"] = "", ["nick_name"] = "Crusader", ["char_class"] = "", ["class"] = "", ["grade"] = 1, ["level"] = level, ["gender"] = "",
                ["face_type"] = "", ["hair_style"] = "", ["hair_color"] = "", ["ally_formation"] = "Normal", ["weapon_view"] = "", ["armor_view"] = "",
            };
            foreach (var row in Table("MonsterAllyInfoList").Take(3))
            {
                var m = Monster(row, "");
                m["level"] = level;
                monsters.Add(MonsterStats(m));
            }
        }
        info["re_hp"] = 0; info["cool_time"] = 0;
        foreach (var m in monsters.OfType<JsonObject>().Where(m => (string)m["id"] != "player"))
        {
            m["type"] = "Monster"; m["re_hp"] = 0; m["cool_time"] = 0;
            m["battle_point"] ??= 0;
        }
        return new JsonObject { ["target_info"] = info, ["monster"] = monsters };
    }

    static JsonArray Members(string json)
    {
        try { return JsonNode.Parse(json)?["data"] as JsonArray; } catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>The party sent for the stage's fight: the hero and owned monsters, none fallen in an earlier fight.</summary>
    JsonNode CrusadeStart(JsonObject c, JsonObject k, string monsterList)
    {
        var members = Members(monsterList);
        if (members == null || members.Count == 0) return Error(504, "no party");
        if ((bool)k["clear"] || k["rival"] == null) return Error(503, "the stage isn't open for a fight");
        foreach (var m in members)
        {
            string id = (string)m["id"];
            if ((string)m["type"] == "User" ? id != (string)c["info"]["char_id"] : Find(c, "monster", id) == null) return Error(404, "no such monster");
            if (k["monster"].AsArray().Any(s => (string)s["id"] == id && (int)s["re_hp"] == -1)) return Error(506, "a fallen member can't fight");
        }
        k["party"] = new JsonArray(members.Select(m => (JsonNode)(string)m["id"]).ToArray());
        return Ok(new JsonObject { ["crusade_id"] = (int)k["id"] });
    }

    /// <summary>The fight's end: both sides' lost HP kept; a win clears the stage for its gold.</summary>
    JsonNode CrusadeEnd(JsonObject c, JsonObject k, Request r)
    {
        if (k["party"] is not JsonArray party || r["crusade_id"] != ((int)k["id"]).ToString()) return Error(507, "no crusade fight under way");
        var mine = Members(r["monster_list"]) ?? new JsonArray();
        foreach (var m in mine.Where(m => party.Any(p => (string)p == (string)m["id"])))
        {
            var kept = k["monster"].AsArray().FirstOrDefault(s => (string)s["id"] == (string)m["id"]);
            if (kept != null) k["monster"].AsArray().Remove(kept);
            k["monster"].AsArray().Add(new JsonObject { ["id"] = (string)m["id"], ["re_hp"] = (int)(double)m["re_hp"], ["cool_time"] = (int)(double)m["cool_time"] });
        }
        k["party"] = null;
        JsonObject theirs;
        try { theirs = JsonNode.Parse(r["target_monster_list"])?["data"] as JsonObject; } catch (System.Text.Json.JsonException) { theirs = null; }
        var rival = k["rival"];
        foreach (var m in (theirs?["monster"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
        {
            var kept = (string)m["id"] == "player" ? rival["target_info"] : rival["monster"].AsArray().FirstOrDefault(s => (string)s?["id"] == (string)m["id"] && (string)s["id"] != "player");
            if (kept == null) continue;
            kept["re_hp"] = (int)(double)m["re_hp"]; kept["cool_time"] = (int)(double)m["cool_time"];
        }
        foreach (var s in rival["monster"].AsArray().OfType<JsonObject>().Where(s => (string)s["id"] == "player"))
        {
            s["re_hp"] = (int)rival["target_info"]["re_hp"]; s["cool_time"] = (int)rival["target_info"]["cool_time"];
        }
        if (r["battle_result"] != "True") return Ok(new JsonObject { ["crusade_monster"] = k["monster"].DeepClone() });
        k["clear"] = true;
        k["rival"] = null;
        int gold = (int)CrusadeRow((int)k["id"])["Gold"];
        var reply = GiveRewards(c, new[] { ("Gold", "Gold", gold) });
        if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
        reply["reward"] = new JsonArray(new JsonObject { ["id"] = "Gold", ["type"] = "Gold", ["count"] = gold, ["expire_hour"] = 0 });
        reply["crusade_monster"] = k["monster"].DeepClone();
        return Ok(reply);
    }

    /// <summary>The chest after a cleared fourth, eighth or twelfth stage, opened once: the box's gold and a material drawn
    /// by its weights, with two more draws for the other cards.</summary>
    JsonNode CrusadeReward(JsonObject c, JsonObject k, int id)
    {
        if (id != (int)k["id"] || !CrusadeChests.Contains(id) || !(bool)k["clear"]) return Error(508, "the chest isn't open");
        if ((bool)k["reward"]) return Error(509, "the chest is already opened");
        var box = CrusadeRow(id)["BoxReward"];
        var draws = box["RandomReward"].AsArray();
        string Draw()
        {
            int roll = Random.Shared.Next(Math.Max(1, draws.Sum(d => (int)d["RandValue"])));
            foreach (var d in draws) if ((roll -= (int)d["RandValue"]) < 0) return (string)d["Id"];
            return (string)draws[0]["Id"];
        }
        string won = Draw();
        var reply = GiveRewards(c, new[] { ("Gold", "Gold", (int)box["Gold"]), ("Material", won, 1) });
        if (reply is JsonObject o && o.ContainsKey("rcode")) return reply;
        k["reward"] = true;
        reply["reward"] = new JsonArray(new JsonObject { ["id"] = "Gold", ["type"] = "Gold", ["count"] = (int)box["Gold"], ["expire_hour"] = 0 },
            new JsonObject { ["id"] = won, ["type"] = "Material", ["count"] = 1, ["expire_hour"] = 0 });
        reply["card"] = new JsonArray(Enumerable.Range(0, 2).Select(_ => (JsonNode)new JsonObject { ["id"] = Draw(), ["type"] = "Material", ["count"] = 1 }).ToArray());
        return Ok(reply);
    }
}
