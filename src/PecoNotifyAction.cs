
/// <summary>
/// What the lobby does after a Peco message (PecoMessageInfo.Action names one of these).
/// </summary>
public enum PecoNotifyAction
{
	None,
	MoveToNPC,
	OpenBag,
	OpenQuest_Daily,
}
