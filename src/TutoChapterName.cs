
/// <summary>
/// Tutorial chapters asked about by name (TutorialChapter.ChapterName); (TutoChapterName)(-1)
/// stands for any chapter.
/// </summary>
public enum TutoChapterName
{
	Tuto_FirstField,
	Tuto_SummonMonster,
	Tuto_MonsterTrain,
}
