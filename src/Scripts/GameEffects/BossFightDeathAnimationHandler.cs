/*
 * Plays a configurable set of death effects when the HealthHandler reports a death. OnEnable
 * registers OnDeath and OnDisable unregisters it, so the callback is only active while this
 * component is enabled. On death it sets an animator trigger, starts delayed coroutines for a
 * particle prefab and a sound, and enables DeathCollider. Each effect runs only when configured: a
 * non-empty trigger, a non-null prefab, a sound other than SOUND_NONE, or a non-null collider.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(HealthHandler))]
[RequireComponent(typeof(Animator))]
public class BossFightDeathAnimationHandler : MonoBehaviour
{
   

    public string AnimatorTriggerToSetOnDeath = string.Empty;
    public GameObject DeathParticlePrefab;
    public Vector3 DeathParticlePrefabPosition = Vector3.zero;
    public float DeathParticlePrefabStartDelay;
    public SoundIds DeathSound = SoundIds.SOUND_NONE;
    public float DeathSoundStartDelay;
    public Collider DeathCollider;//to disable hitting after death
    
    Animator Anim;
    HealthHandler HH;

    void OnDeath()
    {
        // An empty trigger name means no trigger is set.
        if (Anim != null && AnimatorTriggerToSetOnDeath.Length != 0)
        {
            Anim.SetTrigger(AnimatorTriggerToSetOnDeath);
        }

        if (DeathParticlePrefab != null)
        {
            StartCoroutine(PlayDeathParticles(DeathParticlePrefabStartDelay));
        }

        if (DeathSound != SoundIds.SOUND_NONE)
        {
            StartCoroutine(PlayDeathSound(DeathSoundStartDelay));
        }
        if (DeathCollider != null)
        {
            // DeathCollider is switched on here, so it is expected to start disabled.
            DeathCollider.enabled = true;
        }
    }

    IEnumerator PlayDeathParticles(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The particles are parented to this object and keep their world position, then are moved
        // to DeathParticlePrefabPosition in local space.
        GameObject Particles = Instantiate(DeathParticlePrefab,gameObject.transform,true);
        
        Particles.transform.localPosition = DeathParticlePrefabPosition;

    }

    IEnumerator PlayDeathSound(float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioManager.Instance.playSound(DeathSound);
    }

    void OnEnable()
    {
        // The components are looked up on every enable because OnDisable may have run in between.
        // RequireComponent guarantees that both exist.
        HH = GetComponent<HealthHandler>();
        Anim = GetComponent<Animator>();
        if (HH != null)
        {
            HH.addOnDeathCallback(OnDeath);
        }
    }

    void OnDisable()
    {
        if (HH != null)
        {
            HH.removeOnDeathCallback(OnDeath);
        }
    }
    
}
