/*
 * Registers the credits panel on GameData's window stack while it is open and makes the Android
 * back button close it; disabling undoes both.
 */
using UnityEngine;

public class CreditsPanel : MonoBehaviour {
    private void OnEnable() {
        GameData.Instance.pushWindowOnStack(gameObject);

        GameData.Instance.setAndroidBackButtonAction(() => {
            gameObject.SetActive(false);
        });
    }

    private void OnDisable() {
        // Skipped when GameData no longer exists, such as during teardown.
        if(GameData.Instance) {
            GameData.Instance.setAndroidBackButtonAction(null);
            GameData.Instance.popLastWindowFromStack();
        }
    }
}
