/*
 * Spawns or credits coin and gem pickups. When the sibling HealthHandler dies, onDeath rolls
 * dropChance and calls spawnCollectibles, which picks a count and sorts coins into small, medium
 * and large by weighted chance. It then adjusts those counts so their value matches the remote
 * multiplier for the coin source, and launches each pickup from a pool or a loaded prefab. Size
 * counters are instance state reset by each spawn or collect call, and the component turns itself
 * off in live-event sessions.
 */
using System;
using UnityEngine;

public class CollectibleSource : MonoBehaviour
{
	public CoinsSources coinSource;

	public GameCurrency currencyType;

	private HealthHandler _healthHandler;

	/// <summary>
	/// Pickup counts from the latest roll, reset at the start of each spawn or collect call.
	/// </summary>
	private int smallCoins;

	private int mediumCoins;

	private int largeCoins;

	private int gems;

	/// <summary>
	/// Inclusive bounds: min 2 and max 4 yield a count of 2, 3 or 4, because the int Random.Range
	/// excludes its upper bound and callers add one.
	/// </summary>
	public int minSpawnCount = 1;

	public int maxSpawnCount = 1;

	/// <summary>
	/// Probability from 0 to 1, compared against Random.value on death; a value of 1 drops every
	/// time.
	/// </summary>
	public float dropChance = 1f;

	private CollectibleSourcesPoolHandler CollectiblePooler;

	/// <summary>
	/// Read from the remote Gameplay config in Awake, defaulting to 1.
	/// </summary>
	private float coinsMultiplierFromObjectives = 1;

	private float coinsMultiplierFromEnemies = 1;

	/// <summary>
	/// Face values of the three coin sizes, used for value totals and for the multiplier
	/// adjustment.
	/// </summary>
	private int smallCoinsValue = 1;

	private int mediumCoinsValue = 5;

	private int largeCoinsValue = 10;

	private void Awake()
	{
		_healthHandler = GetComponent<HealthHandler>();
		coinsMultiplierFromObjectives = SWRVE.GetResourceAttribute<float>("Gameplay", "CoinsMultiplierForObjectives", 1);
		coinsMultiplierFromEnemies = SWRVE.GetResourceAttribute<float>("Gameplay", "CoinsMultiplierForEnemies", 1);

		// May be null, in which case instantiateCollectible skips pool initialization.
		CollectiblePooler = LevelController.Instance.gameObject.GetComponent<CollectibleSourcesPoolHandler>();
	}

	private void OnEnable()
	{
		if (GameData.Instance.isLiveEventSession())
		{
			// In a live-event session the component disables itself and never hooks the death
			// callback.
			this.enabled = false;
			return;
		}

		if (_healthHandler)
		{
			_healthHandler.addOnDeathCallback(onDeath);
		}
	}

	public void spawnCollectibles(Transform container, Vector3 center)
	{
		smallCoins = 0;
		mediumCoins = 0;
		largeCoins = 0;
		gems = 0;

		int spawnCount = UnityEngine.Random.Range(minSpawnCount, maxSpawnCount + 1);

		if (currencyType == GameCurrency.GEMS)
			spawnGems(container, center, spawnCount);
		else
		{
			countCoins(spawnCount);
			countCoinsWithMultiplier();
			spawnCoins(container, center);
		}
	}

	public void collectCollectiblesImmidietaly()
	{
		smallCoins = 0;
		mediumCoins = 0;
		largeCoins = 0;
		gems = 0;

		int spawnCount = UnityEngine.Random.Range(minSpawnCount, maxSpawnCount + 1);

		if (currencyType == GameCurrency.GEMS)
			GameData.Instance.recordCollectible(currencyType, spawnCount, coinSource);
		else
		{
			countCoins(spawnCount);
			countCoinsWithMultiplier();
			// Credits the coin value directly: 2 small, 1 medium and 1 large coins record 17.
			GameData.Instance.recordCollectible(currencyType, smallCoins + (mediumCoins*5) + (largeCoins*10), coinSource);
		}
	}

