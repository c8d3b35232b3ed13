/*
 * Reloads the "MapGeneratorTest" scene by name, which produces a newly generated map.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapGeneratorDebugUI : MonoBehaviour
{
    public void RestartMap()
    {
        SceneManager.LoadScene("MapGeneratorTest");
    }
}
