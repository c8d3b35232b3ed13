/// <summary>
/// Serializable entry with a name, a prefab path and a scale that defaults to 1.
/// </summary>
[System.Serializable]
public class Shop3DOfferElement
{
    public string Name;
    public string PrefabPath;
    public float Scale = 1.0f;
}
