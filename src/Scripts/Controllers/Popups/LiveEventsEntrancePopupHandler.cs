/*
 * Popup that shows a live event's type and entrance fee. When Start is pressed, it charges the fee
 * in coins or gems, then passes the event to LiveEventsController.playLiveEvent. Setup must run
 * before startClicked, because both use the stored event. While the popup is enabled, the Android
 * back button hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsEntrancePopupHandler : MonoBehaviour {
    public Text Title;
    public Text entranceFeeValue;
    public Image entranceFeeCurrencyIcon;

    public Sprite currencyCoinIcon;
    public Sprite currencyGemIcon;


    LiveEvent _liveEvent;

    private void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(()=> { gameObject.SetActive(false); });
    }

    private void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void Setup(LiveEvent Event)
    {
        _liveEvent = Event;
        Title.text = Localizer.text(_liveEvent.eventType);
        entranceFeeValue.text = _liveEvent.entranceFeeCost.ToString();
        entranceFeeCurrencyIcon.sprite = (_liveEvent.entranceFeeCurrency == GameCurrency.GEMS) ? currencyGemIcon : currencyCoinIcon;
    }

    public void startClicked()
    {
        StartLiveEventMode();
    }

    /// <summary>
    /// A fee of 0 skips charging, saving and the purchase report. If the balance is too low, the
    /// shortfall goes to the not-enough handler and the event does not start; for example, a fee of
    /// 50 with 30 coins reports 20. A currency that is neither coins nor gems is not charged.
    /// </summary>
    private void StartLiveEventMode()
    {
        if (_liveEvent.entranceFeeCost > 0)
        {
            if (_liveEvent.entranceFeeCurrency == GameCurrency.COINS)
            {
                if (GameData.Instance.getCoins() >= _liveEvent.entranceFeeCost)
                {
                    GameData.Instance.spendCoins(_liveEvent.entranceFeeCost);
                }
                else
                {
                    GameData.Instance.notEnoughCoinsForPurchase(_liveEvent.entranceFeeCost - GameData.Instance.getCoins());

                    return;
                }

            }
            else if (_liveEvent.entranceFeeCurrency == GameCurrency.GEMS)
            {
                if (GameData.Instance.getGems() >= _liveEvent.entranceFeeCost)
                {
                    GameData.Instance.spendGems(_liveEvent.entranceFeeCost);
                }
                else
                {
                    GameData.Instance.notEnoughGemsForPurchase(_liveEvent.entranceFeeCost - GameData.Instance.getGems());

                    return;
                }

            }

            GameData.Instance.savePlayerData();

            // Gems are reported as HC and every other currency as SC.
            SWRVE.SendPurchase("LiveEvent_EntranceFee", (_liveEvent.entranceFeeCurrency == GameCurrency.GEMS) ? "HC" : "SC", _liveEvent.entranceFeeCost, 1);
        }

        // The popup also hides when playLiveEvent returns early because of a transition or the
        // connection popup.
        LiveEventsController.Instance.playLiveEvent(_liveEvent);
        gameObject.SetActive(false);
    }
}
