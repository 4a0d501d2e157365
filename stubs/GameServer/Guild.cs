// Stand-in for the game server: the guild (members, requests, grades, level, buffs, cheers), its lobby chat and the
// guild raid, kept in memory and computed from the game data's guild tables.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    sealed class GuildState
    {
        public string Id, Name, Notice = "";
        public int Level = 1, Point;
        public long Created;
        public readonly Dictionary<string, string> Grades = new();   // char_id -> Master, ViceMaster, Normal (in joining order)
        public readonly List<JsonObject> Requests = new();
        public readonly Dictionary<string, int> Buffs = new();
    }

    readonly List<GuildState> guilds = new();
    readonly Dictionary<LobbyPeer, string> guildChat = new();
    static long NowSeconds => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static string Today => DateTime.Today.ToString("yyyy-MM-dd");

    GuildState GuildOf(JsonObject c) => guilds.FirstOrDefault(g => g.Id == (string)c["guild_id"]);
    JsonObject LevelRow(int level) => Table("GuildLevelInfoList").FirstOrDefault(l => (int)l["Level"] == level) as JsonObject;
    string Grade(GuildState g, JsonObject c) => g.Grades.GetValueOrDefault((string)c["info"]["char_id"]);
    List<GuildState> Ranked() => guilds.OrderByDescending(g => g.Level).ThenByDescending(g => g.Point).ThenBy(g => g.Created).ToList();

    JsonObject GuildInfo(GuildState g)
    {
        string master = g.Grades.First(m => m.Value == "Master").Key;
        return new JsonObject
        {
            ["char_id"] = master, ["nick_name"] = (string)FindChar(master)?["info"]["nick_name"], ["guild_id"] = g.Id, ["guild_name"] = g.Name,
            ["level"] = g.Level, ["point"] = g.Point, ["people"] = g.Grades.Count, ["max_people"] = (int)LevelRow(g.Level)["People"],
            ["buff_list"] = new JsonArray(Table("GuildBuffInfoList").Select(b => (JsonNode)Buff(g, (string)b["Id"])).ToArray()),
            ["notification"] = g.Notice, ["guild_rank"] = Ranked().IndexOf(g) + 1, ["request_count"] = g.Requests.Count, ["created"] = g.Created.ToString(),
        };
    }

    JsonObject Buff(GuildState g, string id)
    {
        int level = g.Buffs.GetValueOrDefault(id);
        var row = Table("GuildBuffInfoList").First(b => (string)b["Id"] == id);
        return new JsonObject { ["id"] = id, ["level"] = level, ["value"] = level * (int)row["Grow"] };
    }

    /// <summary>A guild route of a character: the handler gets the character and its guild (null when it has none).</summary>
    Func<Request, JsonNode> InGuild(Func<Request, JsonObject, GuildState, JsonNode> handler, bool needGuild = true) => r => Authed(r, a =>
    {
        if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
        c["guild_seen"] = NowSeconds;
        var g = GuildOf(c);
        if (g == null && needGuild) return Error(410, "you are in no guild");
        return handler(r, c, g);
    });

    void Leave(GuildState g, string charId)
    {
        g.Grades.Remove(charId);
        if (FindChar(charId) is JsonObject c) c.Remove("guild_id");
    }

    partial void AddGuildRoutes()
    {
        routes["/guild_info"] = InGuild((r, c, g) =>
        {
            var data = new JsonObject { ["cheer_gold"] = (int?)c["cheer_gold"] ?? 0 };
            if (g != null) data["guild_info"] = GuildInfo(g);
            return Ok(data);
        }, false);
        routes["/guild_created"] = InGuild((r, c, g) =>
        {
            string name = r["guild_name"].Trim();
            int price = (int)LevelRow(1)["Price"];
            if (g != null) return Error(118, "leave your guild first");
            if (name == "") return Error(401, "the guild name is empty");
            if (guilds.Any(o => o.Name == name)) return Error(402, "the guild name is taken");
            if ((int)c["info"]["gold"] < price) return Error(403, "not enough gold");
            c["info"]["gold"] = (int)c["info"]["gold"] - price;
            g = new GuildState { Id = "g" + nextId++, Name = name, Created = NowSeconds };
            g.Grades[(string)c["info"]["char_id"]] = "Master";
            guilds.Add(g);
            c["guild_id"] = g.Id;
            return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"], ["guild_info"] = GuildInfo(g) });
        }, false);
        routes["/guild_people_list"] = InGuild((r, c, g) => Ok(new JsonObject
        {
            ["guild_people_list"] = new JsonArray(g.Grades.Select(m => (JsonNode)new JsonObject
            {
                ["char_id"] = m.Key, ["nick_name"] = (string)FindChar(m.Key)["info"]["nick_name"], ["grade"] = m.Value,
                ["point"] = (int?)FindChar(m.Key)["guild_point"] ?? 0, ["last_time"] = NowSeconds - ((long?)FindChar(m.Key)["guild_seen"] ?? NowSeconds),
            }).ToArray()),
        }));
        // The ranking: guilds by level, then points, rank_min to rank_max (1-based, both included).
        routes["/guild_list"] = InGuild((r, c, g) =>
        {
            int min = Math.Max(1, int.TryParse(r["rank_min"], out int a) ? a : 1), max = int.TryParse(r["rank_max"], out int b) ? b : min + 19;
            return Ok(new JsonObject { ["guild_list"] = new JsonArray(Ranked().Skip(min - 1).Take(Math.Max(0, max - min + 1)).Select(o => (JsonNode)GuildInfo(o)).ToArray()) });
        }, false);
        // The search: by a name's part, or by level (the sixth box: that level and above) and room left; ten a page.
        routes["/guild_search"] = InGuild((r, c, g) =>
        {
            var cond = (JsonNode.Parse(r["conditions"] == "" ? "{}" : r["conditions"])["data"] as JsonObject) ?? new JsonObject();
            int page = Math.Max(1, int.TryParse(r["page"], out int p) ? p : 1);
            var found = Ranked().Where(o => (bool?)cond["conditions"] == true
                ? (cond["level"] == null || (int)cond["level"] == o.Level || ((int)cond["level"] == 6 && o.Level >= 6))
                    && ((bool?)cond["people"] != true || o.Grades.Count < (int)LevelRow(o.Level)["People"])
                : o.Name.Contains((string)cond["guild_name"] ?? "", StringComparison.OrdinalIgnoreCase));
            return Ok(new JsonObject { ["guild_list"] = new JsonArray(found.Skip((page - 1) * 10).Take(10).Select(o => (JsonNode)GuildInfo(o)).ToArray()) });
        }, false);
        routes["/guild_request"] = InGuild((r, c, g) =>
        {
            var to = guilds.FirstOrDefault(o => o.Id == r["guild_id"]);
            string id = (string)c["info"]["char_id"];
            if (g != null) return Error(118, "leave your guild first");
            if (to == null) return Error(411, "no such guild");
            if (to.Requests.Any(q => (string)q["char_id"] == id)) return Error(412, "you have already asked to join");
            if (to.Grades.Count >= (int)LevelRow(to.Level)["People"]) return Error(413, "the guild is full");
            to.Requests.Add(new JsonObject { ["request_id"] = "q" + nextId++, ["char_id"] = id, ["nick_name"] = (string)c["info"]["nick_name"], ["created"] = NowSeconds });
            return Ok();
        }, false);
        routes["/guild_request_list"] = InGuild((r, c, g) => Grade(g, c) == "Normal" ? Error(414, "only the master or vice-master may")
            : Ok(new JsonObject { ["request_list"] = new JsonArray(g.Requests.Select(q => { var o = q.DeepClone(); o["created"] = NowSeconds - (long)q["created"]; return o; }).ToArray()) }));
        routes["/guild_request_ok"] = InGuild((r, c, g) =>
        {
            var q = g.Requests.FirstOrDefault(o => (string)o["request_id"] == r["request_id"]);
            if (Grade(g, c) == "Normal") return Error(414, "only the master or vice-master may");
            if (q == null) return Error(415, "no such request");
            if (r["type"] == "Ok")
            {
                var who = FindChar((string)q["char_id"]);
                if (g.Grades.Count >= (int)LevelRow(g.Level)["People"]) return Error(413, "the guild is full");
                g.Requests.Remove(q);
                if (who == null || GuildOf(who) != null) return Error(416, "the player is in another guild");
                g.Grades[(string)q["char_id"]] = "Normal";
                who["guild_id"] = g.Id;
                foreach (var o in guilds) o.Requests.RemoveAll(x => (string)x["char_id"] == (string)q["char_id"]);
            }
            else g.Requests.Remove(q);
            return Ok();
        });
        routes["/guild_notification"] = InGuild((r, c, g) =>
        {
            if (Grade(g, c) == "Normal") return Error(414, "only the master or vice-master may");
            g.Notice = r["notification"];
            return Ok(new JsonObject { ["notification"] = g.Notice });
        });
        routes["/guild_master"] = InGuild((r, c, g) => Grades(r, c, g, "Master"));
        routes["/guild_vice_master"] = InGuild((r, c, g) => Grades(r, c, g, "ViceMaster"));
        routes["/guild_vice_master_remove"] = InGuild((r, c, g) => Grades(r, c, g, "Normal"));
        routes["/guild_force_exit"] = InGuild((r, c, g) =>
        {
            string grade = Grade(g, c), target = g.Grades.GetValueOrDefault(r["target_id"]);
            if (target == null) return Error(417, "no such member");
            if (grade == "Normal" || target == "Master" || (grade == "ViceMaster" && target == "ViceMaster")) return Error(418, "you may not ban this member");
            Leave(g, r["target_id"]);
            return Ok();
        });
        routes["/guild_exit"] = InGuild((r, c, g) =>
        {
            if (Grade(g, c) == "Master") return Error(419, "the master disbands the guild instead");
            Leave(g, (string)c["info"]["char_id"]);
            return Ok();
        });
        routes["/guild_gone"] = InGuild((r, c, g) =>
        {
            if (Grade(g, c) != "Master") return Error(420, "only the master may");
            foreach (string m in g.Grades.Keys.ToList()) Leave(g, m);
            guilds.Remove(g);
            return Ok();
        });
        routes["/guild_level"] = InGuild((r, c, g) =>
        {
            var next = LevelRow(g.Level + 1);
            if (Grade(g, c) == "Normal") return Error(414, "only the master or vice-master may");
            if (next == null) return Error(421, "the guild is at its last level");
            if (g.Point < (int)next["Point"]) return Error(422, "not enough guild points");
            g.Point -= (int)next["Point"];
            g.Level++;
            return Ok(new JsonObject { ["guild_info"] = GuildInfo(g) });
        });
        // Buff research: the next level of the buff (up to the guild's level), paid in guild points or the researcher's crystals.
        routes["/guild_buff"] = InGuild((r, c, g) =>
        {
            var row = Table("GuildBuffInfoList").FirstOrDefault(b => (string)b["Id"] == r["buff_id"]);
            if (Grade(g, c) == "Normal") return Error(414, "only the master or vice-master may");
            if (row == null) return Error(423, "no such buff");
            int level = g.Buffs.GetValueOrDefault(r["buff_id"]) + 1;
            var cost = (row["BuffInfo"] as JsonArray)?.FirstOrDefault(b => (int)b["Level"] == level);
            if (cost == null) return Error(424, "the buff is at its last level");
            if (level > g.Level) return Error(425, "the guild's level is too low");
            var data = new JsonObject();
            if (r["type"] == "Crystal")
            {
                if ((int)c["info"]["crystal"] < (int)cost["Crystal"]) return Error(426, "not enough crystals");
                c["info"]["crystal"] = (int)c["info"]["crystal"] - (int)cost["Crystal"];
                data["crystal"] = (int)c["info"]["crystal"];
            }
            else
            {
                if (g.Point < (int)cost["Point"]) return Error(422, "not enough guild points");
                g.Point -= (int)cost["Point"];
            }
            g.Buffs[r["buff_id"]] = level;
            data["point"] = g.Point;
            data["buff_info"] = Buff(g, r["buff_id"]);
            return Ok(data);
        });
        // A cheer for another member, once a day each: free, for gold or for crystals at the guild level's prices. The
        // cheerer gets stamina, the guild and the cheerer points as many, the cheered member gold to collect.
        routes["/guild_cheer"] = InGuild((r, c, g) =>
        {
            var lv = LevelRow(g.Level);
            string me = (string)c["info"]["char_id"], key = "cheer_" + Today;
            var done = c[key] as JsonArray ?? new JsonArray();
            if (!g.Grades.ContainsKey(r["target_id"]) || r["target_id"] == me) return Error(417, "no such member");
            if (done.Any(t => (string)t == r["target_id"])) return Error(427, "you have cheered this member today");
            string pay = r["type"] == "Gold" ? "gold" : r["type"] == "Crystal" ? "crystal" : null;
            int price = pay == null ? 0 : (int)lv[pay == "gold" ? "CheerGoldFree" : "CheerGoldPaid"], stamina = (int)lv[pay == null ? "CheerStaminaFree" : "CheerStaminaPaid"];
            if (pay != null && (int)c["info"][pay] < price) return Error(pay == "gold" ? 403 : 426, "not enough " + pay);
            if (pay != null) c["info"][pay] = (int)c["info"][pay] - price;
            done.Add(r["target_id"]);
            c[key] = done;
            c["info"]["stamina"] = (int)c["info"]["stamina"] + stamina;
            c["guild_point"] = ((int?)c["guild_point"] ?? 0) + stamina;
            g.Point += stamina;
            var target = FindChar(r["target_id"]);
            target["cheer_gold"] = ((int?)target["cheer_gold"] ?? 0) + (int)lv["CheerGoldFree"];
            var data = new JsonObject { ["stamina"] = (int)c["info"]["stamina"], ["vip_info"] = GuildVip(r, g, done.Count) };
            if (pay != null) data[pay] = (int)c["info"][pay];
            return Ok(data);
        });
        routes["/guild_cheer_reward"] = InGuild((r, c, g) =>
        {
            int gold = (int?)c["cheer_gold"] ?? 0;
            if (gold == 0) return Error(428, "no cheer reward to take");
            c["cheer_gold"] = 0;
            c["info"]["gold"] = (int)c["info"]["gold"] + gold;
            return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"] });
        });
        AddGuildRaidRoutes();
    }

    /// <summary>Master hand-over and vice-master changes: the master's alone, the vice-masters as many as the level allows.</summary>
    JsonNode Grades(Request r, JsonObject c, GuildState g, string to)
    {
        string target = r["target_id"];
        if (Grade(g, c) != "Master") return Error(420, "only the master may");
        if (!g.Grades.ContainsKey(target) || target == (string)c["info"]["char_id"]) return Error(417, "no such member");
        if (to == "ViceMaster" && g.Grades.Count(m => m.Value == "ViceMaster") >= (int)LevelRow(g.Level)["ViceMaster"])
            return Error(429, "no more vice-masters at this guild level");
        if (to == "Master") g.Grades[(string)c["info"]["char_id"]] = "Normal";
        g.Grades[target] = to;
        return Ok();
    }

    /// <summary>The VIP counters a cheer reply carries (the character's, as /vip_check answers them); the cheers are
    /// today's, out of the other members.</summary>
    JsonObject GuildVip(Request r, GuildState g, int cheers)
    {
        var vip = (JsonObject)routes["/vip_check"](r)["data"].DeepClone();
        vip["worship_count"] = cheers;
        vip["max_worship_count"] = g.Grades.Count - 1;
        return vip;
    }

    /// <summary>A guild's round of a raid: open until its reset, the damage dealt by each member, who took the reward.</summary>
    sealed class RaidState
    {
        public long Reset;
        public readonly Dictionary<string, int> Damage = new();
        public readonly HashSet<string> Rewarded = new();
        public readonly Dictionary<string, string> Fights = new();   // char_id -> the token of the fight under way
    }

    const int RaidTries = 3;   // a member's fights a day in each raid
    readonly Dictionary<(string, string), RaidState> raids = new();
    readonly Random random = new();

    static JsonObject RaidRow(JsonArray table, string id) => table.FirstOrDefault(x => (string)x["Id"] == id) as JsonObject;
    RaidState Raid(GuildState g, string id)
    {
        if (raids.TryGetValue((g.Id, id), out var s) && s.Reset <= NowSeconds) raids.Remove((g.Id, id));
        return raids.GetValueOrDefault((g.Id, id));
    }
    static int Hp(JsonObject row) => (int)row["Boss"]["Hp"];
    static int Left(JsonObject row, RaidState s) => Hp(row) - s.Damage.Values.Sum();
    int Tries(JsonObject c, string id) => RaidTries - ((int?)c["raid_" + id + "_" + Today] ?? 0);

    JsonArray RaidCounts(JsonObject c, GuildState g) => new(Table("GuildRaidInfoList").Select(x => (JsonNode)new JsonObject
    {
        ["raid_id"] = (string)x["Id"], ["count"] = Tries(c, (string)x["Id"]), ["max_count"] = RaidTries,
        ["reward_reset_time"] = Raid(g, (string)x["Id"])?.Reset ?? 0, ["damage"] = Raid(g, (string)x["Id"])?.Damage.GetValueOrDefault((string)c["info"]["char_id"]) ?? 0,
    }).ToArray());

    void AddGuildRaidRoutes()
    {
        routes["/guild_raid_list"] = InGuild((r, c, g) => Ok(new JsonObject
        {
            ["guild_raid_count"] = RaidCounts(c, g),
            ["raid_list"] = new JsonArray(Table("GuildRaidInfoList").Select(x =>
            {
                var s = Raid(g, (string)x["Id"]);
                int left = s == null ? Hp((JsonObject)x) : Left((JsonObject)x, s);
                return (JsonNode)new JsonObject { ["raid_id"] = (string)x["Id"], ["is_open"] = s != null, ["reset_time"] = (s?.Reset ?? 0).ToString(), ["re_hp"] = left <= 0 ? -1 : left };
            }).ToArray()),
        }));
        routes["/guild_raid_info"] = InGuild((r, c, g) =>
        {
            var row = RaidRow(Table("GuildRaidInfoList"), r["raid_id"]);
            if (row == null) return Error(430, "no such raid");
            var s = Raid(g, r["raid_id"]);
            int damage = s?.Damage.Values.Sum() ?? 0;
            string reset = (s?.Reset ?? 0).ToString();
            return Ok(new JsonObject
            {
                ["guild_info"] = new JsonObject
                {
                    ["guild_id"] = g.Id, ["damage"] = damage, ["raid_id"] = r["raid_id"], ["is_open"] = s != null, ["reset_time"] = reset,
                    ["guild_rank"] = 1 + guilds.Count(o => o != g && (Raid(o, r["raid_id"])?.Damage.Values.Sum() ?? 0) > damage),
                },
                ["boss_info"] = new JsonObject { ["Hp"] = Hp(row), ["re_hp"] = Hp(row) - damage, ["reset_time"] = reset },
            });
        });
        // Opening a raid: the master's or a vice-master's, paid in guild points; it runs ResetDay days, to ResetTime o'clock.
        routes["/guild_raid_open"] = InGuild((r, c, g) =>
        {
            var row = RaidRow(Table("GuildRaidInfoList"), r["raid_id"]);
            if (row == null) return Error(430, "no such raid");
            if (Grade(g, c) == "Normal") return Error(414, "only the master or vice-master may");
            if ((string)row["Limit"] == "GuildLevel" && g.Level < (int)row["LimitValue"]) return Error(431, "the guild's level is too low");
            if (Raid(g, r["raid_id"]) != null) return Error(432, "the raid is already open");
            if (g.Point < (int)row["ReqGuildPoint"]) return Error(422, "not enough guild points");
            g.Point -= (int)row["ReqGuildPoint"];
            var boss = row["Boss"];
            raids[(g.Id, r["raid_id"])] = new RaidState { Reset = new DateTimeOffset(DateTime.Today.AddDays((int)boss["ResetDay"]).AddHours((int)boss["ResetTime"])).ToUnixTimeSeconds() };
            return Ok(new JsonObject { ["point"] = g.Point, ["guild_raid_count"] = RaidCounts(c, g) });
        });
        // A fight: one of the day's tries; the boss as it is now, with what the boss has left of its hp.
        routes["/guild_raid_start"] = InGuild((r, c, g) =>
        {
            var row = RaidRow(Table("GuildRaidInfoList"), r["raid_id"]);
            var s = row == null ? null : Raid(g, r["raid_id"]);
            if (s == null) return Error(433, "the raid is not open");
            if (Left(row, s) <= 0) return Error(434, "the boss has fallen");
            if (Tries(c, r["raid_id"]) <= 0) return Error(435, "no tries left today");
            c["raid_" + r["raid_id"] + "_" + Today] = RaidTries - Tries(c, r["raid_id"]) + 1;
            string token = random.Next().ToString("x8");
            s.Fights[(string)c["info"]["char_id"]] = token;
            var boss = row["Boss"];
            int level = (int)boss["Level"];
            return Ok(new JsonObject
            {
                ["name"] = (string)row["Name"], ["random_str"] = token,
                ["boss_battle_data"] = new JsonObject
                {
                    ["boss"] = true, ["boss_scale"] = (double)boss["BossScale"],
                    ["monster"] = new JsonObject
                    {
                        ["id"] = (string)boss["Id"], ["grade"] = (int)boss["Grade"], ["level"] = level, ["attack"] = (int)(10 * level * (double)boss["Attack"]),
                        ["defence"] = 5 * level, ["hp"] = Left(row, s), ["evade"] = 0, ["cri"] = 0, ["cri_dmg"] = 0, ["battle_point"] = 0,
                    },
                },
            });
        });
        // A fight's end: its damage, up to what the boss had left, goes on the guild's gauge once.
        routes["/guild_raid_end"] = InGuild((r, c, g) =>
        {
            var row = RaidRow(Table("GuildRaidInfoList"), r["raid_id"]);
            var s = row == null ? null : Raid(g, r["raid_id"]);
            string me = (string)c["info"]["char_id"];
            if (s == null || !s.Fights.TryGetValue(me, out string token) || token != r["random_str"]) return Error(436, "no such fight");
            if (!int.TryParse(r["damage"], out int damage) || damage < 0) return Error(437, "a wrong damage");
            s.Fights.Remove(me);
            damage = Math.Min(damage, Math.Max(0, Left(row, s)));
            s.Damage[me] = s.Damage.GetValueOrDefault(me) + damage;
            return Ok(new JsonObject { ["damage"] = damage, ["re_hp"] = Left(row, s) });
        });
        // Once the boss has fallen, each member who fought takes the kill rewards and the highest damage reward the guild reached, once.
        routes["/guild_raid_reward"] = InGuild((r, c, g) =>
        {
            string me = (string)c["info"]["char_id"];
            var data = new JsonObject();
            foreach (JsonObject row in Table("GuildRaidInfoList").Cast<JsonObject>())
            {
                var s = Raid(g, (string)row["Id"]);
                if (s == null || Left(row, s) > 0 || s.Damage.GetValueOrDefault(me) == 0 || !s.Rewarded.Add(me)) continue;
                var tier = Table("GuildRaidRewardInfoList").Where(x => ((string)x["Id"]).Contains((string)row["Id"]) && (string)x["Type"] == "Damage" && (int)x["Rank"]["Min"] <= Hp(row))
                    .OrderBy(x => (int)x["Rank"]["Min"]).LastOrDefault();
                foreach (var give in (row["KillRewards"] as JsonArray ?? new JsonArray()).Concat(tier?["Reward"] as JsonArray ?? new JsonArray()))
                {
                    string field = ((string)give["RewardType"]).ToLowerInvariant();
                    if (field != "gold" && field != "crystal") continue;
                    c["info"][field] = (int)c["info"][field] + (int)give["Count"];
                    data[field] = (int)c["info"][field];
                }
            }
            data["guild_raid_count"] = RaidCounts(c, g);
            return Ok(data);
        });
    }

    partial void AddGuildLobbyRoutes()
    {
        lobbyRoutes["chat.guildHandler.join"] = (p, b) =>
        {
            var c = FindChar((string)b["char_id"]);
            if (c == null || p.CharId != (string)b["char_id"] || (string)c["guild_id"] != (string)b["guild_id"]) return Error(410, "you are in no such guild");
            guildChat[p] = (string)b["guild_id"];
            return Ok();
        };
        lobbyRoutes["chat.guildHandler.leave"] = (p, b) => guildChat.Remove(p) ? Ok() : Error(410, "you are in no guild chat");
        // The ban's second step: the banned member, once the server has taken it out, is told and leaves the guild chat.
        lobbyRoutes["chat.guildHandler.forceLeave"] = (p, b) =>
        {
            string target = (string)b["target_id"];
            if (!guildChat.TryGetValue(p, out string gid)) return Error(410, "you are in no guild chat");
            if ((string)FindChar(target)?["guild_id"] == gid) return Error(418, "the member is still in the guild");
            foreach (var o in guildChat.Where(x => x.Key.CharId == target && x.Value == gid).Select(x => x.Key).ToList())
            {
                guildChat.Remove(o);
                o.Push("onGuildForceLeave", new JsonObject { ["data"] = new JsonObject { ["char_id"] = target, ["guild_id"] = gid } });
            }
            return Ok();
        };
        // Entering the lobby with a guild puts the peer in its guild chat; a guild chat line (type "2") reaches only the guild.
        var enter = lobbyRoutes["connector.entryHandler.enter"];
        lobbyRoutes["connector.entryHandler.enter"] = (p, b) =>
        {
            var reply = enter(p, b);
            if ((int)reply["rcode"] == 0 && (string)b["guild_id"] is string gid && (string)FindChar(p.CharId)?["guild_id"] == gid) guildChat[p] = gid;
            return reply;
        };
        var chat = lobbyRoutes["chat.chatHandler.chatTo"];
        lobbyRoutes["chat.chatHandler.chatTo"] = (p, b) =>
        {
            if ((string)b["type"] != "2") return chat(p, b);
            if (!guildChat.TryGetValue(p, out string gid) || (string)FindChar(p.CharId)?["guild_id"] != gid) return Error(410, "you are in no guild chat");
            var data = new JsonObject { ["msg"] = (string)b["message"], ["char_id"] = p.CharId, ["nick_name"] = p.NickName, ["type"] = "2" };
            foreach (var o in guildChat.Where(x => x.Value == gid && peers.Contains(x.Key))) o.Key.Push("onChatTo", new JsonObject { ["data"] = data.DeepClone() });
            return Ok();
        };
    }
}
