/*
 * Decides when an AI unit may attack its current target and carries out the attack as a melee hit,
 * a single bullet or a fan of bullets. Update first drops targets that are inactive, dead or have
 * negative priority. It then starts an attack once the cooldown, facing angle and range allow, but
 * it only triggers the animator and pauses movement. The hit itself comes later in
 * AttackStartEvent, and AttackEndEvent frees the unit for its next attack, so for each attack they
 * must run in that order. LateUpdate turns the unit toward the target while it attacks or is in
 * range.
 */
using UnityEngine;

public class AIAttackHandler : MonoBehaviour, IResetable
{
    public enum AttackType
    {
        NONE,
        MELEE,
        RANGED,
        MELEE_AND_RANGED
    }

    public AttackType attackType = AttackType.MELEE;

    [Header("Melee Attack")]
    public float meleeAttackRange = 1f;
    public float meleeDamage = 5f;
    public float meleeAttackSpeedModifier = 1f;
    public float meleeDelayBetweenAttacks = 1f;
    public float meleeAllowedAttackAngle = 60f;
    public float meleeRotateTowardsTargetAngleDelta = 360f;

    [Header("Ranged Attack")]
    public float rangedAttackRange = 6f;
    public float rangedDamage = 8f;
    public float rangedAttackSpeedModifier = 1f;
    public float rangedDelayBetweenAttacks = 1f;
    public float rangedAllowedAttackAngle = 30f;
    public float rangedRotateTowardsTargetAngleDelta = 360f;

    [Header("Bullet")]
    public PoolIds bulletPoolId = PoolIds.POOLED_UNNASSIGNED;

    public Transform bulletSpawnPoint;
    public float bulletMovementSpeed = 7f;

    public int numberOfBullets = 1;
    public float bulletsSpreadAngle = 30f;

    public bool playSpawnSoundOnlyOnSingleBullet;

    /// <summary>
    /// When set, both are invoked for each attack that Update starts, and PlayerInRangeSetAction is
    /// always passed true.
    /// </summary>
    public System.Action<bool> PlayerInRangeSetAction;
    public System.Action AttackAction;

    private AIController _aiController;
    private Animator _animator;
    private Collider _selfCollider;
    /// <summary>
    /// Half the depth of the unit's own collider, added to every range check and refreshed in
    /// OnEnable.
    /// </summary>
    private float _selfColliderRadius;

    private GameObject _attackTarget;
    private float _attackTargetColliderRadius;
    private HealthHandler _attackTargetHealthHandler;
    /// <summary>
    /// Optional priority component of the target; a negative defaultPriority makes Update drop the
    /// target.
    /// </summary>
    private AttackTarget attackTarget;

    /// <summary>
    /// The cooldown is counted from the start of the attack, not its end.
    /// </summary>
    private float _nextAttackTime;
    /// <summary>
    /// True from the start of an attack in Update until AttackEndEvent; while it is true, no new
    /// attack starts.
    /// </summary>
    private bool _isAttacking;

    private float _difficultyDamageMultiplier;

    public void reset()
    {
        _attackTarget = null;
        _attackTargetColliderRadius = 0f;
        _attackTargetHealthHandler = null;

        _nextAttackTime = Time.time;
        _isAttacking = false;
    }

    public void SetTarget(GameObject target)
    {
        _attackTarget = target;
        if (_attackTarget)
        {
            // The target must carry a Collider; the z extent of its bounds serves as its radius.
            _attackTargetColliderRadius = _attackTarget.GetComponent<Collider>().bounds.extents.z;
            _attackTargetHealthHandler = _attackTarget.GetComponent<HealthHandler>();
            attackTarget = _attackTarget.GetComponent<AttackTarget>();
        }
        else
        {
            _attackTargetColliderRadius = 0f;
            _attackTargetHealthHandler = null;
            attackTarget = null;
        }
    }

    public GameObject GetTarget()
    {
        return _attackTarget;
    }

    public float GetMeleeAttackRangeWithCollider(float rangeModifier = 1f)
    {
        // Ranges are measured centre to centre, so both radii are added: a range of 1 with radii
        // of 0.5 and 0.5 gives 2.
        return meleeAttackRange * rangeModifier + _attackTargetColliderRadius + _selfColliderRadius;
    }

    public float GetRangedAttackRangeWithCollider(float rangeModifier = 1f)
    {
        return rangedAttackRange * rangeModifier + _attackTargetColliderRadius + _selfColliderRadius;
    }

    public bool IsInMeleeRange(GameObject target)
    {
        if (target == null || (attackType != AttackType.MELEE && attackType != AttackType.MELEE_AND_RANGED))
        {
            return false;
        }

        // Squared lengths are compared to avoid a square root; the distance is 3D, so height
        // difference counts.
        float distance = (transform.position - target.transform.position).sqrMagnitude;
        float attackRange = GetMeleeAttackRangeWithCollider();
        return distance < attackRange * attackRange;
    }

