// Stand-in for the game server: the shop, summons, roulette, events and rewards, answered from the request, the
// character's kept state (its "shop" record: daily counts, stores, free draws, VIP exp, rewards taken) and the
// game data file. Crystals for real money are sold only through the store's payment, never here.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    readonly Random shopLuck = new();
    static string ShopDay => DateTime.Today.ToString("yyyy-MM-dd");
    static int ToNextDay => (int)(DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds;

    /// <summary>The price types and the character's field that pays each.</summary>
    static readonly Dictionary<string, string> PricePurse = new()
    {
        ["Crystal"] = "crystal", ["Gold"] = "gold", ["Friend"] = "friend_point", ["ArenaPoint"] = "arena_point",
        ["GuildCoin"] = "guild_coin", ["CrusadePoint"] = "crusade_point",
    };
    static readonly Dictionary<string, string> ShortMessage = new()
    {
        ["crystal"] = "크리스탈이 부족합니다.", ["gold"] = "골드가 부족합니다.", ["friend_point"] = "우정 포인트가 부족합니다.",
    };

    partial void AddShopRoutes()
    {
        routes["/crystal_data_load"] = r => ShopChar(r, c => Ok(new JsonObject { ["crystal"] = ProductRow("CrystalBuy")?.DeepClone() }));
        routes["/vip_check"] = r => ShopChar(r, c => Ok(VipState(c)));
        routes["/product_buy"] = r => ShopChar(r, c => ProductBuy(r, c));
        routes["/store_data_load"] = r => ShopChar(r, c => Ok(StoreSlots(c, r["store_type"], false)));
        routes["/store_buy"] = r => ShopChar(r, c => StoreBuy(r, c));
        routes["/store_reset"] = r => ShopChar(r, c => StoreReset(r, c));
        routes["/gacha_free_check"] = r => ShopChar(r, c => Ok(FreeDraws(c, new JsonObject())));
        routes["/gacha_item"] = r => ShopChar(r, c => Gacha(r, c));
        routes["/roulette_start"] = r => ShopChar(r, c => Roulette(r, c, false));
        routes["/mega_roulette_reward"] = r => ShopChar(r, c => Roulette(r, c, true));
        routes["/roulette_reward"] = r => ShopChar(r, c => RouletteReward(r, c));
        routes["/month_reward_sub"] = r => ShopChar(r, c => MonthRewardMore(c));
        routes["/vip_slogin"] = r => ShopChar(r, c => VipLogin(c));
    }

    JsonNode ShopChar(Request r, Func<JsonObject, JsonNode> handler) =>
        Authed(r, a => Char(a, r["char_id"]) is JsonObject c ? handler(c) : Error(202, "no such character"));

    /// <summary>The character's shop record; its daily counts start again each day.</summary>
    static JsonObject ShopState(JsonObject c)
    {
        var s = c["shop"] as JsonObject ?? (JsonObject)(c["shop"] = new JsonObject { ["vip_exp"] = 0 });
        if ((string)s["day"] != ShopDay)
        {
            s["day"] = ShopDay;
            s["stamina_bought"] = 0; s["gold_bought"] = 0; s["store_resets"] = 0; s["arena_resets"] = 0; s["dungeon_resets"] = 0;
        }
        return s;
    }
    /// <summary>VIP exp as bought crystals count it. The store stand-in sells none, so only a test's own call gives it.</summary>
    public void AddVipExp(string account, int exp) { lock (gate) AddCount(ShopState(accounts[account].Chars.First()), "vip_exp", exp); }
    static int AddCount(JsonObject s, string key, int n) => (int)(s[key] = ((int?)s[key] ?? 0) + n);

    JsonObject ProductRow(string id) => Table("ProductInfoList").FirstOrDefault(p => (string)p["Id"] == id) as JsonObject;
    JsonObject PriceRow(string productId, string subId) =>
        (ProductRow(productId)?["PriceInfo"] as JsonArray)?.FirstOrDefault(p => (string)p["SubId"] == subId) as JsonObject;

    /// <summary>Takes the price from the field that pays it; null when paid, else the refusal.</summary>
    static JsonNode PayPrice(JsonObject c, string priceType, int price, JsonObject reply)
    {
        if (price <= 0) return null;
        if (!PricePurse.TryGetValue(priceType ?? "", out string field)) return Error(407, "not sold for " + priceType);
        int have = (int?)c["info"][field] ?? 0;
        if (have < price) return Error(401, ShortMessage.GetValueOrDefault(field, "not enough " + priceType));
        reply[field] = (int)(c["info"][field] = have - price);
        return null;
    }

    /// <summary>The VIP level of the crystals counted so far, and today's purchase counts it allows.</summary>
    JsonObject VipState(JsonObject c)
    {
        var s = ShopState(c);
        int exp = (int)s["vip_exp"];
        var levels = Table("VipInfoList");
        var lv = levels.LastOrDefault(v => (int)v["MinExpCrystal"] <= exp) ?? levels.FirstOrDefault();
        int Of(string key) => (int?)lv?[key] ?? 0;
        int golds = (ProductRow("ProductGold")?["PriceInfo"] as JsonArray)?.Count ?? 0;
        return new JsonObject
        {
            ["vip_lv"] = Of("Lv"), ["exp_crystal"] = exp,
            ["stamina_buy_count"] = Of("StaminaBuyCount") - (int)s["stamina_bought"], ["max_stamina_buy_count"] = Of("StaminaBuyCount"),
            ["gold_buy_count"] = golds - (int)s["gold_bought"], ["max_gold_buy_count"] = golds,
            ["dungeon_reset_count"] = Of("DungeonResetCount") - (int)s["dungeon_resets"], ["max_dungeon_reset_count"] = Of("DungeonResetCount"),
            ["arena_reset_count"] = Of("ArenaResetCount") - (int)s["arena_resets"], ["max_arena_reset_count"] = Of("ArenaResetCount"),
            ["revive_count"] = Of("ReviveCount"), ["max_revive_count"] = Of("ReviveCount"),
            ["store_reset_count"] = Of("StoreResetCount") - (int)s["store_resets"], ["max_store_reset_count"] = Of("StoreResetCount"),
            ["guild_mine_gather_count"] = 0, ["max_guild_mine_gather_count"] = 0, ["worship_count"] = 0, ["max_worship_count"] = 0,
            ["crusade_count"] = 0, ["max_crusade_count"] = 0, ["reset_prog_time"] = ToNextDay,
        };
    }

    /// <summary>Stamina, gold, potions, skill points, buffs, the arena's tries and hero stages' resets for crystals or gold, each within today's count.</summary>
    JsonNode ProductBuy(Request r, JsonObject c)
    {
        var price = PriceRow(r["product_id"], r["sub_id"]);
        if (price == null) return Error(404, "no such product");
        if ((string)price["PriceType"] == "Cash") return Error(407, "this product is paid through the store");
        var s = ShopState(c);
        var vip = VipState(c);
        string id = r["product_id"];
        if (id == "ProductStamina" && (int)vip["stamina_buy_count"] <= 0 || id == "ProductGold" && (int)vip["gold_buy_count"] <= 0)
            return Error(403, "구매회수 소진");
        // Skill points are sold from the VIP level whose row allows it (SkillPointBuy).
        if (id == "ProductSkillPoint" && (bool?)Table("VipInfoList").FirstOrDefault(v => (int)v["Lv"] == (int)vip["vip_lv"])?["SkillPointBuy"] != true)
            return Error(403, "the VIP level is too low");
        bool arenaReset = r["sub_id"].StartsWith("ProductResetArena_");
        if (arenaReset && (int)vip["arena_reset_count"] <= 0) return Error(403, "오늘 초기화 모두 소진");
        // A hero stage's reset names the stage (its param), whose entries of the day come back in drop_item.reset.
        bool stageReset = r["sub_id"].StartsWith("ProductResetStage_");
        if (stageReset && !IsHeroStage(r["param"])) return Error(401, "no such hero stage");
        if (stageReset && (int)vip["dungeon_reset_count"] <= 0) return Error(403, "오늘 초기화 모두 소진");
        var reply = new JsonObject();
        if (PayPrice(c, (string)price["PriceType"], (int)(double)price["Price"], reply) is JsonNode refused) return refused;
        // A hero stage's entries of the day given back, within the VIP level's resets a day.
        if (stageReset) { AddCount(s, "dungeon_resets", 1); reply["drop_item"] = new JsonObject { ["reset"] = StageReset(c, r["param"]) }; }
        if (id == "ProductStamina") AddCount(s, "stamina_bought", 1);
        if (id == "ProductGold") AddCount(s, "gold_bought", 1);
        // The arena's tries of the day given back, within the VIP level's resets a day.
        if (arenaReset) { AddCount(s, "arena_resets", 1); reply["arena_limit"] = (int)(Record(c)["limit"] = ArenaTickets); }
        foreach (var p in price["Product"] as JsonArray ?? new JsonArray())
        {
            string type = (string)p["ProductType"];
            int count = (int?)p["Count"] ?? 0;
            if (type == "Stamina" && count == 0) count = Math.Max(0, (int)c["info"]["max_stamina"] - (int)c["info"]["stamina"]);
            if (type == "Buff")
            {
                string buff = r["param"] != "" ? r["param"] : (string)p["Id"];
                int hours = (int?)p["ExpireHour"] ?? 0;
                // The character data's buff list, as a login hands it to the game, each buff with its end time.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var buffs = c["data"]["buff_info"] as JsonArray ?? (JsonArray)(c["data"]["buff_info"] = new JsonArray());
                foreach (var old in buffs.Where(b => (string)b["id"] == buff || (long)b["end"] <= now).ToList()) buffs.Remove(old);
                var value = Table("BuffInfoList").FirstOrDefault(b => (string)b["Id"] == buff)?["Value"];
                buffs.Add(new JsonObject { ["id"] = buff, ["value"] = (int?)value ?? 0, ["end"] = now + (hours > 0 ? hours : 24) * 3600 });
                foreach (var b in buffs) b["prog_time"] = (int)((long)b["end"] - now);
                reply["buff_info"] = buffs.DeepClone();
            }
            else if ((NoRoom(c, type, 1) ?? GiveOne(c, type, (string)p["Id"], count, reply)) is JsonNode full) return full;
        }
        reply["vip_info"] = VipState(c);
        return Ok(reply);
    }

    /// <summary>Adds a reward to the character and its new total or record to the reply (see NoRoom for the room).</summary>
    JsonNode GiveOne(JsonObject c, string type, string id, int count, JsonObject reply)
    {
        JsonObject info = c["info"].AsObject(), data = c["data"].AsObject();
        string field = type switch
        {
            "Gold" => "gold", "Crystal" => "crystal", "Stamina" => "stamina", "Potion" => "potion", "Friend" or "FriendPoint" => "friend_point",
            "RouletteCoin" => "roulette_coin", "SkillPoint" => "skill_point", "GuildCoin" => "guild_coin", "ArenaPoint" => "arena_point", _ => null,
        };
        if (field != null) { reply[field] = AddCount(info, field, count); return null; }
        if (type == "VipExp") { AddCount(ShopState(c), "vip_exp", count); reply["vip_info"] = VipState(c); return null; }
        string group = type == "Monster" ? "monster" : type == "Material" ? "material" : type == "Weapon" ? "weapon" : type == "Armor" ? "armor" : "accessory";
        string table = type == "Monster" ? "MonsterAllyInfoList" : type + "InfoList";
        var row = Table(table).FirstOrDefault(t => (string)t["Id"] == id);
        if (row == null) return Error(404, "no such " + type.ToLower() + " " + id);
        var bag = data[group] as JsonArray ?? (JsonArray)(data[group] = new JsonArray());
        var record = group == "material" ? bag.FirstOrDefault(m => (string)m["id"] == id) as JsonObject : null;
        if (record != null) record["count"] = (int)record["count"] + count;
        else if (type == "Monster")
        {
            bag.Add(record = new JsonObject
            {
                ["item_id"] = "m" + nextId++, ["char_id"] = (string)info["char_id"], ["id"] = id, ["class"] = (string)row["Class"],
                ["grade"] = (int?)row["Grade"] ?? 1, ["exp"] = 0, ["level"] = 1, ["hp"] = 100, ["attack"] = 10, ["defence"] = 5, ["evade"] = 0,
                ["cri"] = 0, ["cri_dmg"] = 0, ["battle_point"] = 0, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["armor_id"] = "", ["weapon_id"] = "", ["earring_id"] = "", ["necklace_id"] = "", ["bracelet_id"] = "", ["ring_id"] = "",
                ["skill_list"] = new JsonArray((row["SkillList"] as JsonArray ?? new JsonArray()).Select(k => (JsonNode)new JsonObject
                { ["id"] = (string)k["Id"], ["level"] = (int?)k["Level"] ?? 1, ["skill_type"] = (string)k["SkillType"], ["action"] = (bool?)k["Action"] ?? false, ["weapon_type"] = (string)k["WeaponType"] }).ToArray()),
            });
        }
        else
        {
            bag.Add(record = Item(new JsonArray(row.DeepClone()), null, (string)info["char_id"]));
            if (group == "material") { record["count"] = count; record["exp"] = (int?)row["Exp"] ?? 0; }
        }
        var list = reply[group] as JsonArray ?? (JsonArray)(reply[group] = new JsonArray());
        list.Add(record.DeepClone());
        return null;
    }

    /// <summary>A store's six slots, drawn from the game's items at its currency's prices, kept until refreshed or the
    /// next day (its refresh hour, reset_time, is midnight).</summary>
    JsonObject StoreSlots(JsonObject c, string type, bool fresh)
    {
        var stores = ShopState(c)["stores"] as JsonObject ?? (JsonObject)(ShopState(c)["stores"] = new JsonObject());
        if (!fresh && stores[type] is JsonObject kept && (string)kept["day"] == ShopDay) return (JsonObject)kept.DeepClone();
        string currency = type switch { "FriendStore" => "Friend", "ArenaStore" => "ArenaPoint", "GuildStore" => "GuildCoin", "CrusadeStore" => "CrusadePoint", _ => null };
        var goods = new[] { "Weapon", "Armor", "Material" }.SelectMany(t => Table(t + "InfoList").Select(row => (t, row))).ToList();
        var slots = new JsonArray();
        for (int i = 0; i < 6 && goods.Count > 0; i++)
        {
            var (t, row) = goods[shopLuck.Next(goods.Count)];
            string pay = currency ?? (i % 2 == 0 ? "Gold" : "Crystal");
            slots.Add(new JsonObject
            {
                ["slot_num"] = i, ["Id"] = (string)row["Id"], ["count"] = t == "Material" ? 5 : 1, ["ProductType"] = t, ["PriceType"] = pay,
                ["Price"] = pay == "Gold" ? 500 * (i + 1) : pay == "Crystal" ? 10 * (i + 1) : 50 * (i + 1), ["ExpireHour"] = 0,
            });
        }
        stores[type] = new JsonObject { ["product_list"] = slots, ["reset_time"] = 0, ["day"] = ShopDay };
        return (JsonObject)stores[type].DeepClone();
    }

    JsonNode StoreBuy(Request r, JsonObject c)
    {
        var store = (ShopState(c)["stores"] as JsonObject)?[r["store_type"]];
        var slot = (store?["product_list"] as JsonArray)?.FirstOrDefault(s => ((int)s["slot_num"]).ToString() == r["slot_num"] && (string)s["Id"] == r["product_id"]);
        if (slot == null) return Error(404, "no such product in the store");
        if ((int)slot["count"] == 0) return Error(403, "sold out");
        if (NoRoom(c, (string)slot["ProductType"], 1) is JsonNode full) return full;
        var reply = new JsonObject();
        if (PayPrice(c, (string)slot["PriceType"], (int)slot["Price"], reply) is JsonNode refused) return refused;
        GiveOne(c, (string)slot["ProductType"], (string)slot["Id"], (int)slot["count"], reply);
        slot["count"] = 0;
        return Ok(reply);
    }

    JsonNode StoreReset(Request r, JsonObject c)
    {
        var price = PriceRow("ProductReset", r["sub_id"]);
        if (price == null) return Error(404, "no such product");
        if ((int)VipState(c)["store_reset_count"] <= 0) return Error(403, "오늘 초기화 모두 소진");
        var reply = new JsonObject();
        if (PayPrice(c, (string)price["PriceType"], (int)(double)price["Price"], reply) is JsonNode refused) return refused;
        AddCount(ShopState(c), "store_resets", 1);
        foreach (var kv in StoreSlots(c, r["store_type"], true)) reply[kv.Key] = kv.Value.DeepClone();
        reply["vip_info"] = VipState(c);
        return Ok(reply);
    }

    /// <summary>Seconds until each free draw, the next day after the last one.</summary>
    static JsonObject FreeDraws(JsonObject c, JsonObject reply)
    {
        var s = ShopState(c);
        reply["free_equip_gacha_reset"] = (string)s["free_Equip"] == ShopDay ? ToNextDay : 0;
        reply["free_monster_gacha_reset"] = (string)s["free_Monster"] == ShopDay ? ToNextDay : 0;
        return reply;
    }

    /// <summary>A draw: the price (or the day's free draw) taken, then random equipment or ally monsters from the game data.</summary>
    JsonNode Gacha(Request r, JsonObject c)
    {
        var price = PriceRow(r["product_id"], r["sub_id"]);
        var what = (price?["Product"] as JsonArray)?.FirstOrDefault();
        if (what == null || !r["product_id"].StartsWith("ProductGacha")) return Error(404, "no such summon");
        string kind = (string)what["ProductType"];
        if (NoRoom(c, kind == "Monster" ? "Monster" : "Weapon", (int)what["Count"]) is JsonNode full) return full;
        var reply = new JsonObject();
        if ((string)price["PriceType"] == "FriendFree")
        {
            if ((string)ShopState(c)["free_" + kind] == ShopDay) return Error(403, "the free summon is taken today");
            ShopState(c)["free_" + kind] = ShopDay;
        }
        else if (PayPrice(c, (string)price["PriceType"], (int)(double)price["Price"], reply) is JsonNode refused) return refused;
        reply["gacha_list"] = Draw(c, kind, (int)what["Count"], reply);
        return Ok(FreeDraws(c, reply));
    }

    /// <summary>count random equipment or ally monsters from the game data given; the list of what was drawn.</summary>
    JsonArray Draw(JsonObject c, string kind, int count, JsonObject reply)
    {
        var pool = kind == "Monster" ? Table("MonsterAllyInfoList").Select(m => ("Monster", m)).ToList()
            : new[] { "Weapon", "Armor" }.SelectMany(t => Table(t + "InfoList").Select(row => (t, row))).ToList();
        var drawn = new JsonArray();
        for (int i = 0; i < count; i++)
        {
            var (t, row) = pool[shopLuck.Next(pool.Count)];
            GiveOne(c, t, (string)row["Id"], 1, reply);
            var got = (reply[t == "Monster" ? "monster" : t.ToLower()] as JsonArray).Last();
            drawn.Add(new JsonObject
            {
                ["id"] = (string)row["Id"], ["item_id"] = (string)got["item_id"], ["type"] = t, ["count"] = 1, ["key"] = i + 1,
                ["grade"] = t == "Monster" ? null : (string)row["Grade"] ?? "Normal",
            });
        }
        return drawn;
    }

    /// <summary>Null when the bag (or the monster list) has room for n more, else the refusal.</summary>
    static JsonNode NoRoom(JsonObject c, string type, int n)
    {
        JsonObject info = c["info"].AsObject(), data = c["data"].AsObject();
        if (type == "Monster") return ((data["monster"] as JsonArray)?.Count ?? 0) + n > (int)info["max_ally"] ? Error(402, "the monster list is full") : null;
        if (type is not ("Weapon" or "Armor" or "Accessory" or "Material")) return null;
        int held = new[] { "weapon", "armor", "accessory", "material" }.Sum(g => (data[g] as JsonArray)?.Count ?? 0);
        return held + n > (int)info["max_inven"] ? Error(402, "the bag is full") : null;
    }

    /// <summary>A reward row of the game data ({Id, RewardType, Count}) given.</summary>
    JsonNode GiveRewardRow(JsonObject c, JsonNode reward, JsonObject reply) =>
        NoRoom(c, (string)reward["RewardType"], 1) ?? GiveOne(c, (string)reward["RewardType"], (string)reward["Id"], (int)reward["Count"], reply);

    /// <summary>A spin for a roulette coin: the server draws the slot by the rows' odds. The normal spin's reward waits
    /// for /roulette_reward under the spin's token; the mega spin, for a second coin, replaces it and is given at once.</summary>
    JsonNode Roulette(Request r, JsonObject c, bool mega)
    {
        var s = ShopState(c);
        int coins = (int?)c["info"]["roulette_coin"] ?? 0;
        if (coins <= 0) return Error(403, "no roulette coin");
        if (mega && (r["random_str"] == "" || (string)s["roulette"] != r["random_str"])) return Error(404, "no spin to raise");
        var slots = Table("DailyRewardInfoList").Where(d => ((string)d["Type"] == "Normal") != mega).ToList();
        if (slots.Count == 0) return Error(404, "no roulette");
        int roll = shopLuck.Next(Math.Max(1, slots.Sum(d => (int)d["RandValue"])));
        var slot = slots.FirstOrDefault(d => (roll -= (int)d["RandValue"]) < 0) ?? slots[^1];
        var reply = new JsonObject { ["reward_id"] = (string)slot["Id"], ["roulette_prog_time"] = 0 };
        if (!mega)
        {
            s["roulette"] = Guid.NewGuid().ToString("N");
            s["roulette_reward"] = (string)slot["Id"];
            reply["random_str"] = (string)s["roulette"];
        }
        else
        {
            s.Remove("roulette");
            if (GiveRewardRow(c, slot["Reward"], reply) is JsonNode refused) return refused;
        }
        reply["roulette_coin"] = (int)(c["info"]["roulette_coin"] = coins - 1);
        // The roulette's popup takes a material as one record.
        if (reply["material"] is JsonArray m) reply["material"] = m[0].DeepClone();
        return Ok(reply);
    }

    JsonNode RouletteReward(Request r, JsonObject c)
    {
        var s = ShopState(c);
        if (r["random_str"] == "" || (string)s["roulette"] != r["random_str"]) return Error(405, "the roulette reward is already taken");
        var slot = Table("DailyRewardInfoList").FirstOrDefault(d => (string)d["Id"] == (string)s["roulette_reward"]);
        var reply = new JsonObject { ["reward_id"] = (string)slot?["Id"] };
        if (slot != null && GiveRewardRow(c, slot["Reward"], reply) is JsonNode refused) return refused;
        s.Remove("roulette");
        if (reply["material"] is JsonArray m) reply["material"] = m[0].DeepClone();
        return Ok(reply);
    }

    /// <summary>Today's attendance reward once more, after it is taken and only once a day.</summary>
    JsonNode MonthRewardMore(JsonObject c)
    {
        var s = ShopState(c);
        if (!(bool)Month(c)["reward_check"]) return Error(406, "today's reward is not taken yet");
        if ((string)s["month_more"] == ShopDay) return Error(405, "today's extra reward is already taken");
        s["month_more"] = ShopDay;
        return Ok(new JsonObject { ["gold"] = AddCount(c["info"].AsObject(), "gold", MonthGold((int)c["month_days"])) });
    }

    /// <summary>The VIP login of the day: VIP exp by the days logged in a row, once a day (later logins get no "day"),
    /// and the VIP counters at every login.</summary>
    JsonNode VipLogin(JsonObject c)
    {
        var s = ShopState(c);
        if ((string)s["vip_login"] == ShopDay) return Ok(new JsonObject { ["vip_info"] = VipState(c) });
        int day = (string)s["vip_login"] == DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") ? ((int?)s["vip_day"] ?? 0) + 1 : 1;
        var rows = Table("VipLoginExpRewardInfoList");
        var row = rows.LastOrDefault(v => (int)v["Day"] <= day) ?? rows.FirstOrDefault();
        s["vip_login"] = ShopDay;
        s["vip_day"] = day;
        int exp = AddCount(s, "vip_exp", (int?)row?["VipExp"] ?? 0);
        return Ok(new JsonObject { ["day"] = day, ["exp_crystal"] = exp, ["vip_info"] = VipState(c) });
    }
}
