/*
 * Shows queued notifications one at a time in a panel and lets the player step through them or act
 * on them. Show reads the queue size from PecoNotifySystem and pops the first entry.
 * ExcutePecoInfo sends each entry to a writer for its type, and every writer ends in WirteNotify,
 * which fills the labels and advances the position counter. currentinfo holds the entry on screen
 * and is read by the next button, the move button and OnDisable. Instance entries are removed from
 * the system after they are viewed.
 */
using UnityEngine;

public class PecoNewsPanel : PecoPanel
{
    public UILabel pecoMsgLabel;
    public UILabel npcNameLabel;
    public UISprite npcImageSprite;
    public UILabel npcMsgLabel;
	
	public GameObject moveButton;
	public GameObject nextButton;
    private UILabel nextBtnLabel;

    /// <summary>
    /// The entry now on screen; it is set at the end of ExcutePecoInfo.
    /// </summary>
    PecoNotifyInfo currentinfo;
    /// <summary>
    /// 1-based position shown as "(cur/max)". Only WirteNotify changes it, so it keeps its value
    /// between Show calls.
    /// </summary>
    int _curNews;
    int _maxNews;
    public static string moveNPC = string.Empty;

    void Awake()
    {
        // Cached because ExcutePecoInfo recolours this label each time it shows an entry.
        nextBtnLabel = nextButton.transform.Find("Label").GetComponent<UILabel>();
    }

    private void OnDisable()
    {
        if (currentinfo != null)
        {
            // Closing the panel drops only instance entries; the other entries stay in the system.
            if (currentinfo.isInstance)
            {
                PecoNotifySystem.RemoveNotification(currentinfo);
            }
        }
    }

    private void OnDestroy()
    {
    }

    public override void Show()
    {
        // The count is taken before PopInfo, so it is the total the panel started with.
        _maxNews = PecoNotifySystem.GetCount();
        PecoNotifyInfo info = PecoNotifySystem.PopInfo();
        ExcutePecoInfo(info);
    }

    void ExcutePecoInfo(PecoNotifyInfo info)
    {
        switch (info.type)
        {
            case PecoNotifyInfo.NotifyType.Quest:
                WriteQuestNotify(info);
                break;
            case PecoNotifyInfo.NotifyType.Farm:
                WriteFarmNotify(info);
                break;
            case PecoNotifyInfo.NotifyType.Thief:
                WriteThiefNotify(info);
                break;
            case PecoNotifyInfo.NotifyType.Dungeon:
                WriteDungeonNotify(info);
                break;
        }

		moveButton.SetActive(true);
        // A count of one or less means there is no other entry to read, so the next button is
        // disabled and greyed.
        if (PecoNotifySystem.GetCount() <= 1)
        {
            nextButton.GetComponent<UIButton>().isEnabled = false;
            nextBtnLabel.color = Color.gray;
        }
        else
        {
            nextButton.GetComponent<UIButton>().isEnabled = true;
            nextBtnLabel.color = Color.white;
        }

		currentinfo = info;
    }

    void WirteNotify(string npcID, string npcMsg)
    {
        TalkInfo data = NPCTalkData.GetData(npcID);
        // Missing talk data leaves the labels and the counter as they were for the previous entry.
        if(data == null)
        {
            TELSAVAN.LogError("TalkInfo error : " + npcID + "  " + npcMsg);
            return;
        }

        string npcName = ParseName(data.Name);
        string npcJob = ParseJob(data.Name);
        string name;
        if (npcJob == string.Empty)
        {
            name = npcName;
        }
        else
        {
            name = npcJob + " " + npcName;
        }

        // With _maxNews 3, the counter goes 1, 2, 3, then reaches 4 and wraps back to 1.
        _curNews++;
        if(_curNews > _maxNews)
        {
            _curNews = 1;
        }

        pecoMsgLabel.text = LocalizeManager.Translate("[{0}]의 전언이야.", name); ;
        pecoMsgLabel.text += "  (" + _curNews + "/" + _maxNews + ")";
        npcNameLabel.text = npcName;
        npcImageSprite.spriteName = data.Icon;
        npcMsgLabel.text = npcMsg;
    }

