/*
 * Keeps one pooled toxic aura following this object and ties the aura's OnDeath to this object's
 * HealthHandler death callbacks. Start fills the pool, and clearing the reference on disable makes
 * the next Update take and link a fresh aura.
 */
using UnityEngine;

public class ToxicAuraSpawner : MonoBehaviour
{
    public PoolIds auraEffectPoolId = PoolIds.POOLED_TOXIC_AURA;

    private GameObject _aura;

    private void Start()
    {
        PoolSpecs config = ListConfig<PoolSpecs, PoolIds>.getSpecs(auraEffectPoolId);
        config.poolSize = config.initialPoolSize;
        ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(config);
    }

    private void OnDisable()
    {
        _aura = null;
    }

    private void Update()
    {
        if (_aura == null)
        {
            _aura = ListConfig<PoolSpecs, PoolIds>.getFromPool(auraEffectPoolId);
            GetComponent<HealthHandler>().addOnDeathCallback(_aura.GetComponent<ToxicAuraHandler>().OnDeath);
        }

        _aura.transform.position = transform.position;
    }
}
