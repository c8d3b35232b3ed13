/*
 * Keeps one persistent manager that swaps scenes behind a full-screen fade. transitionTo picks the
 * target, syncs the profile when moving between gameplay and the menu, then starts the coroutine.
 * The coroutine fades the image in and audio out over transitionTime in unscaled time. It loads an
 * empty scene additively, unloads the old scene and frees memory, then loads and activates the
 * target and removes the empty scene. Last, it fades back in and fires one-shot callbacks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using System;
using Scripts.Game.Platform;

public class TransitionManager : MonoBehaviour
{
	public const string SCENE_NAME = "EmptyTransitionScene";
	private static TransitionManager _instance = null;

	public static TransitionManager Instance
	{
		get { return _instance; }
	}

	public float transitionTime;
	public Image fadeImage;

	private string nextScene;
	private bool transitionInProgress = false;
	private Color color = Color.black;
	private bool _blackScreen;
	public string activeScene = "";
	private float transitionProgressTime = 0.0f;

	public event Action ActionsToPerformAfterNextSceneLoad;

	void Awake()
	{
		// The first instance survives scene loads, and any later duplicate destroys itself.
		if (!_instance)
		{
			_instance = this;

			DontDestroyOnLoad(gameObject);
		}
		else
			Destroy(gameObject);
	}

	private void Start()
	{
		activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}


	public bool isTransitioning()
	{
		return transitionInProgress;
	}

	private IEnumerator Transition_Coroutine()
	{
		transitionInProgress = true;

		yield return null;

		transitionProgressTime = 0.0f;

		fadeImage.gameObject.SetActive(true);

		color.a = 0.0f;
		while (transitionProgressTime < transitionTime)
		{
			transitionProgressTime += Time.unscaledDeltaTime;
			color.a = transitionProgressTime / transitionTime;

			// Volume is 1 minus alpha, so halfway through, alpha 0.5 gives volume 0.5.
			AudioListener.volume = Mathf.Abs(-1f + color.a);

			fadeImage.color = color;

			yield return null;
		}

		// The empty scene stays loaded while the old one unloads, since Unity cannot unload the
		// only loaded scene.
		AsyncOperation transitionSceneOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SCENE_NAME, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		yield return transitionSceneOp;

		UnityEngine.SceneManagement.Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(activeScene);
		if (currentScene.isLoaded)
		{
			AsyncOperation unloadOp = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(currentScene);
			yield return unloadOp;
		}
		//Garbage collector
		GC.Collect();
		Resources.UnloadUnusedAssets();

		// On Android the Java runtime is also asked to collect garbage.
		if (Application.platform == RuntimePlatform.Android)
		{
			AndroidJavaClass systemClass = new AndroidJavaClass("java.lang.System");
			systemClass.CallStatic("gc");
		}
		yield return null;

		AsyncOperation loadOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(nextScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		yield return loadOp;

		UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(nextScene));
		activeScene = nextScene;

		transitionSceneOp = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(SCENE_NAME);
		yield return transitionSceneOp;

		// The flag clears before the fade-out, so a new transitionTo call is accepted while the
		// screen is still fading in.
		transitionInProgress = false;

		// Alpha and progress reset so the fade-out starts fully opaque and runs its full
		// transitionTime.
		color.a = 1.0f;

		transitionProgressTime = 0.0f;

		StartCoroutine(TransitionOut_Coroutine());

		yield return null;

		// Callbacks run one frame into the fade-out and are then cleared, so each subscription
		// fires only once.
		if (ActionsToPerformAfterNextSceneLoad != null)
		{
			ActionsToPerformAfterNextSceneLoad();
			ActionsToPerformAfterNextSceneLoad = null;
		}
	}

	private IEnumerator TransitionOut_Coroutine()
	{
		while (transitionProgressTime < transitionTime)
		{
			transitionProgressTime += Time.unscaledDeltaTime;
			float progressValue = transitionProgressTime / transitionTime;
			AudioListener.volume = progressValue;
			// With the black screen on, the image keeps its colour and stays active after the
			// loop.
			if (!_blackScreen)
			{
				color.a = 1.0f - progressValue;
				fadeImage.color = color;
			}
			yield return null;
		}

		fadeImage.gameObject.SetActive(_blackScreen);
	}

	public void transitionTo(string scene)
	{
		if (transitionInProgress)
			return;

		// After this substitution, the MainMenu check below matches only when the starting scene
		// name is MainMenu itself.
		if (scene == "MainMenu")
			scene = GameData.Instance.getStartingSceneName();

		//When going from game to main menu
		if (activeScene == "Game" || activeScene == "BaseBuilding")
		{
			if (scene == "MainMenu")
			{
				BackFromGameplayInterstitial.RequestShow = true;
				if (SWIMManager.Instance != null && FBManager.IsLoggedIn)
				{
					SWIMManager.Instance.SyncProfile();
				}
			}
		}

		//When going from main menu to game
		if (scene == "Game" || scene == "BaseBuilding")
		{
			if (activeScene == "MainMenu" && SWIMManager.Instance != null && FBManager.IsLoggedIn)
			{
				SWIMManager.Instance.SyncProfile();
			}
		}

        // The spawn hook is cleared before each entry into Game.
        if (scene == "Game")
        {
            SpawnerUtils.EnemySpawned = null;
        }

		nextScene = scene;

		StartCoroutine(Transition_Coroutine());
	}

	/// <summary>
	/// Turns the overlay fully opaque or hides it at once, and sets whether the next fade-out
	/// leaves it in place.
	/// </summary>
	public void setBlackScreen(bool enabled)
	{
		_blackScreen = enabled;
		color.a = enabled ? 1.0f : 0.0f;
		fadeImage.color = color;
		fadeImage.gameObject.SetActive(enabled);
	}
}
