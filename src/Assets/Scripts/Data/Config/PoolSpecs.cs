/*
 * PoolManager's entry type: only the base id, sizes and path.
 */
using System;

[Serializable]
public class PoolSpecs : IListItem<PoolIds>
{
}
