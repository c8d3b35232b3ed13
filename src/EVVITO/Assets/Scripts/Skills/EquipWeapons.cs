/*
 * Swaps the player's weapon while the skill is active. Activation equips the weapon set in
 * weaponId through the target's ShootingHandler, deactivation equips the assault rifle again, and
 * each swap hides this object.
 */
using UnityEngine;

public class EquipWeapon : Activatable {

    public WeaponIds weaponId;
    private GameObject target;

    public override Vector3[] getSpawnPosition() {
        return new Vector3[] { Vector3.zero };
    }

    /// <summary>
    /// The target falls back to the level's player the first time. The skill object is hidden
    /// whether or not a ShootingHandler was found.
    /// </summary>
    private void changeTargetWeapon(WeaponIds id) {
        if (target == null) {
            target = LevelController.Instance.player;
        }
        ShootingHandler shootingHandler = target.GetComponent<ShootingHandler>();
        if (shootingHandler) {
            shootingHandler.equipWeapon(ListConfig<WeaponSpecs, WeaponIds>.getSpecs(id));
        } else {
            Debug.LogWarning("No ShootingHandler set for " + target);
        }
        gameObject.SetActive(false);
    }

    public override void activate(float end) {
        base.activate(end);
        changeTargetWeapon(weaponId);
    }

    public override void deactivate() {
        changeTargetWeapon(WeaponIds.ASSAULT_RIFLE);
    }
}
