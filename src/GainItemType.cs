/// <summary>
/// The on-screen counters of what a battle has gained so far.
/// </summary>
public enum GainItemType
{
	None = 0,
	Gold = 1,
	Equipment = 2,
	Core = 3,
	Material = 4,
}
