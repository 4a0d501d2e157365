/*
 * Keeps a static table of the lobby's other players, keyed by char_id, that outlives any
 * LobbyManager instance. Socket handlers add, remove and move entries, and new entries are sent to
 * the web server in one batch. On_OtherCharInfo later builds each hero at the position stored in
 * the meantime. Moves that arrive before a hero exists only update OtherPlayer.Position, so the
 * hero spawns where the player was last reported. A hero is visible only when the instance is
 * active and other players are shown.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the other players of the lobby channel: the lobby socket reports who is there and how
/// they move, the web server (other_char_info) gives their looks.
/// Player record from the socket: {"char_id", "nick_name", "location":{"pos1":[x,y,z],"pos2":[x,y,z]}}.
/// Move push: {"userData":{"char_id"}, "location":{...}} with pos1/pos2 (MoveToTarget),
/// pos1 = [x, z, moving] (MoveByJoystick) or pos/vel/rot (CharMove).
/// </summary>
public class LobbyManager : MonoBehaviour
{
	public const float DefaultLobbySpeed = 1f;

	static LobbyManager ms_Instance = null;
	static Dictionary<string, OtherPlayer> ms_Others = new Dictionary<string, OtherPlayer>();
	/// <summary>
	/// This global flag is kept across instances; ShowOtherPlayer reapplies it through Activate
	/// whenever an instance exists.
	/// </summary>
	static bool ms_ShowOthers = true;

	bool m_Active = false;

	public static LobbyManager Get()
	{
		return ms_Instance;
	}

	void Awake()
	{
		ms_Instance = this;
	}

	void OnDestroy()
	{
		// Only the registered instance clears the static, so destroying an older LobbyManager
		// cannot unregister a newer one.
		if (ms_Instance == this)
			ms_Instance = null;
	}

	public static void SetDefaultLobbySpeed(CHero hero)
	{
		hero.Speed_constant = DefaultLobbySpeed;
	}

	/// <summary>
	/// Another player's hero, for the lobby or for an icon (layer and tag "Others").
	/// </summary>
	public static CActor CreatePlayer(UserDefault userDefault)
	{
		return PlayerFriends.AddFriend(userDefault, false);
	}

	public static OtherPlayer FindOtherPlayer(string char_id)
	{
		OtherPlayer player = null;
		// A null id returns null without reaching TryGetValue, which throws on a null key.
		if (char_id != null)
			ms_Others.TryGetValue(char_id, out player);
		return player;
	}

	public static void Clear()
	{
		foreach (OtherPlayer player in ms_Others.Values)
		{
			if (player.Hero != null)
				Destroy(player.Hero.gameObject);
		}
		ms_Others.Clear();
	}

	public static void ShowOtherPlayer(bool show)
	{
		ms_ShowOthers = show;
		// Activate runs again with the current m_Active so that the new flag reaches every
		// existing hero.
		if (ms_Instance != null)
			ms_Instance.Activate(ms_Instance.m_Active);
	}

	public void Activate(bool active)
	{
		m_Active = active;
		foreach (OtherPlayer player in ms_Others.Values)
		{
			if (player.Hero != null)
				player.Hero.SetActive(active && ms_ShowOthers);
		}
	}

	/// <summary>
	/// The whole channel list: entry, channel change and back from a dungeon.
	/// </summary>
	public void On_Entry(JSONObject plrs)
	{
		// A full list replaces everything: all current heroes are destroyed before the new players
		// are added.
		Clear();
		if (plrs == null || plrs.list == null)
			return;

		JSONObject ids = new JSONObject(JSONObject.Type.ARRAY);
		foreach (JSONObject plr in plrs.list)
		{
			OtherPlayer player = AddPlayer(plr);
			if (player != null)
				ids.Add(player.CharId);
		}
		RequestCharInfo(ids, "on_entry");
	}

	public void On_AddOtherPlayer(JSONObject data)
	{
		OtherPlayer player = AddPlayer(data);
		if (player == null)
			return;

		JSONObject ids = new JSONObject(JSONObject.Type.ARRAY);
		ids.Add(player.CharId);
		RequestCharInfo(ids, "on_add");
	}

	public void On_DelOtherPlayer(JSONObject data)
	{
		OtherPlayer player = FindOtherPlayer(data["char_id"].str);
		if (player == null)
			return;

		if (player.Hero != null)
			Destroy(player.Hero.gameObject);
		ms_Others.Remove(player.CharId);
	}

	public void On_MoveToTarget(JSONObject data)
	{
		OtherPlayer player = FindMover(data);
		if (player == null)
			return;

		JSONObject location = data["location"];
		// pos1 is where the mover is now and pos2 is the goal. Only the goal is stored, as the
		// spawn point if the hero is built later.
		Vector3 curPos = ToVector3(location["pos1"]);
		player.Position = ToVector3(location["pos2"]);
		if (player.Hero != null)
			player.Hero.NET_MoveToTarget(curPos, player.Position);
	}

	public void On_MoveByJoystick(JSONObject data)
	{
		OtherPlayer player = FindMover(data);
		if (player == null)
			return;

		// pos1 = [x, z, moving]; the height stays the hero's own.
		JSONObject pos1 = data["location"]["pos1"];
		// pos1 carries no height, so the current height is kept: stored (3, 1.5, 7) with pos1 [4,
		// 9, 1] gives (4, 1.5, 9).
		float y = player.Hero != null ? player.Hero.transform.position.y : player.Position.y;
		player.Position = new Vector3(pos1[0].f, y, pos1[1].f);
		if (player.Hero != null)
			player.Hero.NET_MoveByJoystick(player.Position, pos1[2].f, Vector3.zero);
	}

	public void On_CharMove(JSONObject data)
	{
		OtherPlayer player = FindMover(data);
		if (player == null)
			return;

		JSONObject location = data["location"];
		JSONObject rot = location["rot"];
		player.Position = ToVector3(location["pos"]);
		if (player.Hero != null)
			player.Hero.NET_CharMove(player.Position, ToVector3(location["vel"]), new Quaternion(rot[0].f, rot[1].f, rot[2].f, rot[3].f), Time.realtimeSinceStartup);
	}

	/// <summary>
	/// Reply of other_char_info: {"type", "info":[char_info]}. New players get their hero, "on_edit"
	/// (changed equipment) rebuilds it.
	/// </summary>
	public static void On_OtherCharInfo(int rcode, JSONObject data)
	{
		if (rcode != 0 || data == null)
			return;

		foreach (JSONObject info in data["info"].list)
		{
			UserDefault userDefault = PlayerHeros.JsonToUserDefault(info);
			OtherPlayer player = FindOtherPlayer(userDefault.CharId);
			// Info for a player who has already left is skipped. A listed player gets any older
			// hero destroyed and a new one built, which is how "on_edit" rebuilds.
			if (player == null)
				continue;

			if (player.Hero != null)
				Destroy(player.Hero.gameObject);

			CHero hero = CreatePlayer(userDefault) as CHero;
			if (ms_Instance != null)
				hero.transform.parent = ms_Instance.transform;
			hero.SetLobbyMoveSpeed();
			hero.StartSpawn(player.Position);
			hero.ShowNickname(true);
			// The hero starts visible only if an instance exists, it is active and others are
			// shown, the same rule Activate applies.
			hero.SetActive(ms_Instance != null && ms_Instance.m_Active && ms_ShowOthers);
			player.Hero = hero;
		}
	}

	OtherPlayer AddPlayer(JSONObject plr)
	{
		string char_id = plr["char_id"].str;
		// The own character is never tracked, so the local player never gets a second hero.
		if (string.IsNullOrEmpty(char_id) || char_id == PlayerHeros.Player.Status.CHARID)
			return null;

		OtherPlayer player = FindOtherPlayer(char_id);
		// A repeated add updates the existing entry's name and position, because Dictionary.Add
		// would throw on a duplicate key.
		if (player == null)
		{
			player = new OtherPlayer();
			player.CharId = char_id;
			ms_Others.Add(char_id, player);
		}
		player.NickName = plr["nick_name"].str;
		if (plr.HasField("location"))
			player.Position = ToVector3(plr["location"]["pos2"]);
		return player;
	}

	static OtherPlayer FindMover(JSONObject data)
	{
		return FindOtherPlayer(data["userData"]["char_id"].str);
	}

	void RequestCharInfo(JSONObject ids, string type)
	{
		if (ids.Count == 0)
			return;

		JSONObject req = new JSONObject(JSONObject.Type.OBJECT);
		req.AddField("data", ids);
		ClientNet.webServer.REQ_OtherCharInfo(PlayerHeros.Player.Status.CHARID, type, req.ToString(), On_OtherCharInfo);
	}

	static Vector3 ToVector3(JSONObject arr)
	{
		// A missing or short array gives Vector3.zero: a location without pos2 puts the player at
		// the origin.
		if (arr == null || arr.Count < 3)
			return Vector3.zero;
		return new Vector3(arr[0].f, arr[1].f, arr[2].f);
	}
}
