/*
 * Drives the main menu scene. On Start it shows at most one of a galaxy reset popup, a tutorial
 * step or the offer, rate and level-up popups, then applies remote config and sends analytics.
 * Update handles the back key, Facebook login state changes, the double-tap timer and server ban
 * and login-elsewhere notices, and GameData events trigger the not-enough-currency popup. Facebook
 * login chains into a SWIM login whose callbacks upload, download or log out. MenuPanelsManager on
 * the same GameObject performs every panel switch, and PopupScreen is shared by all modal dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Swim.Social;

//Manages the different states of the main view of the game. Initializes and controls interactions between the different systems.
public class MenuStateManager : MonoBehaviour
{
    public PopupHandler PopupScreen;

    public MenuPanel mainPanel;
    public MenuNavigationBar navigationBar;
    public NavigationButton playButton;
    public TutorialAbilityUpgrade TutorialAbilityUpgrade;
    public TutorialGearUpgrade TutorialUpgradeGear;

    public TutorialDailyReward TutorialDailyReward;
    public GameObject TutorialXeldarEscape;

    public FreeChestsHandler FreeChestsHandler;

    /// <summary>
    /// When false, NotEnoughCurrency ignores all currency shortage events.
    /// </summary>
    public bool notEnoughCurrencyActive = true;
    public ShopOfferPopupHandler ShopOfferPopup;
    public GameObject RateUsPopup;

    public GameObject UpdateGamePopup;

    private MenuPanelsManager _panelsManager;
    public LevelUpRewardPanel LevelUpPopup;
    public GameObject PanelRestoreInfo;
    public GameObject endlessModePopup;
    /// <summary>
    /// Facebook login state seen at the last accepted change; Update compares it each frame to
    /// detect login or logout.
    /// </summary>
    bool previousFBLoggedIn;

    /// <summary>
    /// Set by ToggleFacebookLoginLogout before a login so that Update starts SWIM registration once
    /// the login completes.
    /// </summary>
    bool loginWithFBToSWIM = false;

    /// <summary>
    /// Lets UserLogout run once per registration attempt, so the error callback and the logout
    /// button cannot both log out and send the event.
    /// </summary>
    bool logoutSemaphore = false;

    /// <summary>
    /// Seconds left during which ToggleFacebookLoginLogout ignores taps; Update counts it down in
    /// unscaled time.
    /// </summary>
    float fbLoginLogoutDoubleTapPreventTime;

    public ShopPanelHandler ShopPanelHandler;
    public NavigationButton ShopButton;

    public MenuPanel liveEventsPanel;
    public NavigationButton liveEventsButton;

    public NotEnoughCurrencyPopup NotEnoughCurrencyPopUp;

    public GameObject TrophyInfoPopup;

    /// <summary>
    /// Makes sure the login-from-another-device delegate is assigned only once, on the first frame
    /// the connection service exists.
    /// </summary>
    bool checkinFromAnotherDeviceHandlingOn = false;
    /// <summary>
    /// Makes sure the ban popup is shown only once per scene.
    /// </summary>
    bool swimPlayerBanCheckHandled = false;

    /// <summary>
    /// Resources path of the galaxy reset popup prefab, which is created under the same parent as
    /// UpdateGamePopup.
    /// </summary>
    public string galaxyResetPopupPrefabPath;

    protected virtual void Start()
    {
        Input.multiTouchEnabled = false;
        Time.timeScale = 1f;
        Resources.UnloadUnusedAssets();
        _panelsManager = GetComponent<MenuPanelsManager>();
        GameData.Instance.setAndroidBackButtonAction(null);

        // Background connection checks are off until the tutorial is done.
        if (GameData.Instance.isTutorialCompleted() == false) GetComponent<CheckInternetConnection>().enabled = false;

        int lastMissionOfTheGalaxy = GameData.Instance.getCampaign().GetTotalDefinedMissions() - 1;
        bool playerCompletedPreviousGalaxy = GameData.Instance.getSessionLevel() == lastMissionOfTheGalaxy && GameData.Instance.CompletedCurrentLevelFirstTime;
        // Only the first matching branch runs, so a fresh player sees one tutorial step per menu
        // entry in the order ability, gear, then daily reward, and offer popups wait until all of
        // them are done.
        if (GameData.Instance.getShouldShowGalaxyResetPopup())
        {
            GameObject popup = 
                Instantiate(Resources.Load(galaxyResetPopupPrefabPath), UpdateGamePopup.transform.parent) as GameObject;
            popup.SetActive(true);
        }
        else if (!GameData.Instance.tutorialAbilityUpgradeCompleted)
        {
            TutorialAbilityUpgrade.gameObject.SetActive(true);
        }
        else if (!GameData.Instance.tutorialGearUpgradeCompleted)
        {
            TutorialUpgradeGear.gameObject.SetActive(true);
        }
        else if (!GameData.Instance.tutorialDailyRewardsCompleted)
        {
            // Chests are set up before the daily reward tutorial is shown; the check below covers
            // players who already finished that tutorial.
            FreeChestsHandler.InitFreeChests();
            TutorialDailyReward.gameObject.SetActive(true);
        }
        else if (canShowPopups())
        {
            showPopupsIfPossible();
        }

        if (GameData.Instance.tutorialDailyRewardsCompleted && FreeChestsHandler != null)
        {
            FreeChestsHandler.InitFreeChests();
        }

		previousFBLoggedIn = FBManager.IsLoggedIn;

        // A remote config flag can turn off both the background connection check and the
        // no-connection popup.
        if (SWRVE.GetResourceAttribute<bool>("SWIM", "DisableInternetConnectionPopup", false))
        {        
            GetComponent<CheckInternetConnection>().checkConnectionInTheBackground = false;
            GetComponent<CheckInternetConnection>().showNoConnectionPopup = false;
        }

        SWRVE.SendEvent("menu.enterMain");
        SWRVE.SendUserAttributes(true);

        ShowUpdatePopupIfNeeded();

        // Live event sessions open on the live events panel through the black-screen transition.
        if (GameData.Instance.isLiveEventSession())
        {
            changePanel(liveEventsPanel, liveEventsButton);
        }

        Utils.FixTapSwipeProblem();
    }

    /// <summary>
    /// At most one popup opens per run, in priority order: shop offer, achievement offer, rate us,
    /// then level up.
    /// </summary>
    private IEnumerator showPopupsIfPossibleCoroutine()
    {
        if (canShowPopups())
        {
            // Runs first so an expired achievement offer is marked seen before a new one is
            // picked.
            updateAchievementOfferTimeout();
            
            ShopOffer offer = getShopOfferToDisplay();
            // Called only when there is no shop offer, because picking an achievement offer
            // removes it from the queue and saves player data.
            ShopOffer achievementOffer = offer == null ? getAchievementOfferToDisplay() : null;

            if (offer != null)
            {
                // Waits one frame at a time until the shop manager exists and is initialized
                // before the offer popup is filled in.
                while (ShopManager.Instance == null || !ShopManager.Instance.IsInitialized())
                {
                    yield return CoroutineUtils.General.WaitForEndOfFrame;
                }

                ShopOfferPopup.transform.localScale = new Vector3(1f, 1f, 1f);
                ShopOfferPopup.SetDisplayedOffer(offer);
                ShopOfferPopup.MainObject.SetActive(true);
            }
            else if (achievementOffer != null)
            {
                while (ShopManager.Instance == null || !ShopManager.Instance.IsInitialized())
                {
                    yield return CoroutineUtils.General.WaitForEndOfFrame;
                }

                ShopOfferPopup.transform.localScale = new Vector3(1f, 1f, 1f);
                ShopOfferPopup.SetDisplayedOffer(achievementOffer);
                ShopOfferPopup.SetHeaderText(achievementOffer.Name);
                ShopOfferPopup.MainObject.SetActive(true);
            }
            else if (shouldShowRateUsPopup())
            {
                RateUsPopup.SetActive(true);
            }
            else if (shouldShowLevelUpPopup()) 
            {
         
				LevelUpPopup.Show();
                    
    
            }
        }
    }

    /// <summary>
    /// Handle of the running popup coroutine, kept so that it can be stopped by a panel change or a
    /// restart.
    /// </summary>
    private Coroutine _showPopupsIfPossibleCoroutine;
    
    private void showPopupsIfPossible()
    {
        // Stops any earlier run so only one popup coroutine is active at a time.
        StopPopupsCoroutine();
        _showPopupsIfPossibleCoroutine = StartCoroutine(showPopupsIfPossibleCoroutine());
    }
    
    public void StopPopupsCoroutine()
    {
        if (_showPopupsIfPossibleCoroutine != null)
        {
            StopCoroutine(_showPopupsIfPossibleCoroutine);
        }
    }
    
    public bool canShowPopups()
    {
        return GameData.Instance.isTutorialCompleted();
    }

    void ShowUpdatePopupIfNeeded()
    {
        if (GameData.Instance.shouldGameAskForUpdate() && GameData.Instance.isTutorialCompleted())
        {
            UpdateGamePopup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The 1000 ms wait uses real time, so it is not affected by Time.timeScale; the end-of-frame
    /// wait lets the new panel draw before the black screen lifts.
    /// </summary>
    private IEnumerator changePanelCoroutine(MenuPanel panel, NavigationButton button)
    {
        TransitionManager.Instance.setBlackScreen(true);

        yield return CoroutineUtils.Realtime.WaitFor1000Ms;

        _panelsManager.ChangeActivePanel(panel);
        navigationBar.ChangeActiveButton(button);

        yield return CoroutineUtils.General.WaitForEndOfFrame;

        TransitionManager.Instance.setBlackScreen(false);
    }

    void changePanel(MenuPanel panel, NavigationButton button)
    {        
        StartCoroutine(changePanelCoroutine(panel, button));
    }

    void OnEnable()
    {
        GameData.Instance.TutorialCompleted += TutorialCompleted;
        GameData.Instance.NotEnoughGems += NotEnoughGems;
        GameData.Instance.NotEnoughCoins += NotEnoughCoins;

        // Both offer entrance counters go up by one each time this component is enabled.
        GameData.Instance.SetMenuEntrancesCounterOffer1(GameData.Instance.GetMenuEntrancesCounterOffer1() + 1);
        GameData.Instance.SetMenuEntrancesCounterOffer2(GameData.Instance.GetMenuEntrancesCounterOffer2() + 1);
        if (ShopManager.Instance)
        {               
            // Points the shop manager at this scene's chest opening panel when the shop manager
            // already exists.
            ShopManager.Instance.ChestOpeningPanel = ShopPanelHandler.chestOpeningPanel;
        }
    }

    void OnDisable()
    {
        // Unsubscribes only while GameData.Instance is present.
        if (GameData.Instance)
        {
            GameData.Instance.TutorialCompleted -= TutorialCompleted;
            GameData.Instance.NotEnoughGems -= NotEnoughGems;
            GameData.Instance.NotEnoughCoins -= NotEnoughCoins;
        }
    }

    void NotEnoughGems(int lackOfGems)
    {
        NotEnoughCurrency(lackOfGems, GameCurrency.GEMS);
    }

    void NotEnoughCoins(int lackOfCoins)
    {
        NotEnoughCurrency(lackOfCoins, GameCurrency.COINS);
    }

    /// <summary>
    /// If the popup's showPopup flag is set, the popup opens and the flag is cleared; if not, the
    /// flag is set and a timer clears it after timeToDeactivate seconds.
    /// </summary>
    void NotEnoughCurrency(int lackOfCoins, GameCurrency currency)
    {
        if (notEnoughCurrencyActive)
        {
            if (NotEnoughCurrencyPopUp.showPopup)
            {
                NotEnoughCurrencyPopUp.ShowCurrencyPopup(lackOfCoins, currency);
                NotEnoughCurrencyPopUp.SetActivePopUpFlag(false);
            }
            else
            {
                NotEnoughCurrencyPopUp.SetActivePopUpFlag(true);
                // Restarting the timer means repeated shortage events keep the flag set until
                // timeToDeactivate seconds after the last one.
                if (notEnoughCoroutine != null)
                {
                    StopCoroutine(notEnoughCoroutine);
                }
                notEnoughCoroutine = DeactivePopup();
                StartCoroutine(notEnoughCoroutine);
            }
        }
    }

    System.Collections.IEnumerator notEnoughCoroutine = null;

    IEnumerator DeactivePopup()
    {
        yield return new WaitForSeconds(NotEnoughCurrencyPopUp.timeToDeactivate);
        NotEnoughCurrencyPopUp.SetActivePopUpFlag(false);
    }

    void TutorialCompleted()
    {
        ShowUpdatePopupIfNeeded();
        showPopupsIfPossible();
    }

    /// <summary>
    /// Queued analytics events are sent before the store page opens and the app quits, so the
    /// update event reaches the server.
    /// </summary>
    public void OnUpdateGameClick()
    {
        SWRVE.SendEvent("menu.gotoGameUpdate");

        SwrveComponent.Instance.SDK.SendQueuedEvents();

        Application.OpenURL(GameData.GetStoreGameURL());
        Utils.ForceQuit();
    }

    /// <summary>
    /// Runs only in the MainMenu scene; any open popup is closed first so this notice replaces it.
    /// Reconnect restarts the SWIM login and then reloads the main menu, and Exit quits.
    /// </summary>
    private void CheckInFromAnotherDeviceDelegate()
    {
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            if (PopupScreen.IsOpened())
            {
                PopupScreen.ClosePopup();
            }
            PopupScreen.ShowPopup(
                Localizer.text("OTHER_ACCOUNT_LOGIN"),
                Localizer.text("OTHER_ACCOUNT_LOGIN_POPUP"),
                "OTHER_ACCOUNT_LOGGEDIN",
                Localizer.text("RECONNECT"),
                 Localizer.text("EXIT"),
                 null, null,
                 false, false, false,

             () => SWIMManager.Instance.LoginService.Restart(AfterRestart),
                () => Utils.ForceQuit());
                
        }
    }

    void AfterRestart()
    {

        TransitionManager.Instance.transitionTo("MainMenu");
    }

    /// <summary>
    /// Example: reward given up to level 3 gives rewardedLevel 4, so a player at level 4 or above
    /// gets the popup and a player at level 3 does not; the debug flag always blocks it.
    /// </summary>
    private bool shouldShowLevelUpPopup()
    {
        int rewardedLevel = GameData.Instance.getPlayerLevelRewardGiven()+1;
        int playerLevel = GameData.Instance.getPlayerLevel();
		if (rewardedLevel > playerLevel || GameData.Instance.DebugDisableLevelUpPopup)
		{
			return false;
		}
		return true;
    }


    private ShopOffer getShopOfferToDisplay()
    {
        // Old offers are discarded before a new special offer is generated, and the offer is
        // returned only if canOfferBeShownAsPopup accepts it.
        ShopOffersManager.Instance.DiscardOldShopOffers();

        ShopOffer recommendedOffer = null;
		PioneerSkills playerSkills = GameData.Instance.getSkills();

        recommendedOffer = ShopOffersManager.Instance.GenerateSpecialOffer();

        if (canOfferBeShownAsPopup(recommendedOffer)) //If there is an offer check if it fulfills conditions to show
        {
            return recommendedOffer;
        }

        return null;
    }

    /// <summary>
    /// A new achievement offer is picked only when none is current or the current one is already in
    /// the seen special offers (see updateAchievementOfferTimeout). If the head of the queue was
    /// already shown as a popup, it stays at the front and null is returned.
    /// </summary>
    private ShopOffer getAchievementOfferToDisplay()
    {
        if (string.IsNullOrEmpty(
            GameData.Instance.CurrentlyDisplayedAchievementOffer)
            || GameData.Instance.GetSeenSpecialOfferIds().Contains(GameData.Instance.CurrentlyDisplayedAchievementOffer))
        {
            if (GameData.Instance.AchievementOffersToShow.Count > 0 &&
                !GameData.Instance.GetSeenOfferPopups().Contains(GameData.Instance.AchievementOffersToShow[0]))
            {
                
                string firstOfferId = GameData.Instance.AchievementOffersToShow[0];
                // The id is taken off the queue, made current, time stamped and marked seen, and
                // all of this is saved before the offer object is built.
                GameData.Instance.AchievementOffersToShow.RemoveAt(0);

                GameData.Instance.CurrentlyDisplayedAchievementOffer = firstOfferId;
                GameData.Instance.AchievementOfferTimestamp = Utils.getSystemTimestamp();
                GameData.Instance.AddSeenOfferPopup(firstOfferId);
                GameData.Instance.savePlayerData();
                
                ShopOffer showAchievementOffer = ShopOffersManager.Instance.GenerateAchievementOffer(firstOfferId);

                return showAchievementOffer;
            }
        }
        return null;
    }

    /// <summary>
    /// Example with the default of 24 * 3600 = 86400 seconds: a stamp of 1000 and a current time of
    /// 90000 give 89000 passed and diff -2600. The offer then expires, is added to the seen special
    /// offers and the current id is cleared.
    /// </summary>
    private void updateAchievementOfferTimeout()
    {
        int achievementOfferTime = SWRVE.GetResourceAttribute<int>("AchievementOffers", "AchievementOfferDurationSeconds", 24 * 3600);
        long timePassed =  Utils.getSystemTimestamp() - GameData.Instance.AchievementOfferTimestamp;
        long diffTime = achievementOfferTime - timePassed;
        if (diffTime <= 0)
        {
            GameData.Instance.AchievementOfferTimestamp = 0;
            GameData.Instance.AddSeenSpecialOfferId(GameData.Instance.CurrentlyDisplayedAchievementOffer);
            GameData.Instance.CurrentlyDisplayedAchievementOffer = string.Empty;
        }
    }

    /// <summary>
    /// Example: counter 7 and interval 5 store 2 through the setter, save and return true; a
    /// counter of 4 leaves state unchanged and returns false.
    /// </summary>
    private bool checkOfferAvailability(int counter, int interval, ShopOffer offer, System.Action<int> counterSetter)
    {

		if (counter >= interval)
		{
			
			counterSetter(counter - interval);
            GameData.Instance.savePlayerData();
			return true;
		}
		
		
		return false;
    }

    bool canOfferBeShownAsPopup(ShopOffer offer) //check if popup conditions are valid for this offer
    {
        List<ShopOffer> recommendedOfferList = new List<ShopOffer>();
        // Only the first entry of ShopOffersList can pass this check; any other offer returns
        // false.
        recommendedOfferList.Add(ShopOffersManager.Instance.ShopOffersList[0]); 
        if (!recommendedOfferList.Contains(offer))
        {
            return false;
        }

        bool bestValueOfferIsValid = false;
        bool isFirstLaunch = false;
        bool popupOfferIsValid = false;
        bool minMissionRestrictionIsMet = false;

        if (offer == ShopOffersManager.Instance.ShopOffersList.First(x => x.ProductSuffix == suffix.welcome_offer))
        {
            // With the default of 4, missionToShowAt is 3, so the welcome offer shows only when
            // the highest completed level is exactly 3; other offers have no mission rule.
            int missionToShowAt = SWRVE.GetResourceAttribute<int>("WelcomeOffer", "ShownAfterMission", 4) - 1;
            minMissionRestrictionIsMet = GameData.Instance.getHighestCompletedLevel() == missionToShowAt;
        }
        else
        {
            minMissionRestrictionIsMet = true;
        }

        // The offer must not be among verified purchases, restored purchases or popups already
        // seen.
        bestValueOfferIsValid = !GameData.Instance.GetVerifiedPurchasesIds().Contains(offer.TransactionIdSuffix);
        isFirstLaunch = !GameData.Instance.GetRestoredPurchasesIds().Contains(offer.TransactionIdSuffix);

        popupOfferIsValid = !GameData.Instance.GetSeenOfferPopups().Contains(offer.TransactionIdSuffix); 

        bool result = bestValueOfferIsValid && isFirstLaunch && popupOfferIsValid && minMissionRestrictionIsMet;
        return result;
    }

    private bool shouldShowRateUsPopup()
    {
        // The default of 5 becomes 4, and the highest completed level must equal it exactly, so
        // the popup is offered on that one level and only if it was never seen.
        int MissionToShowAt = SWRVE.GetPlatformSpecificResourceAttribute<int>("RateUs", "ShownAfterMission", 5) - 1;
        bool isCorrectMission = GameData.Instance.getHighestCompletedLevel() == MissionToShowAt;
        bool rateUsPopupWasNotShown = GameData.Instance.SawRateUsPopup == false;

        bool result = isCorrectMission && rateUsPopupWasNotShown;
        return result;
    }

    public void ShowPopupChooseName()
    {
        // Auto close is off so that Randomize can change the name without closing the dialog; the
        // close button is turned on for dismissal.
        PopupScreen.AutoCloseOnButtonClick = false;
        PopupScreen.mainInputField.characterLimit = 12;

        PopupScreen.mainInputField.onEndEdit.AddListener(delegate (string str) {

            // A trimmed name shorter than 3 characters is replaced with the placeholder text;
            // longer names are stored trimmed, within the 12-character limit.
            if (str.Trim().Length < 3) //if the name is < 3 characters reset the name
            {
                PopupScreen.mainInputField.text = PopupScreen.mainInputFieldPlaceholder.text;
            }
            else
            {
                PopupScreen.mainInputField.text = str.Trim();
            }
            
        });


        PopupScreen.ShowPopup(Localizer.Instance.getLocalizedText("POPUP_NAME_CALL"),
                          Localizer.Instance.getLocalizedText("POPUP_NAME_INSERT"),
                          "ChangeNamePopup",
                          Localizer.Instance.getLocalizedText("POPUP_NAME_ACCEPT"),
                          Localizer.Instance.getLocalizedText("POPUP_NAME_RANDOMIZE"),
                          string.Empty,
                          GameData.Instance.getPlayerName(),
                          false, false, true, () => PopupScreen.setNewPlayerName(), () => PopupScreen.generateRandomName());
        PopupScreen.CloseButton.SetActive(true);
    }

    void RetryCheckConnection()
    {
        StartCoroutine(RetryCheckConnectionRoutine());
    }

    /// <summary>
    /// Waits 100 ms in real time, then runs the whole toggle again, including the connection check.
    /// </summary>
    private IEnumerator RetryCheckConnectionRoutine() { 
        yield return CoroutineUtils.Realtime.WaitFor100Ms;
        ToggleFacebookLoginLogout();
    }

    public void ToggleFacebookLoginLogout()
    {
        // When offline with the tutorial done, the no-connection popup is tried with a retry
        // callback, and the toggle stops only if that popup was shown. When online or still in the
        // tutorial, a pending SWIM error popup stops it instead.
        if (InternetConnectionManager.Instance.isConnected() == false && GameData.Instance.isTutorialCompleted())
        {
            CheckInternetConnection script = GetComponent<CheckInternetConnection>();
            bool popupShown = script.showPopup(RetryCheckConnection);
            if (popupShown)
            {
                return;
            }
        }
        else if (!CheckSwimErrors())
        {
            return;
        }

        // Taps within about one second of the last accepted one are ignored.
        if (fbLoginLogoutDoubleTapPreventTime > 0)
        {
            return;
        }

        fbLoginLogoutDoubleTapPreventTime = 1;

        if (FBManager.IsLoggedIn)
        {
            FBManager.FBlogout();
        }
        else
        {
            // Login is asynchronous; Update sees the state change and starts SWIM registration.
            loginWithFBToSWIM = true;
            FBManager.FBlogin();
        }
    }

    public void ShowRestoreNotification()
    {
        PanelRestoreInfo.SetActive(true);
    }

    void Update()
    {
        // The back key acts only when no popup is open, no registered back action handled it and
        // the tutorial is done.
        if (Input.GetKeyDown(KeyCode.Escape) && this.PopupScreen.gameObject.activeSelf == false && !GameData.Instance.executeAndroidBackButtonAction() && GameData.Instance.isTutorialCompleted())
        {
            if (_panelsManager.currentActivePanel == mainPanel)
            {
                // The registered back action closes the quit popup on a second back press and then
                // clears itself.
                GameData.Instance.setAndroidBackButtonAction(() => 
                {
                    PopupScreen.ClosePopup();
                    GameData.Instance.setAndroidBackButtonAction(null);
                });
                //quit popup
                PopupScreen.ShowPopup(Localizer.text("SYS_QUIT_TITLE"),
                                      Localizer.text("SYS_QUIT_MESSAGE"),
                                      Localizer.text("ApplicationQuitPopup"),
                                      Localizer.text("OK"),
                                      Localizer.text("BACK"),
                                      string.Empty,
				      string.Empty,
                                      false, false, false, () => Utils.ForceQuit(), () => GameData.Instance.setAndroidBackButtonAction(null));
            }
            else
            {
                // Goes back to the main panel straight away, without the black-screen transition
                // used by changePanel.
                _panelsManager.ChangeActivePanel(mainPanel);
                navigationBar.ChangeActiveButton(playButton);

            }

        }

        if (previousFBLoggedIn != FBManager.IsLoggedIn)
        {
            // A login is accepted only once the Facebook ID is known; until then
            // previousFBLoggedIn is not updated, so the check repeats each frame.
            if (!FBManager.IsLoggedIn || (FBManager.IsLoggedIn && !String.IsNullOrEmpty(GameData.Instance.GetPlayerFaceBookID())))
            {
                previousFBLoggedIn = FBManager.IsLoggedIn;
                var pph = FindObjectOfType<PlayerPanelHandler>();
                if (pph != null)
                {
                    pph.UpdateLoginToFacebookButtonText();
                }
                if (loginWithFBToSWIM && FBManager.IsLoggedIn)
                {
                    loginWithFBToSWIM = false;
                    BeginRegisteringWithFBAndSWIM();
                }
            }
        }

        if (SWIMManager.Instance != null && SWIMManager.Instance.ShouldUserLogoutFromFacebook)
        {
            FBManager.FBlogout();
            SWIMManager.Instance.ShouldUserLogoutFromFacebook = false;
        }

        // The timer stops once it goes below zero, usually a little under zero.
        if (fbLoginLogoutDoubleTapPreventTime >= 0)
        {
            fbLoginLogoutDoubleTapPreventTime -= Time.unscaledDeltaTime;
        }

        if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null)
        {
            if (!checkinFromAnotherDeviceHandlingOn)
            {
                SWIMManager.Instance.ConnectionService.LoginFromAnotherDevice = CheckInFromAnotherDeviceDelegate;
                checkinFromAnotherDeviceHandlingOn = true;
            }

            // The ban popup waits until no other popup is active.
            if (SWIMManager.Instance.ConnectionService.SwimPlayerIsBanned && !swimPlayerBanCheckHandled && !PopupScreen.gameObject.activeInHierarchy)
            {
                SwimPlayerBanCheckPopup();
                swimPlayerBanCheckHandled = true;
            }
        }
    }

    void SwimPlayerBanCheckPopup()
    {
        if (!PopupScreen.gameObject.activeInHierarchy)
        {
            // Back key and back button are disabled and auto close is off, so only OK closes the
            // popup; Report Issue sends the server's ban report and leaves it open.
            ErrorReporting ErrorReportingRef = PopupScreen.GetComponent<ErrorReporting>();

            PopupScreen.DisableAndroidBackButton();            

            PopupScreen.ShowPopup(
                                Localizer.text("INFO"),
                                      Localizer.text("PLAYER_BANNED") + "\n(error: 2.403.90)",
                                      "BAN_REPORT",
                                      Localizer.text("OK"),
                                      string.Empty,
                                      Localizer.text("REPORT_ISSUE"),
                                      null,
                                      false, true, false,
                                      () => { 
                                          
                                           PopupScreen.ClosePopup(); 
                                      },
                                      null,
                                 () => { 
                                          ErrorReportingRef.ReportIssue("2.403.90",
                                              SWIMManager.Instance.ConnectionService.SwimPlayerBannedReport);
                                      });

            PopupScreen.AutoCloseOnButtonClick = false;
            PopupScreen.BackButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Callbacks are set before the Facebook login is sent to SWIM: on success the local profile is
    /// uploaded, on error Facebook is logged out, and on conflict the player chooses which profile
    /// to keep.
    /// </summary>
    void BeginRegisteringWithFBAndSWIM()
    {
        logoutSemaphore = true;
        SWIMManager.Instance.LoginService.LoginErrorOccured = LoginErrorOccured;
        SWIMManager.Instance.LoginService.ConflictOccured = ConflictOccured;
        SWIMManager.Instance.LoginService.LoginSuccessfull = UploadToRemoteProfileAction;
        SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.Initial, GameData.Instance.GetPlayerFaceBookID());
    }

    void LoginErrorOccured()
    {        
        FBManager.FBlogout();
    }

    void ConflictOccured()
    {
        PopupScreen.ShowPopup(Localizer.text("FACEBOOK"),
                              Localizer.text("FACEBOOK_CONTINUE_PROGRESS"),
                              "FACEBOOK_PROGRESS_POPUP",
                              Localizer.text("YES"),
                               Localizer.text("LOG_OUT"),
                              null, null,
                              false, false, false,

            () => {
                // Choosing Yes logs in again to continue with the remote profile; success
                // downloads it and an error logs the user out.
                SWIMManager.Instance.LoginService.LoginSuccessfull = DownloadRemoteProfileAction;
                SWIMManager.Instance.LoginService.LoginErrorOccured = UserLogout;
                SWIMManager.Instance.LoginService.LoginWithFacebook(LoginType.ContinueWithRemoteProfile, GameData.Instance.GetPlayerFaceBookID());

                SWRVE.EventBuilder yesChoice = new SWRVE.EventBuilder();
				yesChoice.AddParam("choice", "yes");
				SWRVE.SendEvent("profile.syncpopup",yesChoice);
             

            }, () => {
                UserLogout();
            });
    }

    static void UploadToRemoteProfileAction()
    {
        // The whole local player data goes up as base64, and both result callbacks ignore the
        // outcome.
        string profile = GameData.Instance.getPlayerDataAsBase64();
        SWIMManager.Instance.UploadProfileToRemote(profile, delegate { }, delegate { });
    }

    static void DownloadRemoteProfileAction()
    {
       

        SWIMManager.Instance.DownloadRemoteProfile(delegate(string profile)
        {
            // A non-empty remote profile replaces the local data, syncs the name and language and
            // reloads MainMenu. An empty one means no remote profile, so the local one is uploaded
            // instead.
            if (!String.IsNullOrEmpty(profile))
            {
                GameData.Instance.setPlayerDataFromBase64(profile);
                SWIMManager.Instance.ChangeName(GameData.Instance.getPlayerName());
                Localizer.Instance.loadStrings(GameData.Instance.GetPlayerLanguage());
                TransitionManager.Instance.transitionTo("MainMenu");

            }
            else
            {
                profile = GameData.Instance.getPlayerDataAsBase64();
                SWIMManager.Instance.UploadProfileToRemote(profile, delegate { }, delegate { });
                SWIMManager.Instance.ChangeName(GameData.Instance.getPlayerName());
            }
        }, delegate { });


    }

    void UserLogout()
    {
        if (logoutSemaphore)
        {
            logoutSemaphore = false;
            FBManager.FBlogout();

			SWRVE.EventBuilder logoutChoice = new SWRVE.EventBuilder();
			logoutChoice.AddParam("choice", "logout");
			SWRVE.SendEvent("profile.syncpopup",logoutChoice);
        }
    }


    /// <summary>
    /// Both OpenShop overloads switch the navigation button and the panel first, then ask the shop
    /// panel to show the given tile or currency.
    /// </summary>
    public void OpenShop(RectTransform shopTile)
    {
        changeNavigationButtonAndPanelToShop();
        ShopPanelHandler.OpenShop(shopTile);
    }

    public void OpenShop(GameCurrency currency)
    {
        changeNavigationButtonAndPanelToShop();
        ShopPanelHandler.OpenShop(currency);
    }
	
    private void changeNavigationButtonAndPanelToShop()
    {
        navigationBar.ChangeActiveButton(ShopButton);
        _panelsManager.ChangeActivePanel(ShopPanelHandler.GetComponent<MenuPanel>());        
    }
	
    /// <summary>
    /// Returns false only when SWIM has a server error, the tutorial is done and no popup is open.
    /// In that case it shows a maintenance or no-connection popup and clears the message so it
    /// appears once. Otherwise it returns true and any pending message stays.
    /// </summary>
    public bool CheckSwimErrors()
    {
        if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null && !String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage))
        {
            if (GameData.Instance.isTutorialCompleted() && !PopupScreen.gameObject.activeInHierarchy)
            {
                if (SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage == true)
                {
                    // The server message, when present, replaces the default maintenance text, and
                    // the error code is appended to the body.
                    string bodyErrorMessage = Localizer.text("SWRVE_MAINTENANCE");
                    if (!String.IsNullOrEmpty(SWIMManager.Instance.ConnectionService.ServerErrorMessage))
                    {
                        bodyErrorMessage = SWIMManager.Instance.ConnectionService.ServerErrorMessage;
                    }

                    ErrorReporting ErrorReportingRef = PopupScreen.GetComponent<ErrorReporting>();

                    PopupScreen.DisableAndroidBackButton();

                    PopupScreen.ShowPopup(
                                          Localizer.text("INFO"),
                                          bodyErrorMessage + "\n(error: 2.510.0)",                                          
                                          "SWIM_MAITANANCE",
                                          Localizer.text("EXIT"),
                                          string.Empty,      
                                          Localizer.text("REPORT_ISSUE"),
                                          null, false, true, false,
                                          () => Utils.ForceQuit(), 
                                          null,
                                          () => {
                                              ErrorReportingRef.ReportIssue("2.510.0", string.Empty);
                                              // We don't allow the popup to be closed by selecting the report button; 
                                              // only by the user's selection of the EXIT button
                                          });

                    PopupScreen.AutoCloseOnButtonClick = false;
                    PopupScreen.BackButton.gameObject.SetActive(false);


                }
                else
                {
                    ErrorReporting ErrorReportingRef = PopupScreen.GetComponent<ErrorReporting>();

                    PopupScreen.DisableAndroidBackButton();

                    PopupScreen.ShowPopup(
                                          Localizer.text("INFO") ,
                                          Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 2.100.0)",  
                                          "SWIM_MAITANANCE",
                                          Localizer.text("SYS_NO_CONNECTION_RETRY"),
                                          Localizer.text("EXIT"),
                                          Localizer.text("REPORT_ISSUE"),
                                          null, false, true, false,
                                          () => SWIMManager.Instance.StartReconnect(),
                                          null,
                                         () => { 
                                                 ErrorReportingRef.ReportIssue("2.100.0", string.Empty);
                                                 // We don't allow the popup to be closed by selecting the report button; 
                                                 // only by the user's selection of either the "retry" or "exit" button.
                                             } );

                    PopupScreen.AutoCloseOnButtonClick = false;
                    PopupScreen.BackButton.gameObject.SetActive(false);
                }

                // Cleared so the same server error does not open the popup again on the next
                // check.
                SWIMManager.Instance.ConnectionService.ServerErrorMessage = null;

                return false;
            }

        }
        return true;
    }

}
