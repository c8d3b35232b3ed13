/*
 * Runs a chest-opening reward screen. Each time the panel is enabled, it rolls skill cards for the
 * first config in ChestsConfigs and credits their tokens to GameData at once. It also works out
 * gem or coin refunds for token rolls that land on fully collected skills. TapToOpenClicked plays
 * the chest animation and schedules staggered card and currency appearances, followed by the
 * Continue button. OnContinue pays the chest's coins and refunds, runs ContinueButtonAction once
 * and may load SceneToLoad. Disabling with more configs queued drops the first one and re-enables
 * the panel next frame, so queued chests open one after another.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class ChestOpeningPanelHandler : MonoBehaviour {

    /// <summary>
    /// Size of the card pool built in Awake; a config's DisplayedCardsAmount must not exceed it,
    /// because OnEnable and TapToOpenClicked index SkillCardHandlers by the displayed count.
    /// </summary>
    private const int MAX_CARD_AMOUNT = 7;
    /// <summary>
    /// Each card's particle effect is placed at local z = -15 inside its card (see
    /// delayedAppearAnimation).
    /// </summary>
    private const float pickupRowOffset = 15f;
    /// <summary>
    /// Uniform local scale given to every spawned card particle effect.
    /// </summary>
    private const float unlockRowParticlesMin = 5f;

    /// <summary>
    /// Queue of chests to open; only index 0 is in use (getCurrentChestConfig), and OnDisable
    /// removes it while more remain.
    /// </summary>
    public List<TokenCurrencyChest> ChestsConfigs;
    public GridLayoutGroup TokensGridLayoutGroup;
    public GameObject CurrencyObject;
    public Text CurrencyText;
    public GameObject ContinueButton;
    public GameObject DoubleChestButton;
    /// <summary>
    /// Invoked at most once by OnContinue, which then clears it.
    /// </summary>
    public System.Action ContinueButtonAction;
    public GameObject TapToOpen;
    public ParticleSystem SplendorParticles;
    public GameObject ChestsParent;
    public GameObject CardsGrid;
    public GameObject SkillCardPrefab;
    public Button FadeButton;
    public GameObject BonusGemsParent;
    public Text BonusGemsAmountText;
    /// <summary>
    /// When true, OnEnable reports the chest as a purchase; AnotherChestClicked clears it before
    /// the ad-granted reroll, and OnDisable sets it back to true once the last queued config
    /// closes.
    /// </summary>
    public bool SendPurchaseAnalytics = true;
    /// <summary>
    /// Each chest model is matched to the current config by GameObject name.
    /// </summary>
    public List<GameObject> ChestsForAnimation;

    /// <summary>
    /// When nonzero, calculateSkillCardsAmounts caps tokens per card at this value and replaces the
    /// refund totals; OnContinue resets it to 0.
    /// </summary>
    public int ForcedTokensCount;

    public SoundIds ShowCardsSound;

    /// <summary>
    /// Hides the another-chest button for one showing; OnContinue resets it.
    /// </summary>
    [HideInInspector]
    public bool SkipDoubleChestButtonOnce;

    /// <summary>
    /// Fixed pool of card views created in Awake and reused by every opening; only the first
    /// displayedCardsAmount entries are active.
    /// </summary>
    private List<SkillCardHandler> SkillCardHandlers;
    /// <summary>
    /// Rarity weights copied from the current config on each enable; used both to pick card
    /// rarities and to spread extra tokens over the picked cards.
    /// </summary>
    private Dictionary<RarityIds, float> raritiesFrequencies;
    /// <summary>
    /// Set once the ad reward was requested; delayedContinueButtonShow then no longer offers the
    /// another-chest button.
    /// </summary>
    private bool doubleRewardClicked;
    /// <summary>
    /// Parallel to selectedSkillCardsAmounts: entry i there is the token count shown on card i
    /// here.
    /// </summary>
    private List<Skill> selectedSkillCards;
    private List<int> selectedSkillCardsAmounts;
    private int displayedCardsAmount;
    /// <summary>
    /// Refund totals are kept fractional and rounded up with CeilToInt only when shown or paid.
    /// </summary>
    private int amountOfRefundedCards;
    private float amountOfRefundedGems;
    private float amountOfRefundedCoins;

    /// <summary>
    /// Added to this GameObject on the first card appearance and reused afterwards.
    /// </summary>
    private AudioSource TokensAudioSource;
    /// <summary>
    /// Handle on the polling loop, so AnotherChestClicked can stop it.
    /// </summary>
    private Coroutine anotherChestButtonRoutine;

    public string SceneToLoad = "MainMenu";

    /// <summary>
    /// Particle effects spawned per card, destroyed by DestroyUnusedCardEffects on Continue or
    /// another chest.
    /// </summary>
    private List<GameObject> cardEffects = new List<GameObject>();
    
     /// <summary>
     /// Builds the pool of seven card instances under CardsGrid. CurrencyObject is moved to the
     /// last sibling so the coin tile sits after every card in the grid.
     /// </summary>
     protected virtual void Awake() {
        SkillCardHandlers = new List<SkillCardHandler>();

        for(int i = 0; i < MAX_CARD_AMOUNT; ++i) {
            GameObject cardPrefabCopy = GameObject.Instantiate(SkillCardPrefab, CardsGrid.transform, false) as GameObject;
            SkillCardHandlers.Add(cardPrefabCopy.GetComponent<SkillCardHandler>());
        }

        CurrencyObject.transform.SetAsLastSibling();
    }

    protected virtual void OnEnable() {
        GameData.Instance.disableAndroidBackButton();

        // Re-read on every enable because OnDisable may have advanced ChestsConfigs to a different
        // chest.
        raritiesFrequencies = new Dictionary<RarityIds, float> {
                { RarityIds.COMMON, getCurrentChestConfig().CommonTokenFrequency },
                { RarityIds.RARE, getCurrentChestConfig().RareTokenFrequency },
                { RarityIds.EPIC, getCurrentChestConfig().EpicTokenFrequency },
                { RarityIds.GALACTIC, getCurrentChestConfig().GalacticTokenFrequency }
            };

        // The cards are rolled here, before the player taps, and calculateSkillCardsAmounts
        // already credits the tokens to GameData.
        selectedSkillCards = selectSkillCards();
        selectedSkillCardsAmounts = calculateSkillCardsAmounts(selectedSkillCards);
        // Can be lower than the config's DisplayedCardsAmount, even zero, when too few skills are
        // eligible.
        displayedCardsAmount = selectedSkillCards.Count;

        TokensGridLayoutGroup.enabled = true;
        BonusGemsParent.SetActive(false);
        CurrencyObject.SetActive(false);

        if(!getCurrentChestConfig().isNotShowingChest) {
            TapToOpen.SetActive(true);
        }

        // Grid constraint from the card count: 4 or 5 cards give (n+2)/2 = 3, 6 or 7 give 4; three
        // or fewer use 4.
        if(displayedCardsAmount > 3) {
            TokensGridLayoutGroup.constraintCount = (displayedCardsAmount + 2) / 2;
        } else {
            TokensGridLayoutGroup.constraintCount = 4;
        }

        // Shown cards start at zero scale; delayedAppearAnimation tweens them up to 1.
        for(int i = 0; i < displayedCardsAmount; ++i) {
            SkillCardHandlers[i].gameObject.transform.localScale = Vector3.zero;
        }

        for(int i = 0; i < SkillCardHandlers.Count; ++i) {
            SkillCardHandlers[i].gameObject.SetActive(i < displayedCardsAmount);
        }

        SplendorParticles.Play();

        // All chest models are hidden first, so only the one whose name matches the current config
        // is visible.
        ChestsForAnimation.ForEach(x => x.gameObject.SetActive(false));
        if(!getCurrentChestConfig().isNotShowingChest) {
            GameObject chestForAnimation = ChestsForAnimation.Find(x => x.name.Equals(getCurrentChestConfig().name));
            if(chestForAnimation != null) {
                chestForAnimation.SetActive(true);
                Animation a = chestForAnimation.GetComponent<Animation>();
                // safety measure in case <Open> on animation plays at the same time as object being activated
                a.clip.SampleAnimation(chestForAnimation, 0);
            }

            // The chest pops in from zero scale. Stopping first cancels any leftover tween, such
            // as the shrink started by delayedContinueButtonShow during a previous opening.
            ChestsParent.transform.localScale = Vector3.zero;
            iTween.Stop(ChestsParent);

            iTween.ScaleTo(ChestsParent, iTween.Hash(
                "scale", new Vector3(1, 1, 1),
                "time", .6f,
                "islocal", true,
                "easetype", iTween.EaseType.easeOutBack,
                "delay", 0.02f
            ));
        }

        // Buttons stay hidden until delayedContinueButtonShow reveals them.
        ContinueButton.SetActive(false);
        DoubleChestButton.SetActive(false);
        FadeButton.enabled = false;

        if(SendPurchaseAnalytics) {
            SWRVE.SendPurchase(getCurrentChestConfig().ChestName, "HC", getCurrentChestConfig().GemsCost, 1);
        }

        if(!getCurrentChestConfig().isNotShowingChest) {
            AudioManager.Instance.playSound(getCurrentChestConfig().ChestShowSound);
        }

        // Saves the tokens already credited during the roll above.
        GameData.Instance.savePlayerData();

        // Configs that hide the chest skip the tap step and open immediately.
        if(getCurrentChestConfig().isNotShowingChest) {
            TapToOpenClicked();
        }
    }

    /// <summary>
    /// Always the head of the queue; ChestsConfigs must not be empty.
    /// </summary>
    protected TokenCurrencyChest getCurrentChestConfig() {
        return ChestsConfigs[0];
    }

    /// <summary>
    /// The GameData check skips this when GameData no longer exists. The reopen coroutine runs on
    /// GameData because Unity cannot start a coroutine on this object while it is inactive.
    /// </summary>
    public void OnDisable() {
        if(GameData.Instance) {
            GameData.Instance.setAndroidBackButtonAction(null);
            if(ChestsConfigs.Count > 1) {
                ChestsConfigs.RemoveAt(0);
                GameData.Instance.StartCoroutine(openAnotherChest());
            } else {
                SendPurchaseAnalytics = true;
            }
        }
    }

    /// <summary>
    /// Waits one frame before reactivating, so OnEnable runs again for the new head config.
    /// </summary>
    private IEnumerator openAnotherChest() {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        gameObject.SetActive(true);
    }

    public void TapToOpenClicked() {
        TapToOpen.SetActive(false);
        SplendorParticles.Stop();
        // The grid is switched off one frame later: layout places the cards once, then the tweens
        // in delayedAppearAnimation can move them without the layout overriding their positions.
        StartCoroutine(delayedGridLayoutGroupDisable());
        GameObject chestForAnimation = ChestsForAnimation.Find(x => x.name.Equals(getCurrentChestConfig().name));
        // Falls back to 1 s when no chest model matches; otherwise it is the clip length plus 0.05
        // s, and 0 when the chest is hidden.
        float animationTime = 1f;
        if(chestForAnimation != null) {
            Animation animation = chestForAnimation.GetComponent<Animation>();
            animationTime = animation.clip.length + 0.05f;
            animation.Play();
        }
        if(!getCurrentChestConfig().isNotShowingChest) {
            AudioManager.Instance.playSound(getCurrentChestConfig().ChestOpenSound);
        } else {
            AudioManager.Instance.playSound(ShowCardsSound);
        }

        float appearDelay = 0.4f;
        if(getCurrentChestConfig().isNotShowingChest) {
            animationTime = 0f;
        }

        // Card i starts at animationTime + 0.4·i; with a 1 s clip that gives 1.05 s, 1.45 s, 1.85
        // s and so on.
        for(int i = 0; i < displayedCardsAmount; ++i) {
            StartCoroutine(delayedAppearAnimation(SkillCardHandlers[i].gameObject, i, animationTime + i * appearDelay));
        }

        // The coin tile appears only when the chest coins plus the coin refund are nonzero. It
        // takes the stagger slot after the last card and gets index displayedCardsAmount, which
        // delayedAppearAnimation treats as the currency tile.
        if(getCurrentChestConfig().CoinsAmount + amountOfRefundedCoins != 0) {
            CurrencyObject.SetActive(true);
            CurrencyObject.transform.localScale = Vector3.zero;
            StartCoroutine(delayedAppearAnimation(CurrencyObject, displayedCardsAmount, animationTime + displayedCardsAmount * appearDelay));
            CurrencyText.text = "x " + (getCurrentChestConfig().CoinsAmount + amountOfRefundedCoins).ToString();
        }

        // Continue shows 1 s after the last stagger slot: 3 cards with a 1.05 s clip gives 0.4·3 +
        // 1 + 1.05 = 3.25 s.
        StartCoroutine(delayedContinueButtonShow(appearDelay * displayedCardsAmount + 1.0f + animationTime));

        // Card contents are filled in now, while the cards are still at zero scale.
        for(int i = 0; i < selectedSkillCards.Count; ++i) {
            int amount = selectedSkillCardsAmounts[i];
            SkillCardHandlers[i].SetMultipleAmount(amount);
            SkillCardHandlers[i].setSkill(selectedSkillCards[i]);
            SkillCardHandlers[i].Refresh();
        }

        GameData.Instance.SendSkillStatusEvent();
    }

    private IEnumerator delayedGridLayoutGroupDisable() {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        TokensGridLayoutGroup.enabled = false;
    }

    /// <summary>
    /// After the delay, shrinks the chest away, shows Continue and any bonus gems, then decides
    /// whether to offer the another-chest button or the tutorial hand.
    /// </summary>
    private IEnumerator delayedContinueButtonShow(float delay) {
        yield return new WaitForSeconds(delay);
        iTween.Stop(ChestsParent);

        iTween.ScaleTo(ChestsParent, iTween.Hash(
            "scale", new Vector3(0, 0, 0),
            "time", .6f,
            "islocal", true,
            "easetype", iTween.EaseType.easeInBack,
            "delay", 0.02f
        ));

        ContinueButton.SetActive(true);
        if(amountOfRefundedGems > 0) {
            BonusGemsParent.SetActive(true);
            // Shown rounded up, matching the amount OnContinue and AnotherChestClicked pay out.
            BonusGemsAmountText.text = Mathf.CeilToInt(amountOfRefundedGems).ToString();
        }
        if(GameData.Instance.isTutorialCompleted()) {
            // No another-chest offer in the scene named "MainMenu", or once the ad reward was
            // already used.
            bool isHawkwindScene = SceneManager.GetActiveScene().name == "MainMenu";
            if(!isHawkwindScene && !doubleRewardClicked) {
                if(SkipDoubleChestButtonOnce) {
                    DoubleChestButton.SetActive(false);
                } else {
                    anotherChestButtonRoutine = StartCoroutine(updateAnotherChestButton());
                }
            }
        } else {
            // While the tutorial is not completed, the tutorial hand points at Continue instead.
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
            TutorialManager.Instance.SetTutorialHand(ContinueButton, new Vector2(0.35f, 0));
        }
    }

    /// <summary>
    /// Shows the button only while a rewarded video is available, rechecking every 250 ms. Runs
    /// until AnotherChestClicked stops it or the object is deactivated.
    /// </summary>
    private IEnumerator updateAnotherChestButton() {
        while(true) {
            DoubleChestButton.SetActive(AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo());
            yield return CoroutineUtils.General.WaitFor250Ms;
        }
    }

    /// <summary>
    /// Pays out and zeroes the current refunds first, because the reroll in OnEnable resets the
    /// refund totals through calculateSkillCardsAmounts.
    /// </summary>
    public void AnotherChestClicked() {
        DestroyUnusedCardEffects();
        doubleRewardClicked = true;
        DoubleChestButton.SetActive(false);
        if(anotherChestButtonRoutine != null) {
            StopCoroutine(anotherChestButtonRoutine);
            anotherChestButtonRoutine = null;
        }
        if(amountOfRefundedGems > 0) {
            GameData.Instance.addGems(Mathf.CeilToInt(amountOfRefundedGems), "ChestRefund", true);
        }
        if(amountOfRefundedCoins > 0) {
            GameData.Instance.addCoins(Mathf.CeilToInt(amountOfRefundedCoins), "ChestRefund", true);
        }
        amountOfRefundedGems = 0;
        amountOfRefundedCoins = 0;

        var auxDict = new Dictionary<string, string>();
        auxDict.Add("where", "anotherChest");
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_reward", auxDict);
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_show", auxDict);
        // On success, toggling the panel off and on runs OnDisable and then OnEnable, which rolls
        // a new set of cards without reporting a purchase.
        AdvertisementManager.Instance.ShowRewardedVideo((bool success) => {
            //SWRVE Events
            SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
            builder.AddParam("placement", "reward");
            builder.AddParam("type", "anotherChest");
            builder.AddParam("success", success ? 1 : 0);
            SWRVE.SendEvent("ads.watch", builder);

            if(success) {
                gameObject.SetActive(false);
                SendPurchaseAnalytics = false;
                gameObject.SetActive(true);
            }
        });
    }

    /// <summary>
    /// After the delay, scales the object to 1, tilts it and spins it back, and flies it from the
    /// grid origin to its laid-out position. It then spawns a particle effect and plays sounds.
    /// particlesIndex is the card index, or displayedCardsAmount for the coin tile.
    /// </summary>
    private IEnumerator delayedAppearAnimation(GameObject targetObject, int particlesIndex, float delay) {
        yield return new WaitForSeconds(delay);

        iTween.ScaleTo(targetObject.gameObject, iTween.Hash(
            "scale", new Vector3(1, 1, 1),
            "time", .3f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBack
        ));

        // Integer Random.Range(0, 2) returns 0 or 1, so sign is -1 or +1 and the start tilt is 30
        // to 45 degrees either way.
        float sign = Random.Range(0, 2) * 2 - 1;
        float rotationAngle = sign * (30 + Random.Range(0, 15.0f));
        targetObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationAngle));

        iTween.RotateTo(targetObject.gameObject, iTween.Hash(
            "rotation", new Vector3(0, 0, 0),
            "time", .5f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBack
        ));

        // Captures the position the grid computed before the card is moved to x = 0, y = 0, so
        // MoveTo flies it back there.
        Vector3 targetPosition = targetObject.transform.localPosition;
        targetObject.transform.localPosition = new Vector3(0, 0, targetPosition.z);

        iTween.MoveTo(targetObject.gameObject, iTween.Hash(
            "position", targetPosition,
            "time", .5f,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBack
        ));

        RaritySpecs raritySpecs = null;
        GameObject cardEffect;
        // Indices past the selected cards mean the coin tile, which gets gold particles and the
        // fly-in sound.
        if(particlesIndex < selectedSkillCards.Count) {
            raritySpecs = ListConfig<RaritySpecs, RarityIds>.getSpecs(selectedSkillCards[particlesIndex].UpgradePrices);
            // The particle prefab is chosen by appending the rarity spec's id to the resource
            // path.
            cardEffect = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_" + raritySpecs.id)) as GameObject;
            cardEffects.Add(cardEffect);
        } else {
            cardEffect = Instantiate(Resources.Load("Effects/Particles/CardOpeningParticles_Gold")) as GameObject;
            cardEffects.Add(cardEffect);
        }

        cardEffect.transform.SetParent(targetObject.transform);
        cardEffect.transform.localPosition = new Vector3(0.0f, 0.0f, -pickupRowOffset);
        cardEffect.transform.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
        cardEffect.transform.localScale = new Vector3(unlockRowParticlesMin, unlockRowParticlesMin, unlockRowParticlesMin);

        if(TokensAudioSource == null) {
            TokensAudioSource = gameObject.AddComponent<AudioSource>() as AudioSource;
        }

        SoundIds soundId = raritySpecs == null ? SoundIds.AU_FLY_IN : raritySpecs.ShowSoundId;

        SoundSpecs SfxSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(soundId);

        // Up to three sounds per card: the rarity show sound (or fly-in), an immediate additional
        // sound, and a delayed one, each only when sound is enabled.
        if(GameData.Instance.isSoundEnabled()) {
            TokensAudioSource.outputAudioMixerGroup = SfxSpecs.audioMixerGroup;
            TokensAudioSource.PlayOneShot(SfxSpecs.sounds[0]);
        }


        if(GameData.Instance.isSoundEnabled() && raritySpecs != null && raritySpecs.AdditionalSoundId != SoundIds.SOUND_NONE) {
            SoundSpecs SfxSpecsbis = ListConfig<SoundSpecs, SoundIds>.getSpecs(raritySpecs.AdditionalSoundId);
            TokensAudioSource.outputAudioMixerGroup = SfxSpecsbis.audioMixerGroup;
            TokensAudioSource.PlayOneShot(SfxSpecsbis.sounds[0]);
        }


        // The delayed sound plays only with a positive delay and a sound other than SOUND_NONE.
        if(GameData.Instance.isSoundEnabled() && raritySpecs != null && raritySpecs.AdditionalDelayedSoundId != SoundIds.SOUND_NONE && raritySpecs.DelayOfTheSound > 0) {
            StartCoroutine(DelayedSoundPlayRoutine(raritySpecs.AdditionalDelayedSoundId, raritySpecs.DelayOfTheSound));
        }


    }


    private IEnumerator DelayedSoundPlayRoutine(SoundIds DelayedSoundToPlay, float Delay) {

        yield return new WaitForSeconds(Delay);
        AudioManager.Instance.playSound(DelayedSoundToPlay);
    }


    /// <summary>
    /// Keeps only lottery-eligible skills, preserving their order.
    /// </summary>
    private List<Skill> getAvailableSkillsInRarity(List<Skill> skills) {
        List<Skill> filtered = new List<Skill>();
        for(int i = 0; i < skills.Count; ++i) {
            if(isSkillAvailableForLottery(skills[i])) {
                filtered.Add(skills[i]);
            }
        }
        return filtered;
    }

    /// <summary>
    /// Buckets every skill by its UpgradePrices rarity and then filters each bucket. A rarity other
    /// than these four keys would make the indexer throw KeyNotFoundException.
    /// </summary>
    private Dictionary<RarityIds, List<Skill>> getAvailableSkills() {
        PioneerSkills allSkills = GameData.Instance.getSkills();

        Dictionary<RarityIds, List<Skill>> skillsByRarity = new Dictionary<RarityIds, List<Skill>> {
            { RarityIds.COMMON, new List<Skill>() },
            { RarityIds.RARE, new List<Skill>() },
            { RarityIds.EPIC, new List<Skill>() },
            { RarityIds.GALACTIC, new List<Skill>() }
        };

        foreach(KeyValuePair<string, Skill> s in allSkills.SkillsDictionary) {
            skillsByRarity[s.Value.UpgradePrices].Add(s.Value);
        }

        return new Dictionary<RarityIds, List<Skill>> {
            { RarityIds.COMMON, getAvailableSkillsInRarity(skillsByRarity[RarityIds.COMMON]) },
            { RarityIds.RARE, getAvailableSkillsInRarity(skillsByRarity[RarityIds.RARE]) },
            { RarityIds.EPIC, getAvailableSkillsInRarity(skillsByRarity[RarityIds.EPIC]) },
            { RarityIds.GALACTIC, getAvailableSkillsInRarity(skillsByRarity[RarityIds.GALACTIC]) },
        };
    }

    /// <summary>
    /// Eligible means unlocked, still missing tokens, not at max level, and in a category the
    /// current chest does not ban.
    /// </summary>
    private bool isSkillAvailableForLottery(Skill skill) {
        return !skill.IsLocked() && !skill.AreAllTokensFound() && !skill.IsMaxLevel() && !getCurrentChestConfig().BannedCategories.Contains(skill.Category);
    }

    /// <summary>
    /// Uniform pick; returns null on an empty list.
    /// </summary>
    private Skill pickRandomSkillFromList(List<Skill> skills) {
        if(skills.Count == 0) {
            return null;
        }

        int skillIndex = Random.Range(0, skills.Count);
        return skills[skillIndex];
    }

    /// <summary>
    /// Picks a rarity through Utils.PickRandomIndex over the weights of rarities that still have
    /// candidates and a positive frequency, then picks a skill uniformly within that rarity.
    /// </summary>
    private Skill selectSkillCard(Dictionary<RarityIds, List<Skill>> availableSkills) {
        List<RarityIds> availableRarities = new List<RarityIds>();
        List<float> weights = new List<float>();

        foreach(KeyValuePair<RarityIds, List<Skill>> kvp in availableSkills) {
            if(kvp.Value.Count > 0 && raritiesFrequencies[kvp.Key] > 0) {
                availableRarities.Add(kvp.Key);
                weights.Add(raritiesFrequencies[kvp.Key]);
            }
        }

        // e.g. all skills enhanced to max
        if(availableRarities.Count == 0) {
            return null;
        }

        int raritySelection = Utils.PickRandomIndex(weights);
        RarityIds selectedRarity = availableRarities[raritySelection];

        Skill skillSelection = pickRandomSkillFromList(availableSkills[selectedRarity]);

        if(skillSelection != null) {
            // Removing the pick means one chest never shows the same skill twice.
            removeSkillFromAvailableList(skillSelection, availableSkills);
        }

        return skillSelection;
    }

    private void removeSkillFromAvailableList(Skill skill, Dictionary<RarityIds, List<Skill>> availableSkills) {
        foreach(KeyValuePair<RarityIds, List<Skill>> kvp in availableSkills) {
            if(kvp.Value.Contains(skill)) {
                kvp.Value.Remove(skill);
                return;
            }
        }
    }

    /// <summary>
    /// During the tutorial, adds at most one guaranteed skill: PassiveIncreasedHealth if the player
    /// has no token and level 0 for it, otherwise HealthPack under the same test.
    /// </summary>
    private List<Skill> selectTutorialChestSkills(Dictionary<RarityIds, List<Skill>> availableSkills) {
        List<Skill> selectedSkill = new List<Skill>();
        Skill upgrade1Skill = GameData.Instance.getSkills().PassiveIncreasedHealth;
        Skill upgradeTutorialSkill = GameData.Instance.getSkills().HealthPack;

        if(GameData.Instance.getTokenCount(upgrade1Skill.Id) < 1 && GameData.Instance.getSkillLevel(upgrade1Skill.Id) == 0) {
            selectedSkill.Add(upgrade1Skill);
            removeSkillFromAvailableList(upgrade1Skill, availableSkills);
        } else {
            if(GameData.Instance.getTokenCount(upgradeTutorialSkill.Id) < 1 && GameData.Instance.getSkillLevel(upgradeTutorialSkill.Id) == 0) {
                selectedSkill.Add(upgradeTutorialSkill);
                removeSkillFromAvailableList(upgradeTutorialSkill, availableSkills);
            }
        }

        return selectedSkill;
    }

    /// <summary>
    /// Tutorial picks come first, then cards are drawn until the config's DisplayedCardsAmount is
    /// reached or nothing eligible is left.
    /// </summary>
    private List<Skill> selectSkillCards() {
        Dictionary<RarityIds, List<Skill>> availableSkills = getAvailableSkills();
        List<Skill> selectedSkill = new List<Skill>();

        if(!GameData.Instance.isTutorialCompleted()) {
            selectedSkill = selectTutorialChestSkills(availableSkills);
        }

        // For example, DisplayedCardsAmount 3 with one tutorial card leaves 2 to draw.
        int toPick = getCurrentChestConfig().DisplayedCardsAmount - selectedSkill.Count;

        for(int i = 0; i < toPick; ++i) {
            Skill skillSelection = selectSkillCard(availableSkills);
            if(skillSelection != null) {
                selectedSkill.Add(skillSelection);
            } else {
                // no more skills to pick
                break;
            }
        }

        return selectedSkill;
    }

    /// <summary>
    /// Credits one token per selected card, then distributes TotalTokenAmount minus the card count
    /// by per-card weight. A roll that lands on a completed card, or any roll when no cards were
    /// picked, becomes a refund instead. The refund is in gems when the chest costs gems and in
    /// coins otherwise.
    /// </summary>
    private List<int> calculateSkillCardsAmounts(List<Skill> selectedSkills) {
        List<int> amounts = new List<int>();
        for(int i = 0; i < selectedSkills.Count; ++i) {
            amounts.Add(1);
            GameData.Instance.addTokens(selectedSkills[i].Id, 1);
        }

        List<float> oneFrequencies = calculateCardNormalizedFrequencies(selectedSkills);
        // Zero or negative when the cards already use up the token total; the loop then does
        // nothing.
        int toPick = getCurrentChestConfig().TotalTokenAmount - amounts.Count;

        amountOfRefundedCards = 0;
        amountOfRefundedGems = 0;
        amountOfRefundedCoins = 0;

        // Each refunded roll is worth the chest price divided by its tokens; 50 gems over 10
        // tokens gives 5 gems per roll.
        float refundValuePerToken = (float)getCurrentChestConfig().GemsCost / getCurrentChestConfig().TotalTokenAmount;
        float refundValuePerTokenCoins = (float)getCurrentChestConfig().CoinsCost / getCurrentChestConfig().TotalTokenAmount;

        for(int i = 0; i < toPick; ++i) {
            int toPickIndex = Utils.PickRandomIndex(oneFrequencies);

            // Completion is rechecked after every addTokens, so a card that fills up mid-loop
            // turns later rolls on it into refunds. The Count check comes first, so an empty list
            // is never indexed.
            if(selectedSkills.Count == 0 || selectedSkills[toPickIndex].AreAllTokensFound()) {
                amountOfRefundedCards++;
                if(getCurrentChestConfig().GemsCost > 0) {
                    amountOfRefundedGems += refundValuePerToken;
                } else { 
                    amountOfRefundedCoins += refundValuePerTokenCoins;
                }
            } else {
                // With a cap set, rolls on a card already at the cap give neither a token nor a
                // refund.
                if(ForcedTokensCount == 0 || (ForcedTokensCount > 0 && amounts[toPickIndex] < ForcedTokensCount)) {
                    amounts[toPickIndex]++;
                    GameData.Instance.addTokens(selectedSkills[toPickIndex].Id, 1);
                }
            }
        }

        // With a cap set, a gem refund is replaced by ForcedTokensCount rolls' worth: a cap of 3
        // at 5 gems per roll gives 15.
        if(amountOfRefundedGems > 0 && ForcedTokensCount != 0) {
            amountOfRefundedGems = ForcedTokensCount * refundValuePerToken;
        }

        // Only chests that also grant coins have their gem refund scaled down.
        if(getCurrentChestConfig().CoinsAmount > 0) {
            considerCoinsAmountForGemsRefund();
        }

        if(amountOfRefundedCoins > 0 && ForcedTokensCount != 0) {
            amountOfRefundedCoins = ForcedTokensCount * refundValuePerTokenCoins;
        }

        return amounts;
    }

    /// <summary>
    /// Splits each rarity's weight evenly among the selected cards of that rarity that still miss
    /// tokens. With two incomplete rare cards and a rare weight of 20, each gets 10. A completed
    /// card still gets its rarity's share when others in that rarity are incomplete; it gets 0 only
    /// when none are.
    /// </summary>
    private List<float> calculateCardNormalizedFrequencies(List<Skill> selectedSkills) {
        Dictionary<RarityIds, int> howMany = new Dictionary<RarityIds, int>();
        howMany[RarityIds.COMMON] = 0;
        howMany[RarityIds.RARE] = 0;
        howMany[RarityIds.EPIC] = 0;
        howMany[RarityIds.GALACTIC] = 0;
        for(int i = 0; i < selectedSkills.Count; ++i) {
            if(!selectedSkills[i].AreAllTokensFound()) {
                howMany[selectedSkills[i].UpgradePrices]++;
            }
        }

        List<float> oneFrequencies = new List<float>();
        for(int i = 0; i < selectedSkills.Count; ++i) {
            RarityIds rarity = selectedSkills[i].UpgradePrices;
            float oneFrequency = 0;

            if(howMany[rarity] != 0) {
                oneFrequency = raritiesFrequencies[rarity] / howMany[rarity];
            }

            oneFrequencies.Add(oneFrequency);
        }

        return oneFrequencies;
    }

    public void ClosePanel() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pays the chest coins and the rounded-up refunds, runs the one-shot action, saves, and
    /// changes scene only if SceneToLoad is not already active. It then resets the one-showing
    /// options.
    /// </summary>
    public void OnContinue() {
        DestroyUnusedCardEffects();
        GameData.Instance.addCoins(getCurrentChestConfig().CoinsAmount, getCurrentChestConfig().ChestName, true);

        if(amountOfRefundedGems > 0) {
            GameData.Instance.addGems(Mathf.CeilToInt(amountOfRefundedGems), "ChestRefund", true);
        }
        if(amountOfRefundedCoins > 0) {
            GameData.Instance.addCoins(Mathf.CeilToInt(amountOfRefundedCoins), "ChestRefund", true);
        }

        if(ContinueButtonAction != null) {
            ContinueButtonAction();
            ContinueButtonAction = null;
        }

        GameData.Instance.savePlayerData();
        if(SceneManager.GetActiveScene().name != SceneToLoad) {
            // Time scale is restored to 1 before the transition.
            Time.timeScale = 1;
            TransitionManager.Instance.transitionTo(SceneToLoad);
        }

        ForcedTokensCount = 0;
        SkipDoubleChestButtonOnce = false;
        if(!GameData.Instance.isTutorialCompleted()) {
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Counts 100 coins as one gem and scales the gem refund by (GemsCost - coin value in gems) /
    /// GemsCost, floored at 0. With GemsCost 50 and 1050 coins, 10.5 truncates to 10, newRefund is
    /// 40, and a 10-gem refund becomes 10/50·40 = 8.
    /// </summary>
    private void considerCoinsAmountForGemsRefund() {
        float oneHCCoinAmount = 100;
        int chestCoinsAmount = getCurrentChestConfig().CoinsAmount;
        int chestGemsCost = getCurrentChestConfig().GemsCost;
        float numberOfGemsForCoins = chestCoinsAmount / oneHCCoinAmount;
        int newRefund = chestGemsCost - (int)numberOfGemsForCoins;
        newRefund = System.Math.Max(newRefund, 0);

        amountOfRefundedGems = (amountOfRefundedGems / chestGemsCost) * newRefund;
    }

    /// <summary>
    /// Closing last lets OnDisable advance the chest queue after the rewards are paid.
    /// </summary>
    public void OnContinueClicked() {
        GameData.Instance.setAndroidBackButtonAction(null);
        OnContinue();
        ClosePanel();
    }

    /// <summary>
    /// Effects already destroyed compare equal to null under Unity's overloaded check and are
    /// skipped.
    /// </summary>
    private void DestroyUnusedCardEffects() {
        for(int i = 0; i < cardEffects.Count; i++) {
            if(cardEffects[i] != null) {
                GameObject.Destroy(cardEffects[i]);
            }
        }
    }
}
