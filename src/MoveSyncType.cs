/// <summary>
/// Which hero moves are sent to the lobby server so other players see them. Normal sends the
/// joystick moves; ALL also sends touch moves and stops; StateSync sends the player's position
/// state from the actor itself.
/// </summary>
public enum MoveSyncType
{
    Normal,
    ALL,
    StateSync,
}
