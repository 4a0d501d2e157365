/// <summary>
/// Stage numbers within a world map group with a meaning of their own: stage 10 is the group's
/// boss stage.
/// </summary>
public enum StageInWorldType
{
	Worldboss = 10,
}
