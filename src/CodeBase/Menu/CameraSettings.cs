/*
 * Runs the shared quality settings calculation once, when this object awakes.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour {

    private void Awake()
    {
        QualityManager.CalculateQualitySettings();
    }
}
