/*
 * Main arena screen. It shows remaining attempts, the player's defence team, up to three rival
 * teams and a countdown to the next battle. Init fills everything from the ArenaManager singleton,
 * and OnEnable refreshes the defence-team hint, the countdown and the attempt-reset button each
 * time the panel is shown. The countdown runs on the "SecTimer" event, tagged with this panel so
 * that OnDestroy and the cooldown purchase can remove it. Each purchase path first checks a VIP
 * level limit.
 */
using UnityEngine;

public class ArenaPanel : MonoBehaviour
{
    public UILabel m_lblMyArenaPoint;
    public UILabel m_lblTodayCount;
    public UILabel m_lblNextBattleTime;
    public UILabel m_lblChampionMessage;    

    /// <summary>
    /// One row per rival; rows beyond the number of rivals are hidden.
    /// </summary>
    public ArenaGroup[] battleList = new ArenaGroup[3];

    public ArenaGroup MyDefenceGroup;    

    //도전횟수 초기화 버튼
    public UIButton _btnInit;

    //상대 갱신 버튼
    public UIButton _btnRefresh;

    //방어팀 설정 이펙트 
    public UISprite _sprBtnEffect;

    void Awake()
    {
        // The panel starts hidden, and Init activates it.
        m_lblNextBattleTime.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
    void OnDestroy()
    {        
        EventManager.removeEventListenerByTag("SecTimer", this);
    }

    public void Init()
    {        
        gameObject.SetActive(true);


        m_lblTodayCount.text = string.Format("{0} / {1}", 
                            MonoSingleton<ArenaManager>.instance.arena_limit,
                            MonoSingleton<ArenaManager>.instance.max_arena_limit);

        // The player's own defence team is shown with index 0.
        MyDefenceGroup.SetData(MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo,0);

        InitRival();
        AlertForEmptyDefanceTeam();

        SetNextBattleTime();

    }

    public void OnEnable()
    {
        AlertForEmptyDefanceTeam();

        SetNextBattleTime();

        // The attempt-reset button is offered only when no attempts remain.
        if(MonoSingleton<ArenaManager>.instance.arena_limit <= 0)
        {
            _btnInit.gameObject.SetActive(true);
        }
        else
        {
            _btnInit.gameObject.SetActive(false);
        }
    }

    public void SetNextBattleTime()
    {
        // The refresh button's label switches between cooldown-reset text and rival-refresh text,
        // depending on prog_time.
        var lblBtn = UI_Utill.GetComponentRecursively<UILabel>(_btnRefresh.gameObject);

        if (MonoSingleton<ArenaManager>.instance.prog_time > 0)
        {
            m_lblNextBattleTime.gameObject.SetActive(true);

            lblBtn.text = LocalizeManager.Translate("쿨타임\n초기화");

            // Each tick reads prog_time and shows the remainder as minutes and seconds, so 125
            // shows "02 : 05". Once prog_time is no longer positive, the listener hides the
            // countdown, restores the label and removes itself.
            EventManager.addEventListener("SecTimer", (e) =>
            {
                if (MonoSingleton<ArenaManager>.instance.prog_time > 0)
                {
                    System.TimeSpan span = System.TimeSpan.FromSeconds(MonoSingleton<ArenaManager>.instance.prog_time);
                    m_lblNextBattleTime.text = LocalizeManager.Translate("{0:00} : {1:00} 후", span.Minutes, span.Seconds);
                }
                else
                {
                    m_lblNextBattleTime.gameObject.SetActive(false);
                    lblBtn.text = LocalizeManager.Translate("대전상대\n갱신");
                    EventManager.removeEventListener(e);
                }
            }, this);
        }
        else
        {
            m_lblNextBattleTime.gameObject.SetActive(false);
            lblBtn.text = LocalizeManager.Translate("대전상대\n갱신");
        }
    }

    public void AlertForEmptyDefanceTeam()
    {
         //방어팀 미설정 알림 
        if(MonoSingleton<ArenaManager>.instance == null || 
            MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo == null)
        {
            return;
        }

        // The effect is switched off first and turned on only for an empty defence team, so it
        // does not stay lit after members are added.
        _sprBtnEffect.gameObject.SetActive(false);
        if (MonoSingleton<ArenaManager>.instance.MyDefenceTeamInfo.GetMemberCount() == 0)
        {
            _sprBtnEffect.gameObject.SetActive(true);
        }
    }

    public void InitRival()
    {
        int i = 0;
        foreach(var ga in battleList)
        {
            // Row i is paired with rival i.
            if(MonoSingleton<ArenaManager>.instance.RivalTeamInfos.Count > i)
            {
                ga.gameObject.SetActive(true);
                ga.SetData(MonoSingleton<ArenaManager>.instance.RivalTeamInfos[i], i);
            }
            else
            {
                ga.gameObject.SetActive(false);
            }
            i++;
        }

        // An empty rival list shows the champion message instead of rows.
        if (MonoSingleton<ArenaManager>.instance.RivalTeamInfos.Count == 0)
        {
            m_lblChampionMessage.gameObject.SetActive(true);
        }
        else
        {
            m_lblChampionMessage.gameObject.SetActive(false);
        }
    }

    public void OnBtnRefresh()
    {
        // A prog_time of 0 means no cooldown. A refresh then needs attempts left and is silently
        // skipped at rank 1. After the search, InitRival is called back to redraw the rows.
        if (MonoSingleton<ArenaManager>.instance.prog_time == 0)
        {
            if (MonoSingleton<ArenaManager>.instance.arena_limit <= 0)
            {
                popMsgBox.Pop(LocalizeManager.Translate("아레나 도전횟수 부족"), "MT_OK");
                return;
            }
            if (MonoSingleton<ArenaManager>.instance.arena_rank == 1)
                return;

            MonoSingleton<ArenaManager>.instance.Req_ArenaSearch(InitRival);
        }
        else
        {
            // CheckLimit reports the required VIP level through nVipLimitLv. A positive value
            // after a failed check means the player's VIP level is too low.
            int nVipLimitLv = -1;
            if (VIP_Manager.CheckLimit("ArenaCoolReset",ref nVipLimitLv))//레벨 체크후
            {
                ProductPriceInfo info = ProductData.GetProductBySubID("ProductResetArenaLimitTime");
                //크리스탈 000개를 소모하여 cd를 초기화 합니다.
                string str = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, \n대기시간을 초기화 합니다.", info.Price);
                popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (o) =>
                {
                    BuyingUtill.BuyProductNoPop(info, string.Empty, (rcode, data)=>
                    {
                        if (rcode != (int)ERROR_CODE.NONE)
                            return;

                        // After a successful purchase the cooldown is zeroed locally and the
                        // ticker is removed by tag, giving the same end state as when the ticker
                        // expires on its own.
                        MonoSingleton<ArenaManager>.instance.prog_time = 0;
                        EventManager.removeEventListenerByTag("SecTimer",this);
                        m_lblNextBattleTime.gameObject.SetActive(false);
                        var sp = UI_Utill.GetComponentRecursively<UILabel>(_btnRefresh.gameObject);
                        sp.text = LocalizeManager.Translate("대전상대\n갱신");
                    });
                });
            }
            else if (nVipLimitLv > 0)//vip 낮아서 못했을 경우.
            {
                string str = LocalizeManager.Translate("VIP {0} 레벨 이상부터, 대기시간을 초기화 할 수 있습니다.", nVipLimitLv);
                popMsgBox msgbox = popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (o) =>
                {
                    // Confirming the VIP message opens the crystal shop.
                    PopShop.pop(false, "crystal");
                });
                msgbox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
            }
        }
    }

    //아레나 도전 횟수 초기화 버튼
    public void OnBtnInitLimit()
    {
        int nVipLimitLv = -1;
        if (VIP_Manager.CheckLimit("ArenaCoolReset", ref nVipLimitLv))//vip레벨 체크.
        {
            // With no resets left today, a message without buttons is shown and nothing is bought.
            if(VIP_Manager.arena_reset_count == 0)
            {
                popMsgBox.Pop("오늘 초기화 모두 소진", popMsgBox.MT_NO_BTN);
                return;
            }

            // useCount is the number of resets already used today, and the product id uses the
            // next one. With a max of 3 and 2 remaining, useCount is 1 and the product is
            // "ProductResetArena_2".
            int useCount = VIP_Manager.max_arena_reset_count - VIP_Manager.arena_reset_count;
            ProductPriceInfo info = ProductData.GetProductBySubID("ProductResetArena_" + (useCount + 1));
            //크리스탈 000개를 소모하여 도전횟수를 초기화 합니다.
            string str = LocalizeManager.Translate("크리스탈 {0}개를 소모하여, 일일 도전 횟수를 초기화 합니다.", info.Price);
            str += "\n\n";
            str += LocalizeManager.Translate("오늘의 초기화 횟수 {0}/{1}", useCount, VIP_Manager.max_arena_reset_count);
            
            popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (o) =>
            {
                BuyingUtill.BuyProductNoPop(info, string.Empty, (rcode, data) =>
                {
                    if (rcode != (int)ERROR_CODE.NONE)
                        return;

                    // On success the reset button is hidden, the attempts are refilled to the
                    // maximum and the counter label is redrawn.
                    _btnInit.gameObject.SetActive(false);
                    VIP_Manager.arena_reset_count++;
                    MonoSingleton<ArenaManager>.instance.arena_limit = MonoSingleton<ArenaManager>.instance.max_arena_limit;
                    m_lblTodayCount.text = string.Format("{0} / {1}",
                                                    MonoSingleton<ArenaManager>.instance.arena_limit,
                                                    MonoSingleton<ArenaManager>.instance.max_arena_limit);
                });
            });
        }
        else if(nVipLimitLv > 0)
        {
            //도전 횟수가 부족합니다.
            string str = LocalizeManager.Translate("아레나 도전횟수 부족");
            str += "\n";
            str += LocalizeManager.Translate("VIP {0} 레벨 이상부터, 도전 횟수를 초기화 할 수 있습니다.", nVipLimitLv);
            popMsgBox msgbox = popMsgBox.Pop(str, popMsgBox.MT_OK_CANCEL, (o) =>
            {
                 PopShop.pop(false, "crystal");
            });
            msgbox.SetOkButtonLabel(LocalizeManager.Translate("VIP레벨업"));
        }
    }
}
