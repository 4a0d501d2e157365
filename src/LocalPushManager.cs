/*
 * Schedules device local notifications around the app going to the background. On resume, pending
 * reminders are cleared. On pause or quit, they are cleared and then rebuilt from the current
 * farm, stamina and skill-point state. Each reminder is gated by a PlayerPrefs toggle that
 * defaults to on. Pause events are ignored while the Login scene is loaded. GetTimeSpanInSec turns
 * an hour of day into seconds until its next occurrence.
 */
using UnityEngine;
using System;

public class LocalPushManager : MonoSingleton<LocalPushManager>
{
    private int _oneday = (60 * 60 * 24);

    public void onActivate()
    {
        PlatformServiceInst.Get().ClearLocalPush();
    }
    public void onDeactivate()
    {
        // Clearing first keeps repeated pauses from stacking copies of reminders registered on an
        // earlier pause.
        PlatformServiceInst.Get().ClearLocalPush();
        SetFarmPush();
        SetGuildMine();
        SetStaminaFull();
        SetSkillPointFull();
    }

    void OnApplicationQuit()
    {
        onDeactivate();
    }
    void OnApplicationPause(bool pauseStatus)
    {
        // While this scene is loaded, no reminders are cleared or scheduled.
        if (Application.loadedLevelName == "Login") return;

        if (pauseStatus == false)
        {
            onActivate();
        } 
        else
        {
            onDeactivate();
        }        
    }

    private void SetShopOpen()
    {
        bool SetPush = ExtendPlayerPrefs.GetBool("pushShopOpen", true);
        if (SetPush == false) return;

        int TimeSpan = GetTimeSpanInSec(8);
        PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("무료 스태미너를 받으려면 클릭하세요.매일보상에서 수령받을 수 있습니다."), TimeSpan, 8);
    }

    private void SetDailyStamina()
    {
        bool SetPush = ExtendPlayerPrefs.GetBool("pushDailyStamina", true);
        if (SetPush == false) return;

        int TimeSpan = GetTimeSpanInSec(12);
        PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("무료 스태미너를 받으려면 클릭하세요.매일보상에서 수령받을 수 있습니다."), TimeSpan, 12);
    }

	private void SetDailyCrystal()
	{
        bool SetPush = ExtendPlayerPrefs.GetBool("pushDailyCrystal", true);
        if (SetPush == false) return;

        int TimeSpan = GetTimeSpanInSec(18);
        PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("무료 스태미너를 받으려면 클릭하세요.매일보상에서 수령받을 수 있습니다."), TimeSpan, 18);
	}

    private void SetDailyGold()
    {
        bool SetPush = ExtendPlayerPrefs.GetBool("pushDailyGold", true);
        if (SetPush == false) return;

        int TimeSpan = GetTimeSpanInSec(22);
        PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("무료 스태미너를 받으려면 클릭하세요.매일보상에서 수령받을 수 있습니다."), TimeSpan, 22);
    }

    private void SetFarmPush()
    {
        if( PlayerHeros.Player == null ) return;
        bool SetPush = ExtendPlayerPrefs.GetBool("pushFarmHarvest", true);
        if (SetPush == false) return;

        // -1 means no candidate yet, and the loop keeps the smallest positive left_time among
        // seeded plots with no thief_id; plots with left_time 300, 0 and 120 give 120.
        float result = -1f;
        foreach ( MyYardData yardData in FarmData.ms_MyYardData )
        {
            if ( string.IsNullOrEmpty(yardData.seed_id) == false && string.IsNullOrEmpty( yardData.thief_id ) == true )
            {
                if ( yardData.left_time > 0 )
                {
                    if ( result < 0f || result > yardData.left_time )
                        result = yardData.left_time;
                }
            }
        }

        // When no plot qualifies, result stays -1 and nothing is registered.
        if ( result > 0f )
        {
            PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("농장에 심은 약초가 다 자랐어요. 지금 수확해야죠?"), result, 444);
        }
    }

    private void SetGuildMine()
    {

    }

    private void SetStaminaFull()
    {
        if( PlayerHeros.Player == null ) return;
        bool SetPush = ExtendPlayerPrefs.GetBool("pushStaminaMax", true);
        if (SetPush == false) return;

        int Time = -1;
        if( PlayerHeros.CurStamina < PlayerHeros.MaxStamina )
        {
            // Example: stamina 7 of 10 with NextStaminaTime 120 gives 3 * 360 + 120 = 1200
            // seconds.
            Time = (PlayerHeros.MaxStamina - PlayerHeros.CurStamina) * 360 + (int)PlayerHeros.NextStaminaTime;
            PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("스태미너가 꽉 찼어요. 던전 탐험하러 고고~"), Time, 555);
        }
    }

    private void SetSkillPointFull()
    {
        if( PlayerHeros.Player == null ) return;
        bool SetPush = ExtendPlayerPrefs.GetBool("pushSkillPointMax", true);
        if (SetPush == false) return;

        int Time = -1;
        if (PlayerHeros.SkillPoint < PlayerHeros.MaxSkillPoint)
        {
            // Example: skill points 2 of 5 with SkillPointProgTime 40 gives 3 * 300 + 40 = 940
            // seconds.
            Time = (PlayerHeros.MaxSkillPoint - PlayerHeros.SkillPoint) * 300 + PlayerHeros.SkillPointProgTime;
            PlatformServiceInst.Get().RegisterLocalPush(LocalizeManager.Translate("게임타이틀"), LocalizeManager.Translate("스킬포인트가 꽉 찼어요. 스킬 레벨업하러 가실거죠?"), Time, 666);
        }
    }

    private int GetTimeSpanInSec(int nHour, int minute = 0)
    {
        int result = 0;
        DateTime now = DateTime.Now;
        // Only an hour still ahead today counts as today. At 06:00 with nHour 8 the result is
        // 7200. At 10:30, or at any time in hour 8 itself, the target moves to 08:00 tomorrow;
        // from 10:30 that is 77400.
        if (now.Hour < nHour)
        {
            DateTime HourToday = new DateTime(now.Year, now.Month, now.Day, nHour, minute, 0);
            TimeSpan diff;
            diff = HourToday - now;

            result = Convert.ToInt32(diff.TotalSeconds);
        }
        else
        {
            DateTime HourToday = new DateTime(now.Year, now.Month, now.Day, nHour, minute, 0).AddDays(1);


            result = Convert.ToInt32((HourToday - now).TotalSeconds);
        }


        return result;
    }
}
