/*
 * Switches a 3D currency display between the coin and gem models. ShowCurrencyModel activates the
 * model for the given GameCurrency, hides the other, and plays a half-size pop-in over 0.25 s. Any
 * other currency value leaves both models as they were.
 */
using UnityEngine;

public class Currency3DHandler : MonoBehaviour {
    public GameObject coin;
    public GameObject hc;

    public void ShowCurrencyModel(GameCurrency currency) {
        switch(currency) {
            case GameCurrency.COINS:
                coin.SetActive(true);
                hc.SetActive(false);
                scaleModel(coin);
                break;
            case GameCurrency.GEMS:
                coin.SetActive(false);
                hc.SetActive(true);
                scaleModel(hc);
                break;
        }
    }

    /// <summary>
    /// Resetting scale before ScaleFrom keeps the final size at 1 if an earlier tween was
    /// interrupted.
    /// </summary>
    private static void scaleModel(GameObject model) {
        iTween.Stop(model);
        model.transform.localScale = Vector3.one;

        iTween.ScaleFrom(model, iTween.Hash(
            "scale", Vector3.one * 0.5f,
            "time", .25f,
            "easeType", iTween.EaseType.easeOutBack,
            "delay", 0.02f
        ));
    }
}
