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
        routes["/immediate_price"] = r => Selected(r, c => Priced(r, c) is JsonObject item
            ? Ok(new JsonObject { ["up_count"] = ((int?)c["instant_ups"] ?? 0), ["total_price"] = InstantPrice(item) }) : Error(404, "no such item"));
        routes["/ally_evolve_check"] = r => Selected(r, c => Evolving(r, c) is JsonObject m
            ? Ok(new JsonObject { ["evolve"] = Evolved(c, (JsonObject)m.DeepClone()) }) : Error(404, "no such monster"));
        routes["/ally_evolve"] = r => Selected(r, c => Evolve(r, c));
        routes["/ally_created"] = r => Selected(r, c => Created(r, c));
        routes["/ally_compose"] = r => Selected(r, c => Compose(r, c));
        routes["/ally_recompose"] = r => Selected(r, c => Recompose(c));
        routes["/item_created"] = r => Selected(r, c => ItemCreated(r, c));
    }

    /// <summary>The cores an ally monster of the grade is made from (the game reads them from /get_version_list).</summary>
    public static int CoreCount(int grade) => grade <= 1 ? 10 : grade == 2 ? 20 : 30;
    static int Count(JsonObject c, string id) => List(c, "material").OfType<JsonObject>().Where(i => (string)i["id"] == id).Sum(i => (int)i["count"]);
    static bool BagFull(JsonObject c) => ItemLists.Sum(l => List(c, l).Count) >= (int)c["info"]["max_inven"];
    static bool AlliesFull(JsonObject c) => List(c, "monster").Count >= (int)c["info"]["max_ally"];
    /// <summary>What evolves: the monster of the id, or the hero (its info) when the id is empty.</summary>
    static JsonObject Evolving(Request r, JsonObject c) => r["monster_id"] == "" ? (JsonObject)c["info"] : Find(c, "monster", r["monster_id"]);
    /// <summary>A grade up: a monster's stats follow its grade; the hero's rise by half a level's step of its class.</summary>
    JsonObject Evolved(JsonObject c, JsonObject m)
    {
        m["grade"] = (int)m["grade"] + 1;
        if (m["char_class"] == null) return MonsterStats(m);
        string stat = (string)Table("HeroStatInfoList").FirstOrDefault(h => (string)h["Id"] == (string)m["char_class"])?["Stat"];
        var s = Table("ClassStatInfoList").FirstOrDefault(t => (string)t["Id"] == stat) ?? new JsonObject();
        foreach (var (k, v) in new[] { ("attack", "VarAttack"), ("defence", "VarDefence"), ("hp", "VarHp") }) m[k] = (int)m[k] + ((int?)s[v] ?? 0) / 2;
        return m;
    }
    JsonNode EvolveRow(JsonObject m) => ((Table("EvolveInfoList").FirstOrDefault(t => (string)t["Class"] == (string)m["class"])?["GradeList"] as JsonArray) ?? new JsonArray())
        .FirstOrDefault(g => (int)g["Grade"] == (int)m["grade"]);

    /// <summary>Evolves a monster a grade up: paid with the grade's gold, materials and its own cores, or with crystals.</summary>
    JsonNode Evolve(Request r, JsonObject c)
    {
        var m = Evolving(r, c);
        if (m == null) return Error(404, "no such monster");
        var row = EvolveRow(m);
        if (row == null) return Error(450, "the monster can't evolve further");
        var reply = new JsonObject();
        if (r["type"] == "Crystal")
        {
            int price = InstantPrice(m), crystal = (int)c["info"]["crystal"] - price;
            if (crystal < 0) return Error(441, "not enough crystal");
            c["info"]["crystal"] = crystal;
            reply["crystal"] = crystal;
        }
        else
        {
            string core = m["char_class"] == null ? (string)m["id"] + "Core" : "LeaderCore";
            var need = Needs(row).Append((core, (int?)row["CoreCount"] ?? 0)).Where(n => n.Item2 > 0).ToList();
            if (Gold(c) < (int)row["Price"]) return Error(442, "not enough gold");
            if (need.Any(n => Count(c, n.Item1) < n.Item2)) return Error(443, "not enough materials");
            foreach (var n in need) TakeMaterial(c, n.Item1, n.Item2);
            int gold = Gold(c) - (int)row["Price"];
            c["info"]["gold"] = gold;
            reply["gold"] = gold;
        }
        reply[m["char_class"] == null ? "monster" : "char_info"] = Evolved(c, m).DeepClone();
        return Ok(reply);
    }
    static IEnumerable<(string, int)> Needs(JsonNode row) =>
        (row["MaterialList"] as JsonArray ?? new JsonArray()).Select(n => ((string)n["Id"], (int)n["Count"]));

    /// <summary>A monster made from its cores (an item "&lt;id&gt;Core"), as many as its grade needs.</summary>
    JsonNode Created(Request r, JsonObject c)
    {
        var row = Table("MonsterAllyInfoList").FirstOrDefault(t => (string)t["Id"] == r["monster_id"]);
        if (row == null) return Error(404, "no such monster");
        int cores = CoreCount((int?)row["Grade"] ?? 1);
        if (Count(c, r["monster_id"] + "Core") < cores) return Error(443, "not enough cores");
        if (AlliesFull(c)) return Error(451, "no room for another monster");
        TakeMaterial(c, r["monster_id"] + "Core", cores);
        var m = Monster(row, (string)c["info"]["char_id"]);
        List(c, "monster").Add(m);
        return Ok(new JsonObject { ["monster"] = m.DeepClone() });
    }

    /// <summary>Two owned monsters of one grade composed: both are taken and the price paid; by the grade's rate a
    /// monster of the next grade (a random one of the table) is made; the compose is kept for one recompose.</summary>
    JsonNode Compose(Request r, JsonObject c)
    {
        var ids = Data(r["monster_id"]).Select(i => (string)i).ToList();
        var ms = ids.Select(i => Find(c, "monster", i)).ToList();
        if (ms.Count != 2 || ms.Any(m => m == null)) return Error(404, "no such monster");
        if (ids[0] == ids[1] || (int)ms[0]["grade"] != (int)ms[1]["grade"]) return Error(452, "two monsters of one grade are needed");
        int grade = (int)ms[0]["grade"] + 1;
        var row = Table("ComposeMonsterInfoList").FirstOrDefault(t => (int)t["Grade"] == grade);
        if (row == null) return Error(453, "no compose of that grade");
        var reply = new JsonObject();
        bool crystal = r["type"] == "Crystal";
        if (!Pay(c, reply, crystal ? "crystal" : "gold", (int)row["Price"][crystal ? 1 : 0]["Value"]))
            return crystal ? Error(441, "not enough crystal") : Error(442, "not enough gold");
        foreach (var m in ms) Dismiss(c, m);
        if (Random.Shared.Next(100) < (int)row["Rate"]) reply["monster"] = Composed(c, grade);
        c["last_compose"] = new JsonObject { ["grade"] = grade, ["monster"] = (string)reply["monster"]?["item_id"] };
        return Ok(reply);
    }

    /// <summary>The last compose once more, sure to succeed, for crystals: the monster it made, if any, gives way to the
    /// new one (the game drops it from its list at the retry).</summary>
    JsonNode Recompose(JsonObject c)
    {
        var row = Table("ComposeMonsterInfoList").FirstOrDefault(t => (int)t["Grade"] == ((int?)c["last_compose"]?["grade"] ?? 0));
        if (row == null) return Error(454, "no compose to retry");
        var reply = new JsonObject();
        if (!Pay(c, reply, "crystal", (int)row["Price"][1]["Value"])) return Error(441, "not enough crystal");
        if (Find(c, "monster", (string)c["last_compose"]["monster"]) is JsonObject made) Dismiss(c, made);
        c.Remove("last_compose");
        reply["monster"] = Composed(c, (int)row["Grade"]);
        return Ok(reply);
    }

    JsonNode Composed(JsonObject c, int grade)
    {
        var rows = Table("MonsterAllyInfoList").Where(t => ((int?)t["Grade"] ?? 1) == grade).ToList();
        if (rows.Count == 0) rows = Table("MonsterAllyInfoList").ToList();
        var m = Monster(rows[Random.Shared.Next(rows.Count)], (string)c["info"]["char_id"]);
        m["grade"] = grade;
        List(c, "monster").Add(MonsterStats(m));
        return m.DeepClone();
    }

    /// <summary>Takes the price in gold or crystal, if the character has it, and puts the new balance in the reply.</summary>
    static bool Pay(JsonObject c, JsonObject reply, string money, int price)
    {
        int left = (int)c["info"][money] - price;
        if (left < 0) return false;
        c["info"][money] = left;
        reply[money] = left;
        return true;
    }

    /// <summary>An item made from the ComposeItemData row's materials and price.</summary>
    JsonNode ItemCreated(Request r, JsonObject c)
    {
        var row = Table("ComposeItemInfoList").FirstOrDefault(t => (string)t["Id"] == r["compose_id"]);
        if (row == null) return Error(404, "no such item");
        var need = Needs(row).ToList();
        if (need.Any(n => Count(c, n.Item1) < n.Item2)) return Error(443, "not enough materials");
        if (BagFull(c)) return Error(455, "the bag is full");
        string list = (string)row["Type"] == "Weapon" ? "weapon" : (string)row["Type"] == "Armor" ? "armor" : "accessory";
        var table = Table(list == "weapon" ? "WeaponInfoList" : list == "armor" ? "ArmorInfoList" : "AccessoryInfoList");
        var item = Item(new JsonArray(table.Where(t => (string)t["Id"] == r["compose_id"]).Select(t => t.DeepClone()).ToArray()), "", (string)c["info"]["char_id"]);
        if (item == null) return Error(404, "no such item");
        var reply = new JsonObject();
        if (!Pay(c, reply, "gold", (int?)row["Price"] ?? 0)) return Error(442, "not enough gold");
        foreach (var n in need) TakeMaterial(c, n.Item1, n.Item2);
        List(c, list).Add(item);
        reply[list] = item.DeepClone();
        return Ok(reply);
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
        // Each grade above the first adds half a level's step.
        int V(string k) => ((int?)s[k] ?? 0) + (2 * up + (int)m["grade"] - 1) * ((int?)s["Var" + k] ?? 0) / 2;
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
                Dismiss(c, Find(c, "monster", id));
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

    /// <summary>A monster leaves the character, and the party groups it stood in.</summary>
    static void Dismiss(JsonObject c, JsonObject m)
    {
        List(c, "monster").Remove(m);
        foreach (var g in (c["groups"] as JsonObject ?? new JsonObject()).Select(p => p.Value))
            foreach (string slot in Slots) if ((string)g[slot] == (string)m["item_id"]) g[slot] = "";
    }

    /// <summary>The character's data as its selection gives it, with the party groups kept for it (the arena's aside).</summary>
    static JsonNode CharData(JsonObject c)
    {
        var data = c["data"].DeepClone();
        data["group_list"] = new JsonArray((c["groups"] as JsonObject ?? new JsonObject()).Where(g => !g.Key.StartsWith("Arena")).Select(g => g.Value.DeepClone()).ToArray());
        return data;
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
    static int InstantPrice(JsonObject item) => item["item_lv"] != null ? 30 * (int)item["item_lv"] : 50 * (int)item["grade"];
    static JsonObject Priced(Request r, JsonObject c) => r["type"] != "Monster" ? Owned(c, r["item_id"])
        : r["item_id"] == "" ? (JsonObject)c["info"] : Find(c, "monster", r["item_id"]);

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
            if (need.Any(n => Count(c, n.Id) < n.Count))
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
