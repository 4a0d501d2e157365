// Stand-in for the game server: the options' routes (retiring the account, coupons) and the operator accounts.
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    /// <summary>The operator accounts (--gm), which /auth answers with grade 1.</summary>
    public readonly HashSet<string> GameMasters = new();
    readonly Dictionary<Account, HashSet<string>> usedCoupons = new();
    JsonObject coupons;

    partial void AddOptionRoutes()
    {
        routes["/user_secede"] = r => Authed(r, a =>
        {
            accounts.Remove(a.Id);
            foreach (var s in sessions.Where(s => s.Value == a).Select(s => s.Key).ToArray()) sessions[s] = null;
            Log($"[server] account {a.Id} and its {a.Chars.Count} character(s) removed");
            return Ok();
        });
        routes["/coupon_use"] = r => Authed(r, a => CouponUse(r, a));
    }

    /// <summary>A coupon of the server's file (coupons.json beside the patch folder) gives its gold and crystals
    /// to the character, once per account.</summary>
    JsonNode CouponUse(Request r, Account a)
    {
        coupons ??= JsonNode.Parse(File.ReadAllText(Path.Combine(patchDir, "..", "coupons.json"))).AsObject();
        string code = r["coupon_id"].Trim().ToUpperInvariant();
        if (code == "") return Error(401, "enter a coupon code");
        if (coupons[code] is not JsonObject reward) return Error(402, "unknown coupon code");
        if (!usedCoupons.TryGetValue(a, out var used)) usedCoupons[a] = used = new HashSet<string>();
        if (used.Contains(code)) return Error(403, "this coupon was already used");
        if (Char(a, r["char_id"]) is not JsonObject c) return Error(202, "no such character");
        used.Add(code);
        c["info"]["gold"] = (int)c["info"]["gold"] + (int)reward["gold"];
        c["info"]["crystal"] = (int)c["info"]["crystal"] + (int)reward["crystal"];
        return Ok(new JsonObject { ["gold"] = (int)c["info"]["gold"], ["crystal"] = (int)c["info"]["crystal"] });
    }
}
