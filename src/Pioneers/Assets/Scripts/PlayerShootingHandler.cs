/*
 * Runs the player's weapon. Each frame it decides whether an attack is allowed, lets the base
 * ShootingHandler fire, then coordinates the required OverheatHandler. It records the last firing
 * time, starts cooling once CoolingPause has passed without firing, stops cooling as soon as
 * firing resumes, and shows the overheat warning once per overheat. It also picks the sound for
 * each weapon and plays it, emits shells, aims each bullet according to the weapon type, and
 * equips weapon models with specs changed by skill upgrades. playAttackSound and Update share
 * isLongSound, longSoundIsPlaying and soundPlayTimeStamp to manage the flamethrower's looped
 * audio. equipWeapon sets bulletSpawn and shellEmmiter, which the shot and effect code rely on.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Player shooting handler.
/// </summary>
[RequireComponent(typeof(OverheatHandler))]
public class PlayerShootingHandler : ShootingHandler
{
    /// <summary>
    /// The weapon spawn point
    /// </summary>             
    public Transform weaponSpawnTransform;

    /// <summary>
    /// The weapon model.
    /// </summary>
    private GameObject _weaponModel;
    /// <summary>
    /// Player health handler
    /// </summary>
    private HealthHandler _healthHandler;
    /// <summary>
    /// The player controller.
    /// </summary>
    private PlayerController _playerController;
    /// <summary>
    /// Indicates whether is player can attack.
    /// </summary>
    private bool _allowAttack = true;
    /// <summary>
    /// Player back attack possibility
    /// </summary>
    private bool _autoAttack;
    /// <summary>
    /// Flag for long sound
    /// </summary>
    private bool isLongSound;
    /// <summary>
    /// Flag is weapon spawned
    /// </summary>
    private bool isWeaponSpawned;
    /// <summary>
    /// Flag is played long sound
    /// </summary>
    private bool longSoundIsPlaying;
    /// <summary>
    /// Player name passive bonus: increase attack when low health
    /// </summary>              
    private float passiveLowHealthDamageIncreaseValue;
    /// <summary>
    /// The sound stamp
    /// </summary>
    private float soundPlayTimeStamp;

    /// <summary>
    /// The time when player trigger the shoot button last time
    /// </summary>
    private float fireTimeStamp;

    /// <summary>
    /// Weapon animator controller
    /// </summary>
    public Animator weaponAnimator;

    /// <summary>
    /// Attack button
    /// </summary>
    public AttackButton attackButton;

    /// <summary>
    /// The low health limit.
    /// </summary>
    public float lowHealthLimit;
    /// <summary>
    /// The stack decay time.
    /// </summary>
    public float stackDecayTime;

    /// <summary>
    /// When SingleShotAudioSourceToUse is null, one-shot weapons fall back to AudioManager.
    /// BulletShellsAudioSourceToUse works the same way for shell drops.
    /// </summary>
    [Header("Audio Sources")]
    public AudioSource SingleShotAudioSourceToUse;
    public AudioSource BulletShellsAudioSourceToUse;
    /// <summary>
    /// The flamethrower uses this pair: the first source plays its start and end clips, the second
    /// plays the looping clip.
    /// </summary>
    public AudioSource LoopedWeaponStartEndAudioSource;
    public AudioSource LoopedWeaponLoopAudioSource;

    /// <summary>
    /// Starts at -1, which no clip index can equal, so the first random pick in PlayRandomAudioClip
    /// is never drawn again. This one index is shared by every sound id and source that goes
    /// through PlayRandomAudioClip.
    /// </summary>
    private int lastAudioClipIndex = -1;

    /// <summary>
    /// The stack firerate max stacks.
    /// </summary>
    public int stackFirerateMaxStacks;
    /// <summary>
    /// The effect handler.
    /// </summary>
    private WeaponEffectHandler effectHandler;

    /// <summary>
    /// The shell emmiter.
    /// </summary>
    private ParticleSystem shellEmmiter;

    private long lastShellDropTime = -1;

    // Make this object alive from your Scene object
    private void Awake()
    {
        // Super"BaseClass"
        base.Awake();

        // player shoot specific
        this.weaponId = GameData.Instance.getActiveWeapon().id;
    }

    // Use this for initialization
    protected override void Start()
    {
        // Super"BaseClass"
        base.Start();

        // Get player handler
        this._healthHandler = GetComponent<HealthHandler>();

        // Get player controller
        this._playerController = GetComponent<PlayerController>();

        // Get skills 
        PioneerSkills pioneerSkills = GameData.Instance.getSkills();

        // The passive is stored as a fraction, for example a skill value of 25 becomes 0.25, which
        // getDamageModifier adds to its base bonus of 1. A locked skill gives 0, so there is no
        // bonus.
        if (!pioneerSkills.PassiveLowHealthDamageIncrease.IsLocked())
        {
            this.passiveLowHealthDamageIncreaseValue = (GameData.Instance.getSkillValue(pioneerSkills.PassiveLowHealthDamageIncrease.Id) / 100.0f);
        }
        else
        {
            this.passiveLowHealthDamageIncreaseValue = 0.0f;
        }
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    protected override void Update()
    {
        // 1. Register firestate choise

        // Fire button pressed 
        this.allowAttack = ((GameData.Instance.getControlsType() !=  ControlsType.CONTROLS_STICK_ATTACK_BUTTON)
            || attackButton.isPressed()
            || this._autoAttack);

        // setAllowAttack(false) overrides everything above, so a disabled attack stays disabled
        // even while the button is held or auto attack is on.
        if (!this._allowAttack)
        {
            this.allowAttack = false;
        }

        // Switch to overheat state
        base.Update();

        // Handle end processes
        if ((!isFiring()) 
            && (!_overheatHandler.IsOverheat)
            && (_overheatHandler.WeaponTemperature > 0))
        {
            // Cooling waits for a quiet gap. For example, with CoolingPause 0.5 and the last
            // firing frame at t=10.0, cooling starts on the first non-firing frame after t=10.5.
            // StartWeaponCoolingProcess sets IsCooling only while temperature is above 0.
            // OverheatHandler then lowers the temperature every 0.1 s by (elapsed / coolingTime) *
            // 100. With coolingTime 5 that is 2 degrees per tick, and the first tick removes
            // nothing because its timestamp was reset to -1.
            if ((Time.time - this.fireTimeStamp) > this._overheatHandler.CoolingPause)
            {
                // attackEnded is guarded by _isAttackStarted, so calling it on every quiet frame
                // only ends the attack once.
                this.attackEnded();
                this._overheatHandler.StartWeaponCoolingProcess();

                // Plays the long sound.
                if ((this.isLongSound) && (this.longSoundIsPlaying) && (this.attackSound == SoundIds.SOUND_PLAYER_FLAMETHROWER))
                {
                    // Clearing the flag first lets the next flamethrower shot in playAttackSound
                    // replay the start clip and restart the loop.
                    this.longSoundIsPlaying = false;

                    if (this.LoopedWeaponLoopAudioSource != null)
                    {
                        this.LoopedWeaponLoopAudioSource.Stop();
                    }

                    // Random.Range(1.0f, 1.0f) always yields 1, so the end clip plays at full
                    // volume. Passing -1 as pitch makes PlayAudioClip use the spec pitch with a
                    // random shift.
                    PlayAudioClip(this.LoopedWeaponStartEndAudioSource, SoundIds.SOUND_PLAYER_FLAMETHROWER_END, UnityEngine.Random.Range(1.0f, 1.0f), -1);
                }
            }
        }
        else
        {
            // This branch also runs when the weapon is idle and cold, in which case neither the
            // timestamp nor cooling is touched.
            if (this.isFiring())
            {
                // Refreshed on every firing frame, so the CoolingPause countdown above always
                // measures from the last frame spent firing.
                this.fireTimeStamp = Time.time;
            }

            if (_overheatHandler.IsOverheat)
            {
                // Runs on every frame that OverheatHandler reports overheat; the message itself is
                // limited to once per overheat by SentOverheatMessage.
                playerWeaponOverheated();
            }
            else
            {
                // Check cooling break
                if (_overheatHandler.IsCooling)
                {
                    // Firing again while the weapon cools breaks the cooling.
                    // StopWeaponCoolingProcess resets the cooling timestamp to -1, so the
                    // temperature reached so far is kept and the next cooling run starts from it
                    // with a zero first step.
                    attackEnded();
                    this._overheatHandler.StopWeaponCoolingProcess();
                }
            }
        }
    }

    /// <summary>
    /// Plays the first clip of the sound spec on the given source and replaces any clip already
    /// there, so only one of these sounds plays at a time on that source. A volume of -1 means a
    /// random volume from 0.7 to 1. A pitch of -1 means the spec pitch multiplied by a random shift
    /// from the spec's range.
    /// </summary>
    private void PlayAudioClip(AudioSource audioSource, SoundIds id, float volume = -1, float pitch = -1, bool loop = false)
    {
        SoundSpecs sp = ListConfig<SoundSpecs, SoundIds>.getSpecs(id);
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.outputAudioMixerGroup = sp.audioMixerGroup;
        audioSource.loop = loop;

        // Only the first clip of the spec is used here; PlayRandomAudioClip is the variant that
        // picks among all the clips.
        audioSource.clip = sp.sounds[0];

        if (volume == -1)
        {
            audioSource.volume = UnityEngine.Random.Range(0.7f, 1.0f);
        }

        if (pitch == -1)
        {
            audioSource.pitch = sp.Pitch * UnityEngine.Random.Range(sp.PitchShiftRangeFrom, sp.PitchShiftRangeTo);
        }

        audioSource.Play();

    }

    /// <summary>
    /// Uses the same -1 defaults as PlayAudioClip. PlayOneShot lets repeated shots overlap on one
    /// source without replacing its clip.
    /// </summary>
    private void PlayRandomAudioClip(AudioSource audioSource, SoundIds id, float volume = -1, float pitch = -1)
    {
        SoundSpecs sp = ListConfig<SoundSpecs, SoundIds>.getSpecs(id);
        audioSource.volume = volume;
        audioSource.pitch = pitch;

        audioSource.outputAudioMixerGroup = sp.audioMixerGroup;

        if (volume == -1)
        {
            audioSource.volume = UnityEngine.Random.Range(0.7f, 1.0f);
        }

        if (pitch == -1)
        {
            audioSource.pitch = sp.Pitch * UnityEngine.Random.Range(sp.PitchShiftRangeFrom, sp.PitchShiftRangeTo);
        }

        // The integer Random.Range excludes its upper bound, so indices fall between 0 and Length
        // - 1. For example, with 3 clips and a last index of 1, draws repeat until they give 0 or
        // 2. With a single clip the loop is skipped and index 0 plays every time.
        int rnd = UnityEngine.Random.Range(0, sp.sounds.Length);
        while (rnd == this.lastAudioClipIndex && sp.sounds.Length > 1)//as long as the same random from the last one, generate a new one
        {
            rnd = UnityEngine.Random.Range(0, sp.sounds.Length);
        }
        this.lastAudioClipIndex = rnd;

        audioSource.PlayOneShot(sp.sounds[rnd]);
    }

    private void PlayShellEmitVFX()
    {
        if (shellEmmiter != null)
        {
            shellEmmiter.Emit(1);
        }
    }

    private void PlayShellDropSound()
    {
        // Invoke looks the method up by its name string, so renaming PlayShellDropSoundDelayed
        // silently stops the shell sound. The random 0.2 to 0.4 s delay puts the drop after the
        // shot.
        this.Invoke("PlayShellDropSoundDelayed", UnityEngine.Random.Range(0.2f, 0.4f));
    }

    private void PlayShellDropSoundDelayed()
    {
        if (BulletShellsAudioSourceToUse != null)
        {
            // Shell drops get their own random volume from 0.2 to 1, quieter on average than the
            // shots.
            this.PlayRandomAudioClip(this.BulletShellsAudioSourceToUse, SoundIds.SOUND_PLAYER_SHELL_DROP, UnityEngine.Random.Range(0.2f, 1.0f), -1f);
        }
        else
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_SHELL_DROP);
        }
    }

    /// <summary>
    /// Plays the attack sound.
    /// </summary>
    /// <param name="Attenuation">If set to <c>true</c> attenuation.</param>
    /// <param name="AttenuationPercentage">Attenuation percentage.</param>
    protected override void playAttackSound(bool Attenuation = false, float AttenuationPercentage = 1)
    {
        // During overheat every weapon gets the overheat sound instead of its normal shot sound.
        if (!this._overheatHandler.IsOverheat)
        {
            switch (weaponId)
            {
                // SOUND_FIREARM
                case WeaponIds.ASSAULT_RIFLE:
                    {
                        // Set sound id
                        if (this.attackSound != SoundIds.SOUND_PLAYER_WEAPON)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_WEAPON;
                        }

                        this.isLongSound = false;

                        if (SingleShotAudioSourceToUse != null)
                        {
                            this.PlayRandomAudioClip(this.SingleShotAudioSourceToUse, this.attackSound, UnityEngine.Random.Range(0.8f, 1.0f), -1.0f);
                        } else
                        {
                            AudioManager.Instance.playSound(this.attackSound);
                        }

                        // Only the assault rifle emits a shell and schedules a shell drop sound on
                        // each shot.
                        this.PlayShellEmitVFX();
                        this.PlayShellDropSound();

                        break;
                    }

                // SOUND_FLAMETHROWER
                case WeaponIds.FLAMETHROWER:
                    {

                        // Set sound id
                        if (this.attackSound != SoundIds.SOUND_PLAYER_FLAMETHROWER)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_FLAMETHROWER;
                        }

                        // The flamethrower is the only weapon marked as a long sound, and Update
                        // and playerWeaponOverheated check this flag before stopping its audio.
                        this.isLongSound = true;

                        // Stamp last play time
                        this.soundPlayTimeStamp = Time.time;

                        // Check play long sound
                        if (!this.longSoundIsPlaying)
                        {

                            // The start clip and loop are started only on the first shot of a
                            // burst. Later shots just refresh soundPlayTimeStamp until Update or
                            // the overheat branch clears longSoundIsPlaying.
                            this.longSoundIsPlaying = true;

                            if (this.LoopedWeaponStartEndAudioSource != null)
                            {
                                PlayAudioClip(this.LoopedWeaponStartEndAudioSource, SoundIds.SOUND_PLAYER_FLAMETHROWER_START, UnityEngine.Random.Range(1.0f, 1.0f), -1, false);
                            }

                            if (this.LoopedWeaponLoopAudioSource != null)
                            {
                                PlayAudioClip(this.LoopedWeaponLoopAudioSource, this.attackSound, UnityEngine.Random.Range(1.0f, 1.0f), -1, true);
                            }
                        }

                        break;
                    }
                case WeaponIds.SHOTGUN:
                    {
                        // Set sound id
                        if (this.attackSound != SoundIds.SOUND_PLAYER_SHOTGUN)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_SHOTGUN;
                        }

                        this.isLongSound = false;

                        if (SingleShotAudioSourceToUse != null)
                        {
                            this.PlayRandomAudioClip(this.SingleShotAudioSourceToUse, this.attackSound, UnityEngine.Random.Range(0.8f, 1.0f), -1f);
                        } else
                        {
                            AudioManager.Instance.playSound(this.attackSound);
                        }

                        break;
                    }

                case WeaponIds.HAND_CANNON:
                    {
                        // Set sound id
                        if (this.attackSound != SoundIds.SOUND_PLAYER_HAND_CANNON)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_HAND_CANNON;
                        }

                        this.isLongSound = false;

                        if (SingleShotAudioSourceToUse != null)
                        {
                            this.PlayRandomAudioClip(this.SingleShotAudioSourceToUse, this.attackSound, UnityEngine.Random.Range(0.8f, 1.0f), -1f);
                        }
                        else
                        {
                            AudioManager.Instance.playSound(this.attackSound);
                        }

                        break;
                    }

                case WeaponIds.MACHINE_GUN:
                    {

                        // Set sound id
                        if (this.attackSound != SoundIds.SOUND_PLAYER_MACHINEGUN)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_MACHINEGUN;
                        }

                        this.isLongSound = false;

                        if (SingleShotAudioSourceToUse != null)
                        {
                            this.PlayRandomAudioClip(this.SingleShotAudioSourceToUse, this.attackSound, UnityEngine.Random.Range(0.8f, 1.0f), -1f);
                        }
                        else
                        {
                            AudioManager.Instance.playSound(this.attackSound);
                        }

                        break;
                    }

                // Unlike the named weapons, this branch leaves isLongSound unchanged.
                default:
                    {
                        if (this.attackSound != SoundIds.SOUND_PLAYER_WEAPON)
                        {
                            this.attackSound = SoundIds.SOUND_PLAYER_WEAPON;
                        }

                        if (SingleShotAudioSourceToUse != null)
                        {
                            this.PlayRandomAudioClip(this.SingleShotAudioSourceToUse, this.attackSound, UnityEngine.Random.Range(0.8f, 1.0f), -1f);
                        }
                        else
                        {
                            AudioManager.Instance.playSound(this.attackSound);
                        }

                        break;
                    }
            }
        }
        else
        {
            // Set sound id
            if (this.attackSound != SoundIds.SOUND_PLAYER_OVERHEAT)
            {
                this.attackSound = SoundIds.SOUND_PLAYER_OVERHEAT;
            }

            this.isLongSound = false;

            // Check play long sound
            if (this.longSoundIsPlaying)
            {

                // Stop and reset long sound status
                this.longSoundIsPlaying = false;

                // Only the loop source is stopped here; unlike the cooling path in Update, no end
                // clip is played when the weapon overheats.
                if (LoopedWeaponLoopAudioSource != null)
                {
                    LoopedWeaponLoopAudioSource.Stop();
                }
            }

            // Wait 250 ms
            if ((Time.time - this.soundPlayTimeStamp) > 0.25f)
            {
                // The overheat sound plays at most once every 0.25 s even when playAttackSound is
                // called every frame. The flamethrower branch also writes soundPlayTimeStamp, so
                // an overheat right after a flame shot waits the full 0.25 s.
                this.soundPlayTimeStamp = Time.time;

                if (SingleShotAudioSourceToUse != null)
                {
                    PlayAudioClip(SingleShotAudioSourceToUse, this.attackSound, -1, -1, false);
                }
                else
                {
                    AudioManager.Instance.playSound(this.attackSound);
                }
            }
        }
    }

    /// <summary>
    /// Starts the reload.
    /// </summary>
    public override void startReload(bool instantReload = false)
    {
        base.startReload(instantReload);

        // The reloading text is shown for 2 seconds, and only when the reload time is over one
        // second.
        if (_reloadTime > 1.0f)
        { 
            this._playerController.gameObject.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_RELOADING"), 2.0f);
        }
    }

    /// <summary>
    /// Process weapon overheat message for player
    /// </summary>
    private void playerWeaponOverheated()
    {
        // Record history
        GameData.Instance.recordOverheat();

        // Show warning
        if (!_overheatHandler.SentOverheatMessage)
        {
            // Shown once per overheat: SentOverheatMessage stays true until OverheatHandler clears
            // it when the weapon is ready again after full cooling or CoolEntirely.
            this._playerController.gameObject.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_WEAPON_OVERHEAT"), 2.0f);

            // Set sended flag
            _overheatHandler.SentOverheatMessage = true;

            // Play sound only for once
            attackEnded();
        }

        // Stop long sound always
        if (isLongSound)
        {
            // Unlike the first-time warning, this runs on every call while overheated.
            AudioManager.Instance.stopSound(attackSound);
        }
    }

    /// <summary>
    /// Gets the reload time.
    /// </summary>
    /// <returns>The reload time.</returns>
    public override float getReloadTime()
    {
        // Do not reload if cheat activated
        if (ConsoleManager.Instance.reloadCheat)
        {
            // With the reload cheat active, reloads take no time no matter what the weapon specs
            // say.
            return 0.0f;
        }

        return _specs.reloadTime;
    }

    /// <summary>
    /// Gets the firerate modifier.
    /// </summary>
    /// <returns>The firerate modifier.</returns>
    protected override float getFirerateModifier()
    {
        // Fire rate is never changed for the player; the returned value is always 1.
        return 1f;
    }

    /// <summary>
    /// Gets the damage modifier.
    /// </summary>
    /// <returns>The damage modifier.</returns>
    protected override float getDamageModifier()
    {
        // Passive bonus
        float damageBonus = 1.0f;

        // Player name passive bonus
        if ((this._healthHandler) && (this._healthHandler.getHealth() < (this._healthHandler.maxHealth * this.lowHealthLimit)))
        {
            // Example: maxHealth 200 and lowHealthLimit 0.3 give a threshold of 60. At 50 health
            // with a 0.25 passive, the bonus becomes 1.25. At exactly 60 health there is no bonus,
            // because the comparison is strict.
            damageBonus += passiveLowHealthDamageIncreaseValue;
        }

        // The low health bonus is multiplied with dmgModifier, so the two stack multiplicatively.
        return damageBonus * dmgModifier;
    }

    /// <summary>
    /// Spawneds the bullet handler.
    /// </summary>
    /// <returns>The bullet handler.</returns>
    protected override BulletHandler SpawnedEnemyHandlerBullet(float dmg, float bulletForce, GameObject bullet, DamageType type, int number = 0, WeaponIds bulletWeaponId = WeaponIds.NOT_SET)
    {
        // Record statistic
        GameData.Instance.recordShootFromGun();

        // Get bullet handler
        BulletHandler bh = bullet.GetComponent<BulletHandler>();
        // The bullet is initialised with the projectile speed from the current specs and with this
        // player as its owner object.
        bh.init(_specs.projectileSpeed, bulletForce, dmg, type, gameObject, number, bulletWeaponId, false);
        return bh;
    }

    /// <summary>
    /// _attackTarget must carry a Collider on every branch, because each target position reads its
    /// bounds.
    /// </summary>
    protected override void SetTargetForPlayerShoot(BulletHandler bh, int nrOfBullet, int _nrOfBullets)
    {
        // Get target position

        Vector3 targetPosition;
        switch (weaponId)
        {
            case WeaponIds.ASSAULT_RIFLE:
                targetPosition =
                    this._attackTarget.GetComponent<Collider>().bounds.center;
                break;

            case WeaponIds.FLAMETHROWER:
                targetPosition =
                    this._attackTarget.GetComponent<Collider>().bounds.center;
                // The target is flattened to the bullet spawn height, so the flame travels level
                // instead of tilting toward the target's centre.
                targetPosition.y = this.bulletSpawn.position.y;
                break;

            case WeaponIds.SHOTGUN:
                // Each shotgun pellet gets its own random factor from 0.5 to 1.5. The offset is
                // then subtracted from the player's own position, not the target's, and the height
                // is set to half a unit below the target's centre.
                float shotgunSpreadFactor = UnityEngine.Random.Range(0.5f, 1.5f);
                Vector3 spread = getRotatedVectorWithSpread(nrOfBullet, _nrOfBullets, shotgunSpreadFactor);
                targetPosition =
                    transform.position - spread;
                targetPosition.y = this._attackTarget.GetComponent<Collider>().bounds.center.y - 0.5f;

                break;

            case WeaponIds.MACHINE_GUN:
                // The machine gun draws its factor from -1 to 1, so unlike the shotgun's range it
                // can be negative or zero. The height is set the same way as for the shotgun.
                float machineGunSpreadFactor = UnityEngine.Random.Range(-1.0f, 1.0f);
                Vector3 spread2 = getRotatedVectorWithSpread(nrOfBullet, _nrOfBullets, machineGunSpreadFactor);
                targetPosition =
                    transform.position - spread2;
                targetPosition.y = this._attackTarget.GetComponent<Collider>().bounds.center.y - 0.5f;

                break;

            default:
                targetPosition = this._attackTarget.GetComponent<Collider>().bounds.center;
                break;
        }

        bh.setTarget(targetPosition);
    }

    /// <summary>
    /// Equips the weapon.
    /// </summary>
    /// <param name="weaponPrefabName">Weapon prefab name.</param>
    public override void equipWeapon(WeaponSpecs weaponSpecs)
    {
        // Clear weapon
        if (_weaponModel)
        {
            // The previous model is destroyed first, so the spawn transform holds only one weapon
            // at a time.
            Destroy(_weaponModel);
        }

        // Instantiate weapon
        _weaponModel = Instantiate(Resources.Load(weaponSpecs.weaponPrefabPath),
            this.weaponSpawnTransform) as GameObject;

        // Get bullet spawn 
        this.bulletSpawn = Utils.findGameObjectRecursively(_weaponModel.transform, "BulletSpawnPoint").transform;

        // A shell emitter is optional. If no ShellEmmiter object is found, shellEmmiter is left as
        // it was and PlayShellEmitVFX checks it for null.
        GameObject shellEmmiterGameObject = Utils.findGameObjectRecursively(_weaponModel.transform, "ShellEmmiter");

        if (shellEmmiterGameObject != null)
        {
            this.shellEmmiter = shellEmmiterGameObject.GetComponent<ParticleSystem>();
        }

        // Weapon modify from skill upgrades
        WeaponSpecs modifiedSpecs = weaponSpecs.copy();

        // Get skills
        PioneerSkills pioneerSkills = GameData.Instance.getSkills();

        // Overheat
        modifiedSpecs.overheatTime = weaponSpecs
            .getUpgradeValue(pioneerSkills.WeaponOverheat);

        // Damage
        modifiedSpecs.damage = weaponSpecs.getUpgradeValue(pioneerSkills.WeaponDamage)
            * weaponSpecs.damageMultiplier;

        // Range
        modifiedSpecs.range = weaponSpecs.getUpgradeValue(pioneerSkills.WeaponRange);

        // A negative console value means no override; zero or more replaces the upgraded damage,
        // including the damage multiplier.
        if (ConsoleManager.Instance.playerWeaponDamage >= 0)
        {
            modifiedSpecs.damage = ConsoleManager.Instance.playerWeaponDamage;
        }

        // Animator change based on the weapon used
        Animator playerAnimtor = GetComponent<Animator>();
        // The player animator switches its weapon pose from the numeric value of the weapon id, so
        // reordering WeaponIds changes which pose is chosen.
        playerAnimtor.SetInteger("WeaponType", (int)modifiedSpecs.id);

        // Call super method
        base.equipWeapon(modifiedSpecs);
    }

    /// <summary>
    /// Sets the firing flag.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setAllowAttack(bool enable)
    {
        // Read on every Update, where false blocks attacking regardless of controls or auto
        // attack.
        _allowAttack = enable;
    }

    /// <summary>
    /// Sets the auto firing flag.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setAutoAttack(bool enable)
    {
        // When true, Update allows attacking even with the stick and button controls and the
        // button released.
        _autoAttack = enable;
    }

    protected override void attackStarted()
    {
        base.attackStarted();

        this.setActiveWeaponAnim(true);
    }

    /// <summary>
    /// Attack stopped handling
    /// </summary>
    protected override void attackEnded()
    {
        // The guard makes repeated calls harmless: Update, the overheat handling and the cooling
        // break can all end an attack that has already ended.
        if (this._isAttackStarted)
        {
            base.attackEnded();

            this.setActiveWeaponAnim(false);
        }
    }

    /// <summary>
    /// Replaces the animator that setActiveWeaponAnim drives. The state on the previous animator is
    /// not cleared.
    /// </summary>
    public void setWeaponAnimator(Animator weaponAnim)
    {
        this.weaponAnimator = weaponAnim;
    }

    /// <summary>
    /// Sets the active weapon anim.
    /// </summary>
    /// <param name="isFiring">If set to <c>true</c> is firing.</param>
    private void setActiveWeaponAnim(bool isFiring)
    {
        // A missing weapon animator is skipped, so weapons without firing animations still work.
        if (this.weaponAnimator)
        {
            this.weaponAnimator.SetBool("isFiring", isFiring);
        }
    }
}
