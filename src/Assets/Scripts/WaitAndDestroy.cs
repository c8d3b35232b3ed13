/*
 * Deactivates or destroys its GameObject WaitTime seconds of unscaled time after each enable;
 * Restart resets that timer and DestroyOrDisableNow acts at once.
 */
using UnityEngine;
using System.Collections;

public class WaitAndDestroy : MonoBehaviour {

    public float WaitTime = 1f;
    public bool DisableInsteadOfDestroy;

    private Coroutine delayedDestroy;

    void OnEnable()
    {
        delayedDestroy = StartCoroutine(delayedDestroyCoroutine());
    }

    public void Restart()
    {
        if (delayedDestroy != null)
        {
            // The pending timer is stopped first, so only one countdown ever runs.
            StopCoroutine(delayedDestroy);
        }

        delayedDestroy = StartCoroutine(delayedDestroyCoroutine());
    }

    IEnumerator delayedDestroyCoroutine()
    {
        yield return new WaitForSecondsRealtime(WaitTime);
        DestroyOrDisable();
    }

    private void DestroyOrDisable()
    {
        if (DisableInsteadOfDestroy)
        {
            // Disabling ends the countdown, and enabling the object again starts a fresh one
            // through OnEnable.
            gameObject.SetActive(false);

            if (delayedDestroy != null)
            {
                StopCoroutine(delayedDestroy);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void DestroyOrDisableNow()
    {
        DestroyOrDisable();
    }
}
