/// <summary>
/// Step an actor has reached in using a skill, in the order the steps happen.
/// </summary>
public enum SkillSequence
{
    StartCasting,
    EndCasting,
    StartUseSkill,
    EndUseSkill,
    SkillEnd,
}
