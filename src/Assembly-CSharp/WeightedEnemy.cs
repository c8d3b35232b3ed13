/// <summary>
/// A serializable enemy id paired with a float weight, editable in the inspector.
/// </summary>
[System.Serializable]
public class WeightedEnemy
{
    public EnemyIds EnemyId;
    public float Weight;
}
