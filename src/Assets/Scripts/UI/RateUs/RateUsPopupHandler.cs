/*
 * Rate-us popup. Both buttons and the Android back button close it through closePopup, which
 * records that the popup was seen and saves before hiding. The rate button opens the store page
 * first.
 */
using UnityEngine;

public class RateUsPopupHandler : MonoBehaviour
{
    public GameObject PopupContainer;

    protected virtual void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(closePopup);
    }

    void OnDisable()
    {       
        // Releases the back button when the popup goes away.
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void RateUsButtonClicked()
    {
        Application.OpenURL(GameData.GetStoreGameURL());
        closePopup();
    }

    public void CloseButtonClicked()
    {  
        closePopup();
    }

    private void closePopup()
    {
        GameData.Instance.SawRateUsPopup = true;
        GameData.Instance.savePlayerData();
        PopupContainer.SetActive(false);
    }
}
