/*
 * Holds server-supplied tuning values as static fields, plus a timed bonus event. Load and SetEvt
 * deserialize JSON into the class. SetEvt first puts a fresh HotTimeEventInfo in EventData and, if
 * the event has time left, makes sure the persistent HotTimeEventTimer exists. The timer counts
 * prog_time down each frame and clears EventData when it runs out; after that, HasHotEvent and
 * GetHotTimeData report no event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using fastJSON;

public class HotTimeData
{
    public string EventId; // 이벤트 ID
    public int Value; // 이벤트 수치
}

public class HotTimeEventInfo
{
    public string id;
    public string desc;

    public float prog_time;
    public List<HotTimeData> hot_time_event = new List<HotTimeData>();

}

class HotTimeEventTimer : MonoBehaviour
{
    public static HotTimeEventTimer __Instace = null;

    /// <summary>
    /// Creates the timer object only once and keeps it across scene loads. Later calls reuse the
    /// existing instance, even after an event has ended.
    /// </summary>
    public static void Create()
    {
        if (__Instace == null)
        {
            GameObject tempGameObject = new GameObject("HotTimeEventTimer");
            GameObject.DontDestroyOnLoad(tempGameObject);
            __Instace = tempGameObject.AddComponent<HotTimeEventTimer>();
        }
    }

    void Update()
    {
        if(ServerValueListData.EventData == null)
            return;

        // A zero time scale would make the division below divide by zero, so the countdown pauses
        // instead.
        if (Time.timeScale <= 0)
            return;

        if(ServerValueListData.EventData.prog_time > 0)
        {
            // Time.deltaTime is scaled, so dividing by timeScale gives real seconds: at timeScale
            // 2, a 0.016 s frame reports 0.032 and 0.016 is subtracted.
            float delta = Time.deltaTime / Time.timeScale;
            ServerValueListData.EventData.prog_time -= delta;
            if(ServerValueListData.EventData.prog_time <=0)
            {
                //타임 종료
				ServerValueListData.EventData = null;
            }
        }

    }
}

public class ServerValueListData : GameData
{
	
	static public float CorrectionValue;
	static public float CorrectionDmg;
	static public float CorrectionCri;
	static public float CorrectionEvade;
	static public float UpgradeNormalPrice;
	static public float UpgradeMagicPrice;
	static public float UpgradeRarePrice;
	static public float UpgradeUniquePrice;
	static public float UpgradeGoldValue;
	static public float UpgradeMaterialValue;
	static public float GrowMaxExp;
	static public float GrowSetValue;
	static public float PriceGrow;
	static public string Channel;
	static public float MonsterCoreCompletedOne;
	static public float MonsterCoreCompletedTwo;
	static public float MonsterCoreCompletedThree;
	static public float NormalMaxLevel;
	static public float MagicMaxLevel;
	static public float RareMaxLevel;
	static public float UniqueMaxLevel;
    static public string CafeLink;
    static public string PlayStoreLink;
	static public float MoveSyncRate = 1f;
	static public string bannedApkList = string.Empty;
    static public HotTimeEventInfo EventData = null;

    public class EventLinkData
    {
        public string image_url;
        public string link_url;
        public Texture2D texture;
		public bool bSkip = false;
    }

	static public List<EventLinkData> EventLink = new List<EventLinkData>();

	public static void Load(JSONObject json)
    {
		JSONSerializer.Deserialize<ServerValueListData>(json.ToString());
		TELSAVAN.Log("[ ServerValueListData ] Loaded!");
    }

	/// <summary>
	/// Grades 1 and 2 map to their own values, and every other grade, including 0 or negatives,
	/// uses the third. The float is truncated, so 2.9 becomes 2.
	/// </summary>
	public static int CoreCount(int grade)
	{	
		if (grade == 1)
		{
			return (int)MonsterCoreCompletedOne;
		}
		else if( grade ==2 )
		{
			return (int)MonsterCoreCompletedTwo;
		}
		return (int)MonsterCoreCompletedThree;
		
	}

    public static void SetEvt( string json )
    {
        EventData = new HotTimeEventInfo();
        JSONSerializer.Deserialize<ServerValueListData>( json );
        // When prog_time is 0 or less, EventData stays set but no timer is created, and
        // HasHotEvent reports false.
        if (EventData.prog_time > 0)
            HotTimeEventTimer.Create();
    }

    public static bool HasHotEvent()
    {
        if (EventData != null && EventData.prog_time > 0 && EventData.hot_time_event.Count > 0)
            return true;

        return false;
    }
    /// <summary>
    /// Applies the same guard as HasHotEvent, then returns the first entry whose EventId equals
    /// type, or null when none does.
    /// </summary>
    public static HotTimeData GetHotTimeData(string type)
    {
        if (EventData == null || EventData.prog_time <= 0 || EventData.hot_time_event.Count <= 0)
            return null;

        foreach (HotTimeData hot in EventData.hot_time_event)
        {
            if(hot.EventId == type)
                return hot;
        }

        return null;
    }

}
