/// <summary>
/// How a brush pattern cell tests a tile: ignore, match, don't match.
/// </summary>
public enum TileRule
{
    Any,
    Match,
    DontMatch
}
