/*
 * Sets the local position every frame to the saved one plus MaxPositionOffset times a sine of
 * period SinePeroid seconds, shifted by TimeOffset; OnDisable puts the object back at the saved
 * position.
 */
using UnityEngine;

// Floats the object around its initial position on a sine wave.
public class SineMovement : MonoBehaviour
{
    public Vector3 MaxPositionOffset = new Vector3(0.0f, 5.0f, 0.0f);
    public float SinePeroid = 1.0f;
    public float TimeOffset;

    private Vector3 _initialPosition;

    void Awake()
    {
        _initialPosition = transform.localPosition;
    }

    public void ResetInitialPosition()
    {
        _initialPosition = transform.localPosition;
    }

    void OnDisable()
    {
        transform.localPosition = _initialPosition;
    }

    void Update()
    {
        // With a period of 1, at time 0.25 the phase is π/2 and the whole offset applies.
        float phase = (Time.time + TimeOffset) / SinePeroid * 2.0f * Mathf.PI;
        transform.localPosition = _initialPosition + MaxPositionOffset * Mathf.Sin(phase);
    }
}
