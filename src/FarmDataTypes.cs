using UnityEngine;
using System;
using System.Collections.Generic;
using fastJSON;
#region Data

//시드
public class SeedInfo
{
    public string Id; // 씨앗 종류로  id 는 monster id 이다. 
    public string Item;  // item_type 이다. 
    public string Name;     // Multi-language 적용 화면 표현에만 사용함.
    public int Price;    // 100 ~ 9999
    public string Icon;  // 씨앗 아이콘.. Resource 명.
    public int Base_grow_time;  // 시간 단위는 분이다. 
    public int Lv_dec_time;     // 시간 단위는 분이다. 
    public string Study_paper;  // 스킬 북 , farm 시 필요한 스킬북 
    public string Model;        // 밭들에 심어졌을 때 생기는 모델 
}

// json 의 내용입니다. 
public class MyYardData
{
    public int field_num;
    public string seed_id;
    /// <summary>
    /// left_time and total_time are compared against Update's per-frame real-time seconds.
    /// </summary>
    public float left_time; // 전체 시간 대비 남은 시간 Farm 벗어나도 OK , 게임이 종료되었을 경우에는 
    public float total_time;
    public DateTime finish_time; // 농사 끝난 시간의 Notify 예약때 실시간 갱신.
    // 농사 완료시에는 finish_time, left_time, total_time, seed_id 는 초기화 합니다. 
    public string thief_id;
}

public class FarmExpansionData
{
    public int Lv;
    public int MaxFarm;
    public int Price;
    public string PriceType;
}

public class FarmLevelExpInfo
{
    public int Lv;
    public int MinExp;
    public int MaxExp;
}

public class FARM_SKILL_POINT_DATA
{
    public int Lv;
    public int Value;
    public int Point;
}

public class FARM_SKILL_DATA
{
    public string id;          // 스킬 ID 
    public string name;

    public List<FARM_SKILL_POINT_DATA> skill_data = new List<FARM_SKILL_POINT_DATA>();
}


#endregion


#region MonoBehaviour

internal class SeedTimeCouter : MonoBehaviour
{
    #region Create
    public static SeedTimeCouter __Instace = null;

    public static void Create()
    {
        // Only one counter is ever created, and DontDestroyOnLoad keeps it alive across scene
        // loads.
        if (__Instace == null)
        {
            GameObject go = new GameObject("SeedTimeCounter");
            DontDestroyOnLoad(go);


            __Instace = go.AddComponent<SeedTimeCouter>();
        }
    }
    #endregion


    void Update()
    {
        // Dividing by timeScale counts real seconds whatever the game speed; for example, 0.032 s
        // of delta at timeScale 2 is 0.016 s. The count pauses while timeScale is 0.
        var process = Time.timeScale > 0.0f ? Time.deltaTime / Time.timeScale : 0.0f;

        foreach (MyYardData data in FarmData.ms_MyYardData)
        {
            // Yards that have a thief_id set, or that have already reached zero, are not counted
            // down.
            if (string.IsNullOrEmpty(data.thief_id) && data.left_time > 0.0f)
            {
                data.left_time -= process;

                // The notification is raised only on the frame where left_time first drops to zero
                // or below, because after that the left_time > 0 check skips the yard.
                if (data.left_time <= 0.0f)
                {
                    data.finish_time = System.DateTime.Now;
                    PecoNotifySystem.AddFarmHarvestNotify(data);
                }
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus) OnApplicationQuit();
    }

    void OnApplicationQuit()
    {
        
    }
}
#endregion
