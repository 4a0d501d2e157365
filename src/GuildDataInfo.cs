/*
 * Data holders for a guild, its owned buffs, its members and its pending join requests.
 * GuildManager fills GuildDataInfo through JSONSerializer.Deserialize and builds member entries by
 * hand. GetBuff finds a buff by id and counts it as owned only when its level is above zero.
 */
using System.Collections.Generic;

public class GuildOwnBuffInfo {
    public string id;
    public int level;
    public float value;
}

public class GuildDataInfo {
    public string char_id;
    public string nick_name;

    public string guild_id;
    public string guild_name;

    public int level;
    public int point;

    public int people;
    public int max_people;

    /// <summary>
    /// Starts as an empty list rather than null, so GetBuff and GuildInfo.setData can loop over it
    /// before any buff is added.
    /// </summary>
    public List<GuildOwnBuffInfo> buff_list = new List<GuildOwnBuffInfo>();

    public string notification;
    public int guild_rank;
    public int request_count;

    public string created;

    /// <summary>
    /// Returns the first entry whose id matches, but returns null when that entry's level is 0 or
    /// below. Only an id absent from the list logs an error, so a null result alone doesn't tell
    /// the two cases apart.
    /// </summary>
    public GuildOwnBuffInfo GetBuff(string id)
    {
        for(int i=0; i<buff_list.Count; i++)
        {
            GuildOwnBuffInfo info = buff_list[i];
            if(info.id == id)
            {
                if(info.level > 0)
                {
                    return info;
                }
                else
                {
                    return null;
                }
            }
        }

        TELSAVAN.LogError("GetBuff " + id);
        return null;
    }
}

public class GuildMemberInfo
{
    public string char_id;
    public string nick_name;
    public string grade;
    public int point;
    public int last_time;
}
public class GuildMemberRequestInfo
{
    public string request_id;
    public string char_id;
    public string nick_name;
    public int created;
}
