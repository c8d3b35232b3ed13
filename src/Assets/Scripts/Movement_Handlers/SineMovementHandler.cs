using UnityEngine;

public class SineMovementHandler : LinearMovementHandler
{
    [Header("Sine Movement Variables")]
    /// <summary>
    /// This varaiable means how much in degress your forward vector will be rotated in plus and negative
    /// </summary>
    [Tooltip("This varaiable means how much in degress your forward vector will be rotated in plus and negative")]
    public float Amplitude = 60;

    /// <summary>
    /// Amplitude in seconds
    /// </summary>
    [Tooltip("Amplitude in seconds")]
    public float Interval = 0.5f;

    void Update()
    {
        // The heading swings plus and minus Amplitude degrees, clamped to 90, around _direction,
        // one full cycle every Interval seconds. This runs in Update on top of the inherited
        // FixedUpdate motion, so both moves add.
        var _newPosition = transform.position + (Quaternion.Euler(0,
                                                                  Mathf.Clamp(
                                                                      Mathf.Sin((Time.time * Mathf.PI * 2) / Interval) * Amplitude, -90, 90),
                                                                  0) *
                                                 _direction) * Time.deltaTime * speed;
        transform.position = _newPosition;
    }

}
