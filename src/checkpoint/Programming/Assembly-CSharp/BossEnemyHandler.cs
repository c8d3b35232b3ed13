/*
 * Turns an ordinary enemy into a boss while enabled: it registers with LevelInfo, sets a
 * difficulty-scaled max health, and adds camera shake, a scalable explosion, an aura, a coin drop
 * source and the mission boss health bar, then enlarges the enemy and blocks shooting. Private
 * fields keep the original health, material and death effect. onDeath, registered after the frame
 * ends, uses them to restore the enemy, removes what was added and, unless DoNotDestroyOnDeath is
 * set, deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Reflection;


public class BossEnemyHandler : MonoBehaviour
{
	/// <summary>
	/// Base boss health before difficulty; a multiplier of 1.5 gives a max health of 1500.
	/// </summary>
	private float _health = 1000f;

	/// <summary>
	/// Original value captured in OnEnable and written back in onDeath.
	/// </summary>
	private float _initialHealth;

	private HealthHandler _healthHandler;

	private Material _initialMaterial;

	private CollectibleSource _collectibleSource;

	private GameObject _bossAuraEfect;

    /// <summary>
    /// When set, onDeath restores the enemy but leaves the object active and this component
    /// attached.
    /// </summary>
    [HideInInspector]
	public bool DoNotDestroyOnDeath;

	private PoolIds _initialDeathEffect;

	private float _initialDeathEffectScale;

	private ShakeCameraFX _shakeComponent;

	private bool _isUltraBossLevel;

	private bool _isLiveEventFight;

	private AIHandler _aiHandler;

    protected virtual void OnEnable()
	{
		_aiHandler = GetComponent<AIHandler>();
		LevelInfo.Instance.register(gameObject);

		_healthHandler = GetComponent<HealthHandler>();

		// Session levels are zero-based, so adding one gives the mission number. If chapter 2
		// starts at planet 11, mission 10 gets a floor of 5% of the handler's max health as it is
		// before the boss value is set below.
		int playerLevel = GameData.Instance.getCampaign().GetChapterFirstPlanetNumber(2) - 1;
		bool isUltraBossLevel = (GameData.Instance.getSessionLevel() + 1) == playerLevel;
		if (isUltraBossLevel)
			_healthHandler.setMinHealth(_healthHandler.maxHealth * 0.05f);

		// The field is set to false whatever the local check found, so the material and aura
		// branches here depend only on the live-event flag.
		_isUltraBossLevel = false;

		_isLiveEventFight = GameData.Instance.isLiveEventSession();
		
		_initialHealth = _healthHandler.getInitialHealth();
		_healthHandler.setMaxHealth((int)(_health * GameData.Instance.getHealthDifficultyMultiplier()));
		this._initialDeathEffect = this._healthHandler.deathEffect;
		this._initialDeathEffectScale = this._healthHandler.deathEffectScale;
		this._healthHandler.deathEffect = PoolIds.POOLED_SCALEABLE_EXPLOSION;
		_shakeComponent = this.gameObject.AddComponent<ShakeCameraFX>();
		_shakeComponent.shakeOnDisable = true;
		_shakeComponent.shakeAmount = 4.0f;
		_shakeComponent.shakeTime = 0.67f;

		_initialMaterial = GetComponentInChildren<Renderer>().material;
		if (_aiHandler)
		{
			// onDeath divides by the same scaler, so it has to stay unchanged while the boss
			// lives.
			transform.localScale *= _aiHandler.BossModeScaler;
			this._healthHandler.deathEffectScale *= _aiHandler.BossModeScaler;
		}
		
		if (!_isUltraBossLevel && !_isLiveEventFight)
			GetComponentInChildren<Renderer>().material = Resources.Load("Materials/Enemieselite_2") as Material;

		_bossAuraEfect = Instantiate(Resources.Load("Effects/Particles/VFX_Boss_MagicAura_A", typeof(GameObject))) as GameObject;
		_bossAuraEfect.transform.parent = transform;
		_bossAuraEfect.transform.localPosition = new Vector3(0.0f, 0.01f, 0.0f);

		if (_isUltraBossLevel || _isLiveEventFight)
		{
			var emission = _bossAuraEfect.GetComponent<ParticleSystem>().emission;
			emission.enabled = false;
		}

		// Equal min and max with a drop chance of 1 make the source roll exactly coinsAmount coins
		// on death. The new source hooks its own death callback as soon as it is added.
		_collectibleSource = gameObject.AddComponent<CollectibleSource>();
		int coinsAmount = GameData.Instance.getBossCoinsAmountAtCurrentLevel();
		_collectibleSource.minSpawnCount = coinsAmount;
		_collectibleSource.maxSpawnCount = coinsAmount;
		_collectibleSource.dropChance = 1f;
		_collectibleSource.currencyType = GameCurrency.COINS;

		ShootingHandler shootingHandler = GetComponent<ShootingHandler>();
		if (shootingHandler)
			shootingHandler.preventAttacks = true;

		// Caps speed at 4: a speed of 6 becomes 4, and a speed of 3 stays 3.
		MovementHandler movementHnadler = GetComponent<MovementHandler>();
		if (movementHnadler)
			movementHnadler.speed = Mathf.Min(4.0f, movementHnadler.speed);

		//Most of the bosses need their own AIHandler. Therefore we create a new component of type AIHandler - gameObject.AddComponent<AIHandler>()
		//that has all the needed settings of the "old" AIHandler except the type of it.
		//At this point of execution the "old" AIHandler is not needed anymore and will die
		//without causing exceptions at some of the scripts that are expecting the AIHandler component to exist.
		AIHandler aiHandler = GetComponent<AIHandler>();
		// Copies every public instance field, inherited ones included, from the subclass instance
		// into a new plain AIHandler, then destroys the subclass instance.
		if (_aiHandler && aiHandler.GetType() != typeof(AIHandler))
		{
			AIHandler newAIHandler = gameObject.AddComponent<AIHandler>();
			List<FieldInfo> fields = typeof(AIHandler).GetFields(BindingFlags.Instance | BindingFlags.Public).ToList();
			for (int i = 0; i < fields.Count; i++)
				fields[i].SetValue(newAIHandler, fields[i].GetValue(aiHandler));
			Destroy(aiHandler);
		}

		if (!_isLiveEventFight)
		{
			SWRVE.EventBuilder paramsAdd = new SWRVE.EventBuilder();
			paramsAdd.AddParam("bossName", "Boss " + (GameData.Instance.getSessionLevel() + 1));
			paramsAdd.AddParam("missionId", GameData.Instance.getTotalMissionNo());
			SWRVE.SendEvent("mission.bossFight", paramsAdd);
			SWRVE.SendUserAttributes();
		}

		_healthHandler.healthbar = MissionController.Instance.BossHealthBar;
		_healthHandler.healthBarRoot = MissionController.Instance.BossHealthUI;

		StartCoroutine(addOnDeathCallback());
	}

	/// <summary>
	/// Waiting for the end of the frame puts this callback after the one the CollectibleSource
	/// added above registered during its own OnEnable.
	/// </summary>
	private IEnumerator addOnDeathCallback()
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;

		_healthHandler.addOnDeathCallback(onDeath);
	}

	protected virtual void onDeath()
	{
		HealthHandler playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
		// Pins the player's minimum health at its current value once the boss dies.
		playerHealthHandler.setMinHealth(playerHealthHandler.getHealth());

		if (!_isUltraBossLevel && !_isLiveEventFight)
			spawnGemsForStarsAchieved();

		if (_aiHandler)
			transform.localScale /= _aiHandler.BossModeScaler;
		
		// Restores the pre-boss max health, truncated to an integer.
		_healthHandler.maxHealth = (int)_initialHealth;
		_healthHandler.healthBarRoot.SetActive(false);
		this._healthHandler.deathEffect = this._initialDeathEffect;
		this._healthHandler.deathEffectScale = this._initialDeathEffectScale;
		GetComponentInChildren<Renderer>().material = _initialMaterial;
		
		Destroy(_bossAuraEfect);
		Destroy(_collectibleSource);

		if (_shakeComponent) Destroy(_shakeComponent);

		if (!DoNotDestroyOnDeath)
		{
			this.gameObject.SetActive(false);
			Destroy(this);
		}
	}

	private void spawnGemsForStarsAchieved()
	{
		// One gem per earned star: 3 stars spawn 3 gems just above the boss, parented under the
		// player's parent. The temporary source unhooks its death callback inside spawnGems and is
		// destroyed right after.
		int starsEarned = GameData.Instance.getEarnedStars();
		CollectibleSource gemsSource = gameObject.AddComponent<CollectibleSource>();
		gemsSource.minSpawnCount = Mathf.RoundToInt(starsEarned);
		gemsSource.maxSpawnCount = Mathf.RoundToInt(starsEarned);
		gemsSource.dropChance = 1f;
		gemsSource.coinSource = CoinsSources.SOURCE_MANDATORY_OBJECTIVE;
		gemsSource.currencyType = GameCurrency.GEMS;

		gemsSource.spawnCollectibles(LevelController.Instance.player.transform.parent, gameObject.transform.position + Vector3.up);

		Destroy(gemsSource);
	}

	public void setAuraEffectVisiblity(bool visibility)
	{
		// Does nothing once the aura is gone, for example after onDeath has destroyed it.
		if (_bossAuraEfect)
			_bossAuraEfect.SetActive(visibility);
	}
}
