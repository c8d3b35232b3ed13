/*
 * Creates collectible object pools, each at most once per component, with a flag per pool passed
 * by reference. Start creates the three coin pools. The gem pool is created only when PoolInit is
 * called with its id, and any other id is ignored.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class CollectibleSourcesPoolHandler : MonoBehaviour
{
	private bool IsSmallCoinPoolCreated;
	private bool IsMediumCoinPoolCreated;
	private bool IsLargeCoinPoolCreated;
	private bool IsGemPoolCreated;

	void Start()
	{
		PoolInit( PoolIds.POOLED_COLLECTIBLE_COIN_SMALL );
		PoolInit( PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM );
		PoolInit( PoolIds.POOLED_COLLECTIBLE_COIN_LARGE );
	}
	
	public void PoolInit( PoolIds ObjectPoolId )
	{
		switch ( ObjectPoolId )
		{
			case PoolIds.POOLED_COLLECTIBLE_COIN_SMALL:
				PoolInitialization( ref IsSmallCoinPoolCreated, ObjectPoolId );
				break;
			case PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM:
				PoolInitialization( ref IsMediumCoinPoolCreated, ObjectPoolId );
				break;
			case PoolIds.POOLED_COLLECTIBLE_COIN_LARGE:
				PoolInitialization( ref IsLargeCoinPoolCreated, ObjectPoolId );
				break;
			case PoolIds.POOLED_COLLECTIBLE_GEM:
				PoolInitialization( ref IsGemPoolCreated, ObjectPoolId );
				break;
		}
	}
	
	private void PoolInitialization( ref bool IsPoolCreated, PoolIds ObjectPoolId )
	{
		if ( !IsPoolCreated ) 
		{
			PoolSpecs poolSpec = ListConfig< PoolSpecs, PoolIds >.getSpecs( ObjectPoolId );
			// Sets the spec's poolSize to its initial size before elements are added to the pool.
			poolSpec.poolSize = poolSpec.initialPoolSize;
			ListConfig< PoolSpecs, PoolIds >.AddNewElementsToPool( poolSpec );
			// The flag is set after creation, so later calls for the same pool do nothing.
			IsPoolCreated = true;
		}
	}
}
