/*
 * Keeps the game's lobby connection to a Pomelo server. It connects to a gate, asks it for a
 * connector host and port, reconnects there, and sends an enter request with the character,
 * position, channel and guild. Every outgoing REQ_ call goes through the static lobbyClient and is
 * dropped until entry has completed. Most pushes and replies are not acted on inside the Pomelo
 * callbacks. They are wrapped as RMessage items in two static queues, and Update drains those
 * queues and dispatches to the public Action fields, managers and UI. Pausing the app disconnects,
 * while resuming or a failed connect reconnects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Pomelo.DotNetClient;
using SimpleJson;
using LitJson;

public class WebSocket : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and replaced rather than reused: it gets a new object for the gate,
	/// another for the connector, and fresh ones on reconnect. Null means no client exists, and
	/// each REQ_ method checks it before sending.
	/// </summary>
	public static PomeloClient lobbyClient = null;

	/// <summary>
	/// Counts noConnect_lobby retries and is reset to 0 whenever a live client is disconnected.
	/// </summary>
	private int retry_count = 0;
	/// <summary>
	/// While this is set, Update reconnects once more than 120 real seconds have passed since
	/// last_wait_time.
	/// </summary>
	private bool Wait_retry = false;
	/// <summary>
	/// A negative value means the wait has not started yet, and Update replaces it with the current
	/// time on its next frame.
	/// </summary>
	private float last_wait_time = 0;

	/// <summary>
	/// Reused buffers sent as JSON arrays. pos1 and pos2 are overwritten by the entry and both move
	/// requests, so each send carries whatever the latest caller wrote.
	/// </summary>
	private float[] pos1 = new float[3] { 0, 0, 0 };
	private float[] pos2 = new float[3] { 0, 0, 0 };
	private float[] cpos = new float[3] { 0, 0, 0 };
	private float[] cvel = new float[3] { 0, 0, 0 };
	/// <summary>
	/// Holds a quaternion as x, y, z, w, filled by REQ_CharMove.
	/// </summary>
	private float[] crot = new float[4] { 0, 0, 0, 0 };

	/// <summary>
	/// Static queues that carry work from Pomelo callbacks to Update, both locked through
	/// ICollection.SyncRoot. RMessageQ is drained fully each frame, while RMoveQ gives at most
	/// movePerFrame items per frame.
	/// </summary>
	private static Queue<RMessage> RMessageQ = new Queue<RMessage>();
	private static Queue<RMessage> RMoveQ = new Queue<RMessage>();

	public bool IsConnectSocket
	{
		// True as soon as a client object exists, which includes while connecting and before entry
		// completes. LobbyIsCompleteEntry is the readiness flag.
		get { return (lobbyClient != null); }
	}

	public static string channelName
	{
		get { return _channelName; }
		set
		{
			// Setting the name only raises a static flag, so it can be done from a callback.
			// Update copies the name into LobbyMain's label on the next frame.
			_updateChannelName = true;
			_channelName = value;
		}
	}
	private static string _channelName = null;
	/// <summary>
	/// Set true only after the connector accepts the enter request and the push routes are
	/// registered. Disconnect and the disconnect and exitUnusual pushes clear it, and every REQ_
	/// method returns without sending while it is false.
	/// </summary>
	public bool LobbyIsCompleteEntry { get; set; }

    static bool _updateChannelName = false;

    void Start()
    {
        LobbyIsCompleteEntry = false;
    }

	void Update()
	{
        // The flag is cleared even when LobbyMain is absent from the scene, so that name change
        // never reaches the label.
        if (_updateChannelName)
        {
            LobbyMain lobbyMain = UI_Utill.GetComponentFromRoot<LobbyMain>(false);
            if (lobbyMain != null)
            {
                lobbyMain.channelName.text = WebSocket.channelName;
            }

            _updateChannelName = false;
        }

		// Queued messages are handled before moves, and both are handled before the retry timer is
		// checked.
		UpdateRMessage();
		UpdateRMove();

		if (Wait_retry == true)
		{
			float cur_time = Time.realtimeSinceStartup;
			// Starts a wait that was armed with -1 in LobbyOnQuery.
			if (last_wait_time < 0f)
				last_wait_time = cur_time;
			// realtimeSinceStartup keeps counting while Time.timeScale is 0, so the 120-second
			// wait also runs in paused game time.
			if (cur_time - last_wait_time > 120f)
			{
				// The flag is cleared before reconnecting, so a forced connect that fails sets it
				// again and restarts a fresh 120-second wait.
				Wait_retry = false;
				On_ReconnectPomelo_Lobby(null);
			}
		}
	}

	void OnApplicationPause(bool state)
	{
        // Test scenes and the pre-lobby scenes below leave the connection untouched across pause
        // and resume.
        if (GameSetting.IsEffectToolScene || GameSetting.IsDungeonTest)
            return;

        if (Application.loadedLevelName == "Splash" || Application.loadedLevelName == "Login" || Application.loadedLevelName == "EffectTool" || Application.loadedLevelName == "EffectScene")
            return;

		// state is true when the app goes to the background, which drops the socket. On return, a
		// forced reconnect rebuilds it from the gate.
		if (state == true)
		{
			LobbyPomeloDisconnect();
		}
		else
		{
			On_ReconnectPomelo_Lobby(null);
		}
	}

	void OnApplicationQuit()
	{
		TELSAVAN.Log("Application QUIT (WebSocket)");
		LobbyPomeloDisconnect();
	}

	/// <summary>
	/// Only the first hop happens here. The gate connect callback requests queryEntry, LobbyOnQuery
	/// switches the client to the connector, and LobbyOnEntry sends the enter request. Without
	/// bForce the call does nothing while any client exists, while with bForce the static client is
	/// replaced regardless.
	/// </summary>
	public void LobbyPomeloConnect(bool bForce = false)
	{
		TELSAVAN.Log("LobbyPomeloConnect!!! ");
		if (bForce == false)
		{
			if (lobbyClient != null)
				return;
		}
		TELSAVAN.Log("*****************Websocket lobby connect");
		string route = "gate.gateHandler.queryEntry";
		string host = UserAccount.LobbyIP;
		int port = UserAccount.LobbyPORT;
		lobbyClient = new PomeloClient(UserAccount.LobbyIP, UserAccount.LobbyPORT);

		// connect returns whether the socket opened. The delegate runs afterwards and asks the
		// gate for a connector using the character id, and the flow continues in LobbyOnQuery.
		bool b = lobbyClient.connect(null, delegate(SimpleJson.JsonObject result)
		{
            SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
			msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
			lobbyClient.request(route, msg, LobbyOnQuery);
		});
		if (b)
		{
			TELSAVAN.Log("gateServer Connect");
		}
		else
		{
			// A failed gate connect arms the 120-second retry from now and nulls the client, so
			// IsConnectSocket turns false and a non-forced connect can run again.
			Wait_retry = true;
			last_wait_time = Time.realtimeSinceStartup;
			lobbyClient = null;
			TELSAVAN.Log("noconnect");
		}
	}

	public void LobbyPomeloDisconnect()
	{
        if (lobbyClient != null)
        {
			// Whether or not disconnect throws, finally resets the retry count, drops the client
			// and clears entry, so the next connect starts from the gate again.
			try
			{
				TELSAVAN.Log("LOBBY POMELO DISCONNECT ********");
				lobbyClient.disconnect();
			}
			catch (Exception e)
			{
				TELSAVAN.LogError("LOBBY POMELO DISCONNECT Exception : " + e.Message);
			}
			finally
			{
				retry_count = 0;
				lobbyClient = null;
				LobbyIsCompleteEntry = false;
			}
        }
		else
		{
			TELSAVAN.Log("LOBBY POMELO DISCONNECT = lobbyClient is null");
		}
	}

	/// <summary>
	/// Handles the gate's queryEntry reply. rcode 0 closes the gate socket and replaces the static
	/// client with one for the connector host and port. rcode 903 shows a localized box whose OK
	/// button quits, and any other code is only logged.
	/// </summary>
	void LobbyOnQuery(JsonObject result)
	{
		int rcode = System.Convert.ToInt32(result["rcode"]);
		if (rcode == 0)
		{
			lobbyClient.disconnect();
			// data is reparsed with LitJson, and the cast to int requires port to be a JSON
			// integer.
			JsonData connectedServer = LitJson.JsonMapper.ToObject(result["data"].ToString());
			string host = connectedServer["host"].ToString();
			int port = (int)connectedServer["port"];
			lobbyClient = new PomeloClient(host, port);
			TELSAVAN.DebugLog("host : " + host + ", port : " + port);

			bool b = lobbyClient.connect(null, delegate(SimpleJson.JsonObject data)
			{
				// The connect delegate only queues LobbyOnEntry, so the enter request, which reads
				// player and scene state, is built inside Update.
				lock (((ICollection)RMessageQ).SyncRoot)
				{
					RMessageQ.Enqueue(new RMessage("LobbyOnEntry", null));
				}
			});
			if (b)
			{
				TELSAVAN.DebugLog("connector Connect");
			}
			else
			{
				// -1 lets Update start the 120-second retry wait at its next frame.
				last_wait_time = -1f;
				lobbyClient = null;
				Wait_retry = true;
				TELSAVAN.DebugLog("connector can't Connect");
			}
		}
		else if (rcode == 903)
		{
			popMsgBox.Pop(LocalizeManager.Translate("다른 곳 로그인, 종료"), "MT_OK", OnExit);
		}
		else
		{
			string message = (string)result["message"];
			TELSAVAN.DebugLog("lobby LobbyOnQuery : " + rcode + " , message : " + message);
		}
	}


	/// <summary>
	/// Runs from UpdateRMessage after the connector socket opens. It sends identity, position,
	/// dungeon flag, channel and optional guild. A success reply queues the user data, takes the
	/// server's channel and registers every push route.
	/// </summary>
	void LobbyOnEntry()
	{
		string route = "connector.entryHandler.enter";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("auth_token", UserAccount.AuthToken);
		msg.Add("usn", UserAccount.USN);
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		msg.Add("nick_name", PlayerHeros.Player.Status.NAME);

        SimpleJson.JsonObject locationObj = new SimpleJson.JsonObject();

        Vector3 locationV = Vector3.zero;

        // Outside the Lobby scene, the stored last lobby position is sent and in_dungeon is set to
        // true.
        if (Application.loadedLevelName == "Lobby")
        {
            locationV = PlayerHeros.Player.CurPosition;
            msg.Add("in_dungeon", false);
        }
        else
        {
            locationV = PlayerHeros.LastLobbyPosition;
            msg.Add("in_dungeon", true);
        }

        // Both points are set to the same location. For example, (4, 0, 9) gives pos1 = pos2 = [4,
        // 0, 9].
        pos2[0] = pos1[0] = locationV.x;
		pos2[1] = pos1[1] = locationV.y;
		pos2[2] = pos1[2] = locationV.z;

		// An empty or null channel falls back to the server default. Assigning through the setter
		// also queues a label update.
		if (channelName == string.Empty || channelName == null)
		{
			channelName = ServerValueListData.Channel;
		}

		msg.Add("lobby_channel", channelName);
		locationObj.Add("pos1", pos1);
		locationObj.Add("pos2", pos2);
		msg.Add("location", locationObj);
		// guild_id is sent only when guild info is loaded.
		if (GuildManager._myGuildInfo != null)
		{
			msg.Add("guild_id", GuildManager._myGuildInfo.guild_id);
		}
		if (lobbyClient != null)
		{
			lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
			{
				int rcode = System.Convert.ToInt32(result["rcode"]);
				if (rcode == 0)
				{
					JSONObject jsonNoti = new JSONObject(result["data"].ToString(), -2, false, false);
					// The user part reaches On_RecvEntry through the queue, not directly from this
					// callback.
					lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("Entry", jsonNoti["user"]));
					TELSAVAN.DebugLog("Lobby Entry =========" + jsonNoti.ToString());

					// The server's channel replaces the local one, which also refreshes the
					// LobbyMain label.
					channelName = jsonNoti["channel"].str;

					// Push routes are registered on this connector client only after a successful
					// enter. A client created by reconnect gets them again from its own entry.
					lobbyClient.on("onMoveToTarget", delegate(SimpleJson.JsonObject data)
					{
						RES_MoveToTarget(data);
					});
					lobbyClient.on("onMoveByJoystick", delegate(SimpleJson.JsonObject data)
					{
						RES_MoveByJoystick(data);
					});
					lobbyClient.on("onAdd", delegate(SimpleJson.JsonObject data)
					{
						RES_AddPlayer(data);
					});
					lobbyClient.on("onLeave", delegate(SimpleJson.JsonObject data)
					{
						RES_DelPlayer(data);
					});
					lobbyClient.on("onCharEquip", delegate(SimpleJson.JsonObject data)
					{
						RES_CharEquip(data);
					});


					lobbyClient.on("disconnect", delegate(SimpleJson.JsonObject data)
					{
						RES_Disconnect_Lobby(data);
					});
					lobbyClient.on("exitUnusual", delegate(SimpleJson.JsonObject data)
					{
						RES_ExitUnusual_Lobby(data);
					});



					lobbyClient.on("onChatTo", delegate(SimpleJson.JsonObject data)
					{
						RES_Chat(data);
					});
					lobbyClient.on("onChatWhisperTo", delegate(SimpleJson.JsonObject data)
					{
						RES_Whisper(data);
					});
					lobbyClient.on("onSystemMsg", delegate(SimpleJson.JsonObject data)
					{
						RES_SystemMsg(data);
					});

					lobbyClient.on("onGuildForceLeave", delegate(SimpleJson.JsonObject data)
					{
						RES_GuildForceLeave(data);
					});
					lobbyClient.on("onChannelMsg", delegate(SimpleJson.JsonObject data)
					{
						RES_ChannelMsg(data);
					});

					lobbyClient.on("onDup", delegate(SimpleJson.JsonObject data)
					{
						RES_OnDup(data);
					});

					// This is set last, so REQ_ methods stay blocked until every handler above is
					// registered.
					LobbyIsCompleteEntry = true;
				}
				else
				{
					string message = (string)result["message"];
					TELSAVAN.DebugLog("lobby rcode : " + rcode + " , message : " + message);
				}
			});
		}
	}

	/// <summary>
	/// Clears lobby state, then forces a new gate connection even if a client exists. It is reached
	/// from the retry timer, app resume and the reConnect_lobby message, and it is scheduled by
	/// name with Invoke for noConnect_lobby.
	/// </summary>
	void On_ReconnectPomelo_Lobby(object data)
	{
        LobbyManager.Clear();
        LobbyPomeloConnect(true);
	}

    public void RES_Disconnect_Lobby(SimpleJson.JsonObject message)
    {
        // Only entry is cleared here. The client object stays, so requests stop but
        // IsConnectSocket remains true.
        LobbyIsCompleteEntry = false;
    }

    public void RES_ExitUnusual_Lobby(SimpleJson.JsonObject message)
    {
        TELSAVAN.DebugLog(" !!Lobby Unusal Disconneted!! ");
        LobbyIsCompleteEntry = false;
        // The reconnect is queued so that LobbyManager.Clear and the new connection run inside
        // Update.
        lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("reConnect_lobby", null));
    }

    void OnExit(object data)
    {
        Application.Quit();
    }

    /// <summary>
    /// This push is handled right in the callback: a localized box whose OK button quits the app.
    /// </summary>
    public void RES_OnDup(SimpleJson.JsonObject message)
    {
        // 다른 곳에서 로그인 했으므로 종료 할게요
        popMsgBox.Pop(LocalizeManager.Translate("같은 아이디, 종료"), "MT_OK", OnExit);
    }

	/// <summary>
	/// The reply code is read but not acted on.
	/// </summary>
	public void REQ_Dungeon_Enter()
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.playerHandler.dungeon_enter";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			int rcode = System.Convert.ToInt32(result["rcode"]);
		});
	}

	/// <summary>
	/// On success the returned plrs list is queued as Entry, so On_RecvEntry receives either the
	/// entry user or this player list.
	/// </summary>
	public void REQ_Dungeon_Leave()
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.playerHandler.dungeon_leave";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode == 0)
			{
				JSONObject jsonNoti = new JSONObject(result["data"].ToString(), -2, false, false);
				lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("Entry", jsonNoti["plrs"]));
			}
			else
			{
				string message = (string)result["message"];
			}
		});
	}

	/// <summary>
	/// Like the other push handlers below, it reparses data into a JSONObject and queues it by
	/// type. A push without data is dropped.
	/// </summary>
	public void RES_AddPlayer(SimpleJson.JsonObject message)
	{
        TELSAVAN.DebugLog("lobbyClientOn onAdd : " + message);
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("AddOtherPlayer", jsonNoti));
		}
	}

	public void RES_DelPlayer(SimpleJson.JsonObject message)
	{
        TELSAVAN.DebugLog("lobbyClientOn onDel : " + message);
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("DelOtherPlayer", jsonNoti));
		}
	}

	/// <summary>
	/// Invoked from Update with the Entry payload.
	/// </summary>
	public System.Action<JSONObject> On_RecvEntry;

	/// <summary>
	/// Rotates the queue once through its original length, dropping that character's entries and
	/// keeping everyone else in order. For example, with [A1, B1, A2] and A, the queue becomes
	/// [B1]. The caller must already hold the RMoveQ lock.
	/// </summary>
	static void MsgDistinct(string char_id)
	{
		int count = RMoveQ.Count;
		for (int i = 0; i < count; ++i)
		{
			RMessage target = RMoveQ.Dequeue();
			if (target.CharId != char_id)
			{
				RMoveQ.Enqueue(target);
			}
		}
	}
	/// <summary>
	/// Moves for the local character are ignored. Removing older entries and enqueueing under one
	/// lock leaves at most one pending move per character, and the newest one wins.
	/// </summary>
	static void CharMove(SimpleJson.JsonObject message, string msg_type)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			string char_id = jsonNoti["userData"]["char_id"].str;
			if (char_id == PlayerHeros.Player.Status.CHARID)
			{
				return;
			}
			lock (((ICollection)RMoveQ).SyncRoot)
			{
				MsgDistinct(char_id);
				RMoveQ.Enqueue(new RMessage(msg_type, jsonNoti, char_id));
			}
		}
	}

	/// <summary>
	/// Sends only for the local character in the Lobby scene. notify gets no reply, and a throw is
	/// only logged.
	/// </summary>
	public void REQ_MoveToTarget(string char_id, Vector3 charPos, Vector3 targetPos)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		if (char_id != PlayerHeros.Player.Status.CHARID)
			return;

		if (Application.loadedLevelName != "Lobby")
			return;

		string route = "chat.moveToHandler.moveToTarget";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		SimpleJson.JsonObject subMsg = new SimpleJson.JsonObject();
		// pos1 is the current position and pos2 is the destination.
		pos1[0] = charPos.x;
		pos1[1] = charPos.y;
		pos1[2] = charPos.z;

		pos2[0] = targetPos.x;
		pos2[1] = targetPos.y;
		pos2[2] = targetPos.z;

		subMsg.Add("pos1", pos1);
		subMsg.Add("pos2", pos2);
		msg.Add("location", subMsg);
		msg.Add("char_id", char_id);
		try
		{
			lobbyClient.notify(route, msg);
		}
		catch (Exception e)
		{
			TELSAVAN.LogWarning("REQ_MoveToTarget Exception = " + e.Message);
		}
	}

	public void RES_MoveToTarget(SimpleJson.JsonObject message)
	{
		CharMove(message, "MoveToTarget");
	}

	public void REQ_MoveByJoystick(string char_id, Vector3 charPos, bool move, Vector3 dir)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		if (char_id != PlayerHeros.Player.Status.CHARID)
			return;

		if (Application.loadedLevelName != "Lobby")
			return;

		string route = "chat.moveToHandler.moveByJoystick";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		SimpleJson.JsonObject subMsg = new SimpleJson.JsonObject();
		// The joystick form drops y: pos1 becomes [x, z, move as 1 or 0]. For example, (3, 0.5, 7)
		// while moving sends [3, 7, 1].
		pos1[0] = charPos.x;
		pos1[1] = charPos.z;
		pos1[2] = move ? 1 : 0;

		subMsg.Add("pos1", pos1);
		msg.Add("location", subMsg);
		msg.Add("char_id", char_id);

		moveByJoystickCount++;
		try
		{
			lobbyClient.notify(route, msg);
		}
		catch (Exception e)
		{
			TELSAVAN.LogWarning("REQ_MoveByJoystick Exception = " + e.Message);
		}
	}

	private int moveByJoystickCount = 0;
	public void RES_MoveByJoystick(SimpleJson.JsonObject message)
	{
		CharMove(message, "MoveByJoystick");
	}


	/// <summary>
	/// Unlike the other move calls, this one uses request, so the server replies. It checks the
	/// character before the connection.
	/// </summary>
	public void REQ_CharMove(string char_id, Vector3 pos, Vector3 vel, Quaternion rot)
	{
		if (char_id != PlayerHeros.Player.Status.CHARID)
			return;

		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		if (Application.loadedLevelName != "Lobby")
			return;
		string route = "chat.moveToHandler.charMove";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		SimpleJson.JsonObject subMsg = new SimpleJson.JsonObject();


		cpos[0] = pos.x;
		cpos[1] = pos.y;
		cpos[2] = pos.z;
		crot[0] = rot.x;
		crot[1] = rot.y;
		crot[2] = rot.z;
		crot[3] = rot.w;

		subMsg.Add("pos", cpos);
		subMsg.Add("vel", cvel);
		subMsg.Add("rot", crot);
		msg.Add("location", subMsg);
		msg.Add("char_id", char_id);
		try
		{
			lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
			{
				int rcode = System.Convert.ToInt32(result["rcode"]);
				if (rcode != 0)
				{
					string message = (string)result["message"];
				}
			});
		}
		catch (Exception e)
		{
			TELSAVAN.LogWarning("REQ_CharMove Exception = " + e.Message);
		}
	}

	public void RES_CharMove(SimpleJson.JsonObject message)
	{
		CharMove(message, "CharMove");
	}



	/// <summary>
	/// chatType is a string that defaults to "1", and the reply code is ignored.
	/// </summary>
	public void REQ_Chat(string msg, string chatType = "1")
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.chatHandler.chatTo";
		SimpleJson.JsonObject jo = new SimpleJson.JsonObject();
		jo.Add("char_id", PlayerHeros.Player.Status.CHARID);
		jo.Add("nick_name", PlayerHeros.Player.Status.NAME);
		jo.Add("message", msg);
		jo.Add("type", chatType);
		lobbyClient.request(route, jo, delegate(SimpleJson.JsonObject result)
		{
			int rcode = System.Convert.ToInt32(result["rcode"]);
		});
	}

	/// <summary>
	/// A nonzero reply code is only logged.
	/// </summary>
	public void REQ_Whisper(string target, string msg)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.chatHandler.whisper";
		SimpleJson.JsonObject jo = new SimpleJson.JsonObject();
		jo.Add("char_id", PlayerHeros.Player.Status.CHARID);
		jo.Add("message", msg);
		jo.Add("target", target);
		lobbyClient.request(route, jo, delegate(SimpleJson.JsonObject result)
		{
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode != 0)
			{
				string message = (string)result["message"];
				TELSAVAN.DebugLog("rcode : " + rcode.ToString() + " , message : " + message);
			}
		});
	}

	/// <summary>
	/// Chat and Whisper_Chat both reach On_RecvChatMsg, and only the queued type tells them apart.
	/// </summary>
	public void RES_Chat(SimpleJson.JsonObject message)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("Chat", jsonNoti));
		}
	}

	void RES_Whisper(SimpleJson.JsonObject message)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("Whisper_Chat", jsonNoti));
		}
	}

	void RES_SystemMsg(SimpleJson.JsonObject message)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("SystemMsg", jsonNoti));
		}
	}

	//길드 가입
	public void REQ_GuildJoin()
	{
		// Expects GuildManager._myGuildInfo to be set, since guild_id is read from it without a
		// check.
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.guildHandler.join";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		msg.Add("nick_name", PlayerHeros.Player.Status.NAME);
		msg.Add("guild_id", GuildManager._myGuildInfo.guild_id);
		TELSAVAN.Log("REQ_GuildJoin " + PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			TELSAVAN.DebugLog("" + result.ToString());
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode != 0)
			{
				string message = (string)result["message"];
				TELSAVAN.DebugLog("rcode : " + rcode + " , message : " + message);
			}
		});
	}

	//길드 탈퇴
	public void REQ_GuildLeave()
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.guildHandler.leave";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		TELSAVAN.Log("REQ_GuildLeave " + PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			TELSAVAN.DebugLog("" + result.ToString());
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode != 0)
			{
				string message = (string)result["message"];
				TELSAVAN.DebugLog("rcode : " + rcode + " , message : " + message);
			}
		});
	}

	//길드 강퇴
	public void REQ_GuildForceLeave(string char_id, string guild_id)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.guildHandler.forceLeave";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", char_id);
		msg.Add("target_id", guild_id);
		TELSAVAN.Log("REQ_GuildForceLeave " + PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			TELSAVAN.DebugLog(result.ToString());
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode != 0)
			{
				string message = (string)result["message"];
				TELSAVAN.DebugLog("rcode : " + rcode + " , message : " + message);
			}
		});
	}

	/// <summary>
	/// Queued so that UpdateRMessage can clear the local guild info.
	/// </summary>
	void RES_GuildForceLeave(SimpleJson.JsonObject message)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("GuildForceLeave", jsonNoti));
		}
	}


	void RES_ChannelMsg(SimpleJson.JsonObject message)
	{
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonNoti = new JSONObject(val.ToString(), -2, false, false);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("ChannelMsg", jsonNoti));
		}
	}

	//캐릭 업뎃
	public void REQ_CharEquip()
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.charEquipHandler.charEquip";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		TELSAVAN.Log("REQ_CharEquip " + PlayerHeros.Player.Status.CHARID);
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			TELSAVAN.DebugLog("" + result.ToString());
			int rcode = System.Convert.ToInt32(result["rcode"]);
			if (rcode != 0)
			{
				string message = (string)result["message"];
				TELSAVAN.DebugLog("rcode : " + rcode + " , message : " + message);
			}
		});
	}
	
	/// <summary>
	/// Keeps only char_id and rewraps it as {"data": [char_id]}. For example, a push with char_id
	/// "c7" queues {"data":["c7"]}, which Update hands to the web server as a string.
	/// </summary>
	public void RES_CharEquip(SimpleJson.JsonObject message)
	{
		TELSAVAN.Log("RES_CharEquip");
		object val = null;
		if (message.TryGetValue("data", out val))
		{
			JSONObject jsonObj = new JSONObject(val.ToString(), -2, false, false);
			string char_id = jsonObj["char_id"].str;

			JSONObject jsonArr = new JSONObject(JSONObject.Type.ARRAY);
			jsonObj = new JSONObject(JSONObject.Type.OBJECT);
			jsonObj.AddField("data", jsonArr);
			jsonArr.Add(char_id);
			lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage("CharEquip", jsonObj));
		}
	}

	public void UpdateRMove()
	{
		// The Count check runs before locking and only skips idle frames. A move queued meanwhile
		// waits one frame.
		if (RMoveQ.Count <= 0)
			return;

		// Move messages from the network callbacks and the Update drain both go through this lock,
		// and CharMove enqueues while holding it. Only the first movePerFrame (12) entries are
		// taken each frame, and the rest wait for the next frame. For example, 30 queued moves are
		// dispatched as 12, 12, then 6.
		lock (((ICollection)RMoveQ).SyncRoot)
		{
			// moveMsg is a reused list, so it is cleared before each batch.
			moveMsg.Clear();
			int count = 0;
			if (RMoveQ.Count <= movePerFrame)
			{
				count = RMoveQ.Count;
			}
			else
			{
				count = movePerFrame;
			}
			try
			{
				for (int i = 0; i < count; ++i)
				{
					moveMsg.Add(RMoveQ.Dequeue());
				}
			}
			catch (System.Exception e)
			{
				TELSAVAN.LogWarning("RMoveQ Count = " + count + "  : " + e);
			}

			// Listeners run while the lock is still held, so CharMove blocks until they return.
			for (int i = 0; i < moveMsg.Count; ++i)
			{
				if (moveMsg[i] != null)
				{
					switch (moveMsg[i].Type)
					{
						case "MoveToTarget":
							if (On_RecvMoveToTarget != null)
							{
								On_RecvMoveToTarget(moveMsg[i].Data);
							}
							break;
						case "MoveByJoystick":
							if (On_RecvMoveByJoystick != null)
							{
								On_RecvMoveByJoystick(moveMsg[i].Data);
							}
							break;
						case "CharMove":
							if (On_RecvCharMove != null)
							{
								On_RecvCharMove(moveMsg[i].Data);
							}
							break;
					}
				}
			}
		}
	}

	public System.Action<JSONObject> On_RecvAddOtherPlayer;
	public System.Action<JSONObject> On_RecvDelOtherPlayer;
	public System.Action<JSONObject> On_RecvMoveToTarget;
	public System.Action<JSONObject> On_RecvMoveByJoystick;
	public System.Action<JSONObject> On_RecvCharMove;

	public System.Action<JSONObject> On_RecvChatMsg;
	/// <summary>
	/// Scratch list for one frame's move batch.
	/// </summary>
	private List<RMessage> moveMsg = new List<RMessage>();
	/// <summary>
	/// The frame cap on dispatched moves.
	/// </summary>
	private int movePerFrame = 12;

	/// <summary>
	/// Empties RMessageQ each frame while holding its lock. C# locks are reentrant, so a handler
	/// that enqueues here gets its message processed in the same loop.
	/// </summary>
	public void UpdateRMessage()
	{
		lock (((ICollection)RMessageQ).SyncRoot)
		{
			while (RMessageQ.Count > 0)
			{
				RMessage msg = RMessageQ.Dequeue();
				if (msg != null)
				{
					// MoveByJoystick payloads are not logged. Messages without Data log
					// callbackArg instead.
					if (msg.Data != null && "MoveByJoystick" != msg.Type)
					{
						TELSAVAN.Log("recv websocket : (" + msg.Type + ") " + msg.Data.ToString());
					}
					else if (msg.callbackArg != null)
					{
						TELSAVAN.Log("recv websocket : (" + msg.Type + ") " + UI_Utill.DictToString(msg.callbackArg));
					}
					switch (msg.Type)
					{
					case "LobbyOnEntry":
						LobbyOnEntry();
						break;
					case "noConnect_lobby":
						// The reconnect runs 0.5 s later through Invoke by method name.
						++retry_count;
						Invoke("On_ReconnectPomelo_Lobby", 0.5f);
						break;
					case "reConnect_lobby":
						On_ReconnectPomelo_Lobby(null);
						break;
					case "Entry":
						if (On_RecvEntry != null)
						{
							On_RecvEntry(msg.Data);
						}
						break;
					case "AddOtherPlayer":
						if (On_RecvAddOtherPlayer != null)
						{
							On_RecvAddOtherPlayer(msg.Data);
						}
						break;
					case "DelOtherPlayer":
						if (On_RecvDelOtherPlayer != null)
						{
							On_RecvDelOtherPlayer(msg.Data);
						}
						break;
					case "SystemMsg":
						{
							// The text is shown as a notice and the full payload is also passed to
							// ChatObject.
							string chat_msg = msg.Data["msg"].str;
							systemNotice.Pop(chat_msg);

							ChatObject.On_RecvSystemNotice(msg.Data);
							break;
						}
					case "ChannelMsg":
						if (ChatObject._instance != null)
						{
							string char_id = msg.Data["char_id"].str;
							string chat_msg = msg.Data["msg"].str;
							if (ChatObject._instance != null)
							{
								ChatObject._instance.DisplayChannelMsg(chat_msg, char_id);
							}
						}
						break;
					case "Whisper_Chat":
					case "Chat":
						if (On_RecvChatMsg != null)
						{
							On_RecvChatMsg(msg.Data);
						}
						break;
					case "CharEquip":
						// Asks the web server for the changed character's info, passing the
						// {"data":[char_id]} string built in RES_CharEquip.
						ClientNet.webServer.REQ_OtherCharInfo(PlayerHeros.Player.Status.CHARID, "on_edit", msg.Data.ToString(), LobbyManager.On_OtherCharInfo);
						break;


					case "CallFunc":
						// The code is taken from rcode, then code, else -1, so a reply with
						// neither key counts as a failure.
						int rcode2 = -1;
						if (msg.callbackArg.ContainsKey("rcode"))
							rcode2 = System.Convert.ToInt32(msg.callbackArg["rcode"]);
						else if (msg.callbackArg.ContainsKey("code"))
							rcode2 = System.Convert.ToInt32(msg.callbackArg["code"]);
						
						if (rcode2 != 0)
						{
							string message = string.Empty;
							if (msg.callbackArg.ContainsKey("message"))
								message += msg.callbackArg["message"];

							// Grade 0 users see the plain message, while others also see the code.
							if (UserAccount.Grade == 0)
							{
								popMsgBox.Pop(message, "MT_OK");
							}
							else
							{
								popMsgBox.Pop("Socket RCODE(" + rcode2 + ")\n" + message, "MT_OK");
							}
						}
						
						JSONObject jsonObj = null;
						if (msg.callbackArg.ContainsKey("data"))
						{
							string data = System.Convert.ToString(msg.callbackArg["data"]);
							jsonObj = new JSONObject(data, -2, false, false);
						}
						
						// The callback runs on success and on failure, with null data when the
						// reply has no data key.
						msg.callBackFunc(rcode2, jsonObj);
						break;

					case "GuildForceLeave":
						TELSAVAN.Log("RES_GuildForceLeave");
						GuildManager.SetMyGuildInfo(null);
						break;
					}
				}
				else
				{
					TELSAVAN.Log("MsgQ is Null");
				}
			}
		}
	}

	/// <summary>
	/// The reply is queued with the callback so the callback runs inside Update. A null callback
	/// means the reply is discarded.
	/// </summary>
	public void REQ_ChannelList(System.Action<int, JSONObject> recvCallback)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		string route = "chat.chatHandler.getChannelList";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		TELSAVAN.Log("REQ_ChannelList : " + UI_Utill.DictToString(msg));
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			if (recvCallback != null)
				lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage(result, recvCallback));
		});
	}

	public void REQ_ChannelChange(string channel, System.Action<int, JSONObject> recvCallback)
	{
		if (lobbyClient == null || LobbyIsCompleteEntry == false)
			return;

		// Lobby state is cleared before the request is sent, whatever the reply turns out to be.
		LobbyManager.Clear();
		string route = "chat.chatHandler.channelChange";
		SimpleJson.JsonObject msg = new SimpleJson.JsonObject();
		msg.Add("channel", channel);
		msg.Add("char_id", PlayerHeros.Player.Status.CHARID);
		TELSAVAN.Log("REQ_ChannelChange : " + UI_Utill.DictToString(msg));
		lobbyClient.request(route, msg, delegate(SimpleJson.JsonObject result)
		{
			if (recvCallback != null)
				lock (((ICollection)RMessageQ).SyncRoot) RMessageQ.Enqueue(new RMessage(result, recvCallback));
		});
	}
}
