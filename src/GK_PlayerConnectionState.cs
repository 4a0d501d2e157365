/// <summary>
/// Connection states where Unknown is 0, the default value, followed by Connected and Disconnected.
/// </summary>
public enum GK_PlayerConnectionState
{
	Unknown      = 0,
	Connected    = 1,
	Disconnected = 2
}
