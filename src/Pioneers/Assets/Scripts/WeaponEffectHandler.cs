using UnityEngine;

// The weapon's range effect (a sight or beam on the weapon prefab): shown while its shooter attacks, as long as the weapon's range.
public class WeaponEffectHandler : MonoBehaviour
{
    public GameObject rangeEffect;

    private float _range;
    private ShootingHandler _shootingHandler;

    public void setRange(float range)
    {
        _range = range;
        if (rangeEffect)
        {
            Vector3 scale = rangeEffect.transform.localScale;
            rangeEffect.transform.localScale = new Vector3(scale.x, scale.y, _range);
        }
    }

    public void setShootingHandler(ShootingHandler shootingHandler)
    {
        _shootingHandler = shootingHandler;
    }

    void Update()
    {
        if (rangeEffect && _shootingHandler)
        {
            bool show = _shootingHandler.isAttacking() && !_shootingHandler.isReloading();
            if (rangeEffect.activeSelf != show)
            {
                rangeEffect.SetActive(show);
            }
        }
    }
}
