/// <summary>
/// Test cheats switched on and off from the chat: HP keeps the party at full health, Speed runs
/// time faster.
/// </summary>
public enum SuperPower
{
    HP,
    Speed,
}
