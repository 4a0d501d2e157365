/*
 * Fills the advice panel with one message: a random entry from the "Advice" pool, or, when quests
 * are in progress, sometimes a hint built from a quest format text. Show picks the source and
 * keeps the chosen entry in currentAdvice, then decides from its Target and the loaded scene
 * whether the move button shows. OnBtn_Move later reads the same currentAdvice, parses its Action
 * into a PecoNotifyAction and hands it with Target to PecoNotifySystem before asking the lobby or
 * world map scene to act.
 */
using UnityEngine;
using System.Collections.Generic;

public class PecoAdvicePanel : PecoPanel {

    public UILabel      textLable;
    PecoMessageInfo     currentAdvice;

    public UIButton buttton;

    void Awake() { }

    public override void Show()
    {
        if (QuestManager.quest_list.Count > 0)
        {
            ShowQuestAdvice();
        }
        else
        {
            ShowDefaultAdvice();
        }

        // On the world map a "Roadwin" target hides the move button, an "Enricaclothche" target
        // hides it in any scene, and every other advice shows it.
        if(Application.loadedLevelName == "Worldmap" && currentAdvice != null && currentAdvice.Target == "Roadwin")
        {
            this.buttton.gameObject.SetActive(false);
        }
        else if(currentAdvice.Target == "Enricaclothche")    //옷버튼 안보이게 하자.!
        {
            this.buttton.gameObject.SetActive(false);
        }
        else
        {
            this.buttton.gameObject.SetActive(true);
        }
    }

    void ShowDefaultAdvice()
    {
        List<PecoMessageInfo> data_list = PecoMessageData.GetInfosOfType("Advice");

        // The upper bound of Count-2 keeps the draw off the entries at the tail of the Advice
        // list, so those stay out of the default pool.
        int r = Utils.RandomRange(0, data_list.Count-2);      //--탑이랑 베릴드데이 제외
        
        currentAdvice = data_list[r];

        textLable.text = currentAdvice.Message;
    }

    void ShowQuestAdvice()
    {
        //--퀘스트에 진행중인 퀘스트중에, 보석,몬스터 타입에서 랜덤으로 

        List< QuestInfoOngoing > clear_list = new List<QuestInfoOngoing>();

        // Daily and Complete quests are skipped; a quest qualifies once any goal is a material or
        // Monster type, and the break keeps it from being added twice.
        foreach(QuestInfoOngoing data in QuestManager.quest_list)
        {
            if (data.type == "Daily" || data.state == "Complete")
                continue;

            foreach (QuestGoalOngoing data2 in data.quest)
            {
                if (MaterialItem.isMaterialType(data2.clear_type) || data2.clear_type == "Monster")
                {
                    clear_list.Add(data);
                    break;
                }
            }
        }

        List<PecoMessageInfo> data_list = PecoMessageData.GetInfosOfType("Advice");
        int total = clear_list.Count + data_list.Count;
        // Weighted pick between the two sources: total counts qualifying quests plus advice
        // entries, and a draw below the advice count falls back to default advice, e.g. 3 quests
        // and 7 entries give a total of 10, where draws under 7 go to the default pool.
        if (Utils.RandomCount(total) < data_list.Count)
        {
            ShowDefaultAdvice();
            return;
        }

        int count = clear_list.Count;
        int r = Utils.RandomRange(0, count-1);     
        
        //--퀘스트 완료한 것을 넣자.
        QuestInfoOngoing data3 =  clear_list[r];

        string cover_str = string.Empty;

        // A quest whose goals are met but whose state is not yet Complete points the player to its
        // reward NPC through the Peco_02 text instead of naming a goal.
        if (data3.isComplete(false) == true)
        {
            QuestInfo qInfo = QuestData.GetData(data3.id);
            TalkInfo tInfo = NPCTalkData.GetData(qInfo.RewardNpc);
            string display_name = PecoNewsPanel.ParseName(tInfo.Name);

            currentAdvice = PecoMessageData.GetData("Peco_02");
            var formatString = currentAdvice.Message;
            cover_str = string.Format(formatString, CoverBracket(display_name));
        }
        else
        {

            // Every quest in clear_list has at least one Monster or material goal, so this loop
            // finds one; the first such goal picks the Peco_01 (Monster) or Peco_03 (material)
            // text.
            foreach(QuestGoalOngoing data4 in data3.quest)
            {
                if (data4.clear_type == "Monster")
                {
                    cover_str = CoverBracket(QuestInfoOngoing.getDisplayClearName(data4.clear_type, data4.clear_id));

                    // In Korean the bracketed name gets its object particle 를 or 을 before it is
                    // placed into the Peco_01 text; the material branch uses the subject particle
                    // 가 or 이 for Peco_03.
                    if (LocalizeManager.GetCurrentLanguage() == "kor")
                    {
                        cover_str = Utils.AttachPostposition(cover_str, "를", "을");
                    }

                    currentAdvice = PecoMessageData.GetData("Peco_01");
                    var formatString = currentAdvice.Message;
                    cover_str = string.Format(formatString, cover_str);

                    break;
                }
                else if (MaterialItem.isMaterialType(data4.clear_type))
                {
                    cover_str = CoverBracket(QuestInfoOngoing.getDisplayClearName(data4.clear_type, data4.clear_id));

                    if (LocalizeManager.GetCurrentLanguage() == "kor")
                    {
                        cover_str = Utils.AttachPostposition(cover_str, "가", "이");
                    }

                    currentAdvice = PecoMessageData.GetData("Peco_03");
                    var formatString = currentAdvice.Message;
                    cover_str = string.Format(formatString, cover_str);

                    break;
                }
            }
        }
        
        textLable.text = cover_str;
    }

    private static string CoverBracket(string str)
    {
        return "[" + str + "]";
    }

    public void OnBtn_Move()
    {
        if (currentAdvice != null)
        {
            // Enum.Parse throws if Action is not the name of a PecoNotifyAction member.
            PecoNotifyAction action = (PecoNotifyAction)System.Enum.Parse(typeof(PecoNotifyAction), currentAdvice.Action);

            // The action and target go into PecoNotifySystem's static fields first, so the scene
            // call that follows can read them; in scenes other than Lobby and Worldmap only these
            // fields are set.
            PecoNotifySystem.postAction = action;
            PecoNotifySystem.moveNPC = currentAdvice.Target;

            if (Application.loadedLevelName == "Lobby")
            {
                GameObject.FindObjectOfType<LobbyScene>().PlayPecoNotifyAction();
            }
            else if (Application.loadedLevelName == "Worldmap")
            {
                WorldmapScene worldmapScene = GameObject.FindObjectOfType<WorldmapScene>();
                worldmapScene.OnBtnTown();
            }
        }
    }
}
