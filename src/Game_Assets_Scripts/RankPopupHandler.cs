/*
 * While open, reports a menu event and makes the Android back button close the popup; closing
 * clears that action.
 */
using UnityEngine;

public class RankPopupHandler : MonoBehaviour
{
    private void OnEnable() {
        SWRVE.SendEvent("menu.enterRank", null);
        GameData.Instance.setAndroidBackButtonAction(() => gameObject.SetActive(false));
    }

    private void OnDisable() {
        GameData.Instance.setAndroidBackButtonAction(null);
    }

}
