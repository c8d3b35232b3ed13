/*
 * Drives a projectile that moves through a MovementHandler, ends when it passes a set range or
 * outlives maxLife, and reacts to what it touches. init must run first: it caches the
 * MovementHandler that setTarget and collision handling use, and records the start time and
 * position Update measures against. Every contact goes through collidedWith, which damages objects
 * of another HealthType and then decides whether to show hit effects, ricochet, pass through or
 * end the bullet. Ending disables rather than destroys the bullet, restoring faded material alphas
 * and clearing its trail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MovementHandler))]
public class BulletHandler : MonoBehaviour
{
    /// <summary>
    /// One entry per object to fade near the end of range; Type picks which renderer the fade code
    /// looks for on FadeOutTarget, and skinned meshes are accepted but left untouched.
    /// </summary>
    [Serializable]
    public class FadeOutComponent
    {
        public GameObject FadeOutTarget = null;
        public EFadeOutObjectType Type = EFadeOutObjectType.PARTICLE_SYSTEM;
    }

    [HideInInspector]
    public float damage;

    public Vector3 startScale { get; private set; }

    /// <summary>
    /// Paired with the static timestamp below, shared by every bullet: a damaging hit landing less
    /// than this many seconds after any bullet's previous one uses BulletForce 1.
    /// </summary>
    private const float timeWithoutForce = 0.5f;
    public static float bulletForceTimeStamp = 0f;

    public SoundIds hitSound = SoundIds.SOUND_NONE;

    public AudioPlayOnMode BulletHitPlayedOnMode = AudioPlayOnMode.ALL_OBJECTS;

    [HideInInspector]
    public float BulletForce;

    /// <summary>
    /// Snapshot of a faded material's starting colour or _Alpha float plus the shader property
    /// name, used to undo the fade when the bullet ends.
    /// </summary>
    [Serializable]
    public class OriginalAlphaValue
    {
        public string Parameter;
        public Color Value;
        public float AlphaValue;
    }

    private DamageType _damageType = DamageType.TYPE_NONE;
    private float _timestamp = 0f;
    private MovementHandler _movementHandler = null;
    private GameObject _owner = null;
    public HealthType type = HealthType.TYPE_FRIENDLY;
    public float maxLife = 5f;
    public bool removeOnHit = false;
    public bool staticBullet = false;
    public bool isDamageFromGear = false;

    public ParticleSystem hitFxPrefab = null;
    public bool showHitFxOnDestroy = false;
    public bool ColorHitFxDependingOnPlanet = false;
    public PoolIds effectAfterBulletOnGround = PoolIds.POOLED_UNNASSIGNED;
    public PoolIds effectAfterDestroyingBullet = PoolIds.POOLED_UNNASSIGNED;

    public BulletLookConfig BulletLookConfig = null;

    public ParticleSystem RootParticleSystem = null;
    public ParticleSystem ChildParticleSystem = null;

    public MovementHandler MovementHandler
    {
        get { return _movementHandler; }
    }

    [TooltipAttribute ("0 = shoot where target was at the time of shooting, 1 = shoot at the position where target will be if it doesn't change direction. Values between can be used to partially correct targeting (for example, if bullet is very slow)")]
    [RangeAttribute(0f, 1f)]
    public float increasePrecision = 1f;

    public bool EndOfRangeExplosionEffectEnabled = false;
    public PoolIds EndOfRangeExplosionEffect = PoolIds.POOLED_SPIDER_XPLO;
    public SoundIds EndOfRangeExplosionSound = SoundIds.SOUND_NONE;
    /// <summary>
    /// Set in init; Update measures range and fade distance from it.
    /// </summary>
    private Vector3 StartPosition = Vector3.zero;

    /// <summary>
    /// A separate instance created in Awake rather than a child, so it stays where it was placed
    /// after the bullet is disabled.
    /// </summary>
    private ParticleSystem _hitFx = null;
    private BulletHitReaction _hitReaction = null;

    /// <summary>
    /// Set by Start once the effect pools are extended; the ground effect in OnTriggerEnter is
    /// skipped until then.
    /// </summary>
    private bool isPoolCreated = false;

    [HeaderAttribute("For static bullet")]
    public float fireRate = 1f;
    /// <summary>
    /// Last time a static bullet's stay contact dealt a hit; shared by both stay handlers.
    /// </summary>
    private float lastFire = 0f;

    [HeaderAttribute("End of range alpha fade out")]
    public bool FadeOutOnRangeEnd = false;
    public float FadeOutSpeed = 0f;
    public List<FadeOutComponent> ComponentsToFadeOut = new List<FadeOutComponent>();
    [RangeAttribute(0f, 1f)]
    public float FadeOutStartPoint = 0.8f;
    /// <summary>
    /// Parallel to ComponentsToFadeOut by index; filled on the first frame of fading and kept
    /// across later reuses of the bullet.
    /// </summary>
    private OriginalAlphaValue[] OriginalAlphaValues;

    /// <summary>
    /// A non-positive value means no range limit, and Update then ends the bullet by maxLife; a
    /// positive value arrives only through the MaxRange setter.
    /// </summary>
    private float maxRange = -1f;
    public float MaxRange
    {
        set { maxRange = value; }
    }

    public enum EFadeOutObjectType
    {
        PARTICLE_SYSTEM,
        MESH_RENDERER,
        SKINNED_MESH_RENDERER,
    }

    private WeaponIds weaponId;

    private void Awake()
    {
        if (hitFxPrefab)
        {
            // The hit effect is created once per bullet and kept inactive until showHitFx;
            // startScale is recorded before anything else changes the scale.
            _hitFx = Instantiate(hitFxPrefab.gameObject).GetComponent<ParticleSystem>();
            _hitFx.gameObject.SetActive(false);
        }

        startScale = transform.localScale;
    }

    void Start()
    {
        if (isPoolCreated)
        {
            return;
        }

        // Extends the pools for the ground and after-destroy effects once per bullet instance,
        // after setting each spec's pool size to its initial size.
        if (effectAfterBulletOnGround != PoolIds.POOLED_UNNASSIGNED)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(effectAfterBulletOnGround);
            specs.poolSize = specs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
        }

        if (effectAfterDestroyingBullet != PoolIds.POOLED_UNNASSIGNED)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(effectAfterDestroyingBullet);
            specs.poolSize = specs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
        }

        isPoolCreated = true;
    }

    /// <summary>
    /// Writes the stored colour or alpha back to each faded material so a reused bullet starts
    /// fully visible. Does nothing until a fade has captured values, and skips the whole pass if
    /// the component list changed length since. Mesh renderers with _Alpha get the stored float,
    /// others the stored colour under the stored property name; null slots are skipped.
    /// </summary>
    private void ResetAlphaBlendingValues()
    {
        if (OriginalAlphaValues == null || OriginalAlphaValues.Count() != ComponentsToFadeOut.Count)
        {
            return;
        }

        for (int i = 0; i < ComponentsToFadeOut.Count; i++)
        {
            if (ComponentsToFadeOut[i].FadeOutTarget == null || OriginalAlphaValues[i] == null)
            {
                continue;
            }

            switch (ComponentsToFadeOut[i].Type)
            {
                case EFadeOutObjectType.PARTICLE_SYSTEM:
                    {
                        ParticleSystemRenderer psr = ComponentsToFadeOut[i].FadeOutTarget.GetComponent<ParticleSystemRenderer>();
                        if (psr != null)
                        {
                            psr.material.SetColor(OriginalAlphaValues[i].Parameter, OriginalAlphaValues[i].Value);
                        }
                        break;
                    }
                case EFadeOutObjectType.MESH_RENDERER:
                    {
                        MeshRenderer mr = ComponentsToFadeOut[i].FadeOutTarget.GetComponent<MeshRenderer>();
                        if (mr != null)
                        {
                            if (mr.material.HasProperty("_Alpha"))
                            {
                                mr.material.SetFloat("_Alpha", OriginalAlphaValues[i].AlphaValue);
                            }
                            else
                            {
                                mr.material.SetColor(OriginalAlphaValues[i].Parameter, OriginalAlphaValues[i].Value);
                            }
                        }
                        break;
                    }
                case EFadeOutObjectType.SKINNED_MESH_RENDERER:
                    break;
                default:
                    break;
            }
        }
    }

    void Update()
    {
        float bulletCurrentDistance = Vector3.Distance(transform.position, StartPosition);
        // With a range set, the bullet ends by distance and maxLife is ignored; otherwise it ends
        // by age.
        if (maxRange > 0)
        {
            if (bulletCurrentDistance >= maxRange)
            {
                if (EndOfRangeExplosionEffectEnabled)
                {
                    GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(EndOfRangeExplosionEffect);
                    if (explosion != null)
                    {
                        // The explosion is lifted 0.2 units above the bullet's position.
                        explosion.transform.position = transform.position + Vector3.up * 0.2f;
                    }
                    if (EndOfRangeExplosionSound != SoundIds.SOUND_NONE)
                    {
                        AudioManager.Instance.playSound(EndOfRangeExplosionSound);
                    }
                }
                destroyBullet(showHitFxOnDestroy);
            }
            else if (gameObject.activeSelf && FadeOutOnRangeEnd && bulletCurrentDistance >= FadeOutStartPoint * maxRange)
            {
                // Fading starts at FadeOutStartPoint of the range: maxRange 20 with 0.8 starts at
                // 16 units. Each frame lowers alpha by FadeOutSpeed * deltaTime, so FadeOutSpeed 2
                // at 60 fps removes about 0.033 per frame.
                bool afterFirstLoop = false;
                // The array is created only once, and afterFirstLoop is true only on that frame,
                // so originals come from the untouched materials and later fades of a reused
                // bullet keep that first capture.
                if (OriginalAlphaValues == null || OriginalAlphaValues.Count() == 0)
                {
                    OriginalAlphaValues = new OriginalAlphaValue[ComponentsToFadeOut.Count];
                    afterFirstLoop = true;
                }
                for (int i = 0; i < ComponentsToFadeOut.Count; i++)
                {
                    if (ComponentsToFadeOut[i].FadeOutTarget != null)
                    {
                        switch (ComponentsToFadeOut[i].Type)
                        {
                            case EFadeOutObjectType.PARTICLE_SYSTEM:
                                {
                                    ParticleSystemRenderer psr = ComponentsToFadeOut[i].FadeOutTarget.GetComponent<ParticleSystemRenderer>();

                                    // Particle renderers fade only through _TintColor; without it
                                    // nothing is faded or stored for that entry.
                                    if (psr != null && psr.material.HasProperty("_TintColor"))
                                    {
                                        Color col = psr.material.GetColor("_TintColor");

                                        if (afterFirstLoop)
                                        {
                                            OriginalAlphaValues[i] = new OriginalAlphaValue();
                                            OriginalAlphaValues[i].Parameter = "_TintColor";
                                            OriginalAlphaValues[i].Value = col;
                                        }

                                        col.a -= (FadeOutSpeed * Time.deltaTime);
                                        psr.material.SetColor("_TintColor", col);

                                    }
                                    break;
                                }
                            case EFadeOutObjectType.MESH_RENDERER:
                                {
                                    MeshRenderer mr = ComponentsToFadeOut[i].FadeOutTarget.GetComponent<MeshRenderer>();

                                    // Mesh renderers try _Alpha, then _Color, then _TintColor,
                                    // fading the first property found. The _Alpha branch stores
                                    // its float under the name _Color, but
                                    // ResetAlphaBlendingValues checks for _Alpha first, so the
                                    // float is what it restores.
                                    if (mr != null && mr.material.HasProperty("_Alpha"))
                                    {
                                        float alpha = mr.material.GetFloat("_Alpha");

                                        if (afterFirstLoop)
                                        {
                                            OriginalAlphaValues[i] = new OriginalAlphaValue();
                                            OriginalAlphaValues[i].Parameter = "_Color";
                                            OriginalAlphaValues[i].AlphaValue = alpha;
                                        }

                                        alpha -= (FadeOutSpeed * Time.deltaTime);
                                        mr.material.SetFloat("_Alpha", alpha);
                                    }
                                    else if (mr != null && mr.material.HasProperty("_Color"))
                                    {
                                        Color col = mr.material.GetColor("_Color");

                                        if (afterFirstLoop)
                                        {
                                            OriginalAlphaValues[i] = new OriginalAlphaValue();
                                            OriginalAlphaValues[i].Parameter = "_Color";
                                            OriginalAlphaValues[i].Value = col;
                                        }

                                        col.a -= (FadeOutSpeed * Time.deltaTime);
                                        mr.material.SetColor("_Color", col);
                                    }
                                    else if (mr != null && mr.material.HasProperty("_TintColor"))
                                    {
                                        Color col = mr.material.GetColor("_TintColor");

                                        if (afterFirstLoop)
                                        {
                                            OriginalAlphaValues[i] = new OriginalAlphaValue();
                                            OriginalAlphaValues[i].Parameter = "_TintColor";
                                            OriginalAlphaValues[i].Value = col;
                                        }

                                        col.a -= (FadeOutSpeed * Time.deltaTime);
                                        mr.material.SetColor("_TintColor", col);
                                    }
                                    break;
                                }
                            case EFadeOutObjectType.SKINNED_MESH_RENDERER:
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        else if (Time.time - _timestamp > maxLife)
        {
            destroyBullet(showHitFxOnDestroy);
        }

        if (_movementHandler != null)
        {
            // The cast selects the GameObject overload so the reached target is dropped.
            if (_movementHandler.hasReachedTarget())
            {
                _movementHandler.setTarget((GameObject)null);
            }
        }
    }

    /// <summary>
    /// Needs init to have run, since _movementHandler is only assigned there; also turns the bullet
    /// to face the point.
    /// </summary>
    public void setTarget(Vector3 target)
    {
        _movementHandler.setTarget(target);
        transform.LookAt(target);
    }

    /// <summary>
    /// Aims where the target will be: time to reach it, scaled by increasePrecision, times the
    /// target's direction and speed gives the lead. With 0.5 s to target, precision 1 and a target
    /// moving at 4 units per second, the aim is 2 units ahead; precision 0.5 gives 1 unit. A target
    /// without a MovementHandler is aimed at its current position. With precision 0 the object
    /// stays the target and the bullet is not turned.
    /// </summary>
    public void setTarget(GameObject target)
    {
        _movementHandler.setTarget(target);

        if (increasePrecision > 0)
        {
            Vector3 targetPosition = target.transform.position;
            float timeToTarget = _movementHandler.getTimeToTarget() * increasePrecision;

            MovementHandler hm = target.GetComponent<MovementHandler>();
            if (hm)
            {
                Vector3 movementIncrease = hm.getDirectionVector() * hm.speed * timeToTarget;
                targetPosition += movementIncrease;
            }

            // Replaces the object target with this fixed point, so the bullet stops following the
            // object.
            setTarget(targetPosition);
        }
    }

    /// <summary>
    /// Colours the particle systems by planet: the session planet by default, or the planet from
    /// the owner's enemy spec when the owner has an AIHandler with a spec. Hit effect colours keep
    /// their existing alpha so only the hue changes, and each child particle system of the hit
    /// effect is recoloured the same way.
    /// </summary>
    void initBulletLook()
    {
        if (this.BulletLookConfig == null)
        {
            return;
        }

        PlanetIds planetId = GameData.Instance.getSessionPlanet();

        AIHandler ai = _owner ? _owner.GetComponent<AIHandler>() : null;
        if (ai)
        {
            EnemySpecs es = ListConfig<EnemySpecs, EnemyIds>.getSpecs(ai.enemyId);

            if (es != null)
            {
                planetId = es.planet;
            }
        }

        LookConfig lc = this.BulletLookConfig.lookConfigs.Find(delegate (LookConfig config) { return config.planetId == planetId; });
        if (RootParticleSystem)
        {
            var col = RootParticleSystem.colorOverLifetime;
            col.color = lc.RootGradient;
        }
        if (ChildParticleSystem)
        {
            var col = ChildParticleSystem.colorOverLifetime;
            col.color = lc.ChildGradient;
        }
        if (_hitFx && ColorHitFxDependingOnPlanet)
        {
            var main = _hitFx.main;

            lc.HitFxColor.a = main.startColor.color.a;
            main.startColor = lc.HitFxColor;

            for (int i = 0; i < _hitFx.transform.childCount; i++)
            {
                ParticleSystem child = _hitFx.transform.GetChild(i).GetComponent<ParticleSystem>();
                if (child)
                {
                    main = child.main;

                    lc.HitFxColor.a = main.startColor.color.a;
                    main.startColor = lc.HitFxColor;
                }
            }
        }
    }

    /// <summary>
    /// This instance counter and the static last-played id are passed by reference to
    /// AudioSourceAndClips.PlaySound on each spawn.
    /// </summary>
    private int nextBulletSpawnSoundId = 0;
    [HeaderAttribute("Audio")]
    public AudioSourceAndClips BulletSpawnAudioSourceAndClipsToPlay = new AudioSourceAndClips();
    public static int LastBulletSpawnSoundId = -1;

    private int nextBulletHitSoundId = 0;
    public static int LastBulletHitSoundId = -1;

    /// <summary>
    /// Call on each spawn before targeting, after the bullet is placed: it restarts the lifetime
    /// clock and takes the range origin from the current position. It also hands the owner to a
    /// SelfExploder if present, gives grouped movement handlers their index, and plays a spawn
    /// sound only when a source and at least one clip are set.
    /// </summary>
    public void init(float speed, float bulletForce, float damage, DamageType type, GameObject owner, int bulletNr = 0, WeaponIds bulletWeaponId = WeaponIds.NOT_SET, bool DoNotPlaySpawnSound = false)
    {
        _timestamp = Time.time;
        _movementHandler = GetComponent<MovementHandler>();
        _movementHandler.speed = speed;
        this.damage = damage;
        BulletForce = bulletForce;
        _damageType = type;
        _owner = owner;
        _hitReaction = GetComponent<BulletHitReaction>();

        SelfExploder se = GetComponent<SelfExploder>();
        if (se)
        {
            se.assignOwner(_owner);
        }

        StartPosition = transform.position;

        initBulletLook();

        if (_movementHandler is IBulletOfGroup)
        {
            IBulletOfGroup movementHandler = (IBulletOfGroup)_movementHandler;
            movementHandler.SetNumber(bulletNr);
        }

        weaponId = bulletWeaponId;

        if (BulletSpawnAudioSourceAndClipsToPlay.AudioSourceRef != null
            && BulletSpawnAudioSourceAndClipsToPlay.AudioClipsRef.Length > 0)
        {
            AudioSourceAndClips.PlaySound(BulletSpawnAudioSourceAndClipsToPlay, ref nextBulletSpawnSoundId, ref LastBulletSpawnSoundId);
        }
    }

    public virtual DamageType getDmgType()
    {
        return _damageType;
    }

    public virtual GameObject getOwner()
    {
        return _owner;
    }

    /// <summary>
    /// Base rule: bullets not marked removeOnHit pass through characters; subclasses can override
    /// this, shouldRicochet and getDmgModifier.
    /// </summary>
    protected virtual bool shouldPenetrate()
    {
		return !removeOnHit;
    }

    protected virtual bool shouldRicochet()
    {
        return false;
    }

    protected virtual float getDmgModifier(GameObject target)
    {
        return 1;
    }

    /// <summary>
    /// Moves the effect to the bullet and rewinds it to time 0 before enabling, so a reused effect
    /// replays from the start.
    /// </summary>
    private void showHitFx()
    {
        if (_hitFx)
        {
            _hitFx.transform.position = transform.position;
            _hitFx.time = 0f;
            _hitFx.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Alpha values are restored first, while the materials still hold the faded values; the trail
    /// is cleared so the next use does not draw a streak from here. The after-destroy effect comes
    /// from its pool and is placed at the bullet; the hit effect shows only when asked.
    /// </summary>
    private void destroyBullet(bool hitFx)
    {
        ResetAlphaBlendingValues();

        gameObject.SetActive(false);
        TrailRenderer trail = GetComponent<TrailRenderer>();
        if (trail != null)
        {
            trail.Clear();
        }

        if (effectAfterDestroyingBullet != PoolIds.POOLED_UNNASSIGNED)
        {
            GameObject effectAfterBullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(effectAfterDestroyingBullet);

            if (effectAfterBullet)
            {
                effectAfterBullet.transform.position = transform.position;
                effectAfterBullet.SetActive(true);
            }
        }

        if (hitFx)
        {
            showHitFx();
        }
    }

    /// <summary>
    /// Only objects whose HealthHandler type differs from this bullet's take damage; objects
    /// without a HealthHandler only trigger the hit reaction, and same-type objects get neither but
    /// still reach the checks below.
    /// </summary>
    protected virtual void collidedWith(GameObject obj)
    {
        bool shouldPlaySound = true;
        HealthType resultType = HealthType.TYPE_NONE;

        HealthHandler hm = obj.GetComponent<HealthHandler>();
        if (hm)
        {
            resultType = hm.type;

            if (resultType != type)
            {
                _movementHandler.setTarget((GameObject)null);

                // A modifier above 1.1, say 1.5, marks an untyped hit critical; the change stays
                // on the bullet for later hits.
                float dmgModifier = getDmgModifier(obj);
                if (dmgModifier > 1.1f)
                {
                    if (_damageType == DamageType.TYPE_NONE)
                    {
                        _damageType = DamageType.TYPE_CRITICAL;
                    }
                }

                if (!hm.isDead())
                {
                    // Force is at least 1, and drops back to 1 if any bullet hit less than 0.5 s
                    // ago, so in a burst only the first hit gets full knockback. The impulse is
                    // forward * force * 500, so force 2 pushes with 1000.
                    if (BulletForce < 1)
                    {
                        BulletForce = 1;
                    }

                    if (Time.time - bulletForceTimeStamp < timeWithoutForce)
                    {
                        BulletForce = 1;
                    }

                    // The owner is never damaged by its own bullet, though the shared timestamp is
                    // still updated.
                    if (_owner == null || hm.gameObject != _owner)
                    {
                        hm.getHit(transform.forward * BulletForce * 500f, damage * dmgModifier,
                                  _damageType, _owner ? _owner.gameObject : null, isDamageFromGear, string.Empty, weaponId);
                    }

                    bulletForceTimeStamp = Time.time;

                    // When the health handler plays its own bullet hit sound, this bullet's hit
                    // sound is skipped.
                    if (hm.playBulletHitSound())
                    {
                        shouldPlaySound = false;
                    }
                }

                // On a damaging hit, the hit reaction also notifies the owner's AttackHandler.
                if (_hitReaction)
                {
                    if (_owner)
                    {
                        AttackHandler ah = _owner.GetComponent<AttackHandler>();
                        if (ah)
                        {
                            ah.enemyHit();
                        }
                    }
                    _hitReaction.react(obj.gameObject);
                }
            }
        }
        else if (_hitReaction)
        {
            _hitReaction.react(obj.gameObject);
        }

        // Another bullet or a same-type object leaves this bullet untouched; a penetrating bullet
        // passes through health objects and ends only on other objects; a non-penetrating one ends
        // on anything else. shouldDestroyBullet stays true in every case but the first two, so the
        // hit effect below shows on every other hit.
        bool shouldDestroyBullet = true;
        bool shouldDestroyBulletFx = false;
        if (obj.CompareTag("Bullet"))
        {
            shouldDestroyBulletFx = false;
            shouldDestroyBullet = false;
        }
        else if (hm && resultType == type)
        {
            shouldDestroyBulletFx = false;
            shouldDestroyBullet = false;
        }
        else if (shouldPenetrate())
        {
            if (hm == null)
            {
                shouldDestroyBulletFx = true;
            }
            else
            {
                shouldDestroyBulletFx = false;
            }
        }
        else
        {
            shouldDestroyBulletFx = true;
        }

        if (shouldDestroyBullet || (shouldDestroyBulletFx && showHitFxOnDestroy))
        {
            showHitFx();
        }

        if (shouldDestroyBulletFx)
        {
            // A ricochet keeps the bullet alive: it targets the first hostile object in a 5 unit
            // area that is more than about 1.41 units away (squared distance 2), or else a point
            // one unit ahead turned a random whole degree from -90 up to 89 around the vertical
            // axis.
            if (shouldRicochet())
            {
                GameObject newTarget = null;
                List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(transform.position, 5);
                for (int i = 0; newTarget == null && i < objects.Count; i++)
                {
                    if (objects[i].healthHandler)
                    {
                        if (objects[i].healthHandler.type == HealthType.TYPE_HOSTILE)
                        {
                            if ((objects[i].obj.transform.position - transform.position).sqrMagnitude > 2)
                            {
                                newTarget = objects[i].obj;
                            }
                        }
                    }
                }
                if (newTarget)
                {
                    _movementHandler.setTarget(newTarget);
                }
                else
                {
                    Vector3 randomTarget = Quaternion.AngleAxis(UnityEngine.Random.Range(-90, 90), Vector3.up) * transform.forward;
                    randomTarget = transform.position + randomTarget;
                    _movementHandler.setTarget(randomTarget);
                }
            }
            else
            {
                // False because the hit effect was already shown above.
                destroyBullet(false);
            }

            // Sound plays only when the bullet ended or ricocheted. NON_ALIVE needs an object
            // without a HealthHandler; PLAYER, NPC and ALL_CHARACTERS all just need one with a
            // HealthHandler; any other mode throws.
            if (shouldPlaySound)
            {
                bool isAudioAllowed = false;

                switch (BulletHitPlayedOnMode)
                {
                    case AudioPlayOnMode.ALL_OBJECTS:
                        {
                            isAudioAllowed = true;
                            break;
                        }
                    case AudioPlayOnMode.NON_ALIVE:
                        {
                            if (hm == null)
                            {
                                isAudioAllowed = true;
                            }
                            break;
                        }
                    case AudioPlayOnMode.PLAYER:
                        {
                            if (hm != null)
                            {
                                isAudioAllowed = true;
                            }
                            break;
                        }
                    case AudioPlayOnMode.NPC:
                        {
                            if (hm != null)
                            {
                                isAudioAllowed = true;
                            }
                            break;
                        }
                    case AudioPlayOnMode.ALL_CHARACTERS:
                        {
                            if (hm != null)
                            {
                                isAudioAllowed = true;
                            }
                            break;
                        }
                    default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                }

                if (isAudioAllowed)
                {
                    AudioManager.Instance.playSoundAttenuated(hitSound, transform, 0f);
                }
            }
        }
    }

    /// <summary>
    /// After the normal hit, objects not named Player and not tagged Enemy or Objective Indicator
    /// may get a ground effect: a roll above 9 in 0 to 10, about one time in ten, places a pooled
    /// effect at the object's X and Z on the ground, laid flat by the -90 degree X rotation, only
    /// once Start has set up the pool.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        collidedWith(other.gameObject);
        if (effectAfterBulletOnGround != PoolIds.POOLED_UNNASSIGNED)
        {
            if (!other.gameObject.name.Contains("Player") && !other.gameObject.tag.Contains("Enemy") && !other.gameObject.tag.Contains("Objective Indicator"))
            {
                Vector3 loc = other.gameObject.transform.position;
                loc.y = 0;  // Enemy is on top of the ground
                float rnd = UnityEngine.Random.Range(0f, 10f);
                if (rnd > 9f && isPoolCreated)
                {
                    GameObject brimstoneDirtFlare = ListConfig<PoolSpecs, PoolIds>.getFromPool(effectAfterBulletOnGround);
                    brimstoneDirtFlare.SetActive(true);
                    brimstoneDirtFlare.transform.localPosition = loc;
                    brimstoneDirtFlare.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
                }
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        collidedWith(other.gameObject);
    }

    /// <summary>
    /// Static bullets keep hitting whatever stays in contact, once per fireRate seconds; both stay
    /// handlers share lastFire, so with fireRate 1 they deal one hit per second between them, not
    /// one each.
    /// </summary>
    void OnCollisionStay(Collision other)
    {
        if (staticBullet)
        {
            if (lastFire < Time.time - fireRate)
            {
                lastFire = Time.time;
                collidedWith(other.gameObject);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (staticBullet)
        {
            if (lastFire < Time.time - fireRate)
            {
                lastFire = Time.time;
                collidedWith(other.gameObject);
            }
        }
    }
}
