/*
 * Grows the object's scale by 0.01 on every axis each frame, so the growth rate depends on the
 * frame rate. The IResetable reset puts back the scale recorded in Start.
 */
using UnityEngine;

public class RollingScaler : MonoBehaviour, IResetable
{
    private Vector3? _startingScale;

    private void Start ()
    {
        _startingScale = transform.localScale;
	}

    private void LateUpdate()
    {
        var keyframeMaxValue = 0.01f;
        transform.localScale = transform.localScale + new Vector3(keyframeMaxValue, keyframeMaxValue, keyframeMaxValue);
    }

    public void reset()
    {
        // A reset before Start has run finds no stored scale and does nothing.
        if (_startingScale.HasValue)
        {
            transform.localScale = _startingScale.Value;
        }
    }
}
