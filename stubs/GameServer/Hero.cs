// Stand-in for the game server: the hero's routes (equipment, costumes, helmet, skills and leader skills),
// answered from the request, the character's kept state and the game data file.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    static readonly string[] EquipSlots = { "Weapon", "Armor", "Earring", "Necklace", "Bracelet", "Ring" };

    partial void AddHeroRoutes()
    {
        routes["/user_char_equip"] = r => Hero(r, c => Equip(r, c));
        routes["/user_char_head"] = r => Hero(r, c =>
        {
            if (r["type"] != "true" && r["type"] != "false") return Error(401, "unknown helmet choice");
            c["info"]["head_view"] = r["type"] == "true";
            return Ok(new JsonObject { ["head_view"] = r["type"] == "true" });
        });
        routes["/user_char_costume_list"] = r => Hero(r, c => Ok(new JsonObject { ["costume_list"] = CostumeList(c) }));
        routes["/costume_buy"] = r => Hero(r, c => CostumeBuy(r, c));
        routes["/user_char_costume"] = r => Hero(r, c => CostumeEquip(r, c));
        routes["/skill_open"] = r => Hero(r, c => SkillLevel(r, c, true));
        routes["/skill_up"] = r => Hero(r, c => SkillLevel(r, c, false));
        routes["/leader_skill_open"] = r => Hero(r, c => LeaderLevel(r, c, true));
        routes["/leader_skill_up"] = r => Hero(r, c => LeaderLevel(r, c, false));
        routes["/leader_skill"] = r => Hero(r, c =>
        {
            if (Owned(c, "leader", r["leader_id"], "leader_id") is not JsonObject leader) return Error(404, "no such leader skill");
            c["info"]["leader_skill"] = (string)leader["id"];
            return Ok(new JsonObject { ["leader_skill"] = (string)leader["id"], ["level"] = (int)leader["level"] });
        });
    }

    partial void AddHeroLobbyRoutes()
    {
        // The others in the channel are told, and they ask for the character's new looks.
        lobbyRoutes["chat.charEquipHandler.charEquip"] = (p, b) =>
        {
            if ((string)b["char_id"] != p.CharId) return Error(903, "not this player's character");
            Broadcast(p, "onCharEquip", new JsonObject { ["data"] = new JsonObject { ["char_id"] = p.CharId } });
            return Ok();
        };
    }

    /// <summary>A new hero's cores: enough of each leader skill's element to open it, and to raise the first once.</summary>
    JsonArray StarterCores(string charId)
    {
        var cores = new JsonArray();
        foreach (string id in Table("LeaderSkillInfoList").Select(l => (string)l["Attr"] + "Core").Distinct())
            if (Row("MaterialInfoList", id) is JsonObject row && Item(new JsonArray(row.DeepClone()), "", charId) is JsonObject core)
            {
                core["count"] = cores.Count == 0 ? 40 : 10; core["exp"] = 0;
                cores.Add(core);
            }
        return cores;
    }

    JsonNode Hero(Request r, Func<JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));

    static IEnumerable<JsonObject> Items(JsonObject c) =>
        new[] { "weapon", "armor", "accessory" }.SelectMany(k => (c["data"][k] as JsonArray ?? new JsonArray()).OfType<JsonObject>());
    static JsonObject Owned(JsonObject c, string list, string uid, string key = "item_id") =>
        (c["data"][list] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(i => (string)i[key] == uid);
    JsonObject Row(string table, string id) => Table(table).OfType<JsonObject>().FirstOrDefault(t => (string)t["Id"] == id);

    /// <summary>Another player's record as the lobby reads it: the info with each worn item in full.</summary>
    static JsonNode Looks(JsonObject c)
    {
        var info = c["info"].DeepClone().AsObject();
        foreach (string s in EquipSlots)
            if (Items(c).FirstOrDefault(i => (string)i["item_id"] == (string)info[s.ToLower() + "_id"]) is JsonObject item) info[s.ToLower()] = item.DeepClone();
        return info;
    }

    /// <summary>The equipped items' stats on top of the level's, as the other players see them.</summary>
    static void Stats(JsonObject c)
    {
        var info = c["info"];
        var worn = EquipSlots.Select(s => Items(c).FirstOrDefault(i => (string)i["item_id"] == (string)info[s.ToLower() + "_id"])).Where(i => i != null).ToList();
        int level = (int)info["level"];
        info["attack"] = 10 * level + worn.Sum(i => (int)i["attack"]);
        info["defence"] = 5 * level + worn.Sum(i => (int)i["defence"]);
    }

    /// <summary>Puts an owned item that the hero (or the ally monster named) may wear in its slot, taking it off
    /// whoever wore it, or empties the slot (the hero keeps a weapon and armor on).</summary>
    JsonNode Equip(Request r, JsonObject c)
    {
        var wearers = new[] { c["info"].AsObject() }.Concat((c["data"]["monster"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()).ToList();
        var wearer = r["monster_id"] == "" ? wearers[0] : wearers.Skip(1).FirstOrDefault(m => (string)m["item_id"] == r["monster_id"]);
        if (wearer == null) return Error(404, "no such monster");
        string type = r["type"], slot = type.ToLower() + "_id";
        if (!EquipSlots.Contains(type)) return Error(402, "unknown equipment slot " + type);
        if (r["item_id"] == "")
        {
            if (wearer == wearers[0] && (type == "Weapon" || type == "Armor")) return Error(403, "the hero must keep a weapon and armor on");
        }
        else
        {
            var item = Items(c).FirstOrDefault(i => (string)i["item_id"] == r["item_id"]);
            if (item == null) return Error(404, "no such item");
            if ((string)item["type"] != type) return Error(402, "the item does not go in that slot");
            var row = Row(type == "Weapon" ? "WeaponInfoList" : type == "Armor" ? "ArmorInfoList" : "AccessoryInfoList", (string)item["id"]);
            if (row != null && (string)row["Class"] is string cls && cls != "" && cls != (string)wearer["class"]) return Error(405, "another class's item");
            if (row != null && (int?)row["EquipLv"] > (int)wearer["level"]) return Error(406, "the level is too low");
            if (wearers.FirstOrDefault(w => w != wearer && (string)w[slot] == r["item_id"]) is JsonObject other)
            {
                if (other == wearers[0] && (type == "Weapon" || type == "Armor")) return Error(403, "the hero must keep a weapon and armor on");
                other[slot] = "";
            }
        }
        wearer[slot] = r["item_id"];
        Stats(c);
        return Ok(new JsonObject { ["type"] = type, ["item_id"] = r["item_id"] });
    }

    /// <summary>The owned costumes with the seconds left (prog_time) of those that have a time limit; ended ones
    /// are dropped, and taken off if worn.</summary>
    static JsonArray CostumeList(JsonObject c)
    {
        var list = c["data"]["costume_list"] as JsonArray ?? (JsonArray)(c["data"]["costume_list"] = new JsonArray());
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        foreach (var ended in list.OfType<JsonObject>().Where(o => !(bool)o["forever"] && (long)o["expire"] <= now).ToList())
        {
            if ((string)c["info"]["costume_body_id"] == (string)ended["costume_id"]) { c["info"]["costume_body_id"] = ""; c["info"]["costume_body_view"] = ""; }
            list.Remove(ended);
        }
        foreach (var o in list.OfType<JsonObject>()) o["prog_time"] = (bool)o["forever"] ? 0 : (long)o["expire"] - now;
        return (JsonArray)list.DeepClone();
    }

    JsonNode CostumeBuy(Request r, JsonObject c)
    {
        var product = Table("ProductInfoList").FirstOrDefault(p => (string)p["Id"] == r["product_id"] && (string)p["Type"] == "Costume");
        var price = (product?["PriceInfo"] as JsonArray)?.FirstOrDefault(p => (string)p["SubId"] == r["sub_id"]);
        if (price == null) return Error(404, "no such costume");
        string id = (string)(product["ItemId"] as JsonArray)[0];
        if (Row("CostumeInfoList", id) == null) return Error(404, "no such costume");
        if (CostumeList(c).Any(o => (string)o["id"] == id)) return Error(407, "the costume is owned already");
        if ((string)price["PriceType"] != "Crystal") return Error(404, "no such costume");
        int cost = (int)Math.Round((double)price["Price"] * (1 - (double)price["Sale"] / 100));
        if ((int)c["info"]["crystal"] < cost) return Error(302, "not enough crystals");
        c["info"]["crystal"] = (int)c["info"]["crystal"] - cost;
        int hours = (int)price["ExpireHour"];
        ((JsonArray)c["data"]["costume_list"]).Add(new JsonObject
        {
            ["costume_id"] = "u" + nextId++, ["id"] = id, ["forever"] = hours <= 0,
            ["expire"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600L * hours, ["prog_time"] = 3600 * hours,
        });
        return Ok(new JsonObject { ["crystal"] = (int)c["info"]["crystal"], ["gold"] = (int)c["info"]["gold"] });
    }

    /// <summary>Wears an owned costume that has time left (type Body), or takes it off with an empty id.</summary>
    JsonNode CostumeEquip(Request r, JsonObject c)
    {
        if (r["type"] != "Body") return Error(402, "unknown costume slot");
        var costume = CostumeList(c).FirstOrDefault(o => (string)o["costume_id"] == r["costume_id"]);
        if (r["costume_id"] != "" && costume == null) return Error(404, "no such costume, or its time is over");
        c["info"]["costume_body_id"] = r["costume_id"];
        c["info"]["costume_body_view"] = (string)costume?["id"] ?? "";
        return Ok(new JsonObject { ["costume_body_id"] = r["costume_id"] });
    }

    /// <summary>Skill points come back one each 300 seconds up to the most; the seconds to the next one.</summary>
    static int SkillPoints(JsonNode info)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), at = (long?)info["skill_point_at"] ?? now;
        int max = (int)info["skill_point_max"], points = (int)info["skill_point"], back = (int)((now - at) / 300);
        info["skill_point"] = points = Math.Min(max, points + back);
        info["skill_point_at"] = at = points >= max ? now : at + 300L * back;
        return points >= max ? 0 : (int)(300 - (now - at));
    }

    /// <summary>Opens a hero skill once the level reaches its OpenLevel, or raises it for a skill point and the
    /// gold the game's price table asks (100, 200, 500, then 1000 a level), while the hero's level is above it.</summary>
    JsonNode SkillLevel(Request r, JsonObject c, bool open)
    {
        if (r["monster_id"] != "") return Error(404, "no such hero");
        var info = c["info"];
        var skill = (info["skill_list"] as JsonArray).OfType<JsonObject>().FirstOrDefault(s => (string)s["id"] == r["skill_id"]);
        var row = Row("ActiveSkillInfoList", r["skill_id"]) ?? Row("PassiveSkillInfoList", r["skill_id"]);
        if (skill == null || row == null || (string)row["UseClass"] == "BasicAttack") return Error(404, "no such skill");
        int lv = (int)skill["level"], openLv = (int?)row["OpenLevel"] ?? 1, level = (int)info["level"];
        if (open != (lv == 0)) return Error(408, open ? "the skill is open already" : "the skill is not open yet");
        if (open && openLv > level) return Error(406, "the hero's level is too low");
        if (!open)
        {
            int price = lv == 1 ? 100 : lv == 2 ? 200 : lv == 3 ? 500 : (openLv + lv - 1 - 3) * 1000;
            if (openLv + lv - 1 >= level) return Error(406, "the hero's level is too low");
            SkillPoints(info);
            if ((int)info["skill_point"] < 1) return Error(303, "no skill points left");
            if ((int)info["gold"] < price) return Error(301, "not enough gold");
            info["gold"] = (int)info["gold"] - price;
            info["skill_point"] = (int)info["skill_point"] - 1;
        }
        skill["level"] = lv + 1;
        return Ok(new JsonObject
        {
            ["skill_id"] = r["skill_id"], ["level"] = lv + 1, ["gold"] = (int)info["gold"],
            ["skill_point_prog_time"] = SkillPoints(info), ["skill_point"] = (int)info["skill_point"],
        });
    }

    /// <summary>Opens a leader skill for 10 cores of its element, or raises it (30, 50, 100, 200 cores) up to level 5.</summary>
    JsonNode LeaderLevel(Request r, JsonObject c, bool open)
    {
        var leaders = c["data"]["leader"] as JsonArray;
        var leader = open ? null : Owned(c, "leader", r["leader_id"], "leader_id");
        var row = Row("LeaderSkillInfoList", open ? r["skill_id"] : (string)leader?["id"]);
        if (row == null) return Error(404, "no such leader skill");
        if (open && leaders.Any(l => (string)l["id"] == (string)row["Id"])) return Error(408, "the leader skill is open already");
        int lv = open ? 0 : (int)leader["level"];
        if (lv >= 5) return Error(409, "the leader skill is at its top level");
        int need = lv == 1 ? 30 : lv == 2 ? 50 : lv == 3 ? 100 : lv == 4 ? 200 : 10;
        var core = Owned(c, "material", r["material_id"]);
        if (core == null || (string)core["id"] != (string)row["Attr"] + "Core") return Error(404, "no such core");
        if ((int)core["count"] < need) return Error(304, "not enough cores");
        core["count"] = (int)core["count"] - need;
        if (open) leaders.Add(leader = new JsonObject { ["leader_id"] = "l" + nextId++, ["char_id"] = (string)c["info"]["char_id"], ["id"] = (string)row["Id"], ["attr"] = (string)row["Attr"] });
        leader["level"] = lv + 1;
        c["info"]["leader_skill"] = (string)leader["id"];
        return Ok(new JsonObject { ["leader"] = leader.DeepClone() });
    }
}
