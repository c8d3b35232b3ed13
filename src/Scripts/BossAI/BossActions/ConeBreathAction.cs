/*
 * A boss action that breathes a particle cone from the boss for Duration seconds, damaging every
 * friendly health handler inside the cone each frame, with optional camera shake. StartAction
 * spawns the flame prefab for the session planet under the boss, sizes its cone from ConeLength
 * and ConeAngle, and starts applyBreathDamage. When applyBreathDamage finishes, it stops the
 * particles, schedules their destruction and ends the action. StopAction instead halts the damage
 * loop and destroys the particles at once, without calling callActionEnded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/ConeBreathAction")]
public class ConeBreathAction : BossAction
{
    [Header("Skill configuration")]
    [Range(5, 10)]
    public float ConeLength = 5;

    [Range(10, 60)]
    public float ConeAngle = 30;

    public float Duration = 0;

    [Tooltip("This means how much damage will be applied in a cone of breath for each DamageInterval")]
    public float DamagePerSecond = 0;

    [Header("Additional settings")]
    public bool CameraShake = false;
    public float CameraShakeStrength = 0;
    [Tooltip("0 means that shake will last the whole action duration")]
    public float OverrideActionDurationWithTimeLimitedShake = 0;

    [Header("Required prefabs/configs")]
    public GameObject FlameParticlesDesertPrefab = null;
    public GameObject FlameParticlesJunglePrefab = null;
    public GameObject FlameParticlesArcticPrefab = null;

    [Tooltip("0 to Destroy immediatelly")]
    [Range(0, 5)]
    public float StopParticlesAndDestroyAfterDelay = 0;

    GameObject flameParticles;
    Coroutine coroutine = null;
    ParticleSystem ps;

    public override void Initialize() {
    }

    public override void StartAction(GameObject parent, GameObject target = null) {
        // PLANET_ICE and any planet not listed both use the arctic prefab.
        switch (GameData.Instance.getSessionPlanet()) {
            case PlanetIds.PLANET_DESERT:
                flameParticles = MonoBehaviour.Instantiate(FlameParticlesDesertPrefab, parent.transform, false);
                break;
            case PlanetIds.PLANET_JUNGLE:
                flameParticles = MonoBehaviour.Instantiate(FlameParticlesJunglePrefab, parent.transform, false);
                break;
            case PlanetIds.PLANET_ICE:
                flameParticles = MonoBehaviour.Instantiate(FlameParticlesArcticPrefab, parent.transform, false);
                break;
            default:
                flameParticles = MonoBehaviour.Instantiate(FlameParticlesArcticPrefab, parent.transform, false);
                break;
        }
        ps = flameParticles.GetComponent<ParticleSystem>();
        // Unity rejects changes to main.duration while a particle system is playing, so it is
        // stopped first and played again afterwards.
        ps.Stop();
        var mainModule = ps.main;
        mainModule.duration = Duration;
        ps.Play();
        var shapeModule = ps.shape;
        shapeModule.length = ConeLength;
        shapeModule.angle = ConeAngle;
        // One unit forward and 0.3 up in the boss's local space. The cone query below uses this
        // transform, so it also sets where the damage cone starts.
        flameParticles.transform.localPosition = Vector3.forward + Vector3.up * 0.3f;

        coroutine = LevelController.Instance.StartCoroutine(applyBreathDamage(parent));

        if (CameraShake && CameraShakeStrength > 0) {
            // The shake lasts Duration unless the override is positive.
            float durationOfShake = Duration;

            if (OverrideActionDurationWithTimeLimitedShake > 0) {
                durationOfShake = OverrideActionDurationWithTimeLimitedShake;
            }

            LevelController.Instance.mainCamera.GetComponent<CameraFollow>().shake(durationOfShake, CameraShakeStrength, parent.transform.position);
        }
    }

    IEnumerator applyBreathDamage(GameObject parent) {
        float startTimestamp = Time.time;

        // The loop ends when Duration has passed or flameParticles has been destroyed; a Duration
        // of 0 ends it before any damage is dealt.
        while (Time.time - startTimestamp < Duration && flameParticles) {
            List<ObjectInfo> objectsInCone = LevelInfo.Instance.GetObjectsInConeWithHealthHandler(flameParticles.transform, ConeAngle, ConeLength);

            for (int i = 0; i < objectsInCone.Count; i++) {
                if (objectsInCone[i].healthHandler.type == HealthType.TYPE_FRIENDLY) {
                    // Damage is scaled per frame: a DamagePerSecond of 20 with a 0.05 s frame
                    // deals 1.
                    objectsInCone[i].healthHandler.getHit(Vector3.zero, DamagePerSecond * Time.deltaTime, DamageType.TYPE_DEFAULT, parent);
                }
            }

            yield return null;
        }

        if (ps) {
            ps.Stop();
        }

        LevelController.Instance.StartCoroutine(DestroyFlameParticlesAfterDelay(StopParticlesAndDestroyAfterDelay));
        // Clearing the handle keeps a later StopAction from trying to stop this finished
        // coroutine.
        coroutine = null;
        callActionEnded();
    }

    IEnumerator DestroyFlameParticlesAfterDelay(float delay) {
        // The object is captured before the wait, so a new StartAction that replaces
        // flameParticles during the delay does not change what gets destroyed.
        GameObject particlesToDestroy = flameParticles;
        yield return new WaitForSeconds(delay);
        MonoBehaviour.Destroy(particlesToDestroy);
    }

    public override void AnimationEvent(string param) {
    }

    public override void StopAction() {
        if (coroutine != null) {
            LevelController.Instance.StopCoroutine(coroutine);
        }

        if (flameParticles) {
            MonoBehaviour.Destroy(flameParticles);
        }
    }
}
