/*
 * Drives one skill button in a list. It fills in the name, icon, level, token progress and lock
 * state from the skill and GameData, and manages selection visuals through three SelectionCircle
 * children. Select and ForceSelect raise SkillSelected with the current skill. SetSkill refreshes
 * only when the skill actually changes, so Refresh must be called directly after tokens or level
 * change.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SkillButtonHandler : MonoBehaviour {
    public Text NameText;
    public Text ProgressText;
    public Text EquippedText;
    public Text LevelText;
    public Text LockedText;
    public Image IconImage;
    public Image ProgressBarFill;
    public Image BackgroundImage;
    public GameObject UpgradeNotification;
    public GameObject ProgressBar;
    public GameObject LockParent;
    public SelectionCircle EquippedCircle;
    public SelectionCircle SelectionCircle;
    public SelectionCircle SelectedSplash;
    public GameObject BaseCircle;
    private readonly int maxLockedTextDEltaSizeY = 160;
    /// <summary>
    /// Static, so the grayscale material is loaded once and shared by every button.
    /// </summary>
    private static Material grayedOutMaterial;

    private Skill skill;

    private bool isSelected;


    private ContentSizeFitter lockedTextContentSizeFitter;
    public event Action<Skill> SkillSelected;

    protected virtual void Awake() {
        if (grayedOutMaterial == null)
            grayedOutMaterial = Resources.Load("Materials/UI/UIBlackAndWhiteMaterial") as Material;

        lockedTextContentSizeFitter = LockedText.GetComponent<ContentSizeFitter>();
    }

    public void Select() {
        if (!isSelected)
            ForceSelect();
    }

    /// <summary>
    /// Unlike Select, this re-runs the circles and raises SkillSelected even when the button is
    /// already selected.
    /// </summary>
    public void ForceSelect() {
        SelectionCircle.Select();
        SelectedSplash.Select();
        isSelected = true;
        if (SkillSelected != null)
            SkillSelected(skill);
    }

    public void Deselect() {
        if (isSelected) {
            SelectionCircle.Deselect();
            SelectedSplash.Deselect();
            isSelected = false;
        }
    }

    public void SetSkill(Skill skill) {
        if (this.skill != skill) {
            this.skill = skill;
            Refresh();
        }
    }

    public Skill GetSkill() {
        return skill;
    }

    public void Refresh() {
        NameText.text = skill.GetName();
        IconImage.sprite = skill.Icon;

        var rarityConfig = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);

        var currentLevel = GameData.Instance.getSkillLevel(skill.Id);
        // Levels are zero-based, so a skill with 5 Levels has a maximum of 4, which the label
        // shows as level 5 because one is added for display.
        var maxLevel = skill.Levels - 1;
        var tokensCount = GameData.Instance.getTokenCount(skill.Id);
        // These are the tokens needed at the current level. For example, 12 owned against 20
        // required shows "12 / 20" with a fill of 0.6.
        var nexTokensLock = rarityConfig.getRequiredTokensAtLevel(currentLevel);

        var tokens = tokensCount;
        var requiredTokens = nexTokensLock;

        var skills = GameData.Instance.getSkills();

        if (currentLevel == maxLevel) {
            ProgressText.text = Localizer.text("VALUE_MAX");
            ProgressBarFill.fillAmount = 1;
        }
        else {
            ProgressText.text = tokens + " / " + requiredTokens;
            // The float cast avoids integer division, which would turn 12/20 into 0.
            ProgressBarFill.fillAmount = (float) tokens / requiredTokens;
        }

        var isLocked = skill.IsLocked();

        LockParent.SetActive(isLocked);
        ProgressText.gameObject.SetActive(!isLocked);

        if (isLocked) {
            if (skill.IsUnlockedByLevel)
                LockedText.text = string.Format("{0} {1}", Localizer.text("LEVEL_PREFIX"), skill.LevelRequirement);
            else
                LockedText.text = string.Format(Localizer.text(skill.UnlockConditionStringId));
            // The coroutine waits a frame so the ContentSizeFitter has sized the new text before
            // its width is checked.
            StartCoroutine(ChangeLockedText());
        }

        var grayColor = new Color(0.7f, 0.7f, 0.7f);

        // Locked skills get the grayscale material plus a grey tint; unlocked ones go back to the
        // default material.
        IconImage.material = isLocked ? grayedOutMaterial : null;
        IconImage.color = isLocked ? grayColor : Color.white;

        if (!isLocked)
            LevelText.text = string.Format("{0} {1}", Localizer.text("LVL"), currentLevel + 1);

        LevelText.enabled = !isLocked;


        // An upgrade needs enough tokens and a level below the maximum. This choice also picks the
        // green or blue bar colour.
        var canUpgrade = tokensCount >= nexTokensLock && currentLevel < maxLevel;
        UpgradeNotification.SetActive(canUpgrade);

        ProgressBarFill.color = canUpgrade ? new Color(0.2f, 0.67f, 0.06f) : new Color(0.1f, 0.5f, 0.8f);
        ProgressText.color = isLocked ? grayColor : Color.white;
        ProgressBar.SetActive(!isLocked);
    }

    private IEnumerator ChangeLockedText() {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        // If the laid-out text is wider than 150, the fitter is switched off and the width is
        // fixed to maxLockedTextDEltaSizeY, which is 160.
        if (LockedText.rectTransform.sizeDelta.x > 150) {
            lockedTextContentSizeFitter.enabled = false;
            LockedText.rectTransform.sizeDelta = new Vector2(maxLockedTextDEltaSizeY,
                LockedText.rectTransform.sizeDelta.y);
        }
    }

    public void SetEquipped(bool equipped) {
        if (equipped)
            EquippedCircle.Select();
        else
            EquippedCircle.Deselect();
    }
}
