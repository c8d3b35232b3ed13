/*
 * Moves the boss, after a delay, to a free floor spot near the target. A box sized to the boss's
 * collider plus a 20 percent margin is cast down at points in rings around the target, and the
 * first spot whose hits are all tagged Floor is chosen. A coroutine then moves the boss, turns it
 * toward where the target stood at start, and raises ActionEnded. If no spot is found, the action
 * ends at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/TeleportAction")]
public class TeleportAction : BossAction
{
    public GameObject TeleportEffect;
    public GameObject ColliderTeleportEffect;
    public int MinDistanceFromPlayer;
    public int MaxDistanceFromPlayer;
    public float TeleportDelay;
    private const string FloorTag = "Floor";

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Uses half the collider size, since BoxCastAll takes half extents, scaled by the boss's
        // scale and a 1.2 margin.
        Vector3 boxCastSize = parent.GetComponent<BoxCollider>().size / 2;
        boxCastSize.Scale(parent.transform.localScale * 1.2f);

        Vector3 teleportPosition = getTeleportPosition(target.transform, boxCastSize, parent.gameObject);
        
        GameObject teleportCollider = null;
        // Vector3.zero marks that no spot was found.
        if (teleportPosition != Vector3.zero)
        {
            GameObject teleportParticles = Instantiate<GameObject>(TeleportEffect);
            teleportCollider = Instantiate<GameObject>(ColliderTeleportEffect);
            teleportCollider.transform.localScale = parent.transform.localScale;
            teleportCollider.GetComponent<BoxCollider>().size = new Vector3(boxCastSize.x * 1.4f, boxCastSize.z, boxCastSize.y * 1.4f);
            ParticleSystem.MainModule ps = teleportParticles.GetComponent<ParticleSystem>().main;
            ParticleSystem.MainModule psCollider = teleportCollider.GetComponent<ParticleSystem>().main;
            // Particle size is twice the magnitude of the bounds extents, which equals the length
            // of the bounds diagonal.
            ps.startSize = parent.GetComponent<Collider>().bounds.extents.magnitude * 2;
            psCollider.startSizeMultiplier = parent.GetComponent<Collider>().bounds.extents.magnitude * 2;
            teleportParticles.transform.position = parent.transform.position;
            teleportCollider.transform.position = teleportPosition;
        } else
        {
            callActionEnded();
            return;
        }
        LevelController.Instance.StartCoroutine(delayedTeleport(parent.transform, teleportPosition, target.transform.position, teleportCollider.GetComponent<Collider>(), TeleportDelay));

    }

    private IEnumerator delayedTeleport(Transform parent, Vector3 teleportPosition, Vector3 target, Collider effectCollider, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The marker collider at the destination is switched off just before the boss arrives.
        effectCollider.enabled = false;
        parent.position = teleportPosition;
        parent.LookAt(target);
        callActionEnded();
    }

    private Vector3 getTeleportPosition(Transform origin, Vector3 boxCastSize, GameObject parent)
    {
        // Distances run outward from MinDistanceFromPlayer to MaxDistanceFromPlayer, trying eight
        // directions 45 degrees apart measured from the target's facing, so nearer spots win. For
        // example, min 3 and max 5 give 24 tries.
        for (int distance = MinDistanceFromPlayer; distance <= MaxDistanceFromPlayer; distance++){
            for (float i = 0; i < 360; i += 45)
            {
                Vector3 position = origin.position + (Quaternion.AngleAxis(i, Vector3.up) * origin.forward * distance);

                RaycastHit[] raycasts = Physics.BoxCastAll(position, boxCastSize, Vector3.down);
                bool illegal = false;
                // This checks if there are some unwanted objects in teleporting zone.
                for (int k = raycasts.Length - 1; k >= 0; k--)
                {
                    if (!raycasts[k].collider.gameObject.CompareTag(FloorTag))
                    {
                        illegal = true;
                        break;
                    }
                }

                if (illegal)
                {
                    continue;
                }
                // A cast with no hits at all means there is no floor below, so that spot is
                // rejected as well.
                if (raycasts.Length > 0)
                {
                    return position;
                }
            }
        }
        return Vector3.zero;
    }

    public override void AnimationEvent(string param) { }
    public override void StopAction() { }
}
