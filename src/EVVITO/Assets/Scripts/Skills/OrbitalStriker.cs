/*
 * Runs an orbital strike that chases a target and deals repeated area hits. After reset, the
 * damage-area circle grows over startCooldown seconds. Each following cycle of interval seconds
 * chases a target and, in its last strikeDelay seconds, shows a shrinking strike circle and a
 * pooled beam effect. At the end of the cycle it damages matching objects within explosionRadius
 * of the effect. The object disables itself once the strike count reaches getNumberOfStrikes.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbitalStriker : MonoBehaviour, IResetable
{
    public SoundIds IncomingStrikeSound = SoundIds.SOUND_NONE;
    public int count;
    public float explosionDmg;
    public float explosionRadius;
    [Range(1f, 10f)]
    public float interval;
    [Tooltip("How long the strike is preparing (visual displayed, can't move)")]
    [Range(1f, 10f)]
    public float strikeDelay;
    public float startCooldown;
    public float movementSpeed;
    public PoolIds explosionEffect;
    public LineRenderer dmgAreaLine;
    public LineRenderer strikeLine;
    public HealthType targetType;
    public HealthType[] damagesTypes;

    private int _strikeCount = 0;
    float _start = 0f;
    float _lastStrike;
    bool _hasStarted = false;
    bool _isEffectSpawned = false;
    bool isPoolCreated = false;
    private GameObject _target;
    private Vector3 pos;
    private GameObject explosion;
    private VFX_laserBeamSize vfx_laserBeamSize;

    public Skill damageIncreaseSkill;
    public Skill strikesIncreaseSkill;

    void Start()
    {
        strikeLine.positionCount = 37;
        dmgAreaLine.positionCount = 37;

        // The explosion pool is extended once per component, and the warning phase that fetches
        // the effect cannot start before this.
        if (!isPoolCreated)
        {
            PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(explosionEffect);
            specs.poolSize = specs.initialPoolSize;
            ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
            isPoolCreated = true;
        }
    }
    void OnEnable()
    {
        if (dmgAreaLine)
        {
            dmgAreaLine.enabled = true;
            dmgAreaLine.positionCount = 37;
            // Collapses the area circle to a tiny radius until the growth phase redraws it.
            dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, 0.01f, 36));
        }
        if (strikeLine)
        {
            strikeLine.enabled = true;
        }
    }
    void OnDisable()
    {
        if (dmgAreaLine)
        {
            dmgAreaLine.enabled = false;
        }

        if (strikeLine)
        {
            strikeLine.enabled = false;
        }
    }

    /// <summary>
    /// Makes the incoming-strike sound play once per cycle; the flag is cleared when the strike
    /// lands.
    /// </summary>
    bool IncomingStrikeSoundTriggered = false;

    void Update()
    {
        if (_target == null)
        {
            _target = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, targetType);
        }

        if (!_hasStarted)
        {
            // The radius grows linearly from the reset time: with startCooldown 2 and
            // explosionRadius 4, it is 2 one second after reset.
            dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, (Time.time - _start) / startCooldown * explosionRadius, 36));

            if (Time.time - _start > startCooldown)
            {
                _hasStarted = true;
                dmgAreaLine.SetPositions(Utils.getCirclePoints(Vector3.zero, explosionRadius, 36));
                _lastStrike = Time.time;
            }
        }

        if (_hasStarted)
        {
            // The warning phase covers the last strikeDelay seconds of each interval. With
            // interval 5 and strikeDelay 2, it starts 3 s after the previous strike.
            if (Time.time - _lastStrike > interval - strikeDelay && isPoolCreated)
            {
                if (!_isEffectSpawned)
                {
                    pos = transform.position;
                    explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(explosionEffect);
                    explosion.transform.position = pos;
                    vfx_laserBeamSize = explosion.GetComponent<VFX_laserBeamSize>();
                    _isEffectSpawned = true;
                }
                if (vfx_laserBeamSize != null) {
                    vfx_laserBeamSize.setRadiusOfEffect((interval - (Time.time - _lastStrike)) / strikeDelay * explosionRadius * 0.25f, interval - strikeDelay);
                }
                // The strike circle shrinks from explosionRadius to zero during the warning. In
                // the example above with radius 4, it is 4 at 3 s, 2 at 4 s and 0 at 5 s.
                strikeLine.SetPositions(Utils.getCirclePoints(Vector3.zero, (interval - (Time.time - _lastStrike)) / strikeDelay * explosionRadius, 36));
                strikeLine.enabled = true;
                if (IncomingStrikeSound != SoundIds.SOUND_NONE && !IncomingStrikeSoundTriggered)
                {
                    IncomingStrikeSoundTriggered = true;
                    AudioManager.Instance.playSound(IncomingStrikeSound);
                }
            }
            if (_target != null)
            {
                Vector3 movement = (_target.transform.position - transform.position).normalized * movementSpeed * Time.deltaTime;
                // Moves at most one step toward the target and snaps onto it when closer than a
                // step. The pooled effect moves by the same step.
                if ((transform.position - _target.transform.position).sqrMagnitude > movement.sqrMagnitude)
                {
                    transform.position += movement;
                    if (explosion)
                    {
                        explosion.transform.position += movement;
                    }
                }
                else
                {
                    transform.position = _target.transform.position;
                }

                // An inactive target is dropped, so a new one is looked up on the next frame.
                if (!_target.activeSelf)
                {
                    _target = null;
                }
            }

            if (Time.time - _lastStrike > interval)
            {
                _strikeCount++;
                _lastStrike = Time.time;
                _isEffectSpawned = false;
                // Damage is centred on the effect's position, which has followed the striker since
                // the effect was spawned.
                pos = explosion.transform.position;
                List<ObjectInfo> temp = LevelInfo.Instance.getObjectsInArea(pos, explosionRadius);
                for (int i = 0; i < temp.Count; i++)
                {
                    if (temp[i].healthHandler)
                    {
                        if (Utils.isHealthTypeInArray(temp[i].healthHandler.type, damagesTypes))
                        {
                            Vector3 dir = (temp[i].obj.transform.position - pos).normalized;
                            // Only objects whose health type is listed in damagesTypes are hit;
                            // they take critical damage and are pushed outward from the centre
                            // with force 2000.
                            temp[i].healthHandler.getHit(dir * 2000f, getExplosionDamage(), DamageType.TYPE_CRITICAL, null, true, string.Empty, WeaponIds.NOT_SET);
                        }
                    }
                }
                // The target is cleared after each strike so that the next cycle picks one again.
                _target = null;
                strikeLine.enabled = false;
                if (IncomingStrikeSound != SoundIds.SOUND_NONE && IncomingStrikeSoundTriggered)
                {
                    IncomingStrikeSoundTriggered = false;
                }
            }
        }
        else
        {
            strikeLine.enabled = false;
        }

        // This is checked every frame, including the growth phase, so a strike count of zero
        // disables the object at once.
        if (_strikeCount >= getNumberOfStrikes())
        {
            gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Restarts the sequence from now: growth phase first, strike count zero and no target.
    /// </summary>
    public void reset()
    {
        _isEffectSpawned = false;
        _lastStrike = 0f;
        _start = Time.time;
        _strikeCount = 0;
        _target = null;
        _hasStarted = false;
    }

    public float getExplosionDamage()
    {
        // When an upgrade skill is assigned, its stored value replaces explosionDmg entirely.
        if (damageIncreaseSkill)
        {
            return GameData.Instance.getSkillValue(damageIncreaseSkill.Id, 0, GameData.Instance.getSkills().DamageIncreaseUpgrade);
        }

        return explosionDmg;
    }

    public int getNumberOfStrikes()
    {
        if (strikesIncreaseSkill)
        {
            // The stored upgrade value is rounded to a whole number of strikes; for example, 3.4
            // gives 3.
            return Mathf.RoundToInt(GameData.Instance.getSkillValue(strikesIncreaseSkill.Id, 0, GameData.Instance.getSkills().StrikesIncreaseUpgrade));
        }

        return count;
    }
}
