using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The modal dialog: a title, a text, an OK button and optional back and additional buttons and input field.
/// </summary>
public class PopupHandler : MonoBehaviour
{
    public Text TitleText;
    public Text PopupText;
    public Button OkButton;
    public Text OkButtonText;
    public Button BackButton;
    public Text BackButtonText;
    public Button AdditionalButton;
    public Text AdditionalButtonText;
    public GameObject CloseButton;
    public Image BackgroundImage;
    public InputField mainInputField;
    public Text mainInputFieldPlaceholder;

    /// <summary>
    /// When true, every button closes the popup before running its action. Back to true on each close.
    /// </summary>
    public bool AutoCloseOnButtonClick = true;

    private Action onOkAction;
    private Action onBackAction;
    private Action onAdditionalAction;

    protected virtual void Awake()
    {
        OkButton.onClick.AddListener(() => buttonClicked(onOkAction));
        if (BackButton != null)
        {
            BackButton.onClick.AddListener(() => buttonClicked(onBackAction));
        }
        if (AdditionalButton != null)
        {
            AdditionalButton.onClick.AddListener(() => buttonClicked(onAdditionalAction));
        }
        if (CloseButton != null)
        {
            CloseButton.GetComponent<Button>().onClick.AddListener(ClosePopup);
        }
    }

    public void ShowPopup(string title, string text, string id, string okButtonText, string backButtonText = null,
        string additionalButtonText = null, string inputFieldText = null, bool hideBackground = false,
        bool showAdditionalButton = false, bool showInputField = false, Action onOk = null, Action onBack = null,
        Action onAdditional = null)
    {
        if (TitleText != null)
        {
            TitleText.text = title;
        }
        PopupText.text = text;
        OkButtonText.text = okButtonText;

        if (BackButton != null)
        {
            BackButton.gameObject.SetActive(!string.IsNullOrEmpty(backButtonText));
            BackButtonText.text = backButtonText ?? string.Empty;
        }
        if (AdditionalButton != null)
        {
            AdditionalButton.gameObject.SetActive(showAdditionalButton);
            AdditionalButtonText.text = additionalButtonText ?? string.Empty;
        }
        if (mainInputField != null)
        {
            mainInputField.gameObject.SetActive(showInputField);
            mainInputField.text = inputFieldText ?? string.Empty;
            mainInputFieldPlaceholder.text = inputFieldText ?? string.Empty;
        }
        if (CloseButton != null)
        {
            CloseButton.SetActive(false);
        }
        if (BackgroundImage != null)
        {
            BackgroundImage.enabled = !hideBackground;
        }

        onOkAction = onOk;
        onBackAction = onBack;
        onAdditionalAction = onAdditional;

        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }

    public void ShowPopupBasedOnLocalisationIDs(string titleId, string textId, string id, string okButtonTextId,
        string backButtonTextId = null, string additionalButtonTextId = null, string inputFieldText = null,
        bool hideBackground = false, bool showAdditionalButton = false, bool showInputField = false,
        Action onOk = null, Action onBack = null, Action onAdditional = null)
    {
        ShowPopup(localize(titleId), localize(textId), id, localize(okButtonTextId), localize(backButtonTextId),
            localize(additionalButtonTextId), inputFieldText, hideBackground, showAdditionalButton, showInputField,
            onOk, onBack, onAdditional);
    }

    private static string localize(string textId)
    {
        return string.IsNullOrEmpty(textId) ? textId : Localizer.text(textId);
    }

    private void buttonClicked(Action action)
    {
        if (AutoCloseOnButtonClick)
        {
            ClosePopup();
        }
        if (action != null)
        {
            action();
        }
    }

    public void ClosePopup()
    {
        AutoCloseOnButtonClick = true;
        gameObject.SetActive(false);
    }

    public bool IsOpened()
    {
        return gameObject.activeSelf;
    }

    public void DisableAndroidBackButton()
    {
        GameData.Instance.disableAndroidBackButton();
    }

    public Action GetOnOkAction()
    {
        return onOkAction;
    }

    public void SetOnOkAction(Action action)
    {
        onOkAction = action;
    }

    public void SetOnAdditionalAction(Action action)
    {
        onAdditionalAction = action;
    }

    public void setNewPlayerName()
    {
        string newName = mainInputField.text.Trim();
        if (newName.Length < 3)
        {
            return;
        }

        GameData.Instance.setPlayerName(newName);
        GameData.Instance.savePlayerData();
        ClosePopup();
    }

    public void generateRandomName()
    {
        mainInputField.text = PlayerNameGenerator.GenerateNewPlayerName();
    }
}
