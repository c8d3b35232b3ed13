/**
 * Enum holding all types of currencies in the game
 */
public enum GameCurrency
{
    /// <summary>
    /// Values follow declaration order, so reordering changes any stored currency int.
    /// </summary>
    COINS,
    GEMS,
    CRYSTALS
}
