/*
 * Builds and drives the trophy room. Start lays out one tile per displayed trophy in a
 * horizontally scrolling grid three rows high, and hides legacy trophies the player has not
 * reached. It then records the first visible tile of the bronze, silver and gold tiers and pairs
 * each tier with a navigation bar button. Scrolling updates the active tier button from the
 * viewport position, while scrollToTile jumps to a tile and pauses those updates until the scroll
 * handler reports completion. OnEnable refreshes tiles, shows pending collection rewards and
 * offers, and subscribes to trophy claims, which OnDisable undoes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrophyRoomPanelHandler : MonoBehaviour
{
    public Transform TrophyTilesParent;
    public TrophyTileHandler TrophyTileTemplate;
    public List<Trophy> DisplayedTrophies;
    /// <summary>
    /// Holds only visible tiles, in the order of DisplayedTrophies; hidden legacy tiles are
    /// instantiated but never added, so every lookup below ignores them.
    /// </summary>
    private List<TrophyTileHandler> trophyTiles; 
    /// <summary>
    /// Holds the first visible tile of each tier: its x position marks where that tier's section
    /// begins for updateNavigationBar, and it is the fallback target of getFirstTrophyReadyToClaim.
    /// </summary>
    private Dictionary<TrophyTier, RectTransform> firstTilesOfTier; 
    private Dictionary<TrophyTier, NavigationButton> tiersNavigationButtons;

    public ScrollToObjectHandler scrollTo;
    public MenuNavigationBar navigationBar;
    public AchievementRewardPanel trophyRewardPanel;
    public RectTransform scrollboxViewport;
    public TutorialTrophyRoom TutorialTrophyRoom;
    public RectTransform PercentageHint;
    
    
    private UnityEngine.UI.ScrollRect scroll;
    private Vector2 tileSize;

    /// <summary>
    /// Limits the automatic percentage hint in scrollToTile to once per lifetime of this component.
    /// </summary>
    private bool showedAutoHintThisSession;

    [SerializeField]
    private ShopOfferPopupHandler specialOfferPopup;
    private int trophyOfferFrequency1;
    private int trophyOfferFrequency2;
    
    /// <summary>
    /// Cleared while a programmatic scroll runs so updateNavigationBar does not override the button
    /// chosen by scrollToTile; the onCompleteScrolling callback sets it again.
    /// </summary>
    private bool scrollEnabled = true;

    void Start()
    {
        scroll = scrollTo.GetComponent<UnityEngine.UI.ScrollRect>();
        scroll.onValueChanged.AddListener(updateNavigationBar);
        // The parameterless overload is assigned here so that navigation updates resume once the
        // scroll handler finishes.
        scrollTo.onCompleteScrolling = SetEnableScrollUpdate;

        // Every tile is assumed to share the template's size, and all layout below is computed
        // from it.
        tileSize = TrophyTileTemplate.GetComponent<RectTransform>().rect.size;

        trophyTiles = new List<TrophyTileHandler>();

        var disableWhenInvisible = GetComponent<DisableWhenInvisibleOnScroll>();
        var trophies = GameData.Instance.getTrophies();

        // The index of a given tile considers that some of the trophies are not visible.This index is used to calculate the tile's postition in the scroll panel
        var tileDisplayIndex = -1;
        var lockedTrophiesCount = 0;
        for (var i = 0; i < DisplayedTrophies.Count; i++)
        {
            TrophyTileHandler newTile = Instantiate(TrophyTileTemplate, TrophyTilesParent);
            newTile.setTrophy(DisplayedTrophies[i]);
            
            // Hide legacy unachieved trophies
            if (newTile.Trophy.Legacy && GameData.Instance.GetTrophyProgress(newTile.Trophy) < newTile.Trophy.TargetValueProgress)
            {
                // Counted so that the content width set below covers only visible tiles.
                lockedTrophiesCount++;
                newTile.gameObject.SetActive(false);
                continue;
            }
            
            tileDisplayIndex++;

            // Tiles fill columns from top to bottom, three per column. For example, display index
            // 4 lands in column 1, row 1, at x = 1 × width + 0.5 × width = 1.5 × width and y =
            // −height.
            var newPos = new Vector2((tileDisplayIndex / 3) * tileSize.x + (tileSize.x * 0.5f), (tileDisplayIndex % 3) * -tileSize.y);
            newTile.transform.localPosition = newPos;
            
            // Tapping a tile's percentage button moves the shared hint onto that tile.
            newTile.PercentageHintClicked += setPercentageHint;

            trophyTiles.Add(newTile);
            // Registered with DisableWhenInvisibleOnScroll; its Init is called only after all
            // tiles have been added.
            disableWhenInvisible.ElementsToDisable.Add(newTile.GetComponent<RectTransform>());
            newTile.Refresh();
        }

        firstTilesOfTier = new Dictionary<TrophyTier, RectTransform>();

        // First throws when a tier has no visible tile, so each of the three tiers needs at least
        // one non-hidden trophy in DisplayedTrophies.
        firstTilesOfTier.Add(trophies.BronzeTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.BronzeTier)).GetComponent<RectTransform>());
        firstTilesOfTier.Add(trophies.SilverTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.SilverTier)).GetComponent<RectTransform>());
        firstTilesOfTier.Add(trophies.GoldTier, trophyTiles.First(x => x.Trophy.Tier.Equals(trophies.GoldTier)).GetComponent<RectTransform>());

        tiersNavigationButtons = new Dictionary<TrophyTier, NavigationButton>();

        // The bar's first three buttons are taken as bronze, silver and gold, in that order.
        tiersNavigationButtons.Add(trophies.BronzeTier, navigationBar.NavigationButtons[0]);
        tiersNavigationButtons.Add(trophies.SilverTier, navigationBar.NavigationButtons[1]);
        tiersNavigationButtons.Add(trophies.GoldTier, navigationBar.NavigationButtons[2]);

        // Content width is a whole number of columns of visible tiles: 10 visible tiles give
        // ceil(10 / 3) = 4 columns, so 4 tile widths.
        TrophyTilesParent.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.CeilToInt((DisplayedTrophies.Count - lockedTrophiesCount) / 3f) * tileSize.x, 0);

        // Unity calls OnEnable before Start, so on the first enable trophyTiles is still null
        // there; the initial scroll and tutorial start happen here instead.
        scrollToTile(getFirstTrophyReadyToClaim());

        disableWhenInvisible.Init();
        initTutorial();
    }

    void initTutorial()
    {
        // Starts only after the main tutorial is finished and while the trophy room tutorial is
        // not; if the FinishTutorial trophy has no visible tile, nothing starts.
        if (GameData.Instance.isTutorialCompleted() && GameData.Instance.tutorialTrophyRoomCompleted == false)
        {
            var trophyTile = trophyTiles.Find(x => x.Trophy.Equals(GameData.Instance.getTrophies().FinishTutorial));
            if (trophyTile != null)
            {
                TutorialTrophyRoom.ClaimReward = trophyTile.ClaimParent.GetComponentInChildren<UnityEngine.UI.Button>().gameObject;
                TutorialTrophyRoom.FirstTrophy = trophyTiles.Find(x => x.Trophy.Equals(GameData.Instance.getTrophies().FinishTutorial)).gameObject;
                scrollToTile(trophyTile);
                TutorialTrophyRoom.gameObject.SetActive(true);
                TutorialTrophyRoom.StartTutorial(this);
            }
        }
    }

    public void ShowInfoPopup()
    {
        // The info popup stays blocked until the trophy room tutorial is completed.
        if (GameData.Instance.tutorialTrophyRoomCompleted == false)
        {
            return;
        }

        MenuStateManager menuStateManager = FindObjectOfType<MenuStateManager>();
        menuStateManager.TrophyInfoPopup.SetActive(true);
    }

    void OnEnable()
    {
        SWRVE.SendEvent("menu.enterTrophyRoom");

        if (GameData.Instance.tutorialTrophyRoomCompleted)
        {
            // FirstOrDefault yields a default pair with a null key when no tier has a reward
            // unlocked, which the null check below catches; only the first matching tier is shown.
            var firstKeyOfTrophyCollectionRewardReady = GameData.Instance.FinishedTrophiesAmount.FirstOrDefault(x => GameData.Instance.GetRewardUnlockedByTrophies(x.Key)).Key;
            if (firstKeyOfTrophyCollectionRewardReady != null)
            {
                ShowTrophyCollectionReward(firstKeyOfTrophyCollectionRewardReady);
            }   
        }
        
        // These blocks are skipped on the first enable, before Start has built the tiles.
        if (trophyTiles != null)
        {
            scrollToTile(getFirstTrophyReadyToClaim());
        }

        if (trophyTiles != null)
        {
            for (var i = 0; i < trophyTiles.Count; i++)
            {
                trophyTiles[i].Refresh();
            }    
        }

        if (trophyTiles != null)
        {
            initTutorial();
        }

        // Paired with the unsubscribe in OnDisable so that claims are handled only while the panel
        // is enabled.
        TrophiesManager.TrophyClaimed += TrophyClaimed;

        // Offer thresholds come from remote platform-specific settings and default to 3 and 5 when
        // none are set.
        trophyOfferFrequency1 = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "TrophyOfferFrequency1", 3);
        trophyOfferFrequency2 = SWRVE.GetPlatformSpecificResourceAttribute<int>("SpecialOffer", "TrophyOfferFrequency2", 5);
        showTrophyOfferIfNeeded();
    }    
    
    void OnDisable()
    {
        if (TutorialTrophyRoom.isActiveAndEnabled)
        {
            TutorialTrophyRoom.DeactivateTutorial();
        }
        TrophiesManager.TrophyClaimed -= TrophyClaimed;
    }

    private void TrophyClaimed(Trophy trophy)
    {
        ShowTrophyReward(trophy);
        // Claiming changes the tier's finished count, so tiles that unlock after a number of
        // trophies are refreshed to update their locked text and state.
        updateLockedTrophyTiles();
    }

    private void updateLockedTrophyTiles()
    {
        for (var i = 0; i < trophyTiles.Count; i++)
        {
            if (trophyTiles[i].Trophy.AmountOfTrophiesToUnlock != 0)
            {
                trophyTiles[i].Refresh();
            }
        }
    }

    private void ShowTrophyCollectionReward(TrophyTier tier)
    {
        var skill = GameData.Instance.GetRewardUnlockedByTrophies(tier);
        if (skill != null)
        {
            var amountForSkill = GameData.Instance.GetAmountOfTrophiesToUnlockedSkill(skill);
            // The localisation key is the tier name id with its "TROPHY_" prefix removed, e.g.
            // "TROPHY_GOLD" gives "TROPHY_UNLOCK_REWARD_GOLD". The text receives the tier colour
            // as RGBA hex and the trophy count needed for the skill.
            var message = String.Format(Localizer.text("TROPHY_UNLOCK_REWARD_" + tier.NameId.Replace("TROPHY_", String.Empty)),
                ColorUtility.ToHtmlStringRGBA(tier.TextColor), amountForSkill);

            trophyRewardPanel.ShowCollectionReward(skill, message);
        }
    }
    
    private void ShowTrophyReward(Trophy trophy)
    {
        // When the tier also unlocks a skill, the claim and the collection reward are shown
        // together; otherwise only the trophy reward is shown.
        var skill = GameData.Instance.GetRewardUnlockedByTrophies(trophy.Tier);
        if (skill != null)
        {
            var amountForSkill = GameData.Instance.GetAmountOfTrophiesToUnlockedSkill(skill);
            var message = String.Format(Localizer.text("TROPHY_UNLOCK_REWARD_" + trophy.Tier.NameId.Replace("TROPHY_", String.Empty)),
                ColorUtility.ToHtmlStringRGBA(trophy.Tier.TextColor), amountForSkill);

            trophyRewardPanel.ShowCollectionAndTrophyReward(skill, trophy, message);
        }
        else
        {
            trophyRewardPanel.ShowTrophyReward(trophy);
        }
    }

    /// <summary>
    /// This public parameterless form is used as the onCompleteScrolling callback.
    /// </summary>
    public void SetEnableScrollUpdate()
    {
        SetEnableScrollUpdate(true);
    }

    void SetEnableScrollUpdate(bool isEnabled)
    {
        scrollEnabled = isEnabled;
    }

    private void updateNavigationBar(Vector2 position) 
    {
        if (scrollEnabled == false)
        {
            return;
        }
        
        // Computes the content-space x half a tile right of the viewport centre. With content at x
        // −1000, an 800-wide viewport and 200-wide tiles, it is 1000 + 400 + 100 = 1500, which
        // selects silver if silver starts at 1100 and gold at 2300.
        var silverTierX = -TrophyTilesParent.localPosition.x + (scrollboxViewport.rect.size.x * 0.5f) + (tileSize.x * 0.5f);

        var trophies = GameData.Instance.getTrophies();

        if (silverTierX < firstTilesOfTier[trophies.SilverTier].localPosition.x)
        {
            navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.BronzeTier]);
        }
        else if (silverTierX < firstTilesOfTier[trophies.GoldTier].localPosition.x)
        {
            navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.SilverTier]);
        }
        else
        {
            navigationBar.ChangeActiveButton(tiersNavigationButtons[trophies.GoldTier]);
        }
    }

    /// <summary>
    /// Returns the first visible tile ready to claim, in display order, from the given tier, or
    /// from any tier when tier is null. If none is ready, it falls back to the first tile of that
    /// tier, or of bronze for null.
    /// </summary>
    private TrophyTileHandler getFirstTrophyReadyToClaim(TrophyTier tier = null)
    {
        for (var i = 0; i < trophyTiles.Count; i++)
        {
            var trophy = trophyTiles[i].Trophy;
            if (trophy.Tier.Equals(tier) || tier == null)
            {
                if (trophy.IsReadyToClaim())
                {
                    return trophyTiles[i];
                }
            }
        }

        if (tier == null)
        {
            return firstTilesOfTier[GameData.Instance.getTrophies().BronzeTier].GetComponent<TrophyTileHandler>();
        }

        return firstTilesOfTier[tier].GetComponent<TrophyTileHandler>();
    }

    private void scrollToTile(TrophyTileHandler trophyTile)
    {
        // The button is set directly and navigation updates are paused, so scroll events during
        // the move don't switch it to a neighbouring tier.
        navigationBar.ChangeActiveButton(tiersNavigationButtons[trophyTile.Trophy.Tier]);
        scrollTo.ScrollHorizontally(trophyTile.GetComponent<RectTransform>());
        SetEnableScrollUpdate(false);

        // The hint shows automatically at most once per component lifetime, only after the trophy
        // room tutorial and while no silver trophy is finished.
        if (GameData.Instance.tutorialTrophyRoomCompleted && showedAutoHintThisSession == false && GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().SilverTier] == 0)
        {
            setPercentageHint(trophyTile);
            showedAutoHintThisSession = true;
        }
    }

    private void setPercentageHint(TrophyTileHandler trophyTile)
    {
        // The single hint object is reparented onto the tile and centred there; SineMovement's
        // start point is reset so its motion runs around the new spot.
        PercentageHint.SetParent(trophyTile.transform);
        PercentageHint.anchoredPosition = Vector3.zero;
        PercentageHint.GetComponent<SineMovement>().ResetInitialPosition();
        // Toggling the hint inactive and then active re-runs its enable logic even when it is
        // already visible.
        PercentageHint.gameObject.SetActive(false);
        PercentageHint.gameObject.SetActive(true);
    }

    public void ScrollToTier(TrophyTier tier)
    {
        scrollToTile(getFirstTrophyReadyToClaim(tier));
    }

    void showTrophyOfferIfNeeded()
    {
        var skills = GameData.Instance.getSkills();
        var trophies = GameData.Instance.getTrophies();
        // Counts completed trophies across the whole trophy dictionary, not only the displayed
        // ones.
        var completedTrophies = trophies.TrophiesDictionary.Count(x => x.Value.IsProgressCompleted());
        var lastCompletedTrophies = GameData.Instance.GetTrophyOfferShownAmount();
        var lastCompletedTrophies2 = GameData.Instance.GetTrophy2OfferShownAmount();

        // Fires after trophyOfferFrequency1 new completions since the recorded amount: with 4
        // recorded, 7 now and a frequency of 3, 7 − 4 = 3, so the offer triggers and 7 becomes the
        // new baseline.
        if (GameData.Instance.tutorialTrophyRoomCompleted && completedTrophies - lastCompletedTrophies >= trophyOfferFrequency1)
        {
            // The baseline is saved even when the skill check below blocks the popup, so the next
            // check waits for a further batch of completions.
            GameData.Instance.SetTrophyOfferShownAmount(completedTrophies);
            GameData.Instance.savePlayerData();

            // The popup only shows while both MachineGun and HandCannon are still locked.
            if(skills.MachineGun.IsLocked() && skills.HandCannon.IsLocked())
            {
                specialOfferPopup.SetDisplayedOffer(ShopOffersManager.Instance.ShopOffersList[17]);
                specialOfferPopup.MainObject.SetActive(true);
            }
        }
    }
}
