
/// <summary>
/// Quest mark over an NPC: nothing, a quest to offer (?), a quest to hand in (!).
/// </summary>
public enum eNPCQuestState
{
	None = 0,
	Question,
	Exclamation,
}
