/*
 * Drives one live-event tile in the events list. SetEvent stores the event and the shared panel
 * handler, loads the reward chest, and fills in the texts, the unlock requirements, the background
 * camera or leaderboards, and the play button. While the tile is enabled, a coroutine re-checks
 * the clock every half second. It switches the play button between disabled and active, and it
 * destroys the tile once the event's end timestamp has passed. RequirementsWasMet is set during
 * setup and then read by both the button logic and the background choice, so requirements must be
 * evaluated before those run. Environment and enemy prefabs for the background are loaded
 * asynchronously into a shared scene root and destroyed together with the tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsTileHandler : MonoBehaviour
{
    // Source Values

    [Header("Text Elements Settings")]
    public Text TypeTitleText;
    public Text ChestNameText;
    public Text DamageBonusesText;

    [Header("Play Button Settings")]
    public GameObject PlayButton;
    public Image PlayButtonBackgroundColorImage;
    public Image PlayButtonTopColorImage;
    public Color ActiveButtonBackgroundColor;
    public Color ActiveButtonForegroundColor;
    public Color DisabledButtonBackgroundColor;
    public Color DisabledButtonForegroundColor;
    public DisableableButton  DisablealbeButtonHandler;
    [Tooltip( "Reference Play Text Elememt for Button With Cost and with No cost situtation" )]
    public Text[] PlayButtonTexts;
    public Text PlayButtonEntryFeeText;
    public Text PlayButtonTimerText;
    public Image PlayButtonEntryFeeCurrencyImage;
    /// <summary>
    /// Prefab that ClickInfo instantiates under the shared main canvas. It is not an instance that
    /// lives on the tile.
    /// </summary>
    public LiveEventsInfoPanelHandler InfoPanel;

    [Header("Requirements Elements")]
    [Tooltip( "In case we want not to show the panel at all" )]
    public bool DoNotShowRequirementsPanel;
    public GameObject RequirementIconRootRef;
    public Image RequirementIconImageRef;
    public Image RequirementIconBackgroundImageRef;
    public Text RequirementTextLine1Ref;
    public Text RequirementTextLine2Ref;
    public Text RequirementTextLine3Ref;
    /// <summary>
    /// Converted to an RGBA hex string and placed inside a rich-text color tag around the required
    /// weapon level.
    /// </summary>
    public Color RequirementLevelColor;

    [Header("Panels")]
    public GameObject RequirementsPanelRoot;
    public GameObject RewardsPanelRoot;
    public GameObject LeaderboardsHoverInfoTextRef;
    public RewardProgressBar RewardProgressBarHandler;


    public GameObject LeaderboardsWrapper;
    // From design: Background Scene Elements
    [Header("Background Scene Elements")]
    public RawImage BackgroundRawImageTextureRef;

    [Header("Other")]
    public GameObject InfoButton;

    public Text[] RewardRankPoints;
    
    /// <summary>
    /// Instantiated lazily by ActivateLeaderboards. If it is left unassigned, a finished event
    /// shows no leaderboards and only its camera is turned off.
    /// </summary>
    public GameObject LeaderboardsPrefab;

    protected LiveEvent _liveEvent;
    protected DelayedButton PlayButtonHandler;
    /// <summary>
    /// Index into PlayButtonTexts of the label shown when the event is playable. It keeps its
    /// default of 0 unless the event has a positive entrance fee, in which case it becomes 1.
    /// </summary>
    int CurrentlyActiveButtonIndex;

    /// <summary>
    /// Cached and reused on every loop of TimerUpdate, so no new wait object is created per tick.
    /// </summary>
    WaitForSeconds timerUpdateWait = new WaitForSeconds(0.5f);

    // Leaderboards
    LeaderboardHandler leaderboardsPanel = null;

    // Info Button Handling
    bool InfoPanelIsOpen;

    public LiveEventsPanelHandler LiveEventsPanelHandlerReference;
    public ScrollRectExtended LeaderboardLocalScrollRectExtendedRef;
    public ScrollRectExtended LeaderboardGlobalScrollRectExtendedRef;

    protected TokenCurrencyChest RewardChest;
    protected int ChestIndex;
    LiveEventsInfoPanelHandler MyInfoPanelRef;
    protected LiveEventsAllBackgroundsHandler LiveEventsAllBackgroundsHandlerRef;
    /// <summary>
    /// Starts as true and is cleared only when the weapon requirement is not met. Both the play
    /// button state and the background camera branch depend on it.
    /// </summary>
    protected bool RequirementsWasMet;
    protected LiveEventsBackgroundHandler LiveEventsBackgroundHandlerRef;
    GameObject EnvironmentObject;
    GameObject EnemiesObject;
    GameObject CameraObject;
    
    private bool IsToBeDestroyed;
    /// <summary>
    /// Copied from the SetUpTileComponents argument so that SetUpCameraAndBackground can treat a
    /// finished event as unfinished.
    /// </summary>
    private bool DoNotCheckLiveEventsCompletionStatusForCamera;

    public GameObject LoadingIndicator;

    /// <summary>
    /// A value of -1 means the event's own eventLevel picks the background slot, the map config and
    /// the boss-fight enemies path. Any other value is used for all three instead, e.g. 0 selects
    /// Backgrounds[0] and a map config whose name ends in "01".
    /// </summary>
    public int AdditionalRenderTextureIndexToUse = -1;

    /// <summary>
    /// Becomes true in DestroyTile before Destroy runs. Unity defers the actual destruction to the
    /// end of the frame, so this lets callers tell a tile that is already on its way out from a
    /// live one.
    /// </summary>
    public bool GetIsToBeDestroyed()
    {
        return IsToBeDestroyed;
    }
    
    public void Awake()
    {
        // May be null when the scene has no such handler, in which case SetUpCameraAndBackground
        // skips all camera, leaderboard and environment setup.
        LiveEventsAllBackgroundsHandlerRef = FindObjectOfType<LiveEventsAllBackgroundsHandler>();
    }

    void ActivateLeaderboards()
    {
        // The panel is created only once. Later calls reuse the existing leaderboardsPanel.
        if ( leaderboardsPanel == null )
        {
            GameObject leaderboards = Instantiate( LeaderboardsPrefab, LeaderboardsWrapper.transform );
            leaderboardsPanel = leaderboards.GetComponent<LeaderboardHandler>();
            // Moving it to the first sibling index draws it behind the wrapper's other children.
            leaderboards.transform.SetAsFirstSibling();
            
            // Setup scroll rects
            leaderboardsPanel.GlobalScrollRectExtended.PreventHorizontalScrolling = true;
            // Both inner scroll rects have their own horizontal scrolling turned off and receive
            // the ScrollRect above the tile container as their horizontal scrolling reference.
            leaderboardsPanel.GlobalScrollRectExtended.SetHorizontalScrollingSrollRectReference( LiveEventsPanelHandlerReference.tileContainer.GetComponentInParent<ScrollRect>() );
            leaderboardsPanel.LocalScrollRectExtended.PreventHorizontalScrolling = true;
            leaderboardsPanel.LocalScrollRectExtended.SetHorizontalScrollingSrollRectReference( LiveEventsPanelHandlerReference.tileContainer.GetComponentInParent<ScrollRect>() );

        }
    }

    /// <summary>
    /// Order matters here. RewardChest must be loaded before SetupChest reads its name, and
    /// SetUpTileComponents must set RequirementsWasMet before the timer update reads it. The direct
    /// update call fills the timer and button right away instead of waiting for the next coroutine
    /// tick; a tick that runs before this call does nothing, because _liveEvent is still null.
    /// </summary>
    public virtual void SetEvent( LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandlerReferenceToSet )
    {
        _liveEvent = liveEvent;
        LiveEventsPanelHandlerReference = LiveEventsPanelHandlerReferenceToSet;

        // Only the first reward with a non-empty chestName is used, e.g. chestName "A" loads
        // "Config/TokenCurrencyChests/A"; later rewards are ignored.
        foreach( LiveEventReward ler in _liveEvent.rewards )
        {
            if( ler.chestName.Length > 0 )
            {
                RewardChest = Resources.Load<TokenCurrencyChest>( "Config/TokenCurrencyChests/" + ler.chestName );
                break;
            }
        }

        // Set chest
        SetupChest();

        // Assign all tile components
        SetUpTileComponents();

        // Setup timer and buttons
        UpdateTimerAndPlayButtonActivity();
    }

    protected virtual void SetupChest()
    {
        // Set loaction currency and apply reward chest rarity
        ChestIndex = LiveEventsPanelHandlerReference.ChestsSwitcherHandler.SetChestByName( RewardChest.name, true );
    }

    /// <summary>
    /// All labels are first hidden and reset to the play text, and then only the label at
    /// CurrentlyActiveButtonIndex is shown again.
    /// </summary>
    protected virtual void SetUpTileComponents( bool DoNotCheckLiveEventsCompletionStatus = false )
    {
        TypeTitleText.text = _liveEvent.eventType;

        // Hide all Button texts
        for( int i = 0; i < PlayButtonTexts.Length; i++ )
        {
            PlayButtonTexts[i].gameObject.SetActive( false );
            PlayButtonTexts[i].text = Localizer.text( "LIVE_EVENTS_TILE_PLAY" );
        }

        if( _liveEvent.entranceFeeCost > 0 )
        {
            // Entry Fee 2 index
            CurrentlyActiveButtonIndex = 1;
            // The localized entry-fee string is used as a format string with the fee as {0}.
            PlayButtonEntryFeeText.text = string.Format( Localizer.text( "LIVE_EVENTS_TILE_ENTRY_FEE" ), _liveEvent.entranceFeeCost );

            // Only coins and gems have sprites here. For any other currency, the fee icon keeps
            // whatever sprite it already had.
            if( _liveEvent.entranceFeeCurrency == GameCurrency.COINS )
            {
                PlayButtonEntryFeeCurrencyImage.sprite = LiveEventsPanelHandlerReference.CoinsCurrencySprite;
            }
            else if( _liveEvent.entranceFeeCurrency == GameCurrency.GEMS )
            {
                PlayButtonEntryFeeCurrencyImage.sprite = LiveEventsPanelHandlerReference.GemsCurrencySprite;
            }
        }

        // Guards against a PlayButtonTexts array shorter than the chosen index.
        if( CurrentlyActiveButtonIndex < PlayButtonTexts.Length )
        {
            // Play text index
            PlayButtonTexts[CurrentlyActiveButtonIndex].gameObject.SetActive( true );
        }

        // Setup scene background
        DoNotCheckLiveEventsCompletionStatusForCamera = DoNotCheckLiveEventsCompletionStatus;

        SetUpUnlockRequirements();
        SetUpCameraAndBackground();
    }

    protected virtual void SetUpUnlockRequirements()
    {
        // Handle the case when we do not need the requirements panel at all
        if( DoNotShowRequirementsPanel == true )
        {
            RequirementsWasMet = true;
            // In this early-out branch, the panel root may be unassigned.
            if(  RequirementsPanelRoot != null )
            {
                RequirementsPanelRoot.SetActive( !RequirementsWasMet );
            }
            return;
        }

        // The icon stays hidden unless the weapon requirement fails below.
        RequirementIconRootRef.SetActive( false );

        if( RequirementTextLine3Ref != null )
        {
            RequirementTextLine3Ref.text = String.Empty;
        }

        RequirementsWasMet = true;
        // Only the weapon requirement is checked. The other tile state does not affect
        // RequirementsWasMet.
        bool isWeaponRequirement = LiveEventsController.Instance.isWeaponRequirementsMet( _liveEvent );

        if( RequirementsWasMet && isWeaponRequirement == false )
        {
            RequirementsWasMet = false;
            WeaponSpecs ws = ListConfig<WeaponSpecs, WeaponIds>.getSpecs( _liveEvent.requiredWeaponId );
            string weaponname = ws.WeaponUpgradeSkills[0].GetName();

            RequirementIconRootRef.SetActive( true );
            // The icon and name are taken from the first upgrade skill in the required weapon's
            // specs.
            RequirementIconImageRef.sprite = ws.WeaponUpgradeSkills[0].Icon;
            RequirementTextLine1Ref.text = ws.WeaponUpgradeSkills[0].GetName();

            // For levels above 1, the second line shows the level in colour. For example, level 3
            // with opaque red gives "<level prefix> <color=#FF0000FF>3</color>". Otherwise the
            // localized weapon-unlocked text is used.
            if( _liveEvent.requiredWeaponLevel > 1 )
            {
                RequirementTextLine2Ref.text = string.Format( "{0} <color=#{1}>{2}</color>", Localizer.text( "LEVEL_PREFIX" ), ColorUtility.ToHtmlStringRGBA( RequirementLevelColor ), _liveEvent.requiredWeaponLevel );
            }
            else
            {
                RequirementTextLine2Ref.text = Localizer.text( "HORDE_SEASON_END_WEAPON_UNLOCKED" );
            }

            if( RequirementTextLine3Ref != null )
            {
                RequirementTextLine3Ref.text = string.Empty;
            }
        }

        RequirementsPanelRoot.SetActive( !RequirementsWasMet );
    }

    public virtual void ClickPlay()
    {
        // Nothing here checks RequirementsWasMet; the button's interactable state set in
        // UpdatePlayButtonActivityAndTexts is what gates this click.
        AudioManager.Instance.playSound( SoundIds.SOUND_BUTTONS );

        if( _liveEvent.entranceFeeCost > 0 )
        {
            // The popup is activated first and only then set up with this event.
            LiveEventsPanelHandlerReference.EntranceFeePopup.gameObject.SetActive( true );
            LiveEventsPanelHandlerReference.EntranceFeePopup.Setup( _liveEvent );
        }
        else
        {
            // Play the event
            LiveEventsController.Instance.playLiveEvent( _liveEvent );
        }
    }

    /// <summary>
    /// Only one info panel can be open at a time across all tiles, tracked in the shared handler's
    /// CurrentInfoPanel. While one is open, clicks are ignored and no sound plays.
    /// </summary>
    public virtual void ClickInfo()
    {
        if( LiveEventsPanelHandlerReference.CurrentInfoPanel == null )
        {
            AudioManager.Instance.playSound( SoundIds.SOUND_BUTTONS );            
            
            LiveEventsPanelHandlerReference.CurrentInfoPanel = Instantiate( InfoPanel, LiveEventsPanelHandlerReference.MainCanvas.transform );
            LiveEventsPanelHandlerReference.CurrentInfoPanel.SetEvent (_liveEvent, LiveEventsPanelHandlerReference, this, RewardChest, ChestIndex );
            // Remembered so that OnDestroy knows this tile opened an info panel and destroys the
            // shared CurrentInfoPanel.
            MyInfoPanelRef = LiveEventsPanelHandlerReference.CurrentInfoPanel;
        }        
    }

    public void SetButtonsID( int buttonId )
    {
    }

    protected virtual void OnEnable()
    {
        // Without a PlayButton, the timer coroutine is never started, so the tile is not
        // auto-destroyed at event end by this path.
        if( PlayButton != null )
        {
            if( PlayButtonHandler == null )
            {
                // Cached once and reused on later enables.
                PlayButtonHandler = PlayButton.GetComponent<DelayedButton>();
            }

            StartCoroutine( TimerUpdate() );
        }
    }

    protected virtual void OnDisable()
    {
        StopCoroutine( TimerUpdate() );
    }

    public void OnDestroy()
    {
        // The spawned background instances live under the shared EnvironmentSceneRoot rather than
        // under the tile, so they are removed explicitly here.
        if( EnvironmentObject != null )
        {
            Destroy( EnvironmentObject );
        }
        if( EnemiesObject != null )
        {
            Destroy( EnemiesObject );
        }

        if( MyInfoPanelRef != null )
        {
            Destroy( LiveEventsPanelHandlerReference.CurrentInfoPanel.gameObject );
        }

        // Runs on every tile destruction, including the expiry path through DestroyTile.
        LiveEventsPanelHandlerReference.CheckIfWaitingForRewardsIsToBeDisplayed();
    }

    protected void DestroyTile()
    {
        // Destroy itself
        IsToBeDestroyed = true;
        // The flag is set first so that it is already visible for the rest of this frame, before
        // the deferred destruction happens.
        Destroy(gameObject);
    }
    
    IEnumerator TimerUpdate()
    {
        // Loops until the coroutine is stopped by Unity or the tile is destroyed. Each tick runs
        // the full timer and button update.
        while( true )
        {
            UpdateTimerAndPlayButtonActivity();
            yield return timerUpdateWait;
        }
    }

    /// <summary>
    /// Picks one of three states from the current time. With startTimestamp 1000 and endTimestamp
    /// 5000: at 800 it shows "starts in" for 200 seconds and disables the button; at 2000 it shows
    /// "ends in" for 3000 seconds and enables the button if requirements are met; at 5000 or later
    /// it requests messages and destroys the tile.
    /// </summary>
    void UpdateTimerAndPlayButtonActivity()
    {
        if( _liveEvent != null )
        {
            long num = Utils.getSystemTimestamp();
            // Despite its name, this holds the absolute end timestamp; the remaining time is
            // computed as leftInSeconds - num.
            long leftInSeconds = _liveEvent.endTimestamp;
            if( num < leftInSeconds )
            {
                // The ended branch below runs even without a PlayButton, but the countdown texts
                // need one.
                if( PlayButton != null )
                {
                    if( num < _liveEvent.startTimestamp )
                    {
                        PlayButtonTimerText.text = string.Format( "{0} {1}", Localizer.text( "LIVE_EVENTS_TILE_STARTS_IN" ), Utils.timeInSecondsToDHMS( _liveEvent.startTimestamp - num, 4, true ) );
                        // Live event has not started yet
                        UpdatePlayButtonActivityAndTexts( false );
                    }
                    else
                    {
                        // Unlike "starts in", the "ends in" localized string is a format string
                        // with the remaining time as {0}.
                        PlayButtonTimerText.text = string.Format( Localizer.text( "LIVE_EVENTS_TILE_ENDS_IN" ), Utils.timeInSecondsToDHMS( leftInSeconds - num, 4, true ) );
                        // Live event has started
                        UpdatePlayButtonActivityAndTexts( true );
                    }
                }
            }
            else
            {
                // Live event has ended
                SWIMManager.RequestGetMessages();
                DestroyTile();
            }
        }
    }

    /// <summary>
    /// The button is playable only when the event has started and the requirements are met. In
    /// every other case, labels 0 and 1 are hidden and label 2 is shown on a greyed,
    /// non-interactable button.
    /// </summary>
    protected virtual void UpdatePlayButtonActivityAndTexts( bool isActive )
    {
        // HACK: Avoid this segment when game data is gone
        if( GameData.Instance == null )
        {
            return;
        }

        if( isActive == true && RequirementsWasMet == true )
        {
            // The label at index 0 or 1 that is not active stays hidden from SetUpTileComponents,
            // so only the chosen one and index 2 are toggled here.
            PlayButtonTexts[CurrentlyActiveButtonIndex].gameObject.SetActive( true );

            PlayButtonBackgroundColorImage.color = ActiveButtonBackgroundColor;
            PlayButtonTopColorImage.color = ActiveButtonForegroundColor;
            PlayButtonHandler.interactable = true;
            DisablealbeButtonHandler.SetState( true );
            PlayButtonTexts[CurrentlyActiveButtonIndex].text = Localizer.text( "LIVE_EVENTS_TILE_PLAY" );
            PlayButtonTexts[2].gameObject.SetActive( false );
        }
        else
        {
            PlayButtonTexts[0].gameObject.SetActive( false );
            PlayButtonTexts[1].gameObject.SetActive( false );
            PlayButtonTexts[2].gameObject.SetActive( true );

            PlayButtonBackgroundColorImage.color = DisabledButtonBackgroundColor;
            PlayButtonTopColorImage.color = DisabledButtonForegroundColor;
            PlayButtonHandler.interactable = false;
            DisablealbeButtonHandler.SetState( false );

            // With requirements met, the only reason for being disabled is that the event has not
            // started, so label 2 shows a countdown recomputed from the current time. With
            // requirements unmet, it shows the plain play text on the greyed button.
            if( RequirementsWasMet == true )
            {
                PlayButtonTexts[2].text = string.Format( "{0} {1}", Localizer.text( "LIVE_EVENTS_TILE_STARTS_IN" ), Utils.timeInSecondsToDHMS( _liveEvent.startTimestamp - Utils.getSystemTimestamp(), 4, true ) );
            }
            else
            {
                PlayButtonTexts[2].text = Localizer.text( "LIVE_EVENTS_TILE_PLAY" );
            }
        }
    }

    //Nastavitve za ozadje "sveta" - kameras
    void SetUpCameraAndBackground()
    {
        // The background slot is Backgrounds[eventLevel], e.g. level 2 uses slot 2, unless
        // AdditionalRenderTextureIndexToUse overrides it. The camera branch then follows three
        // cases: unfinished with requirements unmet shows the camera only; unfinished with
        // requirements met also shows the leaderboards hover text; finished shows the leaderboards
        // and turns the camera off.
        if (LiveEventsAllBackgroundsHandlerRef != null)
        {
            if( AdditionalRenderTextureIndexToUse == -1 )
            {
                LiveEventsBackgroundHandlerRef = LiveEventsAllBackgroundsHandlerRef.Backgrounds[_liveEvent.eventLevel].GetComponent<LiveEventsBackgroundHandler>();
            }
            else
            {
                LiveEventsBackgroundHandlerRef = LiveEventsAllBackgroundsHandlerRef.Backgrounds[AdditionalRenderTextureIndexToUse].GetComponent<LiveEventsBackgroundHandler>();
            }

            //Če je izpolnjeno v gamedata se NE prikaže kamera             
            bool LiveEventFinsihedStatus = GameData.Instance.isLiveEventFinished(_liveEvent.eventLevel);

            // Overwrite the live event competion status if we need to
            if( DoNotCheckLiveEventsCompletionStatusForCamera )
            {
                LiveEventFinsihedStatus = false;
            }

            // Assign the camera

            //If the requirements are not met the player will not be able to enter the event
            if (LiveEventFinsihedStatus == false && RequirementsWasMet == false)
            {
                CameraObject = LiveEventsBackgroundHandlerRef.NoLeaderboardsCameraObject;
                SetObjectActive( CameraObject, true );
            }
            else if (LiveEventFinsihedStatus == false && RequirementsWasMet == true)
            {
                CameraObject = LiveEventsBackgroundHandlerRef.NoLeaderboardsCameraObject;
                SetObjectActive( LeaderboardsHoverInfoTextRef, true );
                SetObjectActive( CameraObject, true );
            }
            else
            {
                if (LeaderboardsPrefab != null)
                {
                    SetObjectActive( LeaderboardsWrapper, true );
                    //If the event has been competed show leaderboard results and not a the background
                    ActivateLeaderboards();
                    SetObjectActive( leaderboardsPanel.gameObject, true );
                    leaderboardsPanel.SetDisableByTile( false );
                    InitializeLeaderboards();
                }

                // The camera is switched off in the finished case whether or not leaderboards were
                // created. This inactive state is what hides the raw image below and skips the
                // environment load.
                CameraObject = LiveEventsBackgroundHandlerRef.NoLeaderboardsCameraObject;
                SetObjectActive( CameraObject, false );
            }

            // Update the raw image texture
            if( CameraObject.activeSelf == true )
            {
                BackgroundRawImageTextureRef.texture = CameraObject.GetComponent<Camera>().targetTexture;
            }
            else
            {
                BackgroundRawImageTextureRef.gameObject.SetActive( false );
            }

            // Setup the actual environment background (planet)
            SetUpEnvironmentBackground();
        }
    }
    private void ShowLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(true);
        }
    }
    private void HideLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Returns at once when the camera is off, since no background would be visible. Horde events
    /// take the planet, environment path and enemies path from a HordeLevelConfig. Other events
    /// take only the planet from a LiveEventLevelConfig, and the enemies path comes from the panel
    /// handler's array indexed by level or by AdditionalRenderTextureIndexToUse.
    /// </summary>
    private IEnumerator SetupEnvironmentBackgroundRoutine()
    {        
        if(!CameraObject.activeSelf)
        {
            HideLoadingIndicator();
            yield break;
        }
        ShowLoadingIndicator();

        string enviroPrefabPath = string.Empty;
        string enemiesPrefabPath = string.Empty;

        // Planet type check
        PlanetIds PlanetTypeId = PlanetIds.PLANET_RANDOM;

        if( _liveEvent.eventType == "HORDE" )
        {
            // Load the appropriate HordeLevelConfig
            HordeLevelConfig HordeLevelConfigReference;
            if ( AdditionalRenderTextureIndexToUse == -1 )
            {
                HordeLevelConfigReference = Resources.Load<HordeLevelConfig>( _liveEvent.mapConfig );
            }
            else
            {
                // The suffix is plain concatenation of "0" and index + 1, so index 0 gives
                // "HordeMapConfig01" and index 9 gives "HordeMapConfig010".
                HordeLevelConfigReference = Resources.Load<HordeLevelConfig>( "Config/LiveEvents/Horde/HordeMapConfig0" + ( AdditionalRenderTextureIndexToUse + 1 ).ToString() );
            }

            PlanetTypeId = HordeLevelConfigReference.planetTypeId;
            enviroPrefabPath = HordeLevelConfigReference.hordeTileEnviroPrefab;
            enemiesPrefabPath = HordeLevelConfigReference.hordeTileEnemiesPrefab;
        }
        else
        {
            // Handle Bossfight
            if ( AdditionalRenderTextureIndexToUse == -1 )
            {
                LiveEventLevelConfig BossFightLevelConfig = Resources.Load<LiveEventLevelConfig>( _liveEvent.mapConfig );
                PlanetTypeId = BossFightLevelConfig.planetTypeId;
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventBossFightEnemiesForLevelPrefabPath[_liveEvent.eventLevel];
            }
            else
            {
                LiveEventLevelConfig BossFightLevelConfig = Resources.Load<LiveEventLevelConfig>( "Config/LiveEvents/BossFight/BossFightEventMapConfig0" + ( AdditionalRenderTextureIndexToUse + 1 ).ToString() );
                PlanetTypeId = BossFightLevelConfig.planetTypeId;
                enemiesPrefabPath = LiveEventsPanelHandlerReference.LiveEventBossFightEnemiesForLevelPrefabPath[AdditionalRenderTextureIndexToUse];
            }
        }

        // In case of fallback mechanism where the config does not contain the path, we will try to get info from LiveEventHordeEnvironmentPrefabConfig
        if( enviroPrefabPath == string.Empty )
        {
            LiveEventHordeEnvironmentPrefabConfig[] LEHEPC = null;

            if( _liveEvent.eventType == "HORDE" )
            {
                LEHEPC = LiveEventsPanelHandlerReference.LiveEventHordeEnvironments;
            }
            else
            {
                LEHEPC = LiveEventsPanelHandlerReference.LiveEventBossFightEnvironments;
            }

            foreach( LiveEventHordeEnvironmentPrefabConfig curr in LEHEPC )
            {
                if( curr.PlanetId == PlanetTypeId )
                {
                    enviroPrefabPath = curr.EnvironmentPrefabPath;
                    break;
                }
            }
        }

        ResourceRequest EnvironmentAsyncObject = null;

        if( enviroPrefabPath != string.Empty )
        {
            EnvironmentAsyncObject = Resources.LoadAsync( enviroPrefabPath );
        }

        // The enemies prefab is always requested, with or without an environment.
        ResourceRequest EnemiesAsyncObject = Resources.LoadAsync( enemiesPrefabPath );

        // Handle a missing environment request, wait until one of the loads is done
        while( ( EnvironmentAsyncObject == null || !EnvironmentAsyncObject.isDone ) && !EnemiesAsyncObject.isDone )
        {
            yield return null;
        }
        

        // Instantiates only into an empty shared scene root. If another tile already filled it,
        // nothing is spawned and the freshly loaded, unused assets are released instead.
        if( LiveEventsBackgroundHandlerRef.EnvironmentSceneRoot.transform.childCount == 0 ) 
        {
            if( enviroPrefabPath != string.Empty )
            {
                EnvironmentObject = Instantiate( (GameObject) EnvironmentAsyncObject.asset, LiveEventsBackgroundHandlerRef.EnvironmentSceneRoot.transform );
                EnvironmentObject.SetActive( true );
            }

            EnemiesObject = Instantiate( (GameObject)EnemiesAsyncObject.asset, LiveEventsBackgroundHandlerRef.EnvironmentSceneRoot.transform );
            EnemiesObject.SetActive( true );
        }
        else
        {
            // This feels not really correct (probably we will have multiple horde events), so let's release those extra objects we are not using
            Resources.UnloadUnusedAssets();
        }
        HideLoadingIndicator();
    }

    private void SetUpEnvironmentBackground()
    {        
        StartCoroutine(SetupEnvironmentBackgroundRoutine());
    }

    void GetLocalLeaderboardIdCompleted( bool success, int leaderboardId )
    {
        // Unity's overloaded == reports a destroyed object as null, so a callback that arrives
        // after the tile is gone returns here.
        if( this == null ) return;

        // A failure or a non-positive id schedules another request one second later. This repeats
        // until a valid id arrives or the tile is destroyed.
        if( !success || leaderboardId <= 0 )
        {
            StartCoroutine( GetLocalLeaderboardId( 1.0f ) );
        }
        else
        {
            leaderboardsPanel.SetThrobberActive( false );
            // The global id comes straight from the event; only the local id needs this lookup.
            leaderboardsPanel.SetGlobalLeaderboardId( _liveEvent.globalLeaderboardId );
            leaderboardsPanel.SetLocalLeaderboardId( leaderboardId );
            leaderboardsPanel.ResfreshLeaderboard();
        }
    }

    IEnumerator GetLocalLeaderboardId( float delay )
    {
        leaderboardsPanel.SetThrobberActive( true );
        // Realtime waiting is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime( delay );
        LeaderboardController.Instance.GetLeaderboardId( _liveEvent.tournamentId, GetLocalLeaderboardIdCompleted );
    }

    private void InitializeLeaderboards()
    {
        // The local board gets the player's league index for this event type and level, then the
        // first id request is made with no delay.
        leaderboardsPanel.local.SetTournament( GameData.Instance.getTournamentLeagueIndex( _liveEvent.eventType, _liveEvent.eventLevel ), _liveEvent.eventLevel );
        StartCoroutine( GetLocalLeaderboardId( 0.0f ) );
    }
    
    protected virtual void ShowRewards()
    {
        
    }

    /// <summary>
    /// The base tile reports no progress; subclasses may return their own value.
    /// </summary>
    public virtual float GetProgress()
    {
        return 0;
    }
    /// <summary>
    /// Null-tolerant wrapper, so optional references such as LeaderboardsHoverInfoTextRef or
    /// LeaderboardsWrapper may be left unassigned.
    /// </summary>
    void SetObjectActive(GameObject Obj,bool Set)
    {
        if(Obj != null)
        {
            Obj.SetActive( Set );
        }
    }
}
