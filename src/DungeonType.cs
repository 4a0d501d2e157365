/// <summary>
/// The land of a world map group, by group number (the first number of a stage id).
/// </summary>
public enum DungeonType
{
	Plain = 1,
	IceCave = 2,
	DeadMine = 3,
	Desert = 4,
	Etc = 5,
}
