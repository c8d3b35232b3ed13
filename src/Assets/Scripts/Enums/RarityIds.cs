/// <summary>
/// Item rarity tiers, from COMMON up to TIER_1.
/// </summary>
public enum RarityIds
{
    COMMON,
    RARE,
    EPIC,
    GALACTIC,
    TIER_1
}
