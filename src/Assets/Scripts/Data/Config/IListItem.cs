/*
 * Base config entry: an id, pool sizes and a Resources prefab path.
 */
using System;

[Serializable]
public class IListItem<TId>
{
    public TId id;
    public int poolSize;
    public int initialPoolSize;
    public string resourcePath;
}
