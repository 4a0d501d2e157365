/*
 * Shows the guild cheer summary, with the remaining daily cheers and the accumulated gold, and
 * claims that gold. setData only copies current values, so call it again after the counts change.
 */
using UnityEngine;

public class MemberSupport : MonoBehaviour
{
    public UILabel lblDesc;
    public UILabel lblRemainCount;
    public UILabel lblRewardTitle;
    public UILabel lblReward;

    public UIButton btnReward;
    
    public void setData()
    {
        lblDesc.text = LocalizeManager.Translate("guildSupportDesc");;

        lblRemainCount.text = LocalizeManager.Translate("오늘 남은 응원 횟수 : {0}/{1}", VIP_Manager.worship_count, VIP_Manager.max_worship_count);
        lblRewardTitle.text =LocalizeManager.Translate("수령 가능한 누적 보상 :");
        lblReward.text = GuildManager._cheerGold.ToString();
    }

    public void OnClickReward()
    {
        // On rcode 0 the reward is shown and applied, and the accumulated label is cleared; any
        // other code changes nothing.
        ClientNet.webServer.REQ_GuildCheerReward((rcode,data)=>
            {
                if (rcode != 0)
                {
                    return;
                }

                popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));

                UI_Utill.RecvReward(data);
                lblReward.text = string.Empty;
            });
    }
}
