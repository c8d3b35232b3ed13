/**
 * Class holding all terrain cell types
 */
public static class CellTypes
{
    /// <summary>
    /// Each value is a single bit, so types combine with | and test with &amp;; Road | Bridge is
    /// 12.
    /// </summary>
    public const int Sidewalk               = 1;
    public const int Water                  = 2;
    public const int Road                   = 4;
    public const int Bridge                 = 8;
    public const int Wall                   = 16;
}
