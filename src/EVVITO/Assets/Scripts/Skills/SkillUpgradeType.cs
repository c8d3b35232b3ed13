using UnityEngine;

// A kind of value that skill cards upgrade (damage, cooldown, radius...).
[CreateAssetMenu(fileName = "NewSkillUpgradeType", menuName = "Config/SkillUpgradeType")]
public class SkillUpgradeType : ScriptableObject {

    public Sprite Icon;
    [Tooltip("Localisation id of the short description")]
    public string ShortDescriptionId;
    [Tooltip("Format of the displayed value, e.g. {0}% or a localisation id of one")]
    public string ValueDisplayFormat = string.Empty;

    public string GetShortDescription()
    {
        return Localizer.text(ShortDescriptionId);
    }

    public string GetValueDisplayFormat()
    {
        return Localizer.Instance.hasLocalizationFor(ValueDisplayFormat) ? Localizer.text(ValueDisplayFormat) : ValueDisplayFormat;
    }
}
