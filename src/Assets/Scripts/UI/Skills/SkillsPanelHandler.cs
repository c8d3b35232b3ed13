/*
 * Builds a horizontal list of skill buttons and shows the selected skill's description, stats,
 * upgrade state, 3D preview and lock details. Awake sorts the skills by level requirement, reuses
 * the template as the first button, clones it for the rest and sizes the scroll content.
 * delayedInit then disables scrolling and centres the content when it fits. Start selects the
 * first button, and each selection calls refresh, which redraws everything for selectedSkill. The
 * upgrade button opens SkillUpgradePopup with this panel registered so the popup refreshes it
 * after an upgrade. Subclasses can override selection and isSkillEquipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SkillsPanelHandler : MonoBehaviour
{
    public SkillsDescriptionHandler SkillsDescriptionHandler;
    public SkillButtonHandler ButtonTemplate;
    public List<Skill> DisplayedSkills;
    public List<SkillUpgradeStatsHandler> SkillUpgradeStats;
    public List<DisableableButton> DisableableButtons;
    public SkillUpgradePopup SkillUpgradePopup;
    public Skills3DPreviewManager Skills3dManager;
    public ObjectInputRotator ObjectInputRotator;
    
    #region Locked skill stuff
    public Text UpgradeButtonText;
    public GameObject UpgradeNotification;
    public GameObject LockedSkillPanel;
    public Text LockedSkillInfo;
    public CurrencyDisplay UnlockCost;
    public GameObject UnlockButton;
    #endregion

    /// <summary>
    /// One handler per displayed skill, in sorted order; index 0 is the template.
    /// </summary>
    protected List<SkillButtonHandler> skillButtonHandlers;
    protected RectTransform scrollContent;
    /// <summary>
    /// Set by onSkillSelected; refresh reads it, so a skill must be selected before refresh runs.
    /// </summary>
    protected Skill selectedSkill;
    /// <summary>
    /// Set at the end of Start so OnEnable only reselects after the first Start.
    /// </summary>
    protected bool isInitialized;
    /// <summary>
    /// Set when the content fits the viewport; OnEnable then keeps the centred position.
    /// </summary>
    private bool isScrollDisabled = false;

    protected virtual void Awake()
    {
        // The sort fixes the button order, so the lowest level requirement comes first and becomes
        // the default selection.
        DisplayedSkills = DisplayedSkills.OrderBy(x => x.LevelRequirement).ToList();
        skillButtonHandlers = new List<SkillButtonHandler>();

        scrollContent = ButtonTemplate.transform.parent.GetComponent<RectTransform>();
        
        for(int i = 0; i < DisplayedSkills.Count; i++)
        {
            SkillButtonHandler skillButton = ButtonTemplate;

            // Index 0 reuses the template itself; the other buttons are clones under the same
            // parent.
            if (i > 0)
            {
                skillButton = Instantiate(ButtonTemplate, scrollContent).GetComponent<SkillButtonHandler>();
            }

            skillButton.SetSkill(DisplayedSkills[i]);
            skillButton.gameObject.name = DisplayedSkills[i].Id;
            // Every button reports clicks to onSkillSelected.
            skillButton.SkillSelected += onSkillSelected;
            skillButtonHandlers.Add(skillButton);
        }

        for (int i = 0; i < SkillUpgradeStats.Count; i++)
        {
            // Rows start with the first skill's first upgrade type; refresh reassigns them for the
            // selected skill.
            SkillUpgradeStats[i].SetSkillUpgrade(DisplayedSkills[0], DisplayedSkills[0].SkillUpgrades.Keys.First());
        }

        
        RectTransform buttonRect = ButtonTemplate.GetComponent<RectTransform>();
        HorizontalLayoutGroup scrollBoxLayout = ButtonTemplate.transform.parent.GetComponent<HorizontalLayoutGroup>();

        // Example: padding 10 + 10, four buttons 200 wide and spacing 20 give 20 + 800 + 60 = 880.
        float contentWidth = scrollBoxLayout.padding.left + scrollBoxLayout.padding.right;
        contentWidth += DisplayedSkills.Count * buttonRect.sizeDelta.x;
        contentWidth += (DisplayedSkills.Count - 1) * scrollBoxLayout.spacing;

        scrollContent.sizeDelta = new Vector2(contentWidth, scrollContent.sizeDelta.y);

        // Deferred so the content width set above is reflected in the rects it measures.
        StartCoroutine(delayedInit());
    }

    protected virtual IEnumerator delayedInit()
    {
        yield return CoroutineUtils.General.WaitForEndOfFrame;

        RectTransform panelRectTransform = GetComponent<RectTransform>();

        float scrollViewportWidth = scrollContent.parent.GetComponent<RectTransform>().rect.width;

        // Example: a panel 1000 wide with content 880 disables the ScrollRect and places the
        // content at x = 60.
        if (scrollContent.rect.width <= scrollViewportWidth 
            )
        {
            isScrollDisabled = true;

            GetComponentInChildren<ScrollRect>().enabled = false;

            float xPos = (panelRectTransform.rect.width - scrollContent.rect.width) * 0.5f; 
            scrollContent.anchoredPosition = new Vector3(xPos, 0f, 0f);
        }
    }

    protected virtual void Start()
    {
        // Selection comes first so refresh has a skill to draw.
        selectDefaultSkill();
        isInitialized = true;

        refresh();
    }

    protected virtual void onSkillSelected(Skill skill)
    {
        selectedSkill = skill;
        refresh();
    }

    /// <summary>
    /// Each re-enable after Start returns to the first skill and scrolls back to the start, unless
    /// the centred layout disabled scrolling.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (isInitialized)
        {
            selectDefaultSkill();
        }

        if(!isScrollDisabled)
            scrollContent.anchoredPosition = new Vector3(0f, 0f, 0f);
    }

    protected virtual void OnDisable()
    {
        // Nothing is done once GameData is gone.
        if (GameData.Instance == false) return;

        if(SkillUpgradePopup.gameObject.activeSelf)
            SkillUpgradePopup.ClosePopup();
    }

    protected virtual void selectDefaultSkill()
    {
        skillButtonHandlers[0].ForceSelect();
    }

    /// <summary>
    /// Redraws buttons and stat rows, the description, upgrade text and notification, the 3D
    /// preview and the lock panel for selectedSkill.
    /// </summary>
    public virtual void refresh()
    {
        for (int i = 0; i < skillButtonHandlers.Count; i++)
        {
            SkillButtonHandler skillButton = skillButtonHandlers[i];
            // The base class reports nothing as equipped; subclasses decide.
            var isEquipped = isSkillEquipped(skillButton.GetSkill());
            skillButton.Refresh();
            skillButton.SetEquipped(isEquipped);
        }

        for (int i = 0; i < SkillUpgradeStats.Count; i++)
        {
            SkillUpgradeStats[i].Refresh();
        }

        // The description handler skips the work when the skill did not change.
        SkillsDescriptionHandler.SetSkill(selectedSkill);

        var upgrades = selectedSkill.GetSkillUpgrades();
        for (int i = 0; i < SkillUpgradeStats.Count; i++)
        {
            SkillUpgradeStats[i].gameObject.SetActive(upgrades.Count > i);
            if(upgrades.Count > i)
            {
                SkillUpgradeStats[i].SetSkillUpgrade(selectedSkill, upgrades[i].UpgradeType);
            }
        }

        // Every button except the selected skill's is deselected.
        for (int i = 0; i < skillButtonHandlers.Count; i++)
        {
            if (skillButtonHandlers[i].GetSkill() != selectedSkill)
            {
                skillButtonHandlers[i].Deselect();
            }
        }

        bool isLocked = selectedSkill.IsLocked();
        for (int i = 0; i < DisableableButtons.Count; i++)
        {
            // A locked skill disables every listed button.
            DisableableButtons[i].SetState(!isLocked);
        }

        RaritySpecs specs = ListConfig<RaritySpecs, RarityIds>.getSpecs(selectedSkill.UpgradePrices);
        int currentSkillLevel = GameData.Instance.getSkillLevel(selectedSkill.Id);
        int maxSkillLevel = selectedSkill.Levels - 1;
        int playerTokens = GameData.Instance.getTokenCount(selectedSkill.Id);
        int tokenCost = specs.getRequiredTokensAtLevel(currentSkillLevel);
        // The notification needs enough tokens and a level below the last index; it ignores the
        // lock, while the button text falls back to INFO when locked.
        bool showUpgradeNotification = playerTokens >= tokenCost && currentSkillLevel < maxSkillLevel;

        if (isLocked || !showUpgradeNotification)
        {
            UpgradeButtonText.text = Localizer.text("INFO");
        }
        else
        {
            UpgradeButtonText.text = Localizer.text("BUTTON_UPGRADE");
        }

        UpgradeNotification.SetActive(showUpgradeNotification);

        Skills3dManager.Skills3DPreview.SetInputRotator(ObjectInputRotator);
        Skills3dManager.Skills3DPreview.SetSkill(selectedSkill, false);
        Skills3dManager.ActivateSkillChangedEffect();

        LockedSkillPanel.SetActive(isLocked);
        if (isLocked)
        {
            // The lock text follows the unlock kind: player level, trophies, or the skill's
            // condition string id with _LONG appended.
            if (selectedSkill.IsUnlockedByLevel)
            {
                LockedSkillInfo.text = string.Format(Localizer.text("UNLOCK_SKILL_AT_LEVEL"), selectedSkill.LevelRequirement);
            }
            else if (selectedSkill.IsUnlockedByTrophies)
            {
                CollectionsReward reward = GameData.Instance.getTrophies().GetRewardInformations(selectedSkill);
                // Example: tier NameId TROPHY_GOLD gives key WEAPON_TROPHY_REQUIRED_GOLD, filled
                // with the tier colour and required amount.
                string condition_id = "WEAPON_TROPHY_REQUIRED_" + reward.tier.NameId.Replace("TROPHY_", string.Empty);
                LockedSkillInfo.text = string.Format(Localizer.text(condition_id), ColorUtility.ToHtmlStringRGBA(reward.tier.TextColor), reward.amount);
            }
            else
            {
                LockedSkillInfo.text = Localizer.text(selectedSkill.UnlockConditionStringId + "_LONG");
            }

            // A skill with BuyCost 0 shows no unlock button.
            UnlockButton.SetActive(selectedSkill.BuyCost != 0);
            UnlockCost.SetDisplayedCurrency(selectedSkill.BuyCurrency, selectedSkill.BuyCost);
        }
    }

    /// <summary>
    /// Base panels show no equipped state; subclasses override.
    /// </summary>
    protected virtual bool isSkillEquipped(Skill skill)
    {
        return false;
    }

    public void UpgradeButtonClicked()
    {
        // Activating first runs the popup's Awake, which creates the card that SetSkill uses.
        SkillUpgradePopup.gameObject.SetActive(true);
        SkillUpgradePopup.SetSkill(selectedSkill);
        SkillUpgradePopup.SetPanelToRefresh(this);
    }

    public GameObject GetSkillButton(Skill skill)
    {
        for (int i = 0; i < skillButtonHandlers.Count; i++)
        {
            if (skillButtonHandlers[i].GetSkill() == skill)
            {
                return skillButtonHandlers[i].gameObject;
            }
        }

        // Returns null when no button shows the skill.
        return null;
    }

    /// <summary>
    /// Pays in gems when BuyCurrency is HC and in coins otherwise; without enough, it reports the
    /// shortfall, e.g. cost 50 with 20 gems gives 30.
    /// </summary>
    public void UnlockSkillClicked()
    {
        GameData gameData = GameData.Instance;
        bool isGems = selectedSkill.BuyCurrency.Equals("HC");
        int playerBuyCurrency = isGems ? gameData.getGems() : gameData.getCoins();
        System.Action<int> spendCurrency = isGems ? new System.Action<int>(gameData.spendGems) : new System.Action<int>(gameData.spendCoins);
        string spentCurrencyCode = isGems ? "HC" : "SC";
        System.Action<int> notEnoughCurrency = isGems ? new System.Action<int>(gameData.notEnoughGemsForPurchase) : new System.Action<int>(gameData.notEnoughCoinsForPurchase);

        if (playerBuyCurrency >= selectedSkill.BuyCost)
        {
            spendCurrency(selectedSkill.BuyCost);
			gameData.AddBoughtSkillId(selectedSkill.Id);
            gameData.AddBoughtBefourUnlockSkillId(selectedSkill.Id);
			gameData.savePlayerData();
            refresh();
            // Selecting the skill again redraws the panel for the now bought skill.
            onSkillSelected(this.selectedSkill);

            // The purchase is reported after the player data is saved.
            SWRVE.SendPurchase(selectedSkill.Category.ResourcePrefix + selectedSkill.Id + "_Unlock", spentCurrencyCode, selectedSkill.BuyCost, 1);
        }
        else
        {
            notEnoughCurrency(selectedSkill.BuyCost - playerBuyCurrency);
        }
    }
}
