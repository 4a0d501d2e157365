
/// <summary>
/// Where the character is in the tutorials: before the first one (the "Tutorial" scene), between
/// chapters, or all done. (The first name is spelled as its callers spell it.)
/// </summary>
public enum TutorialState
{
	FristStart,
	Progress,
	Complete,
}
