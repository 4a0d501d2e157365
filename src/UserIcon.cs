using UnityEngine;
using System;

/// <summary>
/// A player's face icon (friends, guild members, mail senders): an InvenCharacter shown as an
/// "icon"; _defaultImg is the picture used when there is no player. A long press shows the hero.
/// </summary>
public class UserIcon : InvenCharacter
{
	public UISprite _defaultImg;

	public void SetData(CActor actor, GameObject owner)
	{
		SetActor(actor, owner, "icon");
	}

	public void SetData(UserDefault userInfo, GameObject owner, Action<CActor> onRecv)
	{
		base.SetData(userInfo, owner, "icon", onRecv);
	}

	public void SetData(string char_id, GameObject owner, Action<CActor> onRecv)
	{
		base.SetData(char_id, owner, "icon", onRecv);
	}

	public new void onLongClick()
	{
		InstantHeroInfo.pop(this);
	}

	public new void onUnClick()
	{
		InstantHeroInfo.hide();
	}
}
