/*
 * Keeps an object's health, applies hits, and handles its death. reset builds max health from a
 * base value scaled by difficulty or live-event settings, an optional gear skill and multiplayer
 * scaling, then refills health. getHit applies god mode and the stun multiplier, clamps health
 * between a minimum and the max, and tallies damage. It also fires hit feedback, status effects
 * and callbacks. At zero health it runs kill or only the death callbacks, then records kill
 * trophies. Update eases the health bar and fades the hit tint. LateUpdate wiggles an optional
 * bone.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;



/// <summary>
/// Determines the behaviour of an object as pertains to health values and responses. Works for both enemies, players and 
/// structures, the latter two being determined by HealthType.
/// </summary>
public class HealthHandler : MonoBehaviour, IResetable
{
	public bool healthScalesInMultiplayer = true;
	public HealthType type;
    public float healthBase;
	public bool healthScalesWithDifficulty;
	[Tooltip("This value will be calculated from minDifficultyHealth and maxDifficulty health based on current planet level.")]
	[HideInInspector]
	public int maxHealth;
	
	[Tooltip("Must be assigned if displayDamageText or hideBarAtFullHealth is true.")]
	public GameObject healthBarRoot;
	[Tooltip("Drag the filled image assigned as the health bar here.")]
	public Image healthbar;
    public bool hideHealthBarOnDeath = true;

	[Tooltip("If this sound is set, it will be played instead of the default bullet hit sound. !!Setting this to NONE will still play a sound!!")]
    public SoundIds bulletHitSound;
    public UnityEvent BulletHitSoundMethodToCall;
    public SoundIds DeathSound = SoundIds.SOUND_NONE;
    [Tooltip("Will be Used if DeathSound is not used because it's not a boss... and the small version is spawned")]
    public SoundIds SmallDeathSound = SoundIds.SOUND_NONE;

	[Tooltip("healthBarRoot must be assigned for this to work.")]
	public bool displayDamageText;
	[Tooltip("healthBarRoot must be assigned for this to work.")]
	public bool hideBarAtFullHealth;

	[Tooltip("If enabled, HealthHandler will set this object inactive and display deathEffect. If disabled, set this object inactive manually after isDead() returns true.")]
	public bool useGenericDeath;
	[Tooltip("Should be a part of the object, Disabled in the object")]
	public GameObject DeathEffectToEnable;
	[Tooltip("Will be Instantiated and then reenabled for next usage")]
	public GameObject DeathEffectPrefab;
	private GameObject DeathEffectObject;
	public PoolIds deathEffect;
    public float deathEffectScale = 1.0f;

    public AttackedCallback attackedCallback;
    public ParticleSystem hitParticleEffect;

    [Tooltip("Optional. This transform will be randomly rotated when character is hit.")]
    public Transform hitAnimationBone;
    public float hitRotationAmount;
    public Vector3 hitRotationAxis;

    private StatusEffectHandler _effectHandler;
    protected float _health;
    /// <summary>
    /// Damage summed since getHit last reset it. A reset needs at least 1 point of damage (or a
    /// heal), more than 0.2 s since the last reset, and an assigned healthBarRoot.
    /// </summary>
    private float _damageCounter;
    private float _lastShownCounterStamp;
    /// <summary>
    /// The fill shown on the bar, eased toward the real health ratio in Update rather than jumping.
    /// </summary>
    private float _healthFillAmount;
    private List<SimpleCallback> _onDeathCallbacks;
    public System.Action<float> onHitAction;

    /// <summary>
    /// Set to hitRotationAmount by a hit, then decayed toward 0 in LateUpdate.
    /// </summary>
    protected float _hitRotation;

	[Tooltip("Set this if force should be applied to the hit body")]
    public Rigidbody affectedBody;

	/// <summary>
	/// Multiplies every incoming hit in getHit. reset puts it back to 1.
	/// </summary>
	private float InStunModeHitDamageMultiplier = 1.0f;
	public float StunModeHitDamageMultiplier { get { return InStunModeHitDamageMultiplier; } set { InStunModeHitDamageMultiplier = value;  } }

	/// <summary>
	/// isDead stays false until Start has run, so zero health during setup does not count as death.
	/// </summary>
	private bool _hasStarted = false;
   
    private float _hitEffectTimestamp;
    
    private Animator _animator;
    private int _gotHitAnimationId;

    public Color hitColor;
    protected Color _color;
    protected Renderer _renderer;
    protected MaterialPropertyBlock _materialBlock;
    private int _colorId;

	private bool _godMode = false;

    public Skill healthIncreaseSkill;

    /// <summary>
    /// Floor for health in getHit. If it is above 0, health can never drop to 0 there, so the death
    /// branch is not reached.
    /// </summary>
    private float _minHealth = 0;

    private float _totalDamageFromGear = 0;
    private float _totalDamage = 0;
	public bool isLastDamageFromPlayer = false;

	/// <summary>
	/// Stored by getHit just before death so that kill can hand them to an AddExplosionForce on the
	/// death effect.
	/// </summary>
	private WeaponIds fatalHitWeaponId = WeaponIds.NOT_SET;
	private string fatalHitSource = string.Empty;
	private Vector3 fatalHitVector = Vector3.zero;

	protected virtual void Awake()
    {
        // Runs before _renderer and _materialBlock are assigned, so this first reset skips its
        // colour reset.
        reset();
        _effectHandler = GetComponent<StatusEffectHandler>();
        _renderer = GetComponentInChildren<Renderer>();
        _colorId = Shader.PropertyToID("_HitColor");
        _color = Color.white;
        _materialBlock = new MaterialPropertyBlock();

        _animator = GetComponent<Animator>();
        if (_animator)
        {
            _gotHitAnimationId = Animator.StringToHash("GotHit");
        }
	}
    
    protected virtual void Start()
    {
        _hasStarted = true;

        if (LevelInfo.Instance != null)
        {
            // Registered here and removed again in OnDestroy.
            LevelInfo.Instance.register(gameObject);
        }
    }

    public void addOnDeathCallback(SimpleCallback callback)
    {
        if (_onDeathCallbacks == null)
        {
            _onDeathCallbacks = new List<SimpleCallback>();
        }

        // A callback that is already present is ignored, so each callback runs at most once per
        // death.
        if (_onDeathCallbacks.Contains(callback))
        {
            return;
        }

        _onDeathCallbacks.Add(callback);
    }

	public void AddOnHitCallback(System.Action<float> callback)
	{
		onHitAction += callback;
	}

    public void removeOnDeathCallbacks()
    {
        _onDeathCallbacks = null;
    }

    public void removeOnDeathCallback(SimpleCallback callback)
    {
        if (_onDeathCallbacks == null)
        {
            return;
        }

        if (!_onDeathCallbacks.Contains(callback))
        {
            return;
        }

        _onDeathCallbacks.Remove(callback);
    }

    public void increaseMaxHealth(float modifier)
    {
        // Truncates to an int and refills health. For example, max 100 with modifier 1.25 gives
        // 125, and health becomes 125.
        maxHealth = (int)(maxHealth * modifier);
        _health = maxHealth;
    }

    public void setMaxHealth(int health)
    {
        maxHealth = health;
        _health = maxHealth;
    }

    public int getInitialHealth()
    {
        // The three multipliers stay at 1 unless their conditions apply, so a plain object gets
        // its healthBase rounded.
        float healthMultiplier = 1.0f;
        float gearSkillMultiplier = 1.0f;
        float multiplayerSkillMultiplier = 1.0f;

        if (healthScalesWithDifficulty)
        {					
			if(GameData.Instance.isLiveEventSession())
			{
				healthMultiplier = GameData.Instance.getSessionLiveEvent().difficultyHealthMultiplier;
			}
			else
			{
				healthMultiplier = GameData.Instance.getHealthDifficultyMultiplier();
			}
        }

        if (healthIncreaseSkill)
        {
            // Dividing by healthBase means healthBase times this factor equals the skill value
            // itself. For example, a skill value of 250 with difficulty 1.5 gives 375, whatever
            // healthBase is.
            gearSkillMultiplier = GameData.Instance.getSkillValue(healthIncreaseSkill.Id, 0, GameData.Instance.getSkills().ArmourIncreaseUpgrade) / healthBase;
        }

		if (healthScalesInMultiplayer && GameData.Instance.isMultiplayerSession())
        {
			// Taken from the DifficultyBalance / MultiplayerHealthMultiplier resource attribute,
			// with multiplayerEnemyHealthScale passed as the last argument.
			multiplayerSkillMultiplier = SWRVE.GetResourceAttribute("DifficultyBalance", "MultiplayerHealthMultiplier", GameData.Instance.multiplayerEnemyHealthScale);
        }

		// Example with no skill: base 200, difficulty 1.5 and multiplayer 1.2 give 360.
		return Mathf.RoundToInt(healthBase * healthMultiplier * gearSkillMultiplier * multiplayerSkillMultiplier);
    }

    // returns if a custom bullet hit sound was played or not
    public bool playBulletHitSound()
    {
        // An assigned sound takes precedence over the event. The event is only invoked when it has
        // persistent listeners set up in the inspector, not listeners added at runtime.
        if (bulletHitSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(bulletHitSound);
            return true;
        }
        else if(BulletHitSoundMethodToCall.GetPersistentEventCount() > 0)
        {
            BulletHitSoundMethodToCall.Invoke();
            return true;
        }

        return false;
    }

    public virtual void reset()
    {
        // Also called from Awake, so every object starts at its computed full health.
        setMaxHealth(getInitialHealth());

        if (healthbar)
        {
            healthbar.fillAmount = 1;
        }
        if (hideBarAtFullHealth && healthBarRoot)
        {
            healthBarRoot.SetActive(false);
        }

        _damageCounter = 0;
        _totalDamageFromGear = 0;
        _totalDamage = 0;
        if (_renderer != null && _materialBlock != null)
        {
            _color = Color.white;
        }

		InStunModeHitDamageMultiplier = 1.0f;

        if(hitParticleEffect)
        {
            hitParticleEffect.Stop();
        }
    }

    public void setHealth(float health)
    {
        _health = health;
    }

    public float getHealth()
    {
        return _health;
    }

    public int getMaxHealth()
    {
        return maxHealth;
    }

    public float getHealthPercentage()
    {
		// Returns 0 instead of dividing when max health is 0 or below.
		return getMaxHealth() > 0.0f ? getHealth() / getMaxHealth() : 0.0f;
    }

    public void setMinHealth(float minHealth)
    {
        _minHealth = minHealth;
    }

    public float getTotalDamageFromGear()
    {
        return _totalDamageFromGear;
    }

    public float getTotalDamage()
    {
        return _totalDamage;
    }

	public virtual void getHit(Vector3 force, float damage, DamageType type, GameObject attacker, bool isDamageFromGear=false, string sourceId="", WeaponIds weaponId=WeaponIds.NOT_SET)
	{
		// Hits on a dead object are ignored completely, with no callbacks, effects or tallies.
		if (isDead())
		{
			return;
		}

		// Damage from the player's gear does not count as player damage here.
		isLastDamageFromPlayer = (attacker == LevelController.Instance.player) && !isDamageFromGear;

		// The tint and bone wiggle restart at most every 0.25 s and never for poison. The particle
		// effect and animator trigger below still fire on every positive hit.
		if (damage > 0 && Time.time - _hitEffectTimestamp > 0.25f && type != DamageType.TYPE_POISON)
        {
            _color = hitColor;
            _hitRotation = hitRotationAmount;
            _hitEffectTimestamp = Time.time;
        }

        if (damage > 0)
        {
            if (hitParticleEffect)
            {
                hitParticleEffect.Play();
            }

            if (_animator)
            {
                _animator.SetTrigger(_gotHitAnimationId);
            }
        }

        // Only non-negative damage is zeroed, so negative damage still raises health even in god
        // mode.
        if (_godMode && damage >= 0)
        {
            damage = 0;
        }

		damage *= InStunModeHitDamageMultiplier;

        if (attackedCallback != null)
        {
            attackedCallback(attacker);
        }

        if (type != DamageType.TYPE_HEAL)
        {
            // Heals are left out of the counter, but a heal can still trigger the counter reset
            // below.
            _damageCounter += damage;
        }
        if (!isDead() && displayDamageText == true)
        {
            if (_damageCounter >= 1.0f || type == DamageType.TYPE_HEAL)
            {
                if (Time.time - _lastShownCounterStamp > 0.2f && healthBarRoot)
                {
                    _damageCounter = 0;
                    _lastShownCounterStamp = Time.time;
                }
            }
        }
        _health -= damage;
        // Clamps at both ends. For example, health 90, max 100 and damage -20 gives 110, clamped
        // to 100. With minHealth 1, health 5 and damage 10 the result is -5, raised to 1, so the
        // object survives.
        if (_health > getMaxHealth())
        {
            _health = getMaxHealth();
        }
        if (_health < _minHealth)
        {
            _health = _minHealth;
        }

        if (damage > 0)
        {
            // Only positive damage is tallied, after god mode and the stun multiplier have been
            // applied.
            _totalDamage += damage;
            if (isDamageFromGear)
            {
                _totalDamageFromGear += damage;
            }
        }
	
		// Staggering needs a non-zero force and a random roll at or under getStaggerChance. The
		// base chance is 0, so this only happens when a subclass overrides it.
		if (_effectHandler && force != Vector3.zero && (Random.value <= getStaggerChance()))
        {
            _effectHandler.applyStatusEffect(StatusEffectIds.STATUS_STAGGERED, 0.2f);
        }
        if(_effectHandler && type == DamageType.TYPE_CHARGE)
        {
            _effectHandler.applyStatusEffect(StatusEffectIds.STATUS_STUNNED, 1.0f);
        }
		if (onHitAction != null)
		{
			// Listeners receive the final damage, after god mode and the stun multiplier.
			onHitAction(damage);
		}

        if (_health <= 0)
        {
            // Later hits return at the top through isDead (once Start has run), so this branch
            // runs only once per life.
            _health = 0;

            if (healthBarRoot && hideHealthBarOnDeath)
            {
                healthBarRoot.gameObject.SetActive(false);
            }
			fatalHitWeaponId = weaponId;
			fatalHitSource = sourceId;
			fatalHitVector = force;
            // With useGenericDeath, kill plays the death effects and deactivates the object.
            // Otherwise only the death callbacks and sound run, and the owner must deactivate the
            // object.
            if (useGenericDeath)
            {
                kill();
            }
            else
            {
                onDeath();
            }

			// Gear kills are credited to their source id. All other kills are credited to the
			// active weapon's id, even when the attacker is not the player.
			string killSource = isDamageFromGear ? sourceId : GameData.Instance.getActiveWeapon().id.ToString();
			// Unity's component-to-bool conversion makes this true only when a BossEnemyHandler is
			// attached.
			bool isBoss = gameObject.GetComponent<BossEnemyHandler>() != false;

			// Track the kill type
			if (this.type == HealthType.TYPE_HOSTILE)
			{
				if (attacker == LevelController.Instance.player)
				{
					TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillEnemiesTrophies, 1, new Dictionary<string, string> {{ "SOURCE", killSource }});
				}

				if (isBoss)
				{
					int chapterId = GameData.Instance.getSessionLevel();
					int highestCompletedChapter = GameData.Instance.getHighestCompletedLevel();

					// Update the trophies progress only for new kills
					if (highestCompletedChapter < chapterId)
					{
						// The general boss trophy only advances when the current chapter has not
						// been completed before. The per-boss trophy below advances every time,
						// with the planet number set to chapterId + 1.
						TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillBossesTrophies, 1, new Dictionary<string, string> {{ "SOURCE", killSource }});
					}
					TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillConcreteBossesTrophies, 1, new Dictionary<string, string> {{ "SOURCE", killSource }, { "PLANET", (chapterId + 1).ToString() }});
				}
				else if (!GameData.Instance.isLiveEventSession())
				{
					EliteEnemyHandler eliteEnemyHandler = GetComponent<EliteEnemyHandler>();
					// Elite kills count only outside live events, from chapter 12 onward.
					if (eliteEnemyHandler != null && GameData.Instance.getCurrentChapterNumber() >= 12)
					{
						TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillEliteEnemiesOnChapters12AndUpTrophies, 1);
					}
				}
			}
			// Track the kill without shooting
			if (this.type == HealthType.TYPE_HOSTILE && isBoss && GameData.Instance.isWithoutShootingFromGun())
			{
				TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().KillBossWithoutShooting);
			}
        }
    }

    protected virtual float getStaggerChance()
    {
        // Subclasses override this to let forceful hits stagger the object.
        return 0.0f;
    }

    public bool hasTakenDamage()
    {
        return _health < maxHealth;
    }

    public void kill()
    {
        onDeath();
        if (deathEffect != PoolIds.POOLED_UNNASSIGNED)
        {
            // Pooled effects are placed just above the ground at y 0.1 under the object, and
            // scaled only when the scale differs from 1.
            GameObject effect = ListConfig<PoolSpecs, PoolIds>.getFromPool(deathEffect);
            if (effect != null)
            {
                effect.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);

                if (deathEffectScale != 1)
                {
                    ScaleableEffect scaleEffect = effect.GetComponent<ScaleableEffect>();
                    if (scaleEffect)
                    {
                        scaleEffect.setScale(deathEffectScale);
                    }
                }
            }
        }

        if (DeathEffectToEnable != null)
        {
            // An effect object already in the hierarchy takes priority over the prefab.
            DeathEffectObject = DeathEffectToEnable;
        }

        if (DeathEffectObject != null)
        {
            // Turning an existing effect off and on again restarts it. The prefab is only
            // instantiated, under this object, when there is no effect object yet.
            DeathEffectObject.SetActive(false);
            DeathEffectObject.SetActive(true);
        }
        else if (DeathEffectPrefab != null)
        {
            DeathEffectObject = (GameObject)Instantiate(DeathEffectPrefab, gameObject.transform);
        }

        if (DeathEffectObject != null)
        {
			AddExplosionForce addForceRef = DeathEffectObject.GetComponent<AddExplosionForce>();
			if (addForceRef != null)
			{
				addForceRef.SetFatalHitPower( fatalHitVector, fatalHitSource, fatalHitWeaponId );
			}			
		}

        // Clears every onHitAction subscriber as the object is deactivated.
        onHitAction = null;

        gameObject.SetActive(false);
    }

    private void onDeath()
    {
        SimpleCallback[] callbacks = _onDeathCallbacks == null ? new SimpleCallback[0] : _onDeathCallbacks.ToArray(); // a callback may remove itself as it runs (CollectibleSource.spawnGems)
        for (int i = 0; i < callbacks.Length; i++)
        {
            callbacks[i]();        
        }

        // Callbacks are dropped after running, so they must be added again for the object's next
        // death.
        _onDeathCallbacks = null;

        // Objects with a BossEnemyHandler use DeathSound; all others use SmallDeathSound. Each
        // sound plays only if it is set.
        if (DeathSound != SoundIds.SOUND_NONE && gameObject.GetComponent<BossEnemyHandler>() != null)
        {
            AudioManager.Instance.playSound(DeathSound);
        }
        else if (SmallDeathSound != SoundIds.SOUND_NONE && gameObject.GetComponent<BossEnemyHandler>() == null)
        {
            AudioManager.Instance.playSound(SmallDeathSound);
        }
    }

    public bool isDead()
    {
        if (_health <= 0 && _hasStarted == true)
        {
            return true;
        }

        return false;
    }

	public void setGodMode(bool enable)
	{
		_godMode = enable;
	}

	public bool getGodMode()
	{
		return _godMode;
	}

    protected virtual void Update()
    {
        if (healthbar)
        {
            // Closes part of the gap to the real ratio every frame. For example, with fill 1,
            // ratio 0.5 and deltaTime 0.05, the step is 0.2 of the 0.5 gap, so the fill becomes
            // 0.9.
            _healthFillAmount -= (_healthFillAmount - (_health / maxHealth)) * (Time.deltaTime * 4);
            _healthFillAmount = Mathf.Clamp(_healthFillAmount, 0, 1);
            healthbar.fillAmount = _healthFillAmount;
        }

        // The hit colour climbs back to white at 2 per second per channel.
        if (_color.r < 1 || _color.g < 1 || _color.b < 1)
        {
            _color.r = Mathf.Min(1, _color.r + Time.deltaTime * 2);
            _color.g = Mathf.Min(1, _color.g + Time.deltaTime * 2);
            _color.b = Mathf.Min(1, _color.b + Time.deltaTime * 2);
            _color.a = 1;
        }

        if (hideBarAtFullHealth && healthBarRoot != null)
        {
            // Uses exact equality, so the bar hides only at exactly full health and reappears as
            // soon as health drops below max.
            if (_health == maxHealth && healthBarRoot.activeInHierarchy)
            {
                healthBarRoot.SetActive(false);
            }
            else if (_health < maxHealth && !healthBarRoot.activeInHierarchy)
            {
                healthBarRoot.SetActive(true);
            }
        }
    }

    private void LateUpdate()
    {
        // Uses unscaled time, so the wiggle keeps decaying even when the time scale is 0. It runs
        // after the animation and is skipped while the object is stunned, staggered or frozen.
        _hitRotation = Mathf.Lerp(_hitRotation, 0, Time.unscaledDeltaTime*5);
        if (hitAnimationBone && (!_effectHandler || (_effectHandler.isEffectActive(StatusEffectIds.STATUS_STUNNED) == false && _effectHandler.isEffectActive(StatusEffectIds.STATUS_STAGGERED) == false
            && _effectHandler.isEffectActive(StatusEffectIds.STATUS_FROZEN) == false)))
        {
            hitAnimationBone.Rotate(hitRotationAxis.x * _hitRotation, hitRotationAxis.y * _hitRotation, hitRotationAxis.z * _hitRotation);
        }
    }

    void OnDestroy()
    {
		if (LevelInfo.Instance)
        {
            LevelInfo.Instance.remove(gameObject);
        }
    }
}
