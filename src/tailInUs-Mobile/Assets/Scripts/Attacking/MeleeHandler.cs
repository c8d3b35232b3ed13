/*
 * Melee version of AttackHandler. When a dpsEffect is set, delayedAttack waits the contact delay,
 * shows the effect for dpsEffectDuration, then runs the attack callback. While the effect is
 * active, Update deals per-frame damage to a target within 1.5 times the range plus both collider
 * radii. Without a dpsEffect it uses the base attack. Start logs an error if the specs are not
 * marked as melee.
 */
using UnityEngine;
using System.Collections;

public class MeleeHandler : AttackHandler
{
    public GameObject dpsEffect;
    public float dpsEffectDuration;

    protected override void Start()
    {
        base.Start();
        if (_specs.isMeleeAttack == false)
        {
            Debug.LogError("Assigned a ranged attack for a melee attack handler!");
        }
    }

    protected override void Update()
    {
        base.Update();
        if (dpsEffect && dpsEffect.activeSelf
            && _attackTarget
            && Vector3.Distance(_attackTarget.transform.position, transform.position) < (_specs.range * 1.5f) + _attackTargetColliderRadius + _selfColliderRadius) /* * 1.5, to allow for shorter melee ranges */
        {
            // Spreads the damage so the total over the effect's lifetime matches one hit. For
            // example, 30 damage over 2 s gives 15 per second, scaled by deltaTime. A duration of
            // 0 falls back to the full damage per second.
            float damage = dpsEffectDuration != 0 ? (getDamage() * dmgModifier / dpsEffectDuration) : getDamage() * dmgModifier;
            _attackTarget.GetComponent<HealthHandler>().getHit(Vector3.zero, damage * Time.deltaTime, _specs.damageType, this.gameObject);
        }
    }

    public override IEnumerator delayedAttack()
    {
		if (dpsEffect == null)
        {
            // Starts the base coroutine separately, so this coroutine itself ends at once.
            StartCoroutine(base.delayedAttack());
        }
        else
        {
            yield return new WaitForSeconds(_contactDelay);
            if (_attackTarget)
            {
                dpsEffect.SetActive(true);
                yield return new WaitForSeconds(dpsEffectDuration);
                dpsEffect.SetActive(false);

                if (attackCallback != null)
                {
                    attackCallback();
                }
            }
        }
    }

    public override void reset()
    {
        base.reset();
        if (dpsEffect)
        {
            dpsEffect.SetActive(false);
        }
    }

    void OnValidate()
    {
        // Runs in the editor whenever values change, so any maxAngleDelta set in the inspector is
        // overwritten with -1.
        maxAngleDelta = -1.0f;
    }
}
