using System.Collections.Generic;

/// <summary>
/// The buffs the player has running, from the "buff_info" lists of the server's replies. The
/// details of a VIP buff (its stat Type and percent Value) come from VipBuffData by id.
/// </summary>
public class BuffManager
{
    static List<UsingBuffInfo> usingBuffs = new List<UsingBuffInfo>();

    /// <summary>The VIP buff types that raise a battle stat.</summary>
    static readonly string[] statTypes = { "Attack", "Defence", "Hp", "Evade", "Critical" };

    public static void Clear()
    {
        usingBuffs.Clear();
    }

    /// <summary>The character data's "buff_info" replaces every buff held.</summary>
    public static void ParseUsingBuffInfo(JSONObject char_data)
    {
        Clear();
        JSONObject list = char_data["buff_info"];
        for (int i = 0; i < list.Count; i++)
        {
            AddOrUpdate(list[i]);
        }
    }

    /// <summary>A buff already held (same id) takes the new value and time.</summary>
    public static void AddOrUpdate(JSONObject buff)
    {
        string id = buff["id"].str;
        UsingBuffInfo info = GetBuffinfo(id);
        if (info == null)
        {
            info = new UsingBuffInfo();
            info.id = id;
            usingBuffs.Add(info);
        }
        info.value = buff.HasField("value") ? (int)buff["value"].n : 0;
        info.prog_time = buff.HasField("prog_time") ? (int)buff["prog_time"].n : 0;
    }

    public static UsingBuffInfo GetBuffinfo(string id)
    {
        return usingBuffs.Find(b => b.id == id);
    }

    /// <summary>The VIP buff of this id, when the player has it running; otherwise null.</summary>
    public static VipBuff GetUsingVipBuff(string id)
    {
        if (GetBuffinfo(id) == null) return null;
        return VipBuffData.VipBuffInfoList.Find(v => v.Id == id);
    }

    /// <summary>The running VIP buffs that raise a battle stat.</summary>
    public static List<VipBuff> GetUsingVipBuffsForStatBuff()
    {
        List<VipBuff> list = new List<VipBuff>();
        foreach (UsingBuffInfo info in usingBuffs)
        {
            VipBuff vip = GetUsingVipBuff(info.id);
            if (vip != null && System.Array.IndexOf(statTypes, vip.Type) >= 0) list.Add(vip);
        }
        return list;
    }

    /// <summary>The buffs a VIP level brings, those of the levels below included.</summary>
    public static List<VipBuff> GetVipBuffs(int vipLv)
    {
        return VipBuffData.GetBuffs(vipLv);
    }
}
