/// <summary>
/// Five comparison kinds; Equal is zero, so unset fields default to it.
/// </summary>
public enum EComparisonOperator
{
    Equal,
    Greater,
    Less,
    GreaterOrEqual,
    LessOrEqual
}
