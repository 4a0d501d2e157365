/// <summary>
/// Which server list entry GameSetting.LoadConnectURL reads: the lowercased name is matched against
/// the "service" field of Resources/ConnectURL.
/// </summary>
public enum ServerConnect
{
	Internal,
	Internal_ZQ,
	Service_ZQ,
}
