
/// <summary>
/// Where a tutorial chapter may start; matches TutorialChapter.ChapterCondition.
/// </summary>
public enum TutorialCondition
{
	FirstStart,
	LobbyEnter,
	GuildEnter,
}
