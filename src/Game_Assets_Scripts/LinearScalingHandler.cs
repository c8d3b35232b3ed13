/*
 * Drives the object's local scale every physics step. OnEnable snaps it back to startScale.
 * FixedUpdate then either interpolates toward endScale over scalingTime seconds, or grows every
 * axis at a constant rate with no upper limit.
 */
using UnityEngine;

public class LinearScalingHandler : MonoBehaviour
{
    public bool UseScalingTimeInsteadOfSpeed;
    public Vector3 startScale;

    [Tooltip("For ScalingTime only")]
    public Vector3 endScale;
    
    private float scaleTime;

    public float scalingSpeed = 3;

    [Tooltip("Will scale Fro startscale to endscale for specified scalingTime")]
    public float scalingTime = 1;

    private void OnEnable() {
        resetScale();
        scaleTime = 0;
    }

    protected virtual void FixedUpdate() {
        scale();
    }


    private void resetScale() {
        transform.localScale = startScale;
    }

    private void scale() {
        Vector3 newScale = transform.localScale;
        
        if (UseScalingTimeInsteadOfSpeed)
        {
            // This is normalized progress; Lerp clamps it to 1, so scaling stops at endScale. For
            // example, with scalingTime 2 and a 0.02 s step, it arrives after 100 steps.
            scaleTime += Time.fixedDeltaTime / scalingTime;
            
            newScale = Vector3.Lerp(startScale, endScale, scaleTime);
                
        }else
        {
            newScale = newScale + Vector3.one * scalingSpeed * Time.fixedDeltaTime;
        }
        
        

        transform.localScale = newScale;
    }
}