	private void spawnGems(Transform container, Vector3 center, int spawnCount)
	{
		gems = spawnCount;
		
		// Unhooks the death callback so this source does not drop again on a later death.
		if (_healthHandler)
			_healthHandler.removeOnDeathCallback(onDeath);

		for (int i = 0; i < gems; i++)
			spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_GEM);
	}

	/// <summary>
	/// Each coin is a weighted roll. With frequencies 60, 30 and 10, a roll from 0 to 100 below 60
	/// is small, below 90 is medium, and otherwise large.
	/// </summary>
	private void countCoins(int spawnCount)
	{
		for (int i = 0; i < spawnCount; i++)
		{
			if (currencyType == GameCurrency.COINS)
			{
				CoinsValueAtPlayerLevel coinsValueFrequencies = GameData.Instance.getCoinsValueFrequencies();
				float totalFrequency = UnityEngine.Random.Range(0f, coinsValueFrequencies.SmallCoinFrequency + coinsValueFrequencies.MediumCoinFrequency + coinsValueFrequencies.LargeCoinFrequency);
				if (totalFrequency < coinsValueFrequencies.SmallCoinFrequency)
					smallCoins++;
				else if (totalFrequency < coinsValueFrequencies.SmallCoinFrequency + coinsValueFrequencies.MediumCoinFrequency)
					mediumCoins++;
				else
					largeCoins++;
			}
			else if (currencyType == GameCurrency.GEMS)
				gems++;
		}
	}

	/// <summary>
	/// Converts the value gap to coins greedily, in the sign of the change. A value of 17 with
	/// multiplier 1.5 becomes 25.5, and the floored gap of 8 adds one medium and three small coins,
	/// for a total of 25.
	/// </summary>
	private void countCoinsWithMultiplier()
	{
		float initialValue = smallCoins * smallCoinsValue + mediumCoins * mediumCoinsValue + largeCoins * largeCoinsValue;
		float newValue = GetValueWithMultiplier(initialValue);
		float difference = Mathf.Floor(Mathf.Abs(newValue - initialValue));

		int varyValues = Math.Sign(newValue - initialValue);
		while (difference > 0)
		{
			if (difference >= largeCoinsValue)
			{
				difference -= largeCoinsValue;
				largeCoins += varyValues;
			}
			else if (difference >= mediumCoinsValue)
			{
				difference -= mediumCoinsValue;
				mediumCoins += varyValues;
			}
			else if (difference >= smallCoinsValue)
			{
				difference -= smallCoinsValue;
				smallCoins += varyValues;
			}
		}
	}

	private float GetValueWithMultiplier(float value)
	{
		// Only objective and enemy sources are scaled; any other source keeps its value.
		if (coinSource.Equals(CoinsSources.SOURCE_MANDATORY_OBJECTIVE) || coinSource.Equals(CoinsSources.SOURCE_BONUS_OBJECTIVE))
		{
			value *= coinsMultiplierFromObjectives;
		}

		if (coinSource.Equals(CoinsSources.SOURCE_ENEMY))
		{
			value *= coinsMultiplierFromEnemies;
		}
		return value;
	}

	private void spawnCoins(Transform container, Vector3 center)
	{
		for (int i = 0; i < smallCoins; i++)
			spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_SMALL);

		for (int i = 0; i < mediumCoins; i++)
			spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM);

		for (int i = 0; i < largeCoins; i++)
			spawnCollectible(container, center, PoolIds.POOLED_COLLECTIBLE_COIN_LARGE);
	}

	private void spawnCollectible(Transform container, Vector3 center, PoolIds ObjectPoolId)
	{
		// Pickups start two units above the given center.
		Vector3 position = center + Vector3.up * 2f;
		GameObject obj = instantiateCollectible(position, ObjectPoolId);

		initCollectible(container, obj);
	}

	private void initCollectible(Transform container, GameObject obj)
	{
		// Random horizontal impulse of up to 80 each way plus 40 upward, then reparenting that
		// keeps the world position.
		Vector3 force = new Vector3(UnityEngine.Random.Range(-80f, 80f), 40f, UnityEngine.Random.Range(-80f, 80f));

		CollectibleHandler collectibleHandler = obj.GetComponent<CollectibleHandler>();
		collectibleHandler.coinSource = coinSource;
		collectibleHandler.currencyType = currencyType;

		obj.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
		obj.transform.SetParent(container, true);
	}

	/// <summary>
	/// Spawns one pickup of a randomly weighted size without touching the counters or applying the
	/// multiplier.
	/// </summary>
	public void spawnOneCollectible(Transform container, Vector3 center)
	{
		Vector3 force = new Vector3(UnityEngine.Random.Range(-80f, 80f), 40f, UnityEngine.Random.Range(-80f, 80f));
		Vector3 position = center + Vector3.up * 2f;
		GameObject obj = instantiateRandomCollectible(position);

		CollectibleHandler collectibleHandler = obj.GetComponent<CollectibleHandler>();
		collectibleHandler.coinSource = coinSource;
		collectibleHandler.currencyType = currencyType;

		obj.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
		obj.transform.SetParent(container, true);
	}

	private GameObject instantiateCollectible(Vector3 position, PoolIds ObjectPoolId)
	{
		if (CollectiblePooler != null)
		{
			CollectiblePooler.PoolInit(ObjectPoolId);
		}
		GameObject obj = PoolManager.getFromPool(ObjectPoolId);
		// On a pool miss the prefab is loaded and flagged so its handler destroys it rather than
		// disabling it.
		if (obj == null)
		{
			string prefabName = string.Empty;
			switch (ObjectPoolId)
			{
				case PoolIds.POOLED_COLLECTIBLE_COIN_SMALL:
					prefabName = "Prefabs/3dCoinSmall";
					break;
				case PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM:
					prefabName = "Prefabs/3dCoinMedium";
					break;
				case PoolIds.POOLED_COLLECTIBLE_COIN_LARGE:
					prefabName = "Prefabs/3dCoinLarge";
					break;
				case PoolIds.POOLED_COLLECTIBLE_GEM:
					prefabName = "Prefabs/3dgem";
					break;
			}

			obj = Instantiate(Resources.Load(prefabName), position, base.transform.rotation) as GameObject;
			CollectibleHandler collectibleHandler = obj.GetComponent<CollectibleHandler>();
			collectibleHandler.DestroyInstedOfDisabling = true;
		}
		else
		{
			obj.transform.position = position;
			obj.transform.rotation = base.transform.rotation;
		}

		return obj;
	}

	private GameObject instantiateRandomCollectible(Vector3 position)
	{
		// The small coin is the fallback when the currency is neither coins nor gems.
		PoolIds ObjectPoolId = PoolIds.POOLED_COLLECTIBLE_COIN_SMALL;

		if (currencyType == GameCurrency.COINS)
		{
			CoinsValueAtPlayerLevel coinsValueFrequencies = GameData.Instance.getCoinsValueFrequencies();
			float totalFrequency = UnityEngine.Random.Range(0f, coinsValueFrequencies.SmallCoinFrequency + coinsValueFrequencies.MediumCoinFrequency + coinsValueFrequencies.LargeCoinFrequency);
			if (totalFrequency < coinsValueFrequencies.SmallCoinFrequency)
				ObjectPoolId = PoolIds.POOLED_COLLECTIBLE_COIN_SMALL;
			else if (totalFrequency < coinsValueFrequencies.SmallCoinFrequency + coinsValueFrequencies.MediumCoinFrequency)
				ObjectPoolId = PoolIds.POOLED_COLLECTIBLE_COIN_MEDIUM;
			else
				ObjectPoolId = PoolIds.POOLED_COLLECTIBLE_COIN_LARGE;
		}
		else if (currencyType == GameCurrency.GEMS)
			ObjectPoolId = PoolIds.POOLED_COLLECTIBLE_GEM;

		return instantiateCollectible(position, ObjectPoolId);
	}

	private void onDeath()
	{
		// The coin drop boost scales the chance: 0.5 with a boost of 0.2 becomes 0.6, and the
		// result is stored back in dropChance.
		if (currencyType == GameCurrency.COINS && GameData.Instance.CoinsDropRateBoost > 0f)
		{
			dropChance *= 1f + GameData.Instance.CoinsDropRateBoost;
		}

		if (UnityEngine.Random.value <= dropChance)
			spawnCollectibles(transform.parent, transform.position + Vector3.up);
	}
}
