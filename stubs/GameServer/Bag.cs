// Stand-in for the game server: the bag, the party and the ally monsters (selling, reinforcing and upgrading items,
// growing monsters, the party groups), answered from the request, the character's kept state and the game data.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    static readonly string[] Slots = { "monster_one", "monster_two", "monster_three", "monster_four", "monster_five" };
    static readonly string[] ItemLists = { "weapon", "armor", "accessory", "material" };

    partial void AddBagRoutes()
    {
        routes["/user_sell"] = r => Selected(r, c => Sell(r, c));
        routes["/ally_change"] = r => Selected(r, c => Group(r, c, r["group_type"]));
        routes["/arena_group"] = r => Selected(r, c => Group(r, c, "Arena" + r["type"]));
        routes["/ally_grow"] = r => Selected(r, c => Grow(r, c));
        routes["/user_item_up_check"] = r => Selected(r, c => Owned(c, r["item_id"]) is JsonObject item
            ? Ok(new JsonObject { ["item"] = Raised(item) }) : Error(404, "no such item"));
        routes["/user_item_up"] = r => Selected(r, c => ItemUp(r, c));
        routes["/immediate_price"] = r => Selected(r, c => Owned(c, r["item_id"]) is JsonObject item
            ? Ok(new JsonObject { ["up_count"] = ((int?)c["instant_ups"] ?? 0), ["total_price"] = InstantPrice(item) }) : Error(404, "no such item"));
    }

    /// <summary>Routes of the selected character: the char_id the game sends with each request.</summary>
    static JsonNode Selected(Request r, Func<JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));

    static JsonArray List(JsonObject c, string name) => (JsonArray)(c["data"][name] ??= new JsonArray());
    static JsonObject Find(JsonObject c, string list, string id) =>
        List(c, list).OfType<JsonObject>().FirstOrDefault(i => (string)i["item_id"] == id);
    /// <summary>An owned weapon, armor, accessory or material by its item id.</summary>
    static JsonObject Owned(JsonObject c, string id) => ItemLists.Select(l => Find(c, l, id)).FirstOrDefault(i => i != null);
    static string ListOf(JsonObject c, JsonObject item) => ItemLists.First(l => List(c, l).Contains(item));
    static bool Equipped(JsonObject c, string id) =>
        new[] { "weapon_id", "armor_id", "earring_id", "necklace_id", "bracelet_id", "ring_id" }.Any(s => (string)c["info"][s] == id);
    static JsonArray Data(string json) => (JsonNode.Parse(json == "" ? "{}" : json)?["data"] as JsonArray) ?? new JsonArray();
    static int Gold(JsonObject c) => (int)c["info"]["gold"];

    /// <summary>A new ally monster of the table's row, at level 1 with its class stats.</summary>
    JsonObject Monster(JsonNode row, string charId)
    {
        if (row == null) return null;
        var m = new JsonObject
        {
            ["item_id"] = "m" + nextId++, ["char_id"] = charId, ["id"] = (string)row["Id"], ["class"] = (string)row["Class"],
            ["grade"] = (int?)row["Grade"] ?? 1, ["exp"] = 0, ["level"] = 1, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["armor_id"] = "", ["weapon_id"] = "", ["earring_id"] = "", ["necklace_id"] = "", ["bracelet_id"] = "", ["ring_id"] = "",
            ["skill_list"] = new JsonArray((row["SkillList"] as JsonArray ?? new JsonArray()).Select(s => (JsonNode)new JsonObject
            { ["id"] = (string)s["Id"], ["level"] = (int?)s["Level"] ?? 1, ["skill_type"] = (string)s["SkillType"], ["action"] = (bool?)s["Action"] ?? false, ["weapon_type"] = (string)s["WeaponType"] ?? "" }).ToArray()),
        };
        return MonsterStats(m);
    }

    /// <summary>The monster's stats at its level: its class row's base plus a step per level above the first.</summary>
    JsonObject MonsterStats(JsonObject m)
    {
        string stat = (string)Table("MonsterAllyInfoList").FirstOrDefault(t => (string)t["Id"] == (string)m["id"])?["Stat"];
        var s = Table("ClassStatInfoList").FirstOrDefault(t => (string)t["Id"] == stat) ?? new JsonObject();
        int up = (int)m["level"] - 1;
        int V(string k) => ((int?)s[k] ?? 0) + up * ((int?)s["Var" + k] ?? 0);
        m["hp"] = V("Hp"); m["attack"] = V("Attack"); m["defence"] = V("Defence");
        m["evade"] = V("Evade"); m["cri"] = V("Cri"); m["cri_dmg"] = V("CriDmg");
        m["battle_point"] = V("Attack") + V("Defence") + V("Hp") / 10;
        return m;
    }

    /// <summary>A stack of an owned material of the table's row.</summary>
    JsonObject Material(string id, int count, string charId)
    {
        var row = Table("MaterialInfoList").FirstOrDefault(t => (string)t["Id"] == id);
        return row == null ? null : new JsonObject
        {
            ["item_id"] = "i" + nextId++, ["char_id"] = charId, ["type"] = (string)row["Type"], ["id"] = id, ["grade"] = (string)row["Grade"],
            ["sell_price"] = (int?)row["SellPrice"] ?? 0, ["count"] = count, ["exp"] = (int?)row["Exp"] ?? 0,
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        };
    }

    /// <summary>Sells the listed items and monsters: all or nothing, an equipped item refused, the gold added.</summary>
    JsonNode Sell(Request r, JsonObject c)
    {
        var sold = Data(r["sell_data"]).OfType<JsonObject>().ToList();
        if (sold.Count == 0) return Error(410, "nothing to sell");
        int gold = 0;
        foreach (var s in sold)
        {
            string id = (string)s["item_id"];
            int count = (int?)s["count"] ?? 1;
            if ((string)s["type"] == "Monster")
            {
                if (Find(c, "monster", id) == null) return Error(404, "no such monster");
                continue;
            }
            var item = Owned(c, id);
            if (item == null) return Error(404, "no such item");
            if (Equipped(c, id)) return Error(411, "an equipped item can't be sold");
            if (count < 1 || count > ((int?)item["count"] ?? 1)) return Error(412, "not that many");
            gold += ((int?)item["sell_price"] ?? 0) * count;
        }
        foreach (var s in sold)
        {
            string id = (string)s["item_id"];
            if ((string)s["type"] == "Monster")
            {
                List(c, "monster").Remove(Find(c, "monster", id));
                foreach (var g in (c["groups"] as JsonObject ?? new JsonObject()).Select(p => p.Value))
                    foreach (string slot in Slots) if ((string)g[slot] == id) g[slot] = "";
                continue;
            }
            var item = Owned(c, id);
            int left = ((int?)item["count"] ?? 1) - ((int?)s["count"] ?? 1);
            if (left > 0 && item["count"] != null) item["count"] = left;
            else List(c, ListOf(c, item)).Remove(item);
        }
        c["info"]["gold"] = Gold(c) + gold;
        return Ok(new JsonObject { ["gold"] = Gold(c) });
    }

    /// <summary>A party group (or arena group): the hero and owned monsters in its five slots, none twice.</summary>
    static JsonNode Group(Request r, JsonObject c, string type)
    {
        if (type == "" || type == "Arena") return Error(420, "no group type");
        var ids = Slots.Select(s => r[s]).Where(id => id != "").ToList();
        if (ids.Any(id => id != "player" && Find(c, "monster", id) == null)) return Error(404, "no such monster");
        if (ids.Distinct().Count() != ids.Count) return Error(421, "a member can't stand twice");
        var g = new JsonObject { ["group_type"] = type, ["ally_formation"] = r["ally_formation"] };
        foreach (string s in Slots) g[s] = r[s];
        ((JsonObject)(c["groups"] ??= new JsonObject()))[type] = g;
        return Ok(g.DeepClone());
    }

    /// <summary>Grows a monster with materials that give exp: they are taken, its exp and level rise up to the hero's level.</summary>
    JsonNode Grow(Request r, JsonObject c)
    {
        var m = Find(c, "monster", r["monster_id"]);
        if (m == null) return Error(404, "no such monster");
        var fed = Data(r["material_data"]).OfType<JsonObject>().ToList();
        if (fed.Count == 0) return Error(430, "no materials");
        int exp = 0;
        foreach (var f in fed)
        {
            var item = Find(c, "material", (string)f["item_id"]);
            int count = (int?)f["count"] ?? 1;
            if (item == null || ((int?)item["exp"] ?? 0) == 0) return Error(404, "no such material");
            if (count < 1 || count > (int)item["count"]) return Error(412, "not that many");
            exp += (int)item["exp"] * count;
        }
        foreach (var f in fed)
        {
            var item = Find(c, "material", (string)f["item_id"]);
            int left = (int)item["count"] - ((int?)f["count"] ?? 1);
            if (left > 0) item["count"] = left; else List(c, "material").Remove(item);
        }
        m["exp"] = (int)m["exp"] + exp;
        m["level"] = Math.Min(LevelOf((int)m["exp"]), (int)c["info"]["level"]);
        return Ok(new JsonObject { ["monster"] = MonsterStats(m).DeepClone() });
    }

    /// <summary>The level of the exp: the first level whose accumulated exp it hasn't reached.</summary>
    int LevelOf(int exp)
    {
        int acc = 0, level = 1;
        foreach (var row in Table("LevelExpInfoList"))
        {
            acc += (int)row["Req_Exp"];
            level = (int)row["Lv"];
            if (exp < acc) break;
        }
        return level;
    }

    /// <summary>The upgrade row of the item's next level, null at its limit.</summary>
    JsonNode UpRow(JsonObject c, JsonObject item) => (int)item["item_lv"] >= (int)item["item_max_lv"] ? null
        : Table("ItemUpgradeInfoList").FirstOrDefault(t => (string)t["Type"] == ListOf(c, item) switch { "weapon" => "Weapon", "armor" => "Armor", _ => "Accessory" }
            && (int)t["Level"] == (int)item["item_lv"] + 1);
    static int InstantPrice(JsonObject item) => 30 * (int)item["item_lv"];

    /// <summary>The item one level up: its level and each stat it has raised by a tenth (at least one).</summary>
    static JsonObject Raised(JsonObject item)
    {
        var up = (JsonObject)item.DeepClone();
        up["item_lv"] = (int)item["item_lv"] + 1;
        foreach (string k in new[] { "attack", "defence" })
            if ((int?)item[k] is int v && v > 0) up[k] = v + Math.Max(1, v / 10);
        return up;
    }

    /// <summary>Reinforces an item by one level, paid with gold and the row's materials, or with crystals.</summary>
    JsonNode ItemUp(Request r, JsonObject c)
    {
        var item = Owned(c, r["item_id"]);
        if (item == null || ListOf(c, item) == "material") return Error(404, "no such item");
        var row = UpRow(c, item);
        if (row == null) return Error(440, "the item is at its limit");
        var reply = new JsonObject();
        if (r["type"] == "Crystal")
        {
            int price = InstantPrice(item);
            if ((int)c["info"]["crystal"] < price) return Error(441, "not enough crystal");
            int crystal = (int)c["info"]["crystal"] - price;
            c["info"]["crystal"] = crystal;
            reply["crystal"] = crystal;
            c["instant_ups"] = ((int?)c["instant_ups"] ?? 0) + 1;
        }
        else
        {
            if (Gold(c) < (int)row["Price"]) return Error(442, "not enough gold");
            var need = (row["MaterialList"] as JsonArray ?? new JsonArray()).Select(m => (Id: (string)m["Id"], Count: (int)m["Count"])).ToList();
            if (need.Any(n => List(c, "material").OfType<JsonObject>().Where(i => (string)i["id"] == n.Id).Sum(i => (int)i["count"]) < n.Count))
                return Error(443, "not enough materials");
            foreach (var n in need) TakeMaterial(c, n.Id, n.Count);
            int gold = Gold(c) - (int)row["Price"];
            c["info"]["gold"] = gold;
            reply["gold"] = gold;
        }
        if (Random.Shared.Next(100) < ((int?)row["Rate"] ?? 100))
            foreach (var p in Raised(item).ToList()) item[p.Key] = p.Value?.DeepClone();
        reply[ListOf(c, item)] = item.DeepClone();
        return Ok(reply);
    }

    static void TakeMaterial(JsonObject c, string id, int count)
    {
        foreach (var i in List(c, "material").OfType<JsonObject>().Where(i => (string)i["id"] == id).ToList())
        {
            int take = Math.Min(count, (int)i["count"]);
            count -= take;
            if ((int)i["count"] == take) List(c, "material").Remove(i); else i["count"] = (int)i["count"] - take;
        }
    }
}