    void WriteQuestNotify(PecoNotifyInfo info)
    {
        string Key = info.value1;
        QuestInfo data = QuestData.GetData(Key);
        QuestInfoOngoing quest = QuestManager.getQuest(Key);

        string msg;
        // A completed quest shows its reward text; any other state, including no ongoing quest,
        // shows the quest text.
        if(quest != null && quest.isComplete(false))
        {
            msg = data.PecoReward;
        }
        else
        {
            msg = data.PecoQuest;
        }

        WirteNotify(info.NPCName, msg);
    }

    void WriteFarmNotify(PecoNotifyInfo info)
    {
        string msg = string.Empty;
        // Only the Harvest template takes an argument, the farm name looked up from value2.
        if (info.value1 == "Harvest")
        {
            string farmName = FarmData.GetData(info.value2).Name;
            msg = string.Format(PecoMessageData.GetData(info.MessageID).Message, farmName);
        }
        else
        {
            msg = PecoMessageData.GetData(info.MessageID).Message;
        }

        WirteNotify(info.NPCName, msg);
    }

    void WriteThiefNotify(PecoNotifyInfo info)
    {
        var messageData = PecoMessageData.GetData(info.MessageID);
        // Missing message data gives an empty message instead of stopping.
        string msg = messageData != null ? messageData.Message : string.Empty;
        WirteNotify(info.NPCName, msg);
    }

    void WriteDungeonNotify(PecoNotifyInfo info)
    {
        string dungeonName = info.value1;
        string msg = string.Format(PecoMessageData.GetData(info.MessageID).Message, dungeonName);
        WirteNotify(info.NPCName, msg);
    }

    public void OnBtnNextNews()
    {
        // The next entry is read before the current one is removed, so it is found relative to an
        // entry still in the system.
        PecoNotifyInfo info = PecoNotifySystem.ReadNextInfo(currentinfo);
        if(currentinfo.isInstance)
        {
            PecoNotifySystem.RemoveNotification(currentinfo);
        }
        ExcutePecoInfo(info);
    }

	public void OnBtnMove()
	{
        if (currentinfo != null)
        {
            // With no message id the action defaults to MoveToNPC; otherwise the message data's
            // Action string must match a PecoNotifyAction name exactly.
            if(currentinfo.MessageID == string.Empty)
            {
                PecoNotifySystem.postAction = PecoNotifyAction.MoveToNPC;
            }
            else
            {
                string action = PecoMessageData.GetData(currentinfo.MessageID).Action;
                PecoNotifySystem.postAction = (PecoNotifyAction)System.Enum.Parse(typeof(PecoNotifyAction), action);
            }

            PecoNotifySystem.moveNPC = currentinfo.NPCName;

            // In Lobby the action runs at once; in Worldmap the town button is triggered; in other
            // scenes the values are only stored.
            if (Application.loadedLevelName == "Lobby")
            {
                LobbyScene lobby = FindObjectOfType<LobbyScene>();
                lobby.PlayPecoNotifyAction();
            }
            else if (Application.loadedLevelName == "Worldmap")
            {
                WorldmapScene worldmap = FindObjectOfType<WorldmapScene>();
                worldmap.OnBtnTown();
            }
        }
	}


    /// <summary>
    /// Returns the text before the two-character sequence backslash, n (not a newline), or the
    /// whole name if that sequence is absent.
    /// </summary>
    public static string ParseName(string name)
    {
        int n = name.IndexOf("\\n");

        if(n == -1)
        {
            return name;
        }
        else
        {
            return name.Substring(0, n);
        }
    }

    /// <summary>
    /// Returns the text between the first "(" and the first ")", e.g. "Ann(Guard)" gives "Guard";
    /// with no "(" it returns empty, which WirteNotify treats as no job.
    /// </summary>
    public static string ParseJob(string name)
    {
        int start = name.IndexOf("(");
        if (start == -1)
        {
            return string.Empty;
        }

        int end = name.IndexOf(")");
        return name.Substring(start + 1, end - (start + 1));
    }

}
