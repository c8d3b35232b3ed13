/*
 * Keeps one CameraMain alive across scene loads and exposes the scene's main camera through a
 * static property. The static constructor hooks scene loading, so the cached camera is refreshed
 * after every load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraMain : MonoBehaviour {

    public void Awake()
    {
        // Getting called multiple times because Unity injects in all loaded scenes
        if (FindObjectsOfType<CameraMain>().Length > 1)
        {
            Destroy(gameObject);
            return;
        }

        main = Camera.main;

        DontDestroyOnLoad(gameObject);
    }

    public static Camera main { get; private set; }

    static CameraMain()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private static void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Skipping this scene keeps the previously cached camera.
        if (scene.name == "EmptyTransitionScene")
        {
            return;
        }

        main = Camera.main;
    }
}