    public bool IsInRangedRange(GameObject target)
    {
        if (target == null || (attackType != AttackType.RANGED && attackType != AttackType.MELEE_AND_RANGED))
        {
            return false;
        }

        float distance = (transform.position - target.transform.position).sqrMagnitude;
        float attackRange = GetRangedAttackRangeWithCollider();
        return distance < attackRange * attackRange;
    }

    /// <summary>
    /// RANGED uses only ranged reach; MELEE_AND_RANGED tries ranged first, then melee; MELEE and
    /// NONE fall to the melee check, which is false for NONE.
    /// </summary>
    public bool IsInAttackRange(GameObject target)
    {
        if (attackType == AttackType.RANGED)
        {
            return IsInRangedRange(target);
        }

        if (attackType == AttackType.MELEE_AND_RANGED && IsInRangedRange(target))
        {
            return true;
        }

        return IsInMeleeRange(target);
    }

    public bool IsAllowedAttackAngle(GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        Vector2 relativePosition = new Vector2(target.transform.position.x - transform.position.x, target.transform.position.z - transform.position.z);
        float angle = Vector2.Angle(relativePosition, new Vector2(transform.forward.x, transform.forward.z));
        // A hybrid unit within ranged reach must meet the ranged angle even when it is also close
        // enough for melee.
        if (attackType == AttackType.RANGED || (attackType == AttackType.MELEE_AND_RANGED && IsInRangedRange(target)))
        {
            return angle < rangedAllowedAttackAngle;
        }
        else
        {
            return angle < meleeAllowedAttackAngle;
        }
    }

    public bool IsAttacking()
    {
        return _isAttacking;
    }

    public bool CanMakeAttack()
    {
        return !_isAttacking && Time.time >= _nextAttackTime;
    }

    public void SetDifficultyDamageMultiplier(float multiplier)
    {
        _difficultyDamageMultiplier = multiplier;
    }

    private void Awake()
    {
        _aiController = GetComponent<AIController>();
        _animator = GetComponentInChildren<Animator>();
        _selfCollider = GetComponent<Collider>();

        // The bullet pool is filled only if it does not exist yet, so units sharing a pool id fill
        // it once.
        if (bulletPoolId != PoolIds.POOLED_UNNASSIGNED)
        {
            PoolSpecs config = ListConfig<PoolSpecs, PoolIds>.getSpecs(bulletPoolId);
            if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(config))
            {
                config.poolSize = config.initialPoolSize;
                ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(config);
            }
        }

