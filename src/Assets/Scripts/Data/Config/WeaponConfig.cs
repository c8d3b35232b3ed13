/*
 * Defines per-weapon tuning: damage, fire rate, range, ranged ammo and reload, overheat timing,
 * and heat-driven curves for damage, scale and colour. copy builds an independent spec from the
 * current values so it can be altered separately. getUpgradeValue totals the weapon's skill
 * upgrades of one type through GameData. WeaponConfig's editor validation forces melee weapons
 * into a fixed set of ranged-only values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeaponSpecs : IListItem<WeaponIds>
{
    public string weaponPrefabPath;
    public bool isMeleeAttack;
    public float damage;
    public float firerate;
    public float range;
    public float radius;
    public float damageMultiplier = 1.0f;
    public float FatalExplosionForce = 1.0f;

    [Header("Ranged Only")]
    public float projectileSpeed;
    [Tooltip("Set to -1 to prevent reloading, will change to default weapon instead")]
    public float reloadTime;
    [Tooltip("Set to -1 for infinite ammo")]
    public int clipSize;
    [Tooltip("Force of bullet after enemy hit")]
    [Range(1, 20)]
    public float bulletForce;
    [Tooltip("Nr of bullets")]
    [Range(1, 10)]
    public int nrOfBullets;

    [Header("Overheat System")]
    [Tooltip("Max time to reach overheat")]
    public float overheatTime;
    [Tooltip("How long player have to wait after overheat of weapon")]
    public float overheatPause;
    [Tooltip("How long player have to wait for cooling after release fire")]
    public float pauseBeforeCooling;
    [Tooltip("Time needed to cool the weapon in seconds")]
    public float coolingTime;
	public Skill[] WeaponUpgradeSkills;

	[Header("Additional attributes")]
    [Tooltip("If weapon has more then one bullet this is spread of fire or has 1 bullet and is machinegun")]
    public WeaponsAttributes spreadOfFire;
    public DamageType damageType;
    public string muzzleFlashPath;
    public float muzzleFlashTime = 0;
    [Tooltip("Range(0,1) like percents")]
    public CurveSystem heatedDamageMultiplier;
    public CurveSystem heatedScale;
    public Gradient heatedColorGradient;
    public bool fireWithDelay;
    public bool isWeaponWithMuzzleFlash;

    //---Help function
    public WeaponSpecs copy()
    {
        // id, poolSize, initialPoolSize and resourcePath come from the base item type and are
        // copied along with the weapon fields.
        WeaponSpecs newSpecs = new WeaponSpecs();
        newSpecs.id = id;
        newSpecs.poolSize = poolSize;
        newSpecs.initialPoolSize = initialPoolSize;

        newSpecs.weaponPrefabPath = weaponPrefabPath;
        newSpecs.resourcePath = resourcePath;
        newSpecs.isMeleeAttack = isMeleeAttack;
        newSpecs.damage = damage;
        newSpecs.firerate = firerate;
        newSpecs.range = range;
        newSpecs.radius = radius;
        newSpecs.damageMultiplier = damageMultiplier;
        newSpecs.FatalExplosionForce = FatalExplosionForce;
        newSpecs.projectileSpeed = projectileSpeed;
        newSpecs.reloadTime = reloadTime;
        newSpecs.clipSize = clipSize;
        newSpecs.overheatTime = overheatTime;
        newSpecs.overheatPause = overheatPause;
        newSpecs.pauseBeforeCooling = pauseBeforeCooling;
        newSpecs.coolingTime = coolingTime;
        newSpecs.bulletForce = bulletForce;
        newSpecs.nrOfBullets = nrOfBullets;
        newSpecs.spreadOfFire = spreadOfFire;
        newSpecs.damageType = damageType;
        newSpecs.muzzleFlashPath = muzzleFlashPath;
        newSpecs.muzzleFlashTime = muzzleFlashTime;
        newSpecs.heatedDamageMultiplier = heatedDamageMultiplier;
        newSpecs.heatedColorGradient = heatedColorGradient;
        newSpecs.heatedScale = heatedScale;
        newSpecs.fireWithDelay = fireWithDelay;
        newSpecs.isWeaponWithMuzzleFlash = isWeaponWithMuzzleFlash;
        // The copy gets its own array, so reassigning entries in one spec's upgrade list does not
        // change the other's.
        newSpecs.WeaponUpgradeSkills = new Skill[WeaponUpgradeSkills.Length];
        WeaponUpgradeSkills.CopyTo(newSpecs.WeaponUpgradeSkills, 0);

        return newSpecs;
    }

    /// <summary>
    /// Adds one GameData skill value for every SkillUpgrades entry whose UpgradeType matches,
    /// across all upgrade skills; no match leaves 0. The match is on the entry's value, not its
    /// key. If two skills each match once and yield 0.1, the total is 0.2. A skill with two
    /// matching entries is counted twice.
    /// </summary>
    public float getUpgradeValue(SkillUpgradeType skillUpgradeType, int levelOffset = 0)
    {
		float upgradeValue = 0;
        for (int i = 0; i < WeaponUpgradeSkills.Length; i++)
        {
            foreach (KeyValuePair<SkillUpgradeType, SkillUpgrade> item in WeaponUpgradeSkills[i].SkillUpgrades)
            {
                if (item.Value.UpgradeType == skillUpgradeType)
                {
                    upgradeValue += GameData.Instance.getSkillValue(WeaponUpgradeSkills[i].Id, levelOffset, skillUpgradeType);
                }
            }
        }
		return upgradeValue;
    }
}

public class WeaponConfig : ListConfig<WeaponSpecs, WeaponIds>
{
	void OnValidate()
	{
		// Unity calls OnValidate when inspector values change. Each melee weapon has its ranged
		// fields reset whenever any spec is edited.
		for (int i = 0; i < specs.Length; i++)
			if (specs[i].isMeleeAttack)
			{
				specs[i].resourcePath = "";
				// Following the field tooltips, -1 reload time means no reloading and -1 clip size
				// means infinite ammo.
				specs[i].projectileSpeed = -1;
				specs[i].reloadTime = -1;
				specs[i].coolingTime = -1;
				specs[i].clipSize = -1;
				specs[i].muzzleFlashPath = "";
				specs[i].muzzleFlashTime = -1;
				specs[i].isWeaponWithMuzzleFlash = false;
				// 1 is the lowest value the bulletForce range allows, while nrOfBullets is set to
				// 0, below its slider minimum of 1.
				specs[i].bulletForce = 1;
				specs[i].nrOfBullets = 0;
				specs[i].spreadOfFire = null;
			}
	}
}
