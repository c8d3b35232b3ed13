/*
 * Renders a skill card in one of three modes. Refresh shows full stats: level, token progress, the
 * upgrade arrow and an optional amount. SetSkillNoStats shows only name, rarity and icon.
 * SetSkillOnlyRarity shows just a rarity frame. Awake builds rarityFrames from rarity to frame
 * image, and each mode activates only the frame whose key matches. Refresh runs on enable and
 * whenever setSkill changes the skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillCardHandler : MonoBehaviour {
    public Text NameText;
    public Text RarityText;
    public Text LevelText;
    public Text ProgressText;
    public Text AmountText;
    public Image Icon;
    public Image ProgressFill;
    public Image Glow;
    public Image FrameCommon;
    public Image FrameRare;
    public Image FrameEpic;
    public Image FrameLegendary;
    public Image FrameCurrency;
    public GameObject UpgradeProgress;
    public GameObject UpgradeArrow;

    public Skill Skill;
    private int multipleAmount;
    /// <summary>
    /// GALACTIC maps to FrameLegendary. FrameCurrency has no entry, so the frame loops never toggle
    /// it.
    /// </summary>
    private Dictionary<RarityIds, Image> rarityFrames;

    protected virtual void Awake() {
        rarityFrames = new Dictionary<RarityIds, Image>() {
            {RarityIds.COMMON, FrameCommon},
            {RarityIds.RARE, FrameRare},
            {RarityIds.EPIC, FrameEpic},
            {RarityIds.GALACTIC, FrameLegendary}
        };
    }

    protected virtual void OnEnable() {
        Refresh();
    }

    public void setSkill(Skill skill) {
        if (Skill != skill) {
            Skill = skill;
            Refresh();
        }
    }

    public void Refresh() {
        // Without a skill there is nothing to draw, which covers an OnEnable that arrives before
        // any skill is assigned.
        if (!Skill) return;
        // Skill.UpgradePrices serves both as the key for the price table and as the rarity id
        // compared against frames.
        var rarityConfig = ListConfig<RaritySpecs, RarityIds>.getSpecs(Skill.UpgradePrices);
        var currentLevel = GameData.Instance.getSkillLevel(Skill.Id);
        var maxLevel = Skill.Levels - 1;
        var tokensCount = GameData.Instance.getTokenCount(Skill.Id);
        var nextTokensLock = rarityConfig.getRequiredTokensAtLevel(currentLevel);

        var tokens = tokensCount;
        var requiredTokens = nextTokensLock;

        var canUpgrade = tokensCount >= nextTokensLock && currentLevel < maxLevel;
        // For example, 5 tokens against 10 required gives a fill of 0.5. A max-level card
        // overrides this below.
        ProgressFill.fillAmount = (float) tokens / requiredTokens;
        NameText.text = Skill.GetName();
        RarityText.text = Skill.GetRarity();
        LevelText.text = Localizer.text("LEVEL_PREFIX") + " " + (currentLevel + 1);
        ProgressText.text = tokens + " / " + requiredTokens;
        RarityText.color = rarityConfig.MediumColour;
        Icon.sprite = Skill.Icon;
        // At max level this replaces the fill and the "tokens / required" text set just above.
        if (currentLevel == maxLevel) {
            ProgressFill.fillAmount = 1;
            ProgressText.text = Localizer.text("VALUE_MAX");
        }

        UpgradeArrow.gameObject.SetActive(canUpgrade);
        ProgressFill.color = canUpgrade ? new Color(0.2f, 0.67f, 0.06f) : new Color(0.1f, 0.5f, 0.8f);

        // Only EPIC and GALACTIC cards show the glow, tinted with the rarity's light colour.
        Glow.gameObject.SetActive(rarityConfig.id == RarityIds.EPIC || rarityConfig.id == RarityIds.GALACTIC);
        Glow.color = rarityConfig.LightColour;

        foreach (var rF in rarityFrames) rF.Value.gameObject.SetActive(rF.Key == Skill.UpgradePrices);

        // A positive amount shows an "x" label with the number enlarged through rich text; zero or
        // less hides it.
        var showAmount = multipleAmount > 0;
        AmountText.gameObject.SetActive(showAmount);
        if (showAmount)
            AmountText.text = "x <size=50>" + multipleAmount + "</size>";
    }

    /// <summary>
    /// Only stores the value, which takes effect on the next Refresh or enable.
    /// </summary>
    public void SetMultipleAmount(int amount) {
        multipleAmount = amount;
    }

    /// <summary>
    /// Assigns Skill directly without calling Refresh, then hides every level and progress element.
    /// </summary>
    public void SetSkillNoStats(Skill skill) {
        Skill = skill;
        var rarityConfig = ListConfig<RaritySpecs, RarityIds>.getSpecs(Skill.UpgradePrices);

        NameText.text = Skill.GetName();
        RarityText.text = Skill.GetRarity();
        RarityText.color = rarityConfig.MediumColour;
        Icon.sprite = Skill.Icon;
        Glow.gameObject.SetActive(rarityConfig.id == RarityIds.EPIC ||
                                  rarityConfig.id == RarityIds.GALACTIC);
        Glow.color = rarityConfig.LightColour;

        LevelText.gameObject.SetActive(false);
        ProgressText.gameObject.SetActive(false);
        AmountText.gameObject.SetActive(false);
        ProgressFill.gameObject.SetActive(false);
        UpgradeArrow.SetActive(false);
        UpgradeProgress.SetActive(false);

        foreach (var rF in rarityFrames) rF.Value.gameObject.SetActive(rF.Key == Skill.UpgradePrices);
    }

    /// <summary>
    /// Hides every element except the frame matching the given rarity, and leaves Skill untouched.
    /// </summary>
    public void SetSkillOnlyRarity(RaritySpecs rarity) {
        Icon.gameObject.SetActive(false);
        NameText.gameObject.SetActive(false);
        RarityText.gameObject.SetActive(false);
        LevelText.gameObject.SetActive(false);
        ProgressText.gameObject.SetActive(false);
        AmountText.gameObject.SetActive(false);
        ProgressFill.gameObject.SetActive(false);
        Glow.gameObject.SetActive(false);
        UpgradeArrow.SetActive(false);
        UpgradeProgress.SetActive(false);

        foreach (var rF in rarityFrames) rF.Value.gameObject.SetActive(rF.Key == rarity.id);
    }
}
