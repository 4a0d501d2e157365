/// <summary>
/// Grade (difficulty) of a world map stage: the last number of a "group_sub_grade" stage id.
/// </summary>
public enum StageType
{
	NORMAL = 1,
	HARD = 2,
	EXPERT = 3,
}
