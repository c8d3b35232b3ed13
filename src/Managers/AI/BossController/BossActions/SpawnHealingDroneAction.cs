/*
 * Teleports in a healing drone six units from the boss in a random direction and ends at once. One
 * drone object is kept per action instance and reused on later runs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnHealingDroneAction")]
public class SpawnHealingDroneAction : BossAction
{
    public GameObject TeleportEffect;
    public GameObject DronePrefab;

    GameObject drone;

    public SpawnHealingDroneAction()
    {

    }

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // While the drone is alive, nothing is spawned; the drone is placed only when it is
        // missing or dead.
        if (drone != null)
        {
            if (!drone.GetComponent<HealthHandler>().isDead())
            {
                callActionEnded();
                return;
            }
        }

        // Rotating (6, 0, 0) by a random yaw gives a point on a 6-unit circle around the boss in
        // its horizontal plane.
        Vector3 spawnLocation = parent.transform.position + Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f) * (new Vector3(6.0f, 0.0f, 0.0f));

        var teleport = GameObject.Instantiate(TeleportEffect);
        teleport.transform.position = spawnLocation;

        if (drone == null)
        {
            drone = GameObject.Instantiate(DronePrefab);
        }

        drone.SetActive(true);

        // The reused drone has its health reset and its health bar shown again, and its scale is
        // then tweened from zero to one over 0.4 seconds.
        drone.GetComponent<HealthHandler>().reset();
        drone.GetComponent<HealthHandler>().healthBarRoot.SetActive(true);

        drone.transform.position = spawnLocation;
        drone.GetComponent<HealingDroneAI>().SetTarget(parent);

        drone.transform.localScale = Vector3.zero;
        iTween.ScaleTo(drone.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.4f, "islocal", true, "easetype", iTween.EaseType.easeOutBack, "delay", 0.02f));

        callActionEnded();

    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {

    }
}
