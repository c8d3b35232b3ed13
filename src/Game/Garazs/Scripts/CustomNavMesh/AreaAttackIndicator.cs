/*
 * Runs a timed area attack marker: it scales in, fills a radial timer, flies a projectile to its
 * centre and then explodes, damaging friendly targets nearby. One coroutine started in Start
 * drives every stage in order, with iTween doing the tweens and calling updateTimer by name.
 * Damage is scaled once by the difficulty multiplier. The marker destroys itself after the
 * explosion.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;


public class AreaAttackIndicator : MonoBehaviour
{
    public Image TimerImage;
    public ParticleSystem CirclesParticleSystem;
    public ParticleSystem SmokeParticleSystem;
    public float ExplosionTime = 4.0f;
    public float Damage = 50.0f;
    public GameObject Projectile;

    /// <summary>
    /// Damage times the difficulty multiplier. It is set in Start after the coroutine starts, which
    /// is early enough because applyDamage runs only seconds later.
    /// </summary>
    private float scaledDamage;

    void Start()
    {
        StartCoroutine(areaAttackCoroutine());
        scaledDamage = Damage * GameData.Instance.getDamageDifficultyMultiplier();
    }

    /// <summary>
    /// The stages are: scale in over 0.5 s, show the projectile and fill the timer over
    /// ExplosionTime, then start the projectile's 0.8 s flight so that it lands as the timer fills.
    /// With the default 4 s, the flight starts 3.2 s after the projectile appears. Then stop the
    /// particles, explode, scale out and destroy.
    /// </summary>
    private IEnumerator areaAttackCoroutine()
    {
        float appearTime = 0.5f;
        float disappearTime = 0.5f;
        float projectileFlyTime = 0.8f;
        transform.localScale = Vector3.zero;
        TimerImage.fillAmount = 0;
        Projectile.SetActive(false);
        iTween.ScaleTo(gameObject, new Hashtable()
                    { 
                        { "scale", new Vector3(1.0f, 1.0f, 1.0f) },
                        { "time", appearTime },
                        { "islocal", true},
                        { "easetype", iTween.EaseType.easeOutBack },
                        { "delay", 0.02f}
                    });
        yield return new WaitForSeconds(appearTime);
        Projectile.SetActive(true);
        
        // iTween sends updateTimer by name, so renaming that method silently stops the fill.
        iTween.ValueTo(gameObject, iTween.Hash(
                                      "from", 0f,
                                      "to", 1f,
                                      "time", ExplosionTime,                                     
                                      "easeType", iTween.EaseType.linear,
                                      "onupdate", "updateTimer"));
        yield return new WaitForSeconds(ExplosionTime - projectileFlyTime);
        // Moving to local zero brings the projectile to the marker's own centre.
        iTween.MoveTo(Projectile, iTween.Hash("position", Vector3.zero,
                                              "easetype", iTween.EaseType.linear,
                                              "time", projectileFlyTime,
                                              "islocal", true));
        yield return new WaitForSeconds(projectileFlyTime);
        ParticleSystem.EmissionModule em = CirclesParticleSystem.emission;
        em.enabled = false;
        em = SmokeParticleSystem.emission;
        em.enabled = false;
        // The explosion is parented to the level, not to this marker, so it stays in place while
        // the marker shrinks. It is destroyed explicitly further down.
        GameObject Explosion = (Instantiate(Resources.Load("Prefabs/Particles/ScaleableExplosion"), LevelController.Instance.transform) as GameObject);
        // Keeps the marker's x and z but puts the explosion just above the ground at y 0.1.
        Explosion.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);
        ScaleableEffect scaleableEffect = Explosion.GetComponent<ScaleableEffect>();
        if (scaleableEffect)
        {
            scaleableEffect.setScale(1.25f);
        }
        applyDamage();
        AudioManager.Instance.playSound(SoundIds.SOUND_EXPLOSION);
        iTween.ScaleTo(gameObject, new Hashtable()
            {
                { "scale", new Vector3(0.0f, 0.0f, 0.0f) },
                { "time", disappearTime },
                { "islocal", true},
                { "easetype", iTween.EaseType.easeOutBack },
                { "delay", 0.02f}
            });
        yield return new WaitForSeconds(disappearTime);
        Destroy(Explosion);
        yield return CoroutineUtils.General.WaitFor500Ms;
        Destroy(gameObject);
    }

    /// <summary>
    /// Hits every object with a friendly health handler within a fixed radius of 5. Each hit
    /// carries a knockback of 1000 along the direction away from the centre.
    /// </summary>
    private void applyDamage() {
        float radius = 5f;

        List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, radius);
        foreach (ObjectInfo c in objectsInArea)
        {
            if (c.healthHandler && c.healthHandler.type == HealthType.TYPE_FRIENDLY)
            {
                Vector3 dir = (c.obj.transform.position - transform.position).normalized;
                c.healthHandler.getHit(dir * 1000, scaledDamage, DamageType.TYPE_DEFAULT, gameObject);
            }
        }
    }

    /// <summary>
    /// Receives the 0 to 1 value from the iTween ValueTo and uses it as the image fill.
    /// </summary>
    void updateTimer(float value) {
        TimerImage.fillAmount = value;
    }
}
