/*
 * When this bullet touches the TerrainPlane layer or any LevelPiece, it bursts into a ring of
 * pooled frag bullets plus a pooled ground explosion at its position. Each pool is created from
 * its initial size the first time it is needed, before anything is taken from it. Each frag gets
 * difficulty-scaled damage and is placed SpawnDistance out from the centre at height 0.5. It is
 * then pointed outward through its MovementHandler.
 */
using UnityEngine;


public class FragBulletHandler : MonoBehaviour
{
    public int NumberOfFrags;
    public int FragsSpeed;
    public PoolIds FragId;
    public float FragDamage;
    public float SpawnDistance;

    private float scaledFragDamage;

    protected virtual void OnTriggerEnter(Collider otherCollider)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");

        if (otherCollider.gameObject.layer == terrainLayer || otherCollider.GetComponent<LevelPiece>() != null)
        {
            PoolSpecs bulletSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(FragId);
            if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(bulletSpecs))
            {
                // The frag pool must exist before spawnBullets pulls from it with getFromPool.
                bulletSpecs.poolSize = bulletSpecs.initialPoolSize;
                ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(bulletSpecs);
            }

            spawnBullets();

            PoolSpecs groundExplosionSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(PoolIds.POOLED_GROUND_EXPLOSION);
            if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(groundExplosionSpecs))
            {
                groundExplosionSpecs.poolSize = groundExplosionSpecs.initialPoolSize;
                ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(groundExplosionSpecs);
            }

            GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_GROUND_EXPLOSION);
            explosion.transform.localPosition = Vector3.zero;

            explosion.transform.position = transform.position;
        }
    }

    private void spawnBullets()
    {
        // Scaled once per burst. For example, FragDamage 10 with a multiplier of 1.5 gives every
        // frag 15 damage.
        scaledFragDamage = FragDamage * GameData.Instance.getDamageDifficultyMultiplier();

        for (int n = 0; n < NumberOfFrags; n++)
        {
            GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(FragId);
            bullet.GetComponent<BulletHandler>().init(FragsSpeed, 0, scaledFragDamage, DamageType.TYPE_DEFAULT, null, 0, WeaponIds.NOT_SET, false);

            // Spaces the frags evenly around the bullet's forward direction. With NumberOfFrags 4,
            // the angles are 0, 90, 180 and 270 degrees. With 0, the loop never runs.
            float angle = n * 360f / NumberOfFrags;
            Vector3 fragVector = Quaternion.Euler(0, angle, 0) * transform.forward;
            // The target is one unit out along the frag's direction at the same 0.5 height as the
            // spawn point. This gives the MovementHandler a point that leads away from the centre.
            Vector3 targetPos = transform.position + fragVector;
            targetPos.y = 0.5f;

            Vector3 spawnPosition = transform.position + fragVector.normalized * SpawnDistance;
            spawnPosition.y = 0.5f;

            bullet.transform.position = spawnPosition;

            // Frags without a MovementHandler are still positioned but get no target.
            MovementHandler mh = bullet.GetComponent<MovementHandler>();
            if (mh)
            {
                mh.setTarget(targetPos);
            }
        }
    }
}
