/*
 * Runs a settings panel. The panel fades its colours and slides its button column in and out,
 * mirrors the sound and music flags held in GameData, and opens two external pages. init captures
 * the original colours and builds two shared iTween argument tables once. Opening plays them with
 * From tweens, and closing plays them with To tweens, then deactivates the object after the tween
 * time through a realtime coroutine. Every tween ignores time scale, so the panel still animates
 * when Time.timeScale is 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class SettingsScreenHandler : MonoBehaviour {
    private const string FACEBOOK_ADDRESS = "http://www.facebook.com";
    private const string TWITTER_ADDRESS = "http://www.twitter.com";

    public Image soundDisabledImage;
    public Image musicDisabledImage;
    public Image soundButtonBg;
    public Image musicButtonBg;
    public Image dimmerImage;
    public Color disabledColor;
    public GameObject buttonBase;
    public Text syncStateText;
    /// <summary>
    /// Ensures the colours are captured once, from their original values, before any tween has
    /// altered them.
    /// </summary>
    private bool _initDone;
    private Hashtable _colorArgs;
    private Hashtable _hideArgs;

    private bool _isOpen;
    private Color _soundBgColor;
    private Color _musicBgColor;
    private Color _dimmerColor;

    /// <summary>
    /// If openSettings already ran before Start, _isOpen is true and the panel stays visible;
    /// otherwise it is hidden.
    /// </summary>
    private void Start() {
        init();
        if (!_isOpen)
            gameObject.SetActive(false);
    }

    private void init() {
        if (!_initDone) {
            _initDone = true;
            _soundBgColor = soundButtonBg.color;
            _musicBgColor = musicButtonBg.color;
            _dimmerColor = dimmerImage.color;
            // Color.clear serves as the start point for ColorFrom when opening and as the end
            // point for ColorTo when closing. Children are excluded from the fade.
            _colorArgs = new Hashtable {
                { "easeType", iTween.EaseType.easeOutSine },
                { "color", Color.clear },
                { "time", .3f },
                { "isrect", true },
                { "movetopath", false },
                { "ignoretimescale", true },
                { "includechildren", false }
            };
            // The same x of -250 is where MoveFrom starts the buttons when opening and where
            // MoveTo sends them when closing.
            _hideArgs = new Hashtable {
                { "easeType", iTween.EaseType.easeOutSine },
                { "x", -250 },
                { "time", .3f },
                { "isrect", true },
                { "movetopath", false },
                { "ignoretimescale", true }
            };
        }
    }

    public void openSettings() {
        // The activeSelf check refuses to reopen while a close is still waiting to deactivate the
        // object.
        if (!_isOpen && !gameObject.activeSelf) {
            _isOpen = true;
            init();
            gameObject.SetActive(true);
            setButtonImageStates();
            // The dimmer is restored from the cached colour because the previous close faded it to
            // clear.
            dimmerImage.color = _dimmerColor;

            var rectTransform = buttonBase.GetComponent<RectTransform>();
            // The button base is placed at half its own width, which is where the MoveFrom slide
            // ends.
            rectTransform.anchoredPosition = new Vector2(rectTransform.rect.width / 2,
                rectTransform.anchoredPosition.y);


            iTween.ColorFrom(gameObject, _colorArgs);

            iTween.MoveFrom(buttonBase, _hideArgs);
        }
    }

    public void setButtonImageStates() {
        // A disabled flag shows the overlay image and swaps the button background to
        // disabledColor. An enabled flag hides the overlay and restores the cached original
        // colour.
        if (GameData.Instance.isSoundEnabled()) {
            soundDisabledImage.gameObject.SetActive(false);
            soundButtonBg.color = _soundBgColor;
        }
        else {
            soundDisabledImage.gameObject.SetActive(true);
            soundButtonBg.color = disabledColor;
        }

        if (GameData.Instance.isMusicEnabled()) {
            musicDisabledImage.gameObject.SetActive(false);
            musicButtonBg.color = _musicBgColor;
        }
        else {
            musicDisabledImage.gameObject.SetActive(true);
            musicButtonBg.color = disabledColor;
        }
    }

    public void openFacebook() {
        Application.OpenURL(FACEBOOK_ADDRESS);
    }

    public void openTwitter() {
        Application.OpenURL(TWITTER_ADDRESS);
    }

    public void closeSettings() {
        if (_isOpen) {
            _isOpen = false;

            iTween.ColorTo(gameObject, _colorArgs);
            iTween.MoveTo(buttonBase, _hideArgs);
            // Waits the same 0.3 s as the tween. The cast works because the table holds a boxed
            // float.
            StartCoroutine(hideOnComplete((float) _hideArgs["time"]));
        }
    }

    private IEnumerator hideOnComplete(float delay) {
        yield return new WaitForSecondsRealtime(delay);
        gameObject.SetActive(false);
    }

    public void toggleSounds() {
        // Flips only the sound flag and passes the music flag through unchanged, then redraws both
        // buttons.
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }

    public void toggleMusic() {
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }
}
