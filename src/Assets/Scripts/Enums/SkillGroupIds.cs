/// <summary>
/// Enum of skill group ids with no named members.
/// </summary>
public enum SkillGroupIds
{
}
