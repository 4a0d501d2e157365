
/// <summary>
/// One mail of the notification list: {"notification_id","type","sender_char_id","sender_name",
/// "message","unread","unreward","reward":{"reward_type","reward_id","count","expire_hour",
/// "item"}}. unread is true once read, unreward true once the attachment is taken.
/// </summary>
public class NotiInfo
{
	public class RewardInfo
	{
		public string reward_type = string.Empty;
		public string reward_id = string.Empty;
		public int count;
		public int expire_hour;
		public InvenItem item;		// an attached weapon, armor or accessory
	}

	public string notification_id = string.Empty;
	public string type = string.Empty;
	public string sender_char_id = string.Empty;
	public string sender_name = string.Empty;
	public string message = string.Empty;
	public bool unread;
	public bool unreward;
	public RewardInfo reward;

	public void readFromJson(JSONObject json)
	{
		// Missing keys leave these fields at their string.Empty and false defaults.
		json.GetField(ref notification_id, "notification_id");
		json.GetField(ref type, "type");
		json.GetField(ref sender_char_id, "sender_char_id");
		json.GetField(ref sender_name, "sender_name");
		json.GetField(ref message, "message");
		json.GetField(ref unread, "unread");
		json.GetField(ref unreward, "unreward");

		JSONObject rw = json.GetField("reward");
		// A reward block without reward_type counts as no attachment, so reward stays null.
		if (rw == null || rw.IsNull || !rw.HasField("reward_type"))
			return;

		reward = new RewardInfo();
		rw.GetField(ref reward.reward_type, "reward_type");
		rw.GetField(ref reward.reward_id, "reward_id");
		rw.GetField(ref reward.count, "count");
		rw.GetField(ref reward.expire_hour, "expire_hour");

		JSONObject item = rw.GetField("item");
		if (item == null || item.IsNull)
			return;
		if (reward.reward_type == "Weapon")
			reward.item = PlayerHeros.JsonToWeaponItem(item);
		else if (reward.reward_type == "Armor")
			reward.item = PlayerHeros.JsonToArmorItem(item);
		else if (AccessoryItem.isAccessoryType(reward.reward_type))
			reward.item = PlayerHeros.JsonToAccessoryItem(item);
	}
}
