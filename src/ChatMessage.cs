/*
 * Fills one chat-line prefab. An empty character id selects the system layout, which has separate
 * name and message labels. Any other id selects the user layout, where the name and text are
 * joined as "name : message". In both cases the root widget takes the message label's height,
 * which ChatList reads to stack lines. For other players a trigger collider is sized over the name
 * part of the label, and OnClickName opens a user-selection pop-up for the stored id and name.
 */
using UnityEngine;

public class ChatMessage : MonoBehaviour {
	
	public GameObject systemChat;
	public GameObject userChat;

	string char_Id;
	string char_name;
	
	public void SetColor(Color textclr) {
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels) {
			label.color = textclr;
		}
	}
	public void SetChatMessage(string name, string _charID, string msg) {
		
		if(_charID == string.Empty) {		//시스템 채팅
			SetSystemMessage(name, msg);
		} else {
			SetUserMessage(name, msg);
		}
		char_Id = _charID;
		char_name = name;
	}
	
	private void SetSystemMessage(string name, string msg) {
		systemChat.SetActive(true);
		userChat.SetActive(false);
		
		UILabel nameLabel = systemChat.transform.FindChild("Name").GetComponent<UILabel>();
		UILabel msgLabel = systemChat.transform.FindChild("Message").GetComponent<UILabel>();
		
		nameLabel.text = name;
		msgLabel.text = msg;

		msgLabel.MakePixelPerfect();
		
		GetComponent<UIWidget>().height = msgLabel.height;
	}
	
	private void SetUserMessage(string name, string msg) {
		systemChat.SetActive(false);
		userChat.SetActive(true);
		
		UILabel msgLabel = userChat.transform.FindChild("Message").GetComponent<UILabel>();
		
		string totalMsg = name + " : " + msg;
		msgLabel.text = totalMsg;
		
		if(name != PlayerHeros.Player.Status.NAME) { 		//본인이 아닐 경우에 설정

			BoxCollider bCollider = msgLabel.gameObject.AddComponent<BoxCollider>();
			bCollider.isTrigger = true;


			// The collider covers only the name and starts at the label's left edge: a 60-pixel
			// name gives a size of 60 and a center x of 30, and a negative half-height center
			// makes the box extend down from the top.
			int stringWidth = (int)GetStringPixelWidth(name);
			
			bCollider.size = new Vector3(stringWidth, msgLabel.height, 0);
			int centerX = stringWidth/2;
			int centerY = -msgLabel.height/2;

			bCollider.center = new Vector3(centerX, centerY, 0);
		}

		//id 창 나오는거 방지
		msgLabel.gameObject.GetComponent<UIButton>().tweenTarget = null;
		
		msgLabel.MakePixelPerfect();
		
		GetComponent<UIWidget>().height = msgLabel.height;
		GetComponent<UIWidget>().MakePixelPerfect();
	}
	
	public static float GetStringPixelWidth(string str)
	{
		// Strip all symbols and color-encoding tags
		str = NGUIText.StripSymbols(str);
		
		float x = 0f;
		
		int prev = 0;
		
		for (int i = 0; i < str.Length; ++i)
		{
			// Each character's width is measured against the previous character, so prev starts at
			// 0 for the first one.
			int glyph = str[i];
			x += NGUIText.GetGlyphWidth(glyph, prev);
			prev = glyph;
		}
		return x;
	}

	public void OnClickName() {
		GameObject pop = NGUIScene.AddChild("Prefabs/UI/Lobby/PopUserSelect");
		pop.GetComponent<PopUserSelect>().SetData(char_name, char_Id);
	}
}
