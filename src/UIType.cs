/// <summary>
/// LobbyMain.HideItem masks for screens that reuse the lobby panel. Store hides every lobby item,
/// as the labyrinth sets up the panel.
/// </summary>
public static class UIType
{
	public const int Store = (int)LobbyMain.HideType.HIDE_ALL;
}
