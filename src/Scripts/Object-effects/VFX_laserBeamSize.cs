/*
 * Drives a laser-strike particle effect: callers repeatedly set the beam's cone radius, and once
 * it narrows enough, two timed coroutines show the shoot effect and then the ground burn, impact
 * and explosion effects. The explosion step also shakes the main camera and throttles its sound;
 * reset hides the beam and impact effects.
 */
using UnityEngine;

public class VFX_laserBeamSize : MonoBehaviour
{
    public ParticleSystem laserBeamEffect;
    public ParticleSystem shootEffect;
    public ParticleSystem burnGround;
    public ParticleSystem spikes;
    public ParticleSystem impact;
    public ParticleSystem impactSmall;
    public ParticleSystem explosion;
    public float Dealy;
    /// <summary>
    /// Cached in OnEnable; writing radius through this module reshapes the beam's emission, so
    /// setRadiusOfEffect relies on OnEnable having run.
    /// </summary>
    private ParticleSystem.ShapeModule particleShape;
    private float soundTimeStamp;
    private float playSoundDelay = 1f;

    private CameraFollow mainCamera;

    void OnEnable()
    {
        laserBeamEffect.gameObject.SetActive(true);
        particleShape = laserBeamEffect.shape;
        particleShape.shapeType = ParticleSystemShapeType.Cone;
        mainCamera = CameraMain.main.GetComponent<CameraFollow>();
    }

    public void setRadiusOfEffect(float newRadius, float explosionDelay)
    {
        if (laserBeamEffect != null)
        {
            laserBeamEffect.gameObject.SetActive(true);
            particleShape.radius = newRadius;
        }

        // At radius 0.5 or less the strike is scheduled once; the flag blocks repeat scheduling
        // until turnSetProperEffects ends. Example: explosionDelay 1.2 shows the shoot effect at
        // 0.85 s and impacts at 1.2 s.
        if (laserBeamEffect != null && particleShape.radius <= 0.5f && !_coroutineStarted)
        {
            _coroutineStarted = true;
            StartCoroutine(turnOnShootEffect(explosionDelay - 0.35f));
            StartCoroutine(turnSetProperEffects(explosionDelay));
        }
    }

    public void reset()
    {
        laserBeamEffect.gameObject.SetActive(false);
        burnGround.gameObject.SetActive(false);
        impact.gameObject.SetActive(false);
        impactSmall.gameObject.SetActive(false);
        explosion.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator turnOnShootEffect(float delay)
    {
        yield return new WaitForSeconds(delay);
        shootEffect.gameObject.SetActive(true);
    }

    bool _coroutineStarted = false;

    System.Collections.IEnumerator turnSetProperEffects(float delay)
    {
        yield return new WaitForSeconds(delay);
        spikes.gameObject.SetActive(false);
        burnGround.gameObject.SetActive(true);
        impact.gameObject.SetActive(true);
        impactSmall.gameObject.SetActive(true);
        explosion.gameObject.SetActive(true);
        if (mainCamera)
        {
            mainCamera.shake(0.1f, 1f);
        }

        // Two explosions 0.4 s apart play the sound only once, since playSoundDelay is 1 s.
        if (Time.time - soundTimeStamp > playSoundDelay)
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_ORBITAL_STRIKE_EXPLOSION);
            soundTimeStamp = Time.time;
        }
        // Clearing the flag lets the next radius drop start a new sequence.
        _coroutineStarted = false;
    }
}
