/*
 * Every few seconds, activates one splash effect chosen at random from lavaSplashEffect.
 */
using UnityEngine;

public class VFX_lavaSplashGenerator : MonoBehaviour
{
    [SerializeField] ParticleSystem[] lavaSplashEffect;
    [SerializeField] [Range(1, 25)] int minDelay;
    [SerializeField] [Range(1, 25)] int maxDelay;

    private float timeStamp;
    private int timeToWait;


    void Start()
    {
        timeStamp = Time.time;
        // Integer Random.Range excludes the upper bound. With min 3 and max 8, waits are 3 to 7
        // seconds, and equal bounds always give min.
        timeToWait = Random.Range(minDelay, maxDelay);
    }


    void Update()
    {
        if (Time.time - timeStamp > timeToWait)
        {
            timeStamp = Time.time;
            timeToWait = Random.Range(minDelay, maxDelay);
            int rand = Random.Range(0, lavaSplashEffect.Length);
            // Activating a splash that is already active has no further effect.
            lavaSplashEffect[rand].gameObject.SetActive(true);
        }
    }
}
