/*
 * Runs a poison cloud that hurts objects of one health type near it several times a second, with
 * less damage further from its centre and a radius that follows the cloud's current size. OnEnable
 * restores the scale saved in Awake, so a reused instance starts fresh. OnDeath makes the cloud
 * swell, deals one burst of damage and then lets iTween shrink it. Update reads the shrinking
 * scale to set its damage radius, stop the particles and finally deactivate the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ToxicAuraHandler : MonoBehaviour
{
    public float auraDurationTime = 20f;

    public float blowUpScale = 2.5f;
    public float blowUpDamage = 25f;

    public float toxicAuraRadius = 2.5f;
    public HealthType targetHealthType = HealthType.TYPE_FRIENDLY;
    public float damagePerSecond = 15f;

    private ParticleSystem _particleSystem;
    private Vector3 _auraInitialScale;

    /// <summary>
    /// Time of the last damage tick; each tick's damage grows with the time since then.
    /// </summary>
    private float _damageCheckTime;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        _auraInitialScale = transform.localScale;
    }

    private void OnEnable()
    {
        iTween.Stop(gameObject);
        transform.localScale = _auraInitialScale;
        _damageCheckTime = Time.time;
        _particleSystem.Play();
    }

    private void Update()
    {
        // A tick happens at most about every 0.1 s; at 15 damage per second, a 0.1 s gap deals 1.5
        // at the centre.
        if (Time.time > _damageCheckTime + 0.1f)
        {
            float damage = damagePerSecond * (Time.time - _damageCheckTime);
            _damageCheckTime = Time.time;

            // The radius follows the tween: at 2.5 times the initial scale, a radius of 2.5
            // becomes 6.25.
            float checkRadius = toxicAuraRadius * (transform.localScale.x / _auraInitialScale.x);
            List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, checkRadius);
            for (int i = 0; i < objectsInArea.Count; i++)
            {
                if (objectsInArea[i].healthHandler.type == targetHealthType)
                {
                    float distance = (new Vector2(transform.position.x, transform.position.z) - new Vector2(objectsInArea[i].obj.transform.position.x, objectsInArea[i].obj.transform.position.z)).magnitude;
                    // Falloff is horizontal: at three quarters of the radius the factor is
                    // sqrt(0.25) = 0.5, and at or beyond the edge it is 0.
                    float damageMultiplier = Mathf.Sqrt(1f - Mathf.Clamp(distance / checkRadius, 0f, 1f));
                    objectsInArea[i].healthHandler.getHit(Vector3.zero, damage * damageMultiplier, DamageType.TYPE_POISON, gameObject);
                }
            }
        }

        // During OnDeath's linear shrink from 2.5x to zero over 20 s, the particles stop at 0.7x
        // about 14.4 s in and the object deactivates at 0.3x about 17.6 s in.
        if (transform.localScale.x <= _auraInitialScale.x * 0.3f)
        {
            gameObject.SetActive(false);
        }
        else if (transform.localScale.x <= _auraInitialScale.x * 0.7f && !_particleSystem.isStopped)
        {
            _particleSystem.Stop();
        }
    }

    public void OnDeath()
    {
        const float blowUpDelay = 0.25f;
        iTween.ScaleTo(gameObject, new Hashtable()
        {
            { "scale", _auraInitialScale * blowUpScale },
            { "time", blowUpDelay },
            { "islocal", true },
            { "easetype", iTween.EaseType.easeOutSine },
            { "delay", 0f }
        });
        iTween.ScaleTo(gameObject, new Hashtable()
        {
            { "scale", Vector3.zero },
            { "time", auraDurationTime },
            { "islocal", true },
            { "easetype", iTween.EaseType.linear },
            { "delay", blowUpDelay }
        });

        // The burst uses the unscaled radius: 2.5 × 2.5 × 0.75 = 4.6875.
        List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, toxicAuraRadius * blowUpScale * 0.75f);
        for (int i = 0; i < objectsInArea.Count; i++)
        {
            if (objectsInArea[i].healthHandler.type == targetHealthType)
            {
                objectsInArea[i].healthHandler.getHit(Vector3.zero, blowUpDamage, DamageType.TYPE_POISON, gameObject);
            }
        }
    }
}
