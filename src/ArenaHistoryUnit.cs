/*
 * Displays one arena history entry from server JSON: a win or lose flag, the opponent's face,
 * nickname and time. It also lets the player claim a defence reward or open the detail popup.
 * SetData keeps the JSON so the button handlers can read the history id and pass the entry on.
 */
using UnityEngine;

public class ArenaHistoryUnit : MonoBehaviour
{
    public GameObject Flag_Win;
    public GameObject Flag_Lose;
    public InvenCharacter Face;
    public UILabel NickName;
    public UILabel DateTime;
    public GameObject RewardButton;

    private JSONObject DetailData;

    public void SetData(JSONObject data)
    {
        DetailData = data;

        bool win = data["battle_result"].b;
        Flag_Win.gameObject.SetActive(win);
        Flag_Lose.gameObject.SetActive(!win);

        JSONObject target_info = data["target_info"];
        JSONObject chardata = target_info["char"];
        // A temporary hero is built only to fill the face icon and is destroyed right after.
        CHero hero = ArenaManager.CreateSimpleHero(chardata);
        hero.Status.LeaderSkillId = chardata["leader"].str;
        Face.SetActor(hero,this.gameObject);
        Destroy(hero.gameObject);
        NickName.text = chardata["nick_name"].str;
        //보상 정보가 없으면 보상 버튼 숨기도록 한다.
        JSONObject objReward = data["reward"];
        if (StringExtension.IsNullOrEmpty(objReward["reward_id"].str))
            RewardButton.gameObject.SetActive(false);

        // "created" is a timestamp converted to a date and shown as zero-padded month-day
        // hour:minute.
        long created = (long)data["created"].n;
        System.DateTime date = Utils.TimeStampToDate64(created);
        DateTime.text = string.Format("{0:00}-{1:00} {2:00}:{3:00}",date.Month,date.Day,date.Hour,date.Minute);
    }

    public void OnBtnReward()
    {
        string history_id = DetailData["history_id"].str;
        ClientNet.webServer.REQ_ArenaDefenceReward(history_id,Res_DefenceReward);
    }

    public void Res_DefenceReward(int rcode, JSONObject data)
    {
        // On an error code the handler returns early, so the reward button stays visible and the
        // claim can be tried again.
        if (rcode != (int)ERROR_CODE.NONE)
        {
            return;
        }

        int value = (int)data["gold"].n;
        // The server returns the new gold total. The gain is that total minus the gold held before
        // it is replaced, so 1500 returned with 1200 held shows 300.
        int income = value - PlayerHeros.Gold;
        PlayerHeros.Gold = value;

        popMsgBox.Pop(LocalizeManager.Translate("투기장 코인 보상 메시지 ",income),"MT_OK");
        RewardButton.gameObject.SetActive(false);
    }

    public void OnBtnDetail()
    {
        GameObject pop = NGUIScene.AddChild("Prefabs/Arena/PopArenaHistory_Detail");
        
        PopArenaHistory_Detail popDetail = pop.GetComponent<PopArenaHistory_Detail>();
        popDetail.SetData(DetailData);
    }
}
