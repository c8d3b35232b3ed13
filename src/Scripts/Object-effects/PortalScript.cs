/*
 * Shows the spawn effect when enabled and the portal effect 2.2 seconds later. Disabling hides
 * both. TurnOffPortal stops all child emitters and fires an explosion burst.
 */
using UnityEngine;

public class PortalScript : MonoBehaviour
{
    [SerializeField] ParticleSystem spawnEffect;
    [SerializeField] ParticleSystem portalEffect;
    public ParticleSystem ExplosionParticles;

    void OnEnable()
    {
        spawnEffect.gameObject.SetActive(true);
        // Invoke looks the method up by name, so renaming TurnOnPortal breaks this call.
        Invoke("TurnOnPortal", 2.2F);
    }

    private void OnDisable()
    {
        spawnEffect.gameObject.SetActive(false);
        portalEffect.gameObject.SetActive(false);
    }

    private void TurnOnPortal()
    {
        portalEffect.gameObject.SetActive(true);
    }

    public void TurnOffPortal()
    {
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem.EmissionModule emission = particles[i].emission;
            // Disabling emission stops new particles but lets existing ones finish.
            emission.enabled = false;
        }

        // Emit spawns particles directly, so the burst appears even if ExplosionParticles was
        // muted above.
        ExplosionParticles.Emit(10);
    }
}
