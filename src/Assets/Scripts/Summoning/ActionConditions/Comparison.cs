/// <summary>
/// Compares a with b by the chosen operator; Equal tests exact float equality, and any operator the
/// switch doesn't handle gives false.
/// </summary>
public static class Comparison
{
  // a compared with b: a > b for Greater
  public static bool Compare(float a, float b, EComparisonOperator comparisonOperator)
  {
    switch (comparisonOperator)
    {
      case EComparisonOperator.Equal:
        return a == b;
      case EComparisonOperator.Greater:
        return a > b;
      case EComparisonOperator.Less:
        return a < b;
      case EComparisonOperator.GreaterOrEqual:
        return a >= b;
      case EComparisonOperator.LessOrEqual:
        return a <= b;
    }
    return false;
  }
}
