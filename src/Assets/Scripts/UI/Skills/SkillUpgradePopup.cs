/*
 * Shows one skill's upgrade popup and performs the upgrade: stat rows, coin cost, XP gain and an
 * optional rewarded-ad button. SetSkill stores the skill and calls refresh, which reads the level
 * from GameData, replaces the table price with any ad-dropped price in
 * GameData.SkillUpgradeDroppedPrice, and then calls Upgrade4AdButtonUpdate. That call also stores
 * the ad threshold and percentage fields that the ad callback reads later. A successful ad either
 * upgrades for free below the threshold or lowers the stored price and animates the cost down.
 * UpgradeSkill spends tokens and coins, raises the level, grants XP, clears the dropped price and
 * refreshes this popup and the panel given to SetPanelToRefresh, so that panel must be set first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using VGAppsFlyer;

public class SkillUpgradePopup : MonoBehaviour 
{
    public Text HeaderText;
    public List<SkillUpgradeStatsHandler> SkillUpgradeStats;
    public Text UpgradeCostText;
    public Text XPAmountText;
    public GameObject XPUpgradeAmount;
	public GameObject MaxLevelSkillIndicator;
    public DisableableButton UpgradeButton;
    public DisableableButton Upgrade4AdButton;
    public Text Upgrade4AdButtonTextRef;
	public GameObject CardHolder;
	public GameObject SkillCardPrefab;
    public LevelUpRewardPanel LevelUpRewardPanel;

    /// <summary>
    /// Created once in Awake from SkillCardPrefab under CardHolder.
    /// </summary>
    private SkillCardHandler skillCard;
    private Skill skill;
    private SkillsPanelHandler panelToRefresh;
    /// <summary>
    /// Found in the scene in Awake; TopBarHandlerRef is read from the same GameObject, so Awake
    /// needs an XpToTopbarTransportHandler to exist.
    /// </summary>
    private XpToTopbarTransportHandler XpTransportHandler;

    /// <summary>
    /// -1 means no threshold; overwritten per rarity by Upgrade4AdButtonUpdate, so the ad callback
    /// uses the values from the last refresh.
    /// </summary>
    private int Upgrade4AdTresholdLevel = -1;
    /// <summary>
    /// Discount percent for the ad; 0 keeps the ad button hidden.
    /// </summary>
    private int Upgrade4AdPercentageDrop = 0;
    /// <summary>
    /// Kept so that a new price drop stops the animation still running.
    /// </summary>
    private Coroutine PriceDropRoutine = null;
    private TopBarHandler TopBarHandlerRef;

    /// <summary>
    /// Awake only runs once the popup is first activated, which is why callers activate it before
    /// SetSkill.
    /// </summary>
    public void Awake()
	{
		var cardItem = Instantiate(SkillCardPrefab, CardHolder.transform, false);
		skillCard = cardItem.GetComponent<SkillCardHandler>();
		XpTransportHandler = FindObjectOfType<XpToTopbarTransportHandler>();
        TopBarHandlerRef = XpTransportHandler.gameObject.GetComponent<TopBarHandler>();
    }

    /// <summary>
    /// Setting the same skill again does nothing here; OnEnable refreshes an already set skill on
    /// reopen.
    /// </summary>
    public void SetSkill(Skill skill)
    {
        if (this.skill != skill)
        {
            this.skill = skill;
			skillCard.setSkill(skill);
            refresh();
        }
    }

    /// <summary>
    /// Stored so UpgradeSkill can refresh that panel after an upgrade.
    /// </summary>
    public void SetPanelToRefresh(SkillsPanelHandler panelToRefresh)
    {
        if (this.panelToRefresh != panelToRefresh)
        {
            this.panelToRefresh = panelToRefresh;
        }
    }

    private void refresh()
    {
        HeaderText.text = skill.GetName();
        List<SkillUpgrade> upgrades = skill.GetSkillUpgrades();

        // One row per upgrade of the skill; extra rows are hidden, and upgrades beyond the row
        // count are not shown.
        for (int i = 0; i < SkillUpgradeStats.Count; i++)
        {
            SkillUpgradeStats[i].gameObject.SetActive(upgrades.Count > i);
            if (upgrades.Count > i)
            {
                SkillUpgradeStats[i].SetSkillUpgrade(skill, upgrades[i].UpgradeType);
            }
        }

        // Specs are looked up by the skill's UpgradePrices key and give the price, token cost and
        // XP for each level.
        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
        
		int skillLevel = GameData.Instance.getSkillLevel(skill.Id);
        
        int xpGain = rarity.getXpGain(GameData.Instance.getSkillLevel(skill.Id));
        int UpgradeCost = rarity.getPriceAtLevel(skillLevel);

        // An ad-dropped price overrides the table price until UpgradeSkill removes it.
        int DropedPrice = -1;
        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out DropedPrice))
        {
            UpgradeCost = DropedPrice;
        }

        UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), UpgradeCost);
        XPAmountText.text = string.Format("+{0}<size=26> {1}</size>", xpGain, Localizer.text("XP_SUFFIX"));

        bool canUpgrade = skill.CanSkillBeUpgraded();
        bool isMaxLvl = skill.IsMaxLevel();
        // At max level the upgrade button and XP amount are hidden and the max-level indicator is
        // shown instead.
        UpgradeButton.gameObject.SetActive(!isMaxLvl);
        XPUpgradeAmount.SetActive(!isMaxLvl);
        MaxLevelSkillIndicator.SetActive(isMaxLvl);
        if (!isMaxLvl)
        {
            UpgradeButton.SetState(canUpgrade);
        }

        // The top bar previews the XP gain only when an upgrade is possible; 0 clears the preview.
        if (canUpgrade)
        {
            GameData.Instance.setTopBarUpgradedXp(xpGain);
        }
        else
        {
            GameData.Instance.setTopBarUpgradedXp(0);
        }

        Upgrade4AdButtonUpdate(skillLevel, canUpgrade, isMaxLvl);

		skillCard.Refresh();
    }

    /// <summary>
    /// Reads the remote ad settings for this skill's rarity and shows the ad button only when every
    /// condition holds.
    /// </summary>
    void Upgrade4AdButtonUpdate(int currentSkillLevel, bool canUpgrade, bool isSkillMaxLvl)
    {
        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
        string rarityId = string.Empty;

        // Builds the key suffix, e.g. COMMON gives Upgrade4AdTresholdLevel_COMMON; a rarity
        // outside these four leaves the suffix empty.
        switch (rarity.id)
        {
            case RarityIds.COMMON:
                rarityId += "COMMON";
                break;
            case RarityIds.RARE:
                rarityId += "RARE";
                break;
            case RarityIds.EPIC:
                rarityId += "EPIC";
                break;
            case RarityIds.GALACTIC:
                rarityId += "GALACTIC";
                break;
        }

        // Values are read per platform; the defaults false, -1 and 0 each keep the button hidden.
        bool Update4AdEnabled = SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsRewardedVideos", "Upgrade4AdEnabled", false);
        Upgrade4AdTresholdLevel = SWRVE.GetPlatformSpecificResourceAttribute<int>("AdsRewardedVideos", "Upgrade4AdTresholdLevel_" + rarityId, -1);
        Upgrade4AdPercentageDrop = SWRVE.GetPlatformSpecificResourceAttribute<int>("AdsRewardedVideos", "Upgrade4AdPercentage_" + rarityId, 0);

        if (GameData.Instance.isTutorialCompleted() &&
            AdvertisementManager.Instance != null &&
            Update4AdEnabled &&
            Upgrade4AdTresholdLevel > -1 &&
            Upgrade4AdPercentageDrop > 0 &&
            AdvertisementManager.Instance.HasRewardedVideo() &&
            canUpgrade &&
            isSkillMaxLvl == false)
        {
            int DropedPrice = -1;
            // While a dropped price exists the ad button stays hidden, so only one ad discount
            // applies before each upgrade.
            if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out DropedPrice) == false)
            {
                // Example: threshold 3 makes the ad a free upgrade at levels 0 to 2 and a
                // percentage discount from level 3 up.
                if (currentSkillLevel <= Upgrade4AdTresholdLevel - 1)
                {
                    Upgrade4AdButtonTextRef.text = Localizer.text("FREE_UPGRADE");
                }
                else
                {
                    Upgrade4AdButtonTextRef.text = string.Format(Localizer.text("X_PRICE_OFF"), Upgrade4AdPercentageDrop);
                }

                Upgrade4AdButton.gameObject.SetActive(true);
            }
            else
            {
                //Cant upgrade with ad during drop
                Upgrade4AdButton.gameObject.SetActive(false);
            }
        }
        else
        {
            Upgrade4AdButton.gameObject.SetActive(false);
        }

        ((DelayedButton)UpgradeButton.GetComponent(typeof(DelayedButton))).interactable = true;
    }

    /// <summary>
    /// Blocks the upgrade button while the ad plays; the callback unblocks it whatever the result.
    /// </summary>
    public void Upgrade4AdButtonClicked()
    {
        if (AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
        {
            ((DelayedButton)UpgradeButton.GetComponent(typeof(DelayedButton))).interactable = false;

            // The callback reports the view to SWRVE and AppsFlyer with a placement name chosen by
            // skill category, then acts only on success.
            AdvertisementManager.Instance.ShowRewardedVideo((bool success) =>
            {
                SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
                string where = "SkillUpgradePopup";
                if (skill.Category == GameData.Instance.getSkills().WeaponSkill)
                {
                    where = "WeaponSkillUpgradePopup";
                }
                else if (skill.Category == GameData.Instance.getSkills().ActiveSkill)
                {
                    where = "GearSkillUpgradePopup";
                }
                else if (skill.Category == GameData.Instance.getSkills().PassiveSkill)
                {
                    where = "SkillsSkillUpgradePopup";
                }

                eventBuilder.AddParam("placement", "reward");
                eventBuilder.AddParam("type", where);
                eventBuilder.AddParam("success", success ? 1 : 0);

                SWRVE.SendEvent("ads.watch", eventBuilder);

                Dictionary<string, string> evnetValues = new Dictionary<string, string>();
                evnetValues.Add("where", where);
                AppsFlyerIntegration.TrackEvent("ad_reward", evnetValues);
                AppsFlyerIntegration.TrackEvent("ad_show", evnetValues);

                if (success)
                {
                    int currentSkillLevel = GameData.Instance.getSkillLevel(skill.Id);
                    // The level is read again and compared with the threshold stored by the last
                    // Upgrade4AdButtonUpdate.
                    if (currentSkillLevel <= Upgrade4AdTresholdLevel - 1)
                    {
                        UpgradeSkill(true);
                    }
                    else
                    {
                        // Outside the free range, the discount compounds on the current price,
                        // which may already be a dropped price.
                        Upgrade4AdButton.gameObject.SetActive(false);

                        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
                        int CurrentPrice = rarity.getPriceAtLevel(currentSkillLevel);
                        int DropedPrice = -1;
                        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out DropedPrice))
                        {
                            CurrentPrice = DropedPrice;
                        }

                        // Integer division truncates: price 250 at 30 percent gives 250 - 7500 /
                        // 100 = 175; price 5 gives 5 - 1 = 4.
                        int NewDropedPrice = CurrentPrice - ((CurrentPrice * Upgrade4AdPercentageDrop) / 100);
                        // Stored by skill id, so refresh and UpgradeSkill pick it up.
                        GameData.Instance.SkillUpgradeDroppedPrice[skill.Id] = NewDropedPrice;
                        if (PriceDropRoutine != null)
                        {
                            StopCoroutine(PriceDropRoutine);
                        }

                        // Animates the displayed cost from the old price down to the new one.
                        PriceDropRoutine = StartCoroutine(PriceDropAnimation(CurrentPrice, NewDropedPrice));
                    }
                }
                ((DelayedButton)UpgradeButton.GetComponent(typeof(DelayedButton))).interactable = true;
            });
        }
    }

    /// <summary>
    /// Counts the displayed cost down in 0.1 second steps over about AnimationTime seconds with a
    /// looping sound; when StartPrice is not above EndPrice the loop is skipped.
    /// </summary>
    IEnumerator PriceDropAnimation(int StartPrice = 0, int EndPrice = 0, float AnimationTime = 1)
    {
        AudioManager.Instance.playSoundLoop(SoundIds.SOUND_EXP_LOOP);

        int CurrentPrice = StartPrice;

        float stepTime = 0.1f;

        WaitForSeconds WFSTime = new WaitForSeconds(stepTime);
        // Example: 250 to 175 over 1 second is 75 / 10 = 7.5, truncated to 7, so 11 steps land at
        // 173 before the clamp below; the minimum of 1 keeps small drops moving.
        int StepValue = (int)((float)(StartPrice - EndPrice) / (AnimationTime / stepTime));
        if (StepValue < 1)
        {
            StepValue = 1;
        }

        while (CurrentPrice > EndPrice)
        {
            CurrentPrice = CurrentPrice - StepValue;
            UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), CurrentPrice);

            yield return WFSTime;
        }

        // The last step can pass EndPrice, so the text is set to the exact target.
        if (CurrentPrice < EndPrice)
        {
            CurrentPrice = EndPrice;
            UpgradeCostText.text = string.Format(Localizer.text("UPGRADE_FOR"), CurrentPrice);
        }

        AudioManager.Instance.stopSoundLoop(SoundIds.SOUND_EXP_LOOP);
    }

    /// <summary>
    /// Charges the table price, a dropped price if one is stored, or nothing when ForFree is true;
    /// with too few coins it reports the shortfall and changes nothing.
    /// </summary>
    public void UpgradeSkill(bool ForFree = false)
    {
        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
        int currentSkillLevel = GameData.Instance.getSkillLevel(skill.Id);
        int UpgradeCost = rarity.getPriceAtLevel(currentSkillLevel);

        int DropedPrice = -1;
        if (GameData.Instance.SkillUpgradeDroppedPrice.TryGetValue(skill.Id, out DropedPrice))
        {
            UpgradeCost = DropedPrice;
        }

        if (ForFree == true)
        {
            UpgradeCost = 0;
        }

        // A free upgrade passes this check with any coin balance.
        if (UpgradeCost <= GameData.Instance.getCoins())
        {
            // Captured before XP is added so a level-up can be detected afterwards.
            int playerLevel = GameData.Instance.getPlayerLevel();
            // Tokens are taken at the old level's cost, before the level is raised.
            GameData.Instance.addTokens(skill.Id, -rarity.getRequiredTokensAtLevel(currentSkillLevel));
            GameData.Instance.increaseSkillLevel(skill.Id, 1);
            GameData.Instance.spendCoins(UpgradeCost);

            // Sent after the level increase, so the event reads the new level.
            sendEventSkillsUpgrade();
            GameData.Instance.SendSkillStatusEvent();

            SWRVE.SendPurchase(this.skill.name + "_" + skill.Id, "SC", UpgradeCost, 1);

            if (rarity != null)
            {
				skill.GetRarity();

                // The level was just raised, so subtracting 1 gives the gain for the level
                // upgraded from, the amount refresh displayed.
                int xpGain = rarity.getXpGain(GameData.Instance.getSkillLevel(skill.Id) - 1);
                if (XpTransportHandler != null)
                {
                    // Animates from the player's level and XP before addXp applies the gain.
                    XpTransportHandler.AnimateXp(xpGain, GameData.Instance.getPlayerLevel(), GameData.Instance.getPlayerXp());
                }
                GameData.Instance.addXp(xpGain);
                AudioManager.Instance.playSound(SoundIds.SOUND_UI_SKILL_OR_WEAPON_UPG);
            }

            // Clears the ad discount so the next level uses the table price.
            if (DropedPrice > 0)
            {
                GameData.Instance.SkillUpgradeDroppedPrice.Remove(skill.Id);
            }

            Upgrade4AdButton.gameObject.SetActive(false);

            refresh();
            // Requires SetPanelToRefresh to have been called.
            panelToRefresh.refresh();

            // Fireworks are spawned at the upgrade button's position with z set to -150.
            GameObject fireWork = Instantiate(Resources.Load("Effects/Particles/VFX_UI_Fireworks") as GameObject, gameObject.transform);
            fireWork.transform.localPosition = new Vector3(UpgradeButton.transform.localPosition.x, UpgradeButton.transform.localPosition.y, -150);
            ParticleSystem ps = fireWork.GetComponent<ParticleSystem>();
            // The system is stopped first because Unity only lets the random seed change while it
            // is not playing; a new seed makes each burst differ.
            ps.Stop();
            ps.useAutoRandomSeed = false;
            ps.randomSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);
            ps.Play();

            GameData.Instance.savePlayerData();

            // The level-up reward is shown after a 2.5 second delay, and only after the tutorial.
            if (playerLevel != GameData.Instance.getPlayerLevel() && GameData.Instance.isTutorialCompleted())
            {
                this.LevelUpRewardPanel.rewardPanel.ShowDelay = 2.5f;
                this.LevelUpRewardPanel.Show();
            }
        }
        else
        {
            // Passes how many coins are missing, e.g. cost 300 with 120 coins gives 180.
            GameData.Instance.notEnoughCoinsForPurchase(UpgradeCost - GameData.Instance.getCoins());
        }
    }

    public void UpgradeSkillClicked()
    {
        UpgradeSkill();
    }

    /// <summary>
    /// Reports the upgrade under an event name chosen by category; a skill outside the three
    /// categories sends no event, but user attributes are still sent.
    /// </summary>
    private void sendEventSkillsUpgrade()
    {
        int currentSkillLevel = GameData.Instance.getSkillLevel(skill.Id);
        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
        // Called after the level increase, so the token and coin values come from the new level.
        int tokenCost = rarity.getRequiredTokensAtLevel(currentSkillLevel);

        SWRVE.EventBuilder eventBuilder;

        eventBuilder = new SWRVE.EventBuilder();
        eventBuilder.AddParam("type", skill.Id);
        
        if(skill.Category == GameData.Instance.getSkills().WeaponSkill)
            eventBuilder.AddParam("weaponName", skill.name);
		
		eventBuilder.AddParam("skillLevel", GameData.Instance.getSkillLevel(skill.Id) + 1);
		eventBuilder.AddParam("tokensSpent", tokenCost);
		eventBuilder.AddParam("coinsSpent", ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices).getPriceAtLevel(GameData.Instance.getSkillLevel(skill.Id)));
        eventBuilder.AddParam("topMission", (GameData.Instance.getHighestCompletedLevel() + 1));

        if (skill.Category == GameData.Instance.getSkills().PassiveSkill)
        {
            SWRVE.SendEvent("skills.upgrade", eventBuilder);
        }
        else if (skill.Category == GameData.Instance.getSkills().WeaponSkill)
        {
            SWRVE.SendEvent("weapons.upgrade", eventBuilder);
        }
        else if (skill.Category == GameData.Instance.getSkills().ActiveSkill)
        {
            SWRVE.SendEvent("gear.upgrade", eventBuilder);
        }
        SWRVE.SendUserAttributes(false);
    }

    /// <summary>
    /// Turns off the top bar upgrade fill and clears the back-button action before hiding.
    /// </summary>
    public void ClosePopup()
    {
        TopBarHandlerRef.SetUpgradeFillActive(false);
        GameData.Instance.setAndroidBackButtonAction(null);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The back button closes the popup only once the tutorial is complete.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (GameData.Instance.isTutorialCompleted())    
            GameData.Instance.setAndroidBackButtonAction(ClosePopup);
        
        // Refreshes an already set skill, since SetSkill skips a repeat of the same skill.
        if (skill)
        {
            refresh();
        }

        if (TopBarHandlerRef != null)
        {
            TopBarHandlerRef.SetUpgradeFillActive(true);
        }
    }

    /// <summary>
    /// Clears the top bar XP preview, touching GameData only when its instance exists.
    /// </summary>
    protected virtual void OnDisable()
    {
        gameObject.SetActive(false);
        if (GameData.Instance)
        {
            GameData.Instance.setTopBarAfterClosedUpgrade();
            GameData.Instance.setTopBarUpgradedXp(0);
        }
    }
}
