/*
 * Holds the game's skill, upgrade-type and category assets and builds a lookup of skills by Id.
 * initialize uses reflection to collect every non-null public instance field declared exactly as
 * Skill, so upgrade types and categories stay out of SkillsDictionary. It runs on Awake and on
 * OnValidate in the editor. Each run clears the dictionary first, so it is rebuilt rather than
 * added to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(fileName = "NewPioneerSkills", menuName = "Config/PioneerSkills")]
public class PioneerSkills : ScriptableObject {

    [Header("PASSIVE SKILLS")]
    public Skill PassiveIncreasedHealth;
    public Skill PassiveDecreaseItemsCooldown;
    public Skill PassiveLowHealthDamageIncrease;
    public Skill PassiveMeleeDamageReturn;
    public Skill PassiveHealthRegeneration;
    [Space(height: 8)]
    [Header("EQUIPMENT")]
    public Skill Grenade;
    public Skill HealthPack;
    public Skill Turret;
    public Skill Minefield;
    public Skill OrbitalStrike;
    [Space(height: 8)]
    [Header("WEAPONS")]
    public Skill AssaultRifle;
    public Skill Shotgun;
    public Skill HandCannon;
    public Skill Flamethrower;
    public Skill MachineGun;
    [Space(height: 8)]
    [Header("SKILL UPGRADE TYPES")]
    public SkillUpgradeType DamageIncreaseUpgrade;
    public SkillUpgradeType HealIncreaseUpgrade;
    public SkillUpgradeType CooldownUpgrade;
    public SkillUpgradeType FasterHealingUpgrade;
    public SkillUpgradeType RadiusIncreaseUpgrade;
    public SkillUpgradeType ArmourIncreaseUpgrade;
    public SkillUpgradeType StrikesIncreaseUpgrade;
    public SkillUpgradeType CountIncreaseUpgrade;
    public SkillUpgradeType DurationIncreaseUpgrade;
    [Space(height: 8)]
    [Header("WEAPON UPGRADE TYPES")]
    public SkillUpgradeType WeaponRange;
    public SkillUpgradeType WeaponDamage;
    public SkillUpgradeType WeaponOverheat;
    [Space(height: 8)]
    [Header("SKILL CATEGORIES")]
    public SkillCategory ActiveSkill;
    public SkillCategory PassiveSkill;
    public SkillCategory WeaponSkill;

    /// <summary>
    /// Unity does not serialize a Dictionary, so this stays empty until initialize fills it.
    /// </summary>
    public Dictionary<string, Skill> SkillsDictionary = new Dictionary<string, Skill>();

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    private void initialize()
    {
        List<FieldInfo> skills = typeof(PioneerSkills).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(x => (x.GetValue(this) != null && x.FieldType == typeof(Skill))).ToList();
        SkillsDictionary.Clear();
        for (int i = 0; i < skills.Count; i++)
        {
            Skill temp = (Skill)skills[i].GetValue(this);
            // Add throws if two assigned fields share an Id or an Id is null, so each skill needs
            // a distinct, non-null Id.
            SkillsDictionary.Add(temp.Id, temp);
        }
    }
}
