using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;

/// <summary>
/// Handle health for player
/// </summary>
public class PlayerHealthHandler : HealthHandler
{
    /// <summary>
    /// The auto heal tick rate.
    /// </summary>
    public int autoHealTickRate;
    /// <summary>
    /// Blood effect config flag
    /// </summary>
    public bool isBloodDeathEffectVisible;
    /// <summary>
    /// Limit of damage to trigger death
    /// </summary>
    public float fatalDamage;
    /// <summary>
    /// Position for fatal damage
    /// </summary>
    public Collider bodyPosition;

    /// <summary>
    /// Death effect emitter
    /// </summary>
    public ParticleSystem deathBloodEffect;
    /// <summary>
    /// Blood effect under body
    /// </summary>
    public ParticleSystem deathBloodPuddle;
    /// <summary>
    /// Blood effect on hit
    /// </summary>
    public ParticleSystem hitBloodEffect;
    /// <summary>
    /// Direction of fatal damaga
    /// </summary>
    [HideInInspector]
    public Vector3 fatalDamageDirection;

    /// <summary>
    /// Main player material
    /// </summary>
    protected Material _material;

    /// <summary>
    /// Body Hit Sound
    /// </summary>
    [Header("Body Hit Sound")]
    public AudioSourceAndClips BodyHitAudioSourceAndClips;
    /// <summary>
    /// Both are passed by ref to AudioSourceAndClips.PlaySound, which can change them between
    /// calls. Keep them as fields.
    /// </summary>
    private int lastBodyHitSoundId;
    private int nextBodyHitSoundId;

    /// <summary>
    /// The _heal timestamp.
    /// </summary>
    private float _healTimestamp;
    /// <summary>
    /// The _sound played.
    /// </summary>
    private bool _soundPlayed;
    /// <summary>
    /// The _set blood once.
    /// </summary>
    private bool _setBloodOnce;
    /// <summary>
    /// The _under attack stamp
    /// </summary>
    private float _underAttackStamp;
    /// <summary>
    /// Player health regeneration
    /// </summary>
    private float _passiveHealthRegenPercentage;
    /// <summary>
    /// Player damage return
    /// </summary>
    private float _passiveDamageReturnPercentage;
    /// <summary>
    /// The _show blood puddle coroutine.
    /// </summary>
    private Coroutine _showBloodPuddleCoroutine;
    /// <summary>
    /// The _character.
    /// </summary>
    private ThirdPersonCharacter _character;
    /// <summary>
    /// The _game hit camera effect.
    /// </summary>
    private Image _gameHitCameraEffect;
    /// <summary>
    /// The _hit camera effect color.
    /// </summary>
    private Color _hitCameraEffectColor;
    /// <summary>
    /// The _player renderer.
    /// </summary>
    private SkinnedMeshRenderer _playerRenderer;
    /// <summary>
    /// The _hit effect intensity.
    /// </summary>
    private float _hitEffectIntensity;
    /// <summary>
    /// The _health percentage.
    /// </summary>
    private float _healthPercentage;
    /// <summary>
    /// Can play low hp helper effect.
    /// </summary>
    private bool _showLowHPEffect = true;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        // Clear
        base.Awake();

        float playerMaxHealth = 0;

        PioneerSkills pioneerSkills = GameData.Instance.getSkills();

        if (!pioneerSkills.PassiveIncreasedHealth.IsLocked())
        {
            playerMaxHealth = GameData.Instance.getSkillValue(GameData.Instance.getSkills().PassiveIncreasedHealth.Id);
        }
        else
        {
            // A locked skill falls back to its first upgrade's value, so at least one upgrade must
            // exist.
            SkillUpgradeType skillUpgradeType = pioneerSkills.PassiveIncreasedHealth.GetSkillUpgrades()[0].UpgradeType;
            playerMaxHealth = pioneerSkills.PassiveIncreasedHealth.GetSkillValue(skillUpgradeType);
        }

        // Get hp fron params node
        float playerHPBoost = 1.0f + GameData.Instance.playerHPBoost;
        // The boost is a fraction: a skill value of 200 with boost 0.25 gives 250. The int cast
        // truncates, so 205 with boost 0.1 gives 225, not 225.5.
        maxHealth = (int)(playerMaxHealth * playerHPBoost);
        _health = maxHealth;

        // For example, 250 max health gives a fatal damage of 500.
        fatalDamage = maxHealth * 2;

        _healTimestamp = Time.time;
        _soundPlayed = false;
        // Puts the stamp far in the past so the first hit passes the 10 s check in getHit.
        _underAttackStamp = -1000;

