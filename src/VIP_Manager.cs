/*
 * Holds the player's VIP level, crystal experience and each daily use count with its maximum in
 * static fields, filled from the server's VIP response. GetVipInfo sends a request only when the
 * reset countdown has run out or isForce is set; otherwise it runs the callback at once.
 * RecvVipData copies every field, refreshes the level shown in the UI and starts a SecTimer
 * listener that counts reset_prog_time down and fetches again when it reaches zero. CheckLimit
 * compares the current VIP level's table entry with the level a feature requires.
 */
using UnityEngine;

public class VIP_Manager : MonoBehaviour {
    public static int vip_lv;                        // VIP
    public static int exp_crystal;                   // VIP
    public static int stamina_buy_count;
    public static int max_stamina_buy_count;
    public static int gold_buy_count;
    public static int max_gold_buy_count;
    public static int dungeon_reset_count;
    public static int max_dungeon_reset_count;
    public static int arena_reset_count;
    public static int max_arena_reset_count;
    public static int revive_count;
    public static int max_revive_count;
    public static int guild_mine_gather_count;
    public static int max_guild_mine_gather_count;
    public static int worship_count;
    public static int max_worship_count;
    public static int crusade_count;
    public static int max_crusade_count;
    private static System.Action<ZEvent> bgt;
    private static bool secTimerRegistered;

    /// <summary>
    /// Starts at -1, so the first GetVipInfo call always sends a request.
    /// </summary>
    public static int reset_prog_time = -1;

    public static void GetVipInfo(System.Action callback = null, bool isForce = false, bool isShowLvUpPop = true) {
        // With reset_prog_time at 120 and isForce false, the callback runs without any request.
        if (reset_prog_time <= 0 || isForce) {
            ClientNet.webServer.REQ_VipCheck(delegate (int rcode, JSONObject data) {
                // A nonzero rcode leaves all fields unchanged and skips the callback.
                if (rcode != 0) {
                    return;
                }

                RecvVipData(data, isShowLvUpPop);

                if (callback != null) {
                    callback();
                }
            });
        } else {
            if (callback != null) {
                callback();
            }
        }
    }

    public static void RecvVipData(JSONObject data, bool isShowLvUpPop = true) {
        if (data == null) {
            TELSAVAN.LogError("VIP == null");
            return;
        }

        // The previous level is kept so a rise can trigger the level-up popup below.
        int vipLv = vip_lv;

        // Each value is read as a JSON number and cast to int, which drops any fraction.
        vip_lv                          = (int)data["vip_lv"].n;
        exp_crystal                     = (int)data["exp_crystal"].n;
        stamina_buy_count               = (int)data["stamina_buy_count"].n;
        max_stamina_buy_count           = (int)data["max_stamina_buy_count"].n;
        gold_buy_count                  = (int)data["gold_buy_count"].n;
        max_gold_buy_count              = (int)data["max_gold_buy_count"].n;
        dungeon_reset_count             = (int)data["dungeon_reset_count"].n;
        max_dungeon_reset_count         = (int)data["max_dungeon_reset_count"].n;
        arena_reset_count               = (int)data["arena_reset_count"].n;
        max_arena_reset_count           = (int)data["max_arena_reset_count"].n;
        revive_count                    = (int)data["revive_count"].n;
        max_revive_count                = (int)data["max_revive_count"].n;
        guild_mine_gather_count         = (int)data["guild_mine_gather_count"].n;
        max_guild_mine_gather_count     = (int)data["max_guild_mine_gather_count"].n;
        worship_count                   = (int)data["worship_count"].n;
        max_worship_count               = (int)data["max_worship_count"].n;
        crusade_count                   = (int)data["crusade_count"].n;
        max_crusade_count               = (int)data["max_crusade_count"].n;
        reset_prog_time                 = (int)data["reset_prog_time"].n;

        var userProp = UI_Utill.GetComponentFromRoot<UserProperty>();
        if (userProp != null) {
            userProp.SetVipLevel(vip_lv);
        }

        var lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>();
        if (lobbyMain != null) {
            lobbyMain.SetVIP_Btn();
        }

        // The flag keeps a single SecTimer listener alive; it is cleared when the listener removes
        // itself.
        if (!secTimerRegistered) {
        secTimerRegistered = true;
        EventManager.addEventListener("SecTimer", delegate (ZEvent e) {
            // With reset_prog_time 3 and ticks of 1, the value goes 2, 1, 0. On the third tick the
            // listener is removed and the data is fetched again, and that response registers a new
            // listener.
            reset_prog_time -= (int)e._data;
            if (reset_prog_time <= 0) {
                EventManager.removeEventListener(e);
                secTimerRegistered = false;

                GetVipInfo(null);
            }

        });
        }

        // vip_lv starts at 0, so on the first response any level above 0 counts as a rise unless
        // isShowLvUpPop is false.
        if (isShowLvUpPop && vip_lv > vipLv) {
            PopVipLevelUp.pop();
        }
    }

    
    /// <summary>
    /// Writes the required level into lv and returns whether the current level's entry meets it.
    /// For example, Lv 4 against a required 5 returns false with lv set to 5.
    /// </summary>
    public static bool CheckLimit(string varName, ref int lv, int value = 0) {
        var vipInfo = VipInfoData.GetData(vip_lv);
        lv = VipInfoData.GetTrueLevel(varName, value);

        if (vipInfo.Lv < lv)
            return false;

        return true;
    }
     
}
