/*
 * Performs a one-shot area hit as soon as the object starts. Range and damage come from the
 * referenced skill's radius and damage upgrades, and the camera shakes. Every hostile
 * HealthHandler inside the sphere is damaged in the player's name and pushed away.
 */
using UnityEngine;

public class HammerHit : MonoBehaviour
{

    public Skill HammerSkillReference;
    public float ExplosionForceBase = 100f;

    void Start()
    {
        HitWave();
    }

    private void HitWave()
    {
        float range = HammerSkillReference.GetSkillValue(GameData.Instance.getSkills().RadiusIncreaseUpgrade);
        float damage = HammerSkillReference.GetSkillValue(GameData.Instance.getSkills().DamageIncreaseUpgrade);
        LevelController.Instance.mainCamera.GetComponent<CameraFollow>().shake(0.4f, 1.2f, gameObject.transform.position);
        Collider[] colliders = Physics.OverlapSphere(transform.position, range);
        foreach (Collider collider in colliders)
        {
            HealthHandler healthHandler = collider.GetComponent<HealthHandler>();
            if (healthHandler != null && healthHandler.type == HealthType.TYPE_HOSTILE)
            {
                healthHandler.getHit(Vector3.zero, damage, DamageType.TYPE_DEFAULT, LevelController.Instance.player, true, "SpaceHammer", WeaponIds.NOT_SET);
                Rigidbody rigidbody = healthHandler.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    // The impulse grows with damage: a base of 100 and damage of 20 give 2000. The
                    // force fades to zero at the sphere's edge, and there is no upward lift.
                    rigidbody.AddExplosionForce(ExplosionForceBase * damage, transform.position, range, 0, ForceMode.Impulse);
                }
            }
        }
    }
}