        _materialBlock = null;
        _character = GetComponent<ThirdPersonCharacter>();
        GameObject vignette = GameObject.Find("VignetteEffect"); // hidden while the player's health is high: a ghost that comes then finds none, and shows no low health effect
        _gameHitCameraEffect = vignette ? vignette.GetComponent<Image>() : null;
        // Alpha starts at 0, so the overlay stays hidden until Update raises it.
        _hitCameraEffectColor = new Color(1.0f, 0.0f, 0.0f, 0.0f);

        _passiveHealthRegenPercentage = 0.0f;
        if (!pioneerSkills.PassiveHealthRegeneration.IsLocked())
        {
            // Skill values are percentages: 5 becomes 0.05 of max health per tick.
            _passiveHealthRegenPercentage = (GameData.Instance.getSkillValue(pioneerSkills.PassiveHealthRegeneration.Id) / 100.0f);
        }

        _passiveDamageReturnPercentage = 0.0f;
        if (!pioneerSkills.PassiveMeleeDamageReturn.IsLocked())
        {
            _passiveDamageReturnPercentage = (GameData.Instance.getSkillValue(pioneerSkills.PassiveMeleeDamageReturn.Id) / 100.0f);
        }
    }

    /// <summary>
    /// Plays the body hit sound.
    /// </summary>
    public void PlayBodyHitSound()
    {
        AudioSourceAndClips.PlaySound(BodyHitAudioSourceAndClips, ref nextBodyHitSoundId, ref lastBodyHitSoundId);
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        // Clear
        base.Start();

        _playerRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // Renderer.material gives this object its own material instance, so changes to it do not
        // reach other renderers sharing the asset.
        _material = _playerRenderer.GetComponentInChildren<Renderer>().material;
    }

    /// <summary>
    /// Reset Health handler state on pool reset of this object
    /// </summary>
    public override void reset()
    {
        // Base state is reset first, then the local blood and hit state.
        base.reset();

        // Clear local
        if (_showBloodPuddleCoroutine != null)
        {
            // Stop a pending puddle so a pooled object does not show one after reuse.
            StopCoroutine(_showBloodPuddleCoroutine);
            _showBloodPuddleCoroutine = null;
        }

        // Allows the puddle position to be set again on the next death.
        this._setBloodOnce = false;

        this.deathBloodEffect.gameObject.SetActive(false);
        this.deathBloodPuddle.gameObject.SetActive(false);
        this.hitBloodEffect.Stop();
        this.deathBloodEffect.Stop();
        this.deathBloodPuddle.Stop();

        if (_character)
        {
            _character.m_Animator.SetFloat("Hit", 0.0f);
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Auto healing
        if ((Time.time - this._healTimestamp) > this.autoHealTickRate)
        {
            // The timestamp moves on every tick, even when the regen value is 0. With maxHealth
            // 250 and regen 0.02, this heals 5 per tick.
            float healPercent = this._passiveHealthRegenPercentage;

            this._healTimestamp = Time.time;
            if (healPercent > 0.0f)
            {
                // Negative damage heals. Because damage is not above 0, getHit skips thorns and
                // the hit effect, and does not refresh the under-attack stamp.
                this.getHit(Vector3.zero,
                    -this.maxHealth * healPercent,
                    DamageType.TYPE_HEAL,
                    null);
            }
        }

        if (isDead())
        {
            healthBarRoot.SetActive(false);

            if (this.isBloodDeathEffectVisible && GameData.Instance.GetPlayerBloodVisible())
            {
                this.deathBloodEffect.gameObject.SetActive(true);

                // The emitter follows the body every frame while dead.
                this.deathBloodEffect.transform.position = bodyPosition.transform.position;

                // Start the puddle coroutine only once per death.
                if (!this._setBloodOnce && this._showBloodPuddleCoroutine == null)
                {
                    this._showBloodPuddleCoroutine = StartCoroutine(this.ShowBloodPuddle());
                }
            }
        }

        // Check low hp
        if (this._showLowHPEffect)
        {
            this._healthPercentage = _health / maxHealth;

            if (this._gameHitCameraEffect == null)
            {
                // No overlay to drive
            }
            else if (this._hitCameraEffectColor.a == 0.0f)
            {
                // Visibility uses the alpha set on the previous frame, because the new alpha is
                // written below. The overlay appears or hides one frame late.
                this._gameHitCameraEffect.gameObject.SetActive(false);
            }
            else
            {
                this._gameHitCameraEffect.gameObject.SetActive(true);
            }

            // Set camera hit intensity
            if (this._hitEffectIntensity > 0.0f)
            {
                // A hit flash takes priority over the low-health tint.
                this._hitCameraEffectColor.a = this._hitEffectIntensity;
            }
            else if (this._healthPercentage < 0.3f)
            {
                // At 20% health, alpha is 0.3. At 0% it reaches 0.5.
                this._hitCameraEffectColor.a = 0.5f - this._healthPercentage;
            }
            else
            {
                this._hitCameraEffectColor.a = 0;
            }

            if (this._gameHitCameraEffect != null)
            {
                this._gameHitCameraEffect.color = this._hitCameraEffectColor;
            }

            // Play sound
            if (!_soundPlayed && this._healthPercentage < 0.2f)
            {
                // Plays once per instance. In this file only Awake sets the flag back to false.
                AudioManager.Instance.playSound(SoundIds.SOUND_VOICE_LOW_HP);
                _soundPlayed = true;
            }
        }

        // Runs every frame, even while dead.
        CheckLowestHP();
    }

    /// <summary>
    /// Shows the blood puddle.
    /// </summary>
    /// <returns>The blood puddle.</returns>
    private IEnumerator ShowBloodPuddle()
    {
        yield return CoroutineUtils.Realtime.WaitFor1500Ms;

        // Restart the particle time so the puddle plays from its beginning.
        this.deathBloodPuddle.time = 0.0f;

        this.deathBloodPuddle.gameObject.SetActive(true);

        // Set position for blood once
        if (!this._setBloodOnce)
        {
            // Set new blood position
            Vector3 newPositionOfBlood;
            newPositionOfBlood.x = bodyPosition.transform.position.x;
            newPositionOfBlood.z = bodyPosition.transform.position.z;
            // The puddle sits at y = 0 directly under the body.
            newPositionOfBlood.y = 0.0f;

            this.deathBloodPuddle.transform.position = newPositionOfBlood;

            this._setBloodOnce = true;
        }
    }

    /// <summary>
    /// Sets the hit effect intensity.
    /// </summary>
    /// <param name="intensity">Intensity.</param>
    public void setHitEffectIntensity(float intensity)
    {
        this._hitEffectIntensity = intensity;
    }

    /// <summary>
    /// Disables the low hp effect.
    /// </summary>
    public void disableLowHPEffect()
    {
        this._showLowHPEffect = false;
    }

    /// <summary>
    /// Gets the hit.
    /// </summary>
    /// <param name="force">Force.</param>
    /// <param name="damage">Damage</param>
    /// <param name="type">Damage type</param>
    public override void getHit(Vector3 force,
        float damage,
        DamageType type,
        GameObject attacker,
        bool isDamageFromGear = false,
        string sourceId = "",
        WeaponIds weaponId = WeaponIds.NOT_SET)
    {
        // A disabled handler ignores all hits, heals included.
        if (!this.enabled)
        {
            return;
        }

        fatalDamageDirection = force;

        // Thorns damage
        if ((attacker != null) 
            && (damage > 0.0f)
            && (this._passiveDamageReturnPercentage > 0.0f))
        {
            // Thorns only hit melee attackers. The attacker must also have a HealthHandler. With
            // 20 damage and a return of 0.1, 2 goes back.
            AttackHandler attackHandler = attacker.GetComponent<AttackHandler>();
            if ((attackHandler) && (attackHandler.getSpecs().isMeleeAttack))
            {
                attacker.GetComponent<HealthHandler>().getHit(Vector3.zero,
                    damage * this._passiveDamageReturnPercentage,
                    DamageType.TYPE_DEFAULT,
                    this.gameObject);
            }
        }

        // Play effect
        if ((_health > 0) && (damage > 0))
        {
            if (GameData.Instance.GetPlayerBloodVisible())
            {
                this.hitBloodEffect.Play();
            }

            // _character must be set here, unlike in reset, which checks it.
            _character.m_Animator.SetFloat("Hit", 1.0f);
        }

        // Every call, heals included, starts its own coroutine that clears the hit state after 200
        // ms.
        this.StartCoroutine(this.ClearHitColor());

        // Get out
        base.getHit(force, damage, type, attacker);

        // Check battle state
        if ((Time.time - this._underAttackStamp) > 10.0f)
        {
            // The stamp is refreshed at most once per 10 s, only for real damage, and only above
            // 20% health or once the low-health voice has played.
            if (((_health / maxHealth) > 0.2f) || this._soundPlayed)
            {
                if (damage > 0)
                {
                    this._underAttackStamp = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Checks the lowest hp.
    /// </summary>
    private void CheckLowestHP()
    {
        float previousLowestHealth = GameData.Instance.getLowestHealthPercentage();
        float currentHealth = _health / maxHealth;
        if (currentHealth < previousLowestHealth)
        {
            GameData.Instance.setLowestHealthPercentage(currentHealth);
        }
    }

    /// <summary>
    /// Clears the hit_color.
    /// </summary>
    /// <returns>The hit_color.</returns>
    private IEnumerator ClearHitColor()
    {
        yield return CoroutineUtils.Realtime.WaitFor200Ms;

        this._character.m_Animator.SetFloat("Hit", 0.0f);

        this.hitBloodEffect.Stop();
    }
}
