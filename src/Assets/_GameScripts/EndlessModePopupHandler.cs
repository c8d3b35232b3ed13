/*
 * Hosts a popup instantiated from a Resources path while this object is enabled, with the Android
 * back button closing it. Update closes this object as soon as the popup deactivates itself.
 * OnDisable then clears the back action and session data and destroys the popup. If a reward chest
 * is set, it also opens the chest panel with that single chest and purchase analytics off.
 */
using UnityEngine;

public class EndlessModePopupHandler : MonoBehaviour
{
    public string endlessModePopupPrefabPath;
    public ChestOpeningPanelHandler chestOpeningPanel;
    public TokenCurrencyChest rewardChest;

    private GameObject _endlessModePopupPrefabInstance;

    private void Awake()
    {
        _endlessModePopupPrefabInstance = null;
    }

    private void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(() => { gameObject.SetActive(false); });

        // Unity's null check also reports destroyed objects as null, so each enable after
        // OnDisable creates a fresh popup.
        if (_endlessModePopupPrefabInstance == null)
        {
            _endlessModePopupPrefabInstance =
                Instantiate(Resources.Load(this.endlessModePopupPrefabPath), this.transform) as GameObject;
        }
    }

    private void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
        GameData.Instance.clearSessionData();

        if (_endlessModePopupPrefabInstance != null)
        {
            Destroy(_endlessModePopupPrefabInstance);
            // The chest panel opens only when a popup instance existed to be destroyed.
            if (rewardChest != null)
            {
                chestOpeningPanel.ChestsConfigs = new System.Collections.Generic.List<TokenCurrencyChest> { rewardChest };
                chestOpeningPanel.SendPurchaseAnalytics = false;
                chestOpeningPanel.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        if (_endlessModePopupPrefabInstance != null && _endlessModePopupPrefabInstance.activeSelf == false)
        {
            gameObject.SetActive(false);
        }
    }
}
