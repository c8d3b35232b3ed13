/*
 * Serializable capture duration plus a flag for decreasing it while inactive.
 */
using UnityEngine;

[System.Serializable]
public struct CaptureAreaSpecificData
{
    public float CaptureTime;
    public bool DecreaseCaptureTimeWhenCircleIsInactive;
}
