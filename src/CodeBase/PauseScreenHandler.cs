/*
 * Pause overlay: togglePause flips a flag and then either pauses or resumes. Pausing shifts the
 * listed objects aside, shows the panel, pauses the level and fades the panel in. Resuming fades
 * it out, then after 300 ms of real time resumes the level, hides the panel and shifts the objects
 * back. While enabled, the panel registers itself on the game's window stack. Fade settings are
 * built once in init and shared by the fade-in and fade-out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PauseScreenHandler : MonoBehaviour
{
    public LevelController controller;
    public Image soundDisabledImage;
    public Image musicDisabledImage;
    public Image dimmerImage;
    public Color disabledColor;
    public GameObject debugButton;
    public List<GameObject> objectsToHide;

    private bool _initDone = false;
    private bool _isPaused = false;
    private Color _dimmerColor;
    private Hashtable _colorArgs;

    // Use this for initialization
    private void Start()
    {
        // init is guarded, so calling it here and again in togglePause builds the tween settings
        // only once, whichever runs first.
        init();

        // The panel hides itself at start unless a pause has already been set.
        if (!_isPaused)
        {
            gameObject.SetActive(false);
        }

        // The debug button is visible only in debug builds.
        debugButton.SetActive(false);
        if (Debug.isDebugBuild)
        {
            debugButton.SetActive(true);
        }
    }
    void OnEnable()
    {
        GameData.Instance.pushWindowOnStack(gameObject);
    }
    void OnDisable()
    {
        // The instance can already be gone during shutdown, so the pop is skipped in that case.
        if (GameData.Instance != null)
        {
            GameData.Instance.popLastWindowFromStack();
        }
    }

    private void init()
    {
        if (_initDone == false)
        {
            _initDone = true;
            // Remembered so that each pause restores the dimmer to its authored colour after a
            // fade has changed it.
            _dimmerColor = dimmerImage.color;

            // ignoretimescale lets the fades run while Time.timeScale is 0. Color.clear is the
            // start point for ColorFrom and the end point for ColorTo.
            _colorArgs = new Hashtable
            {
                { "easeType", iTween.EaseType.easeOutSine },
                { "color", Color.clear },
                { "time", 0.3f },
                { "isrect", true },
                { "movetopath", false },
                { "ignoretimescale", true },
                { "includechildren", false }
            };
        }
    }

    public bool isPaused()
    {
        return _isPaused;
    }

    public void SetIsPaused(bool NewIsPaused)
    {
        _isPaused = NewIsPaused;
    }

    public void togglePause()
    {
        // Refuses to pause when time has already been stopped by something else; resuming is still
        // allowed.
        if (_isPaused == false && Time.timeScale == 0)
        {
            // Don't allow pause if something else has already paused
            return;
        }

        init();
        _isPaused = !_isPaused;
        if (_isPaused)
        {
            pauseGame();
        }
        else
        {
            resumeGame();
        }
    }

    public void pauseGame()
    {
        for (int i = 0; i < objectsToHide.Count; ++i)
        {
            // Moves each listed object 1000 units left in world x. gameResume moves them 1000
            // units right, so every pause must be matched by exactly one resume or the objects
            // drift.
            Vector3 objectPos = objectsToHide[i].transform.position;
            objectsToHide[i].transform.position = new Vector3(objectPos.x - 1000, objectPos.y, objectPos.z);
        }
        gameObject.SetActive(true);
        if (controller != null)
        {
            controller.pauseGame();
        }
        setButtonImageStates();
        dimmerImage.color = _dimmerColor;
        // Fades the panel in from clear to its current colours over 0.3 s.
        iTween.ColorFrom(gameObject, _colorArgs);

        SWRVE.SendEvent("mission.optionScreen", null);
        SWRVE.SendUserAttributes(false);
    }

    public void setButtonImageStates()
    {
        if (GameData.Instance.isSoundEnabled())
        {
            soundDisabledImage.gameObject.SetActive(false);
        }
        else
        {
            soundDisabledImage.gameObject.SetActive(true);
        }

        if (GameData.Instance.isMusicEnabled())
        {
            musicDisabledImage.gameObject.SetActive(false);
        }
        else
        {
            musicDisabledImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The fade-out and the coroutine's 300 ms wait run in parallel, so the panel is deactivated as
    /// the fade ends.
    /// </summary>
    public void resumeGame()
    {
        StartCoroutine(gameResume());
        iTween.ColorTo(gameObject, _colorArgs);
    }

    /// <summary>
    /// Resumes immediately without the fade. objectsToHide keep their shifted position and
    /// _isPaused is left unchanged.
    /// </summary>
    public void debugResumeGame()
    {
        controller.resumeGame();
        gameObject.SetActive(false);
    }

    IEnumerator gameResume()
    {
        // A real-time wait, since game time is stopped while paused.
        yield return CoroutineUtils.Realtime.WaitFor300Ms;

        if (controller != null)
        {
            controller.resumeGame();
        }
        gameObject.SetActive(false);

        for (int i = 0; i < objectsToHide.Count; ++i)
        {
            Vector3 objectPos = objectsToHide[i].transform.position;
            objectsToHide[i].transform.position = new Vector3(objectPos.x + 1000, objectPos.y, objectPos.z);
        }

    }

    public void exitGame()
    {
        // Starts the resume path before leaving for the menu.
        resumeGame();

        GameData.Instance.exitToMenu();
    }

    public void toggleSounds()
    {
        // setSoundOptions takes sound first and music second; this call flips only sound.
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }

    public void toggleMusic()
    {
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());
        setButtonImageStates();
    }
}
