using UnityEngine;

/// <summary>
/// A buff the player has running (a bought booster or a VIP buff), as the server lists it in
/// "buff_info". prog_time is the time left in seconds, counted down from when it arrived.
/// </summary>
public class UsingBuffInfo
{
    public string id;
    public int value;

    float endTime;

    public int prog_time
    {
        get { return (int)Mathf.Clamp(endTime - Time.realtimeSinceStartup, 0f, float.MaxValue); }
        set { endTime = Time.realtimeSinceStartup + value; }
    }
}
