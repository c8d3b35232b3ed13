/*
 * Holds a reference to an FPS text field; Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{

    public Text fpstext;

    void Update()
    {
    }

}
