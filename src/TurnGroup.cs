/// <summary>
/// Which side a battle group plays for and whose turn it is: the player's party against field
/// monsters (Monster) or against another player's team (Match, in arena, crusade and raid).
/// </summary>
public enum TurnGroup
{
    Player,
    Monster,
    Match,
}
