/// <summary>
/// A serializable pair of indexes naming a parent entry and its child.
/// </summary>
[System.Serializable]
public class ObjectiveDependency
{
    public int ParentIndex;
    public int ChildIndex;
}
