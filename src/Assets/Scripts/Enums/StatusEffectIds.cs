/// <summary>
/// Status effects a target can be under: frozen, staggered, stunned.
/// </summary>
public enum StatusEffectIds
{
    STATUS_FROZEN,
    STATUS_STAGGERED,
    STATUS_STUNNED
}
