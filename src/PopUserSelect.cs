/*
 * Popup of actions on another player, chosen by name and id: view their character info, send a
 * friend request or start a whisper. SetData must supply the name and id first, because every
 * action uses them.
 */
using UnityEngine;

public class PopUserSelect : MonoBehaviour
{
	public UILabel name;
	string charName;
	string char_Id;
	//===========================================================================
	void Awake()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);
	}

	//===========================================================================
	public void SetData(string _charName, string _char_Id)
	{
		charName = _charName;
		char_Id = _char_Id;
		name.text = charName;
	}

	public void On_BtnUserInfo()
	{
        if (ChatObject.IsOpened)
            ChatObject.CloseChat();

		OtherPlayer otherPlayer = LobbyManager.FindOtherPlayer(char_Id);
		if (otherPlayer != null && otherPlayer.Hero != null)
		{
			PopCharInfo.pop(otherPlayer.Hero);
		}
		// The popup closes even when the player or their hero is not found.
		On_BtnClose();
	}


	public void On_BtnAddFriend()
	{
		TELSAVAN.Log("- Add : " + charName);
		ClientNet.webServer.REQ_FriendRequest(char_Id, On_AddFriend);
	}

	void On_AddFriend(int rcode, JSONObject data)
	{
		// 오류 없으면 끝낸다.
		if (rcode == 0)
		{
			// Only a successful request shows a message, and the popup stays open after a friend
			// request.
			popMsgBox.Pop(LocalizeManager.Translate("친구 신청을 완료했습니다"), "MT_OK");			
		}
	}

	public void On_BtnWhisper()
	{
		TELSAVAN.Log("- Whisper : " + charName);
        ChatObject chat = (NGUIScene.GetPanel("ChatObject") as ChatObject);
        chat.OnClick_Whisper(char_Id, charName);
		On_BtnClose();
	}

	//===========================================================================
	public void On_BtnClose()
	{
		Destroy(gameObject);
	}
	
}
