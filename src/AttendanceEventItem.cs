/*
 * Chooses the icon and caption for a daily reward by its reward type. The switch picks a sprite
 * name, an atlas and a caption, and then the icon, the label and the stored info are all updated
 * from them.
 */
using System;
using UnityEngine;

public class AttendanceEventItem : MonoBehaviour
{
	public UISprite Icon;

	public UILabel nameLabel;

	public DailyRewardInfo info;

	public void SetData(DailyRewardInfo _info)
	{
		string texName = string.Empty;
		string label = string.Empty;
		// This is the default atlas. A reward type that no case names keeps it and also leaves the
		// sprite name and the caption empty.
		string atlasName = "LobbyAtlas";
		string rewardType = _info.Reward.RewardType;
		switch (rewardType)
		{
		case "Gold":
			texName = "icon_gold2";
			label = _info.Desc;
			break;
		case "Crystal":
			texName = "icon_cristal";
			label = _info.Desc;
			break;
		case "Material":
			this.Icon.atlas = NGUIScene.GetAtlas("IconMaterial");
			atlasName = "IconMaterial";
			texName = MaterialData.GetData(_info.Reward.Id).Icon;
			label = _info.Desc;
			// Material captions put each word on its own line. For example, "Iron Ore x3" becomes
			// three lines.
			label = label.Replace(" ", "\n");
			break;
		case "Friend":
			texName = "icon_friendship";
			label = _info.Desc;
			break;
		case "GuildCoin":
			texName = "icon_guildcoin";
			atlasName = "Guild";
			label = _info.Desc;
			break;
		case "ArenaPoint":
			texName = "icon_coin";
			atlasName = "Arena";
			label = _info.Desc;
			break;
		case "CrusadePoint":
			texName = "icon_cru_coin";
			label = _info.Desc;
			break;
		case "Stamina":
			atlasName = "pubAtlas";
			texName = "icon_stamina_s";
			label = _info.Desc;
			break;
		case "Fail":
			texName = "icon_oops";
			label = string.Empty;
			break;
		}
		UI_Utill.setTexture(this.Icon, atlasName, texName, true);
		this.nameLabel.text = label;
		this.info = _info;
	}
}
