/*
 * A hitscan shot that resolves in one frame. Awake pools one hit effect per ray when BulletHandler
 * has a prefab. Start computes range from weapon specs and skill upgrades. The first Update after
 * each enable casts a horizontal fan of numberOfHits rays. Each ray damages any hostile
 * HealthHandler it hits and places an effect where it ended. The targeting overrides only store a
 * direction, and it never reports travel time or arrival.
 */
using UnityEngine;

public class InstantHitHandler : MovementHandler{

    /// <summary>
    /// If true, even if setTarget() is called with a GameObject only the direction will be saved
    /// </summary>
    [Tooltip("If true, even if setTarget() is called with a GameObject only the direction will be saved")]
    public bool preventTargetLock = false;
    public GameObject target;

    public WeaponIds weaponId;

    protected Collider _targetCollider;
    protected Vector3 _direction;

    private ParticleSystem[] _hitFx;
    private bool _fired;

    private float _damage;
    private float _range;

    public int numberOfHits = 3;
    public float hitSpreadAngle = 15f;

    void Awake()
    {
        var hitFxPrefab = GetComponent<BulletHandler>().hitFxPrefab;
        if(hitFxPrefab != null)
        {
            // The pool is sized from numberOfHits at Awake, and Update indexes it by ray number.
            _hitFx = new ParticleSystem[numberOfHits];
            for(var i = 0; i < numberOfHits; i++)
            {
                _hitFx[i] = Instantiate(hitFxPrefab.gameObject).GetComponent<ParticleSystem>();
                _hitFx[i].gameObject.SetActive(false);
            }  
        }
    }

    void OnEnable()
    {
        // Re-arming here makes each enable of the object fire exactly one volley.
        _fired = false;
    }

    void Start()
    {
        var skills = GameData.Instance.getSkills();
        var weapon = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(weaponId);

        // For example, a base range of 10 with an upgrade value of 0.2 gives a range of 12.
        _range = weapon.range * (1 + weapon.getUpgradeValue(skills.WeaponRange));
        
        _damage = GetComponent<BulletHandler>().damage;

        if (target)
        {
            setTarget(target);
        }
    }
    
    void Update () {
        var targetPosition = Vector3.zero;
        if(!_fired)
        {
            _fired = true;
            for (var i = 0; i < numberOfHits ; i++)
            {
                // Forward is flattened onto the horizontal plane, so rays stay level whatever the
                // object's pitch.
                var dir = new Vector3(transform.forward.x, 0, transform.forward.z);

                if(numberOfHits > 1)
                {
                    // Rays spread evenly across hitSpreadAngle, centered on forward. With 3 hits
                    // at 15 degrees the step is 7.5, giving -7.5, 0 and 7.5. A single hit skips
                    // this, which avoids dividing by zero.
                    dir = Quaternion.Euler(0,i*(hitSpreadAngle/(numberOfHits-1)) - hitSpreadAngle*.5f,0) * dir;
                }

                RaycastHit hit;
                if (Physics.Raycast(transform.position, dir, out hit, _range))
                {
                    var healthHandler = hit.transform.gameObject.GetComponent<HealthHandler>();
                    if (healthHandler != null && healthHandler.type == HealthType.TYPE_HOSTILE)
                    {
                        // Damage is always dealt as critical, with a push along forward times
                        // 1000, and is credited to the bullet's owner.
                        healthHandler.getHit(transform.forward * 1000f, _damage, DamageType.TYPE_CRITICAL, GetComponent<BulletHandler>().getOwner());
                    }
                    
                    // The effect goes to the hit object's own position, not the ray's contact
                    // point.
                    targetPosition = hit.transform.position;
                }
                else
                {
                    // A miss places the effect at full range along the ray.
                    targetPosition = transform.position + dir.normalized * _range;
                }
                
                if(_hitFx != null)
                {
                    _hitFx[i].transform.position = targetPosition;
                    // Rewinding the pooled particle system replays it from the start on every
                    // shot.
                    _hitFx[i].time = 0;
                    _hitFx[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public override Vector3 getDirectionVector()
    {
        if (_targetCollider != null)
        {
            return (_targetCollider.bounds.center - transform.position).normalized;
        }
        else if (movementVector != null)
        {
            return (movementVector.Value - transform.position).normalized;
        }
        return Vector3.zero;
    }

    public override float getTimeToTarget()
    {
        return 0f;
    }

    public override void setTarget(GameObject target)
    {
        this.target = target;
        if(target == null)
        {
            _targetCollider = null;
            return;
        }

        var targetVector = target.transform.position;
        if (target.GetComponent<Collider>() != null)
        {
            _targetCollider = target.GetComponent<Collider>();
            targetVector = _targetCollider.bounds.center;
        }
        
        setTarget(targetVector);

        if (preventTargetLock)
        {
            // With preventTargetLock, only the direction computed from the target survives.
            // movementVector stays set, so hasTarget still returns true.
            this.target = null;
            _targetCollider = null;
        }

    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;
        _direction = (movementVector.Value - transform.position).normalized;
    }

    public override bool hasTarget()
    {
        if(target || movementVector != null)
        {
            return true;
        }
        return false;
    }

    public override bool hasReachedTarget()
    {
        return false;
    }
}
