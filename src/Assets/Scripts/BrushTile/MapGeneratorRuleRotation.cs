// A brush pattern turned by Rotation degrees, with the prefabs placed where it matches.
public class MapGeneratorRuleRotation
{
    public int Rotation;
    public TileRule[,] RulePattern;
    public WeightedFrequencyPrefabsContainer Prefabs;
    public bool RandomRotation;
}
