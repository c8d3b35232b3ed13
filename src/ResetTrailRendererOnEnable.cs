/*
 * Clears the trail each time the object is enabled, so a reused object does not draw a streak from
 * where it was before.
 */
using UnityEngine;

public class ResetTrailRendererOnEnable : MonoBehaviour {

    protected virtual void OnEnable()
    {
        GetComponent<TrailRenderer>().Clear();
    }
}
