using UnityEngine;

/// <summary>
/// Another player in the lobby channel. Hero stays null until its looks arrive from the server
/// (other_char_info); Position keeps the last lobby position reported for it.
/// </summary>
public class OtherPlayer
{
	public string CharId;
	public string NickName;
	public Vector3 Position;
	public CHero Hero;
}
