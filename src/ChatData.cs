/*
 * Holds one chat line: sender id, nickname, message text and chat type, all set by the
 * constructor.
 */
using UnityEngine;
public class ChatData  {

	public string char_id;
	public string nick_name;
	public string msg;
	public string chatType;

	public ChatData(string char_id, string nick_name, string msg, string chatType) {
		this.char_id = char_id;
		this.nick_name = nick_name;
		this.msg = msg;
		this.chatType = chatType;
	}
}
