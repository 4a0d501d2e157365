// Stand-in for the game server: the farm's routes. Each character keeps its farm (level, exp, farm points, plots,
// skills, the gold its thieves took and the thieves it has trapped) in its state, read from the game data file's
// FarmInfoList, FarmExpansionInfoList, FarmLevelExpInfoList and FarmSkillInfoList.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    partial void AddFarmRoutes()
    {
        routes["/farm_info"] = r => Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? Ok(FarmReply(c)) : Error(202, "no such character"));
        routes["/farm_start"] = r => Authed(r, a =>
        {
            if (FindChar(r["target_id"] == "" ? r["char_id"] : r["target_id"]) is not JsonObject c) return Error(202, "no such character");
            var reply = FarmReply(c);
            reply["nick_name"] = (string)c["info"]["nick_name"];
            reply["farm_skill"] = new JsonArray(Table("FarmSkillInfoList").Select(s => (JsonNode)new JsonObject
                { ["id"] = (string)s["Id"], ["level"] = (int?)Farm(c)["skills"][(string)s["Id"]] ?? 0 }).ToArray());
            return Ok(reply);
        });
        routes["/seed_plant"] = r => FarmRoute(r, (c, farm) =>
        {
            if (Seed(r["seed_id"]) is not JsonNode seed) return Error(501, "no such seed");
            if (Plot(farm, r["field_num"]) is not JsonObject p) return Error(502, "the plot is locked");
            if ((string)p["id"] != "") return Error(503, "the plot is taken");
            if ((int)c["info"]["gold"] < (int)seed["Price"]) return Error(302, "not enough gold");
            c["info"]["gold"] = (int)c["info"]["gold"] - (int)seed["Price"];
            int minutes = Math.Max(1, (int)seed["Base_grow_time"] - (int)seed["Lv_dec_time"] * ((int)farm["level"] - 1));
            double grow = minutes * 60 * (100 - SkillValue(farm, "GrowSpeed")) / 100.0;
            p["id"] = (string)seed["Id"]; p["grow"] = grow; p["ripe"] = Now() + grow; p["helpers"] = new JsonArray();
            return Ok(FarmReply(c));
        });
        routes["/farm_immediate_check"] = r => FarmRoute(r, (c, farm) => Growing(farm, r["field_num"], r["seed_id"]) is JsonObject p
            ? Ok(new JsonObject { ["seed_id"] = (string)p["id"], ["field_num"] = int.Parse(r["field_num"]), ["price"] = Price(p) })
            : Error(504, "nothing is growing there"));
        routes["/farm_immediate"] = r => FarmRoute(r, (c, farm) =>
        {
            if (Growing(farm, r["field_num"], r["seed_id"]) is not JsonObject p) return Error(504, "nothing is growing there");
            int price = Price(p);
            if ((int)c["info"]["crystal"] < price) return Error(303, "not enough crystal");
            c["info"]["crystal"] = (int)c["info"]["crystal"] - price;
            p["ripe"] = Now(); p["thief_id"] = "";
            return Ok(new JsonObject { ["seed_id"] = (string)p["id"], ["field_num"] = int.Parse(r["field_num"]), ["crystal"] = (int)c["info"]["crystal"] });
        });
        routes["/seed_harvest"] = r => FarmRoute(r, (c, farm) =>
        {
            if (Plot(farm, r["field_num"]) is not JsonObject p || (string)p["id"] == "" || (string)p["id"] != r["seed_id"]) return Error(505, "nothing to harvest there");
            if (Left(p) > 0) return Error(506, "the crop is not ripe");
            var monsters = (JsonArray)c["data"]["monster"];
            if (monsters.Count >= (int)c["info"]["max_ally"]) return Error(304, "the monster list is full");
            var mon = Monster(Table("MonsterAllyInfoList").FirstOrDefault(m => (string)m["Id"] == (string)p["id"]), (string)c["info"]["char_id"]);
            if (mon == null) return Error(501, "no such seed");
            monsters.Add(mon);
            FarmExp(farm, (int)Seed((string)p["id"])["Base_grow_time"] * (100 + SkillValue(farm, "Harvest")) / 100);
            p["id"] = ""; p["thief_id"] = "";
            var reply = FarmReply(c);
            reply["monster"] = mon.DeepClone();
            return Ok(reply);
        });
        routes["/farm_skill"] = r => FarmRoute(r, (c, farm) =>
        {
            var skill = Table("FarmSkillInfoList").FirstOrDefault(s => (string)s["Id"] == r["skill_id"]);
            if (skill == null) return Error(507, "no such farm skill");
            int level = (int?)farm["skills"][r["skill_id"]] ?? 0;
            var next = (skill["SkillInfo"] as JsonArray).FirstOrDefault(s => (int)s["Level"] == level + 1);
            if (next == null) return Error(508, "the skill is at its top level");
            if ((int)farm["point"] < (int)next["Point"]) return Error(509, "not enough farm points");
            farm["point"] = (int)farm["point"] - (int)next["Point"];
            farm["skills"][r["skill_id"]] = level + 1;
            return Ok(new JsonObject { ["skill_id"] = r["skill_id"], ["level"] = level + 1, ["farm_point"] = (int)farm["point"] });
        });
        routes["/farm_expansion"] = r => FarmRoute(r, (c, farm) =>
        {
            var plots = (JsonArray)farm["plots"];
            var next = Table("FarmExpansionInfoList").OrderBy(e => (int)e["MaxFarm"]).FirstOrDefault(e => (int)e["MaxFarm"] > plots.Count);
            if (next == null) return Error(510, "the farm is at its largest");
            if (r["field_num"] != ((int)next["MaxFarm"]).ToString()) return Error(511, "that expansion is not the next one");
            string money = (string)next["PriceType"] == "Crystal" ? "crystal" : "gold";
            if ((int)c["info"][money] < (int)next["Price"]) return Error(money == "gold" ? 302 : 303, "not enough " + money);
            c["info"][money] = (int)c["info"][money] - (int)next["Price"];
            while (plots.Count < (int)next["MaxFarm"]) plots.Add(EmptyPlot());
            return Ok(FarmReply(c));
        });
        // The friends' side: another player's farm found by the dice, stolen from, helped; thieves sent away and trapped.
        routes["/farm_thief_random"] = r => Authed(r, a =>
        {
            var others = accounts.Values.SelectMany(x => x.Chars).Where(c => (string)c["info"]["char_id"] != r["char_id"]).ToArray();
            if (others.Length == 0) return Error(512, "no farm to visit");
            var o = others[Random.Shared.Next(others.Length)]["info"];
            return Ok(new JsonObject { ["char_id"] = (string)o["char_id"], ["nick_name"] = (string)o["nick_name"] });
        });
        routes["/farm_thief"] = r => FarmRoute(r, (c, farm) =>
        {
            string me = (string)c["info"]["char_id"];
            if (r["target_id"] == me || FindChar(r["target_id"]) is not JsonObject t) return Error(202, "no such character");
            if (Plot(Farm(t), r["target_field_num"]) is not JsonObject p || (string)p["id"] == "") return Error(505, "nothing to steal there");
            if ((string)p["thief_id"] != "") return Error(513, "a thief is already there");
            if (((JsonArray)Farm(t)["trapped"]).Any(x => (string)x == me)) return Error(514, "caught in a booby trap");
            p["left"] = Left(p); p["thief_id"] = me;
            int stolen = (int)Seed((string)p["id"])["Price"] / 2;
            c["info"]["gold"] = (int)c["info"]["gold"] + stolen;
            farm["gold"] = (int)farm["gold"] + stolen;
            return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"], ["stolen"] = stolen });
        });
        routes["/farm_gold"] = r => FarmRoute(r, (c, farm) => Ok(new JsonObject { ["gold"] = (int)farm["gold"] }));
        routes["/farm_thief_check"] = r => FarmRoute(r, (c, farm) =>
        {
            if (Plot(farm, r["field_num"]) is not JsonObject p || (string)p["thief_id"] == "") return Error(515, "no thief there");
            p["ripe"] = Now() + (double)p["left"]; p["thief_id"] = "";
            return Ok(FarmReply(c));
        });
        routes["/farm_special"] = r => FarmRoute(r, (c, farm) =>
        {
            if (r["friend_id"] == (string)c["info"]["char_id"] || FindChar(r["friend_id"]) == null) return Error(202, "no such character");
            var trapped = (JsonArray)farm["trapped"];
            if (trapped.Any(x => (string)x == r["friend_id"])) return Error(516, "a booby trap is already set for this player");
            trapped.Add(r["friend_id"]);
            return Ok(new JsonObject { ["friend_id"] = r["friend_id"] });
        });
        routes["/farm_help"] = r => FarmRoute(r, (c, farm) =>
        {
            string me = (string)c["info"]["char_id"];
            if (r["friend_id"] == me || FindChar(r["friend_id"]) is not JsonObject t) return Error(202, "no such character");
            if (Plot(Farm(t), r["friend_field_num"]) is not JsonObject p || (string)p["id"] == "" || Left(p) <= 0) return Error(504, "nothing is growing there");
            var helpers = (JsonArray)p["helpers"];
            if (helpers.Any(x => (string)x == me)) return Error(517, "already helped there");
            helpers.Add(me);
            // A helper takes a tenth of the growing time off and earns a farm point.
            if ((string)p["thief_id"] != "") p["left"] = Math.Max(0, (double)p["left"] - (double)p["grow"] / 10);
            else p["ripe"] = (double)p["ripe"] - (double)p["grow"] / 10;
            farm["point"] = Math.Min(FarmMaxPoint, (int)farm["point"] + 1);
            return Ok(new JsonObject { ["friend_id"] = r["friend_id"], ["field_num"] = int.Parse(r["friend_field_num"]), ["farm_point"] = (int)farm["point"] });
        });
    }

    static double Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

    /// <summary>A route on the asking character's own farm.</summary>
    JsonNode FarmRoute(Request r, Func<JsonObject, JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c, Farm(c)) : Error(202, "no such character"));

    /// <summary>The character's farm, made on first asking with the plots of the first expansion row.</summary>
    JsonObject Farm(JsonObject c)
    {
        if (c["farm"] is JsonObject farm) return farm;
        int open = Table("FarmExpansionInfoList").Select(e => (int)e["MaxFarm"]).DefaultIfEmpty(1).Min();
        farm = new JsonObject
        {
            ["level"] = 1, ["exp"] = 0, ["point"] = 0, ["gold"] = 0, ["skills"] = new JsonObject(), ["trapped"] = new JsonArray(),
            ["plots"] = new JsonArray(Enumerable.Range(0, open).Select(_ => (JsonNode)EmptyPlot()).ToArray()),
        };
        c["farm"] = farm;
        return farm;
    }

    static JsonObject EmptyPlot() => new() { ["id"] = "", ["grow"] = 0.0, ["ripe"] = 0.0, ["thief_id"] = "", ["left"] = 0.0, ["helpers"] = new JsonArray() };
    JsonNode Seed(string id) => Table("FarmInfoList").FirstOrDefault(s => (string)s["Id"] == id);
    static JsonObject Plot(JsonObject farm, string field) =>
        int.TryParse(field, out int n) && n >= 0 && n < ((JsonArray)farm["plots"]).Count ? (JsonObject)farm["plots"][n] : null;
    /// <summary>Seconds until the plot is ripe; a thief on it holds the time where it was.</summary>
    static double Left(JsonObject p) => (string)p["thief_id"] != "" ? (double)p["left"] : Math.Max(0, (double)p["ripe"] - Now());
    static JsonObject Growing(JsonObject farm, string field, string seed) =>
        Plot(farm, field) is JsonObject p && (string)p["id"] != "" && (string)p["id"] == seed && Left(p) > 0 ? p : null;
    /// <summary>Finishing at once costs a crystal for each ten minutes begun.</summary>
    static int Price(JsonObject p) => (int)Math.Ceiling(Left(p) / 600);

    int SkillValue(JsonObject farm, string id) =>
        (Table("FarmSkillInfoList").FirstOrDefault(s => (string)s["Id"] == id)?["SkillInfo"] as JsonArray ?? new JsonArray())
            .Where(s => (int)s["Level"] == ((int?)farm["skills"][id] ?? 0)).Select(s => (int)s["Value"]).FirstOrDefault();

    /// <summary>Farm exp; each farm level reached by FarmLevelExpInfoList gives ten farm points, up to the most.</summary>
    void FarmExp(JsonObject farm, int exp)
    {
        farm["exp"] = (int)farm["exp"] + exp;
        foreach (var row in Table("FarmLevelExpInfoList").Where(l => (int)l["Level"] > (int)farm["level"] && (int)l["MinExp"] <= (int)farm["exp"]).ToArray())
        {
            farm["level"] = (int)row["Level"];
            farm["point"] = Math.Min(FarmMaxPoint, (int)farm["point"] + 10);
        }
    }
    const int FarmMaxPoint = 100;

    /// <summary>The farm as FarmData.SetUserFarmData reads it, with the character's gold and crystal.</summary>
    JsonObject FarmReply(JsonObject c)
    {
        var farm = Farm(c);
        return new JsonObject
        {
            ["char_id"] = (string)c["info"]["char_id"], ["gold"] = (int)c["info"]["gold"], ["crystal"] = (int)c["info"]["crystal"],
            ["farm_info"] = new JsonObject
            {
                ["farm_point"] = (int)farm["point"], ["level"] = (int)farm["level"], ["exp"] = (int)farm["exp"], ["max_farm_point"] = FarmMaxPoint,
                ["gold"] = (int)farm["gold"],
            },
            ["farm_list"] = new JsonArray(((JsonArray)farm["plots"]).Select((p, i) => (JsonNode)new JsonObject
            {
                ["field_num"] = i, ["id"] = (string)p["id"], ["prog_time"] = (string)p["id"] == "" ? 0 : Math.Ceiling(Left((JsonObject)p)),
                ["grow_time"] = (double)p["grow"], ["thief_id"] = (string)p["thief_id"],
                ["thief_nick"] = (string)FindChar((string)p["thief_id"])?["info"]["nick_name"] ?? "",
            }).ToArray()),
        };
    }
}
