using UnityEngine;
using System;

/// <summary>
/// 몬스터 소환, 장비 소환 팝업 분기.
/// </summary>
public class PopSummon : MonoBehaviour
{
    /// <summary>
    /// 일반 소환 - 무료소환 버튼.
    /// </summary>
    public UIButton _btnNormalFree;
    /// <summary>
    /// 일반 소환 - 일반 소환 버튼
    /// </summary>
    public UIButton _btnNormalOne;
    /// <summary>
    /// 일반 소환 - 10연속 소환 버튼
    /// </summary>
    public UIButton _btnNormalTen;
    /// <summary>
    /// 일반 소환 - 제목
    /// </summary>
    public UILabel _lblNormalFreeTitle;
    /// <summary>
    /// 일반 소환 - 남은시간
    /// </summary>
    public UILabel _lblNormalFreeRemain;
    /// <summary>
    /// 레어 소환 - 무료소환 버튼.
    /// </summary>
    public UIButton _btnRareFree;
    /// <summary>
    /// 레어 소환 -	레어 소환 버튼.
    /// </summary>
    public UIButton _btnRareOne;
    /// <summary>
    /// 레어 소환 - 10연속 소환 버튼.
    /// </summary>
    public UIButton _btnRareTen;
    /// <summary>
    /// 레어 소환 - 제목
    /// </summary>
    public UILabel _lblRareFreeTitle;
    /// <summary>
    /// 레어 소환 - 남은시간.
    /// </summary>
    public UILabel _lblRareFreeRemain;

    ProductInfo _ProductInfo = null;
    ProductPriceInfo _PriceInfo = null;
    InvenItem _itm = null;

    GachaEffect m_GachaEff;

    static PopSummon _instance = null;

    /// <summary>
    /// Seconds until the next free draw; -1 until the first reply, and zero or below means the draw
    /// is available.
    /// </summary>
    public static int free_equip_gacha_reset = -1;
    public static int free_monster_gacha_reset = -1;
    static bool _equipTimerOn = false;
    static bool _monsterTimerOn = false;

    public static void check(Action onRecv = null)
    {
        ClientNet.webServer.REQ_GachaFreeCheck((rcode, data) =>
        {
            if (rcode == 0)
            {
                SetRecv(data); 
                if (onRecv != null)
                {
                    onRecv();
                }
            }
        });
    }

    /// <summary>
    /// Only fields present in the reply overwrite the counters; absent fields keep their old
    /// values.
    /// </summary>
    public static void SetRecv(JSONObject data)
    {
        if (data.HasField("free_equip_gacha_reset"))
        {
            // 무료 장비 가챠 시간.
            free_equip_gacha_reset = (int)data["free_equip_gacha_reset"].n;
        }
        if (data.HasField("free_monster_gacha_reset"))
        {
            // 무료 몬스터 가챠 시간.
            free_monster_gacha_reset = (int)data["free_monster_gacha_reset"].n;
        }
        // Any nonzero value, including -1, adds a listener, but only while none is already
        // running for that counter.
        if (free_equip_gacha_reset != 0 && !_equipTimerOn)
        {
            _equipTimerOn = true;
            MonoSingleton<PlayerHeros>.instance.startSecTimer();
            EventManager.addEventListener("SecTimer", (e) =>
            {
                // Subtracts the elapsed seconds carried by the event; e.g. 3600 after 60
                // one-second ticks becomes 3540.
                free_equip_gacha_reset -= (int)e._data;
                if (free_equip_gacha_reset <= 0)
                {
                    // The listener removes itself once the counter reaches zero or less, so the
                    // value can end below zero.
                    _equipTimerOn = false;
                    EventManager.removeEventListener(e);
                }
            });
        }
        if (free_monster_gacha_reset != 0 && !_monsterTimerOn)
        {
            _monsterTimerOn = true;
            MonoSingleton<PlayerHeros>.instance.startSecTimer();
            EventManager.addEventListener("SecTimer", (e) =>
            {
                free_monster_gacha_reset -= (int)e._data;
                if (free_monster_gacha_reset <= 0)
                {
                    _monsterTimerOn = false;
                    EventManager.removeEventListener(e);
                }
            });
        }
    }
}
