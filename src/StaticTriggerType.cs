/// <summary>
/// Kind of a dungeon trigger object. NONE is a trigger with no object of its own, such as the one
/// on a monster's spawn point that fires when that monster is beaten.
/// </summary>
public enum StaticTriggerType
{
    NONE,
    LEVER,
    DYNAMITE,
    BUTTON,
    KEY,
    GATE,
    PORTAL,
    GUIDE,
}
