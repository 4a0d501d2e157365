/// <summary>
/// Friend or foe of an actor, seen from the player's side. A new status starts as None.
/// </summary>
public enum IFFType
{
    None,
    Ally,
    Enemy,
}
