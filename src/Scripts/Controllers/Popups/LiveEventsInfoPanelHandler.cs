/*
 * Base info panel for a live event. SetEvent stores the event, panel, tile and chest, then calls
 * SetUpInfo, which sets the title and, when a chest is given, adds one token per rarity with
 * nonzero frequency showing its percentage share. Subclasses extend SetUpInfo, which reads the
 * fields SetEvent stored. Closing clears the back-button action and the panel handler's
 * current-panel reference, then destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsInfoPanelHandler : MonoBehaviour // This one is the info panel instance
{
    [Header("Text Elements Settings")]
    public Text PanelTitleText;
    public Text ModeRulesText;

    public Text TokensAmountText;
    public Text BonusAmountText;
    public GameObject TokensContainer;
    public LiveEventTokenHandler TokenPrefab;

    public RawImage ChestRenderTextureImage;

    protected LiveEvent _liveEvent;
    protected LiveEventsPanelHandler LiveEventsPanelHandlerReference; // Cause this panel need access and specific modification to it
    protected LiveEventsTileHandler LiveEventsTileHandlerReference; // At the end of the day, the panel will need to know all relevant info

    protected TokenCurrencyChest RewardChest;

    private int ChestIndex;



    public virtual void SetEvent(LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandler, LiveEventsTileHandler LiveEventsTileHandler, TokenCurrencyChest Chest, int ChestIdx)
    {
        _liveEvent = liveEvent;
        LiveEventsPanelHandlerReference = LiveEventsPanelHandler;
        LiveEventsTileHandlerReference = LiveEventsTileHandler;
        RewardChest = Chest;
        ChestIndex = ChestIdx;

        SetUpInfo();
    }

    /// <summary>
    /// Each share is rounded on its own and added to the running total in PercentageSet. The token
    /// whose share brings the total to exactly 99 gets one extra point, so three equal thirds show
    /// 33, 33 and 34. Other totals, such as 101, are shown as computed.
    /// </summary>
    private void CreateToken(RarityIds TypeId, float FreqValue, float Sum, ref int PercentageSet)
    {
        if (FreqValue > 0)
        {
            int percentTmp = Mathf.RoundToInt((FreqValue / Sum) * 100); // Rounding to avoid floating percentages

            PercentageSet += percentTmp;

            LiveEventTokenHandler token = Instantiate(TokenPrefab, TokensContainer.transform, false);

            // Edge case
            if (PercentageSet == 99)
            {
                percentTmp += 1;
            }

            token.SetUp(TypeId, percentTmp);
        }
    }

    protected virtual void SetUpInfo()
    {
        PanelTitleText.text = string.Format(Localizer.text("LIVE_EVENTS_INFO_TITLE"), string.Empty);

        if (RewardChest == null)
            return;
        // Zero-frequency rarities create no token, so the sum used as divisor is positive whenever
        // a token is created.
        float sum = RewardChest.CommonTokenFrequency + RewardChest.RareTokenFrequency + RewardChest.EpicTokenFrequency + RewardChest.GalacticTokenFrequency;
        int percentageSet = 0;
        CreateToken(RarityIds.COMMON, RewardChest.CommonTokenFrequency, sum, ref percentageSet);
        CreateToken(RarityIds.RARE, RewardChest.RareTokenFrequency, sum, ref percentageSet);
        CreateToken(RarityIds.EPIC, RewardChest.EpicTokenFrequency, sum, ref percentageSet);
        CreateToken(RarityIds.GALACTIC, RewardChest.GalacticTokenFrequency, sum, ref percentageSet);
    }

    private void OnEnable()
    {
        // While the panel is enabled, the back button closes it.
        GameData.Instance.setAndroidBackButtonAction(ClosePanel);
    }

    public virtual void ClosePanel()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
        LiveEventsPanelHandlerReference.CurrentInfoPanel = null;
        Destroy(gameObject);
    }

    public void SetRulesText(string NewRulesText)
    {
        ModeRulesText.text = NewRulesText;
    }
}
