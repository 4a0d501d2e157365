/// <summary>
/// Contents switched on for this server. MultipleAccessory lets a locked accessory's core be
/// listed even while that slot is filled; off unless set.
/// </summary>
public static class ServerContents
{
	public static bool MultipleAccessory = false;
}
