/// <summary>
/// Pool config keyed by PoolIds; its entries add no fields.
/// </summary>
public class PoolManager : ListConfig<PoolSpecs, PoolIds>
{
}
