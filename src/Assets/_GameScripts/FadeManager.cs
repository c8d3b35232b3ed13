/*
 * Keeps one FadeManager across scene loads. The first instance becomes Instance and persists, and
 * any later one destroys its own GameObject.
 */
using UnityEngine;

public class FadeManager : MonoBehaviour
{
    public GameObject Fade;

    public static FadeManager Instance
    {
        get; private set;
    }

    protected virtual void Awake()
    {
        // if the singleton hasn't been initialized yet
        if (Instance == null)
        {
            Instance = this;

            // dont destroy
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this.gameObject)
        {
            Instance = null;
        }
    }
}
