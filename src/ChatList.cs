/*
 * Stacks incoming chat messages as children of a container widget inside a scroll view. OnRecvChat
 * creates a message from a prefab, lets it size itself, then grows the container by the message
 * height plus a 5-unit gap. It also shifts the container to suit the scroll direction. addedHeight
 * records the total growth so Clear can undo it, and message colour depends on the chat type and
 * on whether the sender is the local player.
 */
using UnityEngine;

public class ChatList : MonoBehaviour {

	private ShowType showType = ShowType.DownScroll;



	private const int chatHeightGap = 5;

	private int addedHeight = 0;

	public void Init() {
		if(showType == ShowType.DownScroll) {
			transform.localPosition = new Vector3(-260f, 296f, 0);
		}
	}

	//아래에서 올라가는 양.
	public void OnRecvChat(string name, string char_id, string chat, string chatType) {
		
		GameObject charChat = NGUIScene.AddChild("Prefabs/UI/Lobby/ChatMessage", transform);
		
		ChatMessage chatMessageScript = charChat.GetComponent<ChatMessage>();
		
		UIWidget widget = charChat.GetComponent<UIWidget>();
		// The height is read before and after SetChatMessage because the message resizes itself to
		// its text; the difference offsets its position in downward mode.
		int beforeHeight = widget.height;
		chatMessageScript.SetChatMessage(name, char_id, chat);
		chatMessageScript.SetColor(GetChatColor(chatType, char_id));
		int afterHeight = widget.height;
		
		// A new message goes just past the current content, so a container 100 high places the
		// next message at offset 105.
		float offsetY = GetComponent<UIWidget>().height + chatHeightGap;
		
		if(showType == ShowType.UpScroll) {
			charChat.transform.localPosition = new Vector3(0, -offsetY, 0);
			GetComponent<UIWidget>().height += afterHeight + chatHeightGap;
			transform.localPosition += new Vector3(0, afterHeight + chatHeightGap, 0);
		} else if(showType == ShowType.DownScroll) {
			GetComponent<UIWidget>().height += afterHeight + chatHeightGap;
			charChat.transform.localPosition = new Vector3(0, offsetY + (afterHeight - beforeHeight), 0);
			// The container moves down by exactly the amount it grew, so each message shifts the
			// whole list by its own height plus the gap.
			transform.localPosition -= new Vector3(0, afterHeight + chatHeightGap, 0);
		}
		addedHeight += afterHeight + chatHeightGap;
		transform.parent.GetComponent<UIScrollView>().UpdateScrollbars();
	}
	
	private Color GetChatColor(string chatType, string char_id) {
		Color textclr = Color.white;
		

		// Types 1 and 2 colour the local player's own lines differently from other players' lines,
		// types 3 and 5 use one colour for everyone, and any other type stays white.
		if(chatType == "1") {
			if(char_id == PlayerHeros.Player.Status.CHARID) {
				textclr = new Color(1, 1, 0);
			} else {
				textclr = Color.white;
			}
			
		} else if(chatType == "2") {
			if(char_id == PlayerHeros.Player.Status.CHARID) {
				textclr = Color.yellow;
			} else {
				textclr = new Color(0.8f, 0.8f, 0);
			}
		} else if(chatType == "3") {
			textclr = new Color(0.8f, 0.1f, 0.1f);
		}else if(chatType == "5") {
			textclr = new Color(1, 1, 0.1f);
		}
		return textclr;
	}

	enum ShowType {
		UpScroll, DownScroll
	}

	/// <summary>
	/// Destroyed children stay in the hierarchy until the end of the frame, so the loop still
	/// visits every child; the list height and position are restored to their state before any
	/// message was added.
	/// </summary>
	public void Clear() {
		for (int i = 0; i < this.transform.childCount; i++) {
			Destroy(transform.GetChild(i).gameObject);
		}
		GetComponent<UIWidget>().height -= addedHeight;
		if(showType == ShowType.UpScroll) {
			transform.localPosition -= new Vector3(0, addedHeight, 0);
		} else if(showType == ShowType.DownScroll) {
			transform.localPosition += new Vector3(0, addedHeight, 0);
		}
		addedHeight = 0;
	}
}
