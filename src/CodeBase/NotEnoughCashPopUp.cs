/*
 * Shows a "not enough coins or gems" popup with the missing amount and a currency icon, and routes
 * its two buttons either to the shop or to closing. While the popup is open it takes over the
 * Android back action, storing the previous action so that cancelling restores it. Each button
 * choice is reported as an analytics event under one shared event name.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class NotEnoughCurrencyPopup : PopupHandler
{
    [Header("Not enough cash Specific")]
    public Text moneyLack;

    public Image currencyImg;
    public Sprite hc;
    public Sprite coins;

    public MenuStateManager stateManager;

    private Action prevBackButton = null;
    /// <summary>
    /// Gate for ShowCurrencyPopup, also set from outside through SetActivePopUpFlag.
    /// </summary>
    public bool showPopup
    {
        get;
        private set;
    }

    public float timeToDeactivate;

    public void ShowCurrencyPopup(int lackAmount, GameCurrency currency)
    {
        // When the flag is false, the call only raises it and shows nothing. The popup appears
        // only if the flag was already true, and showing it lowers the flag again.
        if (!showPopup)
        {
            showPopup = true;
            return;
        }
        // Saved before being replaced so that CloseNotEnoughCashPopup can put it back.
        prevBackButton = GameData.Instance.getAndroidBackButton();
        GameData.Instance.setAndroidBackButtonAction(CloseNotEnoughCashPopup);
        showPopup = false;
        setMoneyLackText(lackAmount, currency);
        setCurrencySprite(currency);
        // The key is built from the currency name; for example, COINS gives NOT_ENOUGH_COINS.
        string prefix = Localizer.text("NOT_ENOUGH_" + currency.ToString());
        string msg = Localizer.text("BUY_MORE");
        string okButton = Localizer.text("YES");
        string cancelButton = Localizer.text("RATE_US_LATER");
        string identifier = "NotEnoughCash";
        ShowPopup(prefix, msg, identifier, okButton, cancelButton, string.Empty, string.Empty, false, false, false, () =>
        {
            goToShop(currency);
        }, CloseNotEnoughCashPopup, null);
    }

    public void SetActivePopUpFlag(bool active)
    {
        showPopup = active;
    }

    /// <summary>
    /// Each localized format receives the amount as its first argument. A currency other than coins
    /// or gems leaves the previous text in place.
    /// </summary>
    private void setMoneyLackText(int lackAmount, GameCurrency currency)
    {
        if (currency.Equals(GameCurrency.COINS))
            moneyLack.text = string.Format(Localizer.text("NO_COINS_POP_PUP"), lackAmount);
        if (currency.Equals(GameCurrency.GEMS))
            moneyLack.text = string.Format(Localizer.text("NO_GEMS_POP_UP"), lackAmount);
    }

    private void setCurrencySprite(GameCurrency currency)
    {
        if (currency.Equals(GameCurrency.COINS))
            currencyImg.sprite = coins;
        if (currency.Equals(GameCurrency.GEMS))
            currencyImg.sprite = hc;
    }

    /// <summary>
    /// Clears the back action instead of restoring the saved one, because the shop opens rather
    /// than returning to the previous screen.
    /// </summary>
    void goToShop(GameCurrency currency)
    {
        SendEvent("goToStore");
        stateManager.OpenShop(currency);
        GameData.Instance.setAndroidBackButtonAction(null);
        ClosePopup();
    }

    void CloseNotEnoughCashPopup()
    {
        SendEvent("cancel");
        GameData.Instance.setAndroidBackButtonAction(prevBackButton);
        ClosePopup();
    }

    /// <summary>
    /// Both button paths send this event, with action "goToStore" or "cancel".
    /// </summary>
    void SendEvent(string action)
    {
        SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
        eventBuilder.AddParam("action", action);
        SWRVE.SendEvent("menu.lackCurrencyPopUp", eventBuilder);
    }

}
