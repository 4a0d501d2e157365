/// <summary>
/// Describes one queued notification: its type, two free values whose meaning depends on the type,
/// a target NPC and a message id. For Farm and Dungeon entries the constructor picks the message
/// id, and that message's Target then replaces the NPC name passed in. Two entries count as equal
/// when their type and both values match.
/// </summary>
public class PecoNotifyInfo
{
    public enum NotifyType { Quest, Farm, Thief, Dungeon }

    public NotifyType type;
    public string value1;
    public string value2;
    public string NPCName;
    public bool isRead;
    public string MessageID = string.Empty;
    public bool isInstance;

    public PecoNotifyInfo(NotifyType _type, string _value1 = "", string _value2 = "", string _NPCName = "")
    {
        type = _type;
        value1 = _value1;
        value2 = _value2;
        NPCName = _NPCName;


        // Farm values other than these three leave MessageID empty.
        if (_type == NotifyType.Farm)
        {
            if (_value1 == "Harvest")
            {
                MessageID = "Peco_14";
            }
            else if (_value1 == "Empty")
            {
                MessageID = "Peco_12";
            }
            else if (_value1 == "Upgrade")
            {
                MessageID = "Peco_13";
            }
        }
        else if (_type == NotifyType.Dungeon)
        {
            MessageID = "Peco_18";

        }

        if (MessageID != string.Empty)
        {
            PecoMessageInfo Pinfo = PecoMessageData.GetData(MessageID);
            if (Pinfo != null)
            {
                NPCName = Pinfo.Target;
            }
        }
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        PecoNotifyInfo a = (PecoNotifyInfo)obj;
        // NPCName, MessageID and the flags are ignored, so entries with the same type and values
        // count as duplicates.
        if(type == a.type && value1 == a.value1 && value2 == a.value2)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