        reset();
    }

    private void OnEnable()
    {
        // Read on every enable, so a reused unit picks up the current collider bounds and
        // difficulty.
        _selfColliderRadius = _selfCollider.bounds.extents.z;
        _difficultyDamageMultiplier = GameData.Instance.getDamageDifficultyMultiplier();
    }

    private void Update()
    {
        if (_attackTarget)
        {
            if (!_attackTarget.activeSelf || _attackTargetHealthHandler.isDead()
            || (attackTarget && attackTarget.defaultPriority < 0))
            {
                SetTarget(null);
            }
        }

        if (_attackTarget && CanMakeAttack() && IsAllowedAttackAngle(_attackTarget))
        {
            // Melee wins: a target within melee reach never triggers the ranged branch.
            if (IsInMeleeRange(_attackTarget))
            {
                _nextAttackTime = Time.time + meleeDelayBetweenAttacks;

                _animator.SetBool("PlayerInRange", true);
                _animator.SetFloat("AttackSpeed", meleeAttackSpeedModifier);
                _animator.SetTrigger("Attack");

                _isAttacking = true;
                // Movement stays off until AttackEndEvent calls EnableMovement.
                _aiController.DisableMovement();

                CallActions();
            }
            else if (IsInRangedRange(_attackTarget))
            {
                _nextAttackTime = Time.time + rangedDelayBetweenAttacks;

                _animator.SetBool("PlayerInRange", true);
                _animator.SetFloat("AttackSpeed", rangedAttackSpeedModifier);
                _animator.SetTrigger("Attack");

                _isAttacking = true;
                _aiController.DisableMovement();

                CallActions();
            }
        }
    }

    private void CallActions()
    {
        if (PlayerInRangeSetAction != null)
        {
            PlayerInRangeSetAction(true);
        }

        if (AttackAction != null)
        {
            AttackAction();
        }
    }

    private void LateUpdate()
    {
        if (_attackTarget != null && (_isAttacking || IsInAttackRange(_attackTarget)))
        {
            Vector3 direction = _attackTarget.transform.position - transform.position;
            direction.y = 0f;
            direction.Normalize();

            // Uses the same rule as IsAllowedAttackAngle to pick which turn rate applies.
            float turnRate = meleeRotateTowardsTargetAngleDelta;
            if (attackType == AttackType.RANGED || (attackType == AttackType.MELEE_AND_RANGED && IsInRangedRange(_attackTarget)))
            {
                turnRate = rangedRotateTowardsTargetAngleDelta;
            }

            if (turnRate >= 0f)
            {
                // RotateTowards takes radians, so the rate in degrees per second is converted: 360
                // at 60 frames per second turns 6 degrees per frame.
                float deltaTime = Time.deltaTime * Mathf.Deg2Rad;
                transform.forward = Vector3.RotateTowards(transform.forward, direction, turnRate * deltaTime, 0f);
            }
            else
            {
                // A negative rate snaps the facing to the target at once.
                transform.forward = direction;
            }
        }
    }

    private void CreateBullet(float spreadAngle, bool doNotPlaySpawnAudio = false)
    {
        GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(bulletPoolId);
        bullet.transform.position = bulletSpawnPoint.position;

        BulletHandler handler = bullet.GetComponent<BulletHandler>();
        if (doNotPlaySpawnAudio)
        {
            // The longer overload is used only to pass doNotPlaySpawnAudio.
            handler.init(bulletMovementSpeed, 0, rangedDamage * _difficultyDamageMultiplier, DamageType.TYPE_DEFAULT, gameObject, 0, WeaponIds.NOT_SET, doNotPlaySpawnAudio);
        }
        else
        {
            handler.init(bulletMovementSpeed, 0, rangedDamage * _difficultyDamageMultiplier, DamageType.TYPE_DEFAULT, gameObject);
        }
        handler.MaxRange = rangedAttackRange;

        Vector3 target;
        if (_attackTarget)
        {
            target = _attackTarget.transform.position;
            Collider collider = _attackTarget.GetComponent<Collider>();
            // Aims at the collider's vertical centre; without a collider, it aims level at the
            // muzzle height.
            target.y = collider ? collider.bounds.center.y : bullet.transform.position.y;
        }
        else
        {
            // With no target, the bullet aims straight ahead out to the ranged range.
            target = bullet.transform.position + transform.forward * rangedAttackRange;
        }

        if (spreadAngle != 0)
        {
            // Rotates the aim point about the vertical axis through the unit, keeping its distance
            // from the unit.
            target = transform.position + Quaternion.Euler(0f, spreadAngle, 0f) * (target - transform.position);
        }
        handler.setTarget(target);

        bullet.transform.rotation = bulletSpawnPoint.rotation;
    }

    /// <summary>
    /// Applies the attack's effect at the moment it is invoked; Update only starts the animation.
    /// </summary>
    private void AttackStartEvent()
    {
        if (_attackTarget)
        {
            if (attackType == AttackType.MELEE || attackType == AttackType.MELEE_AND_RANGED)
            {
                // Allowing 1.5 times the melee range lets the target move a little during the
                // wind-up: a range of 1 with radii of 0.5 and 0.5 gives 2.5.
                float attackRange = GetMeleeAttackRangeWithCollider(1.5f);
                float distance = (transform.position - _attackTarget.transform.position).sqrMagnitude;
                if (distance < attackRange * attackRange)
                {
                    if (_attackTargetHealthHandler)
                    {
                        _attackTargetHealthHandler.getHit(Vector3.zero, meleeDamage * _difficultyDamageMultiplier, DamageType.TYPE_DEFAULT, gameObject);
                    }
                    // A target within melee reach ends the attack here, even with no
                    // HealthHandler, so no bullets are fired.
                    return;
                }
            }

            if (attackType == AttackType.RANGED || attackType == AttackType.MELEE_AND_RANGED)
            {
                if (numberOfBullets > 1)
                {
                    // Bullets are spread evenly over the angle, centred on the aim: 3 bullets over
                    // 30 degrees give -15, 0 and 15.
                    float angleModifier = bulletsSpreadAngle / (numberOfBullets - 1);
                    float numberOfBulletsHalf = (numberOfBullets - 1) / 2f;
                    for (int i = 0; i < numberOfBullets; i++)
                    {
                        // With playSpawnSoundOnlyOnSingleBullet set, only the first bullet plays
                        // its spawn sound.
                        CreateBullet(-angleModifier * numberOfBulletsHalf + i * angleModifier, playSpawnSoundOnlyOnSingleBullet && i > 0);
                    }
                }
                else
                {
                    // This branch is also taken when numberOfBullets is zero or negative, so one
                    // bullet is fired.
                    CreateBullet(0f);
                }
            }
        }
    }

    /// <summary>
    /// Must follow each attack start; until it runs, CanMakeAttack stays false and the unit cannot
    /// move.
    /// </summary>
    private void AttackEndEvent()
    {
        _aiController.EnableMovement();
        _isAttacking = false;
    }
}
