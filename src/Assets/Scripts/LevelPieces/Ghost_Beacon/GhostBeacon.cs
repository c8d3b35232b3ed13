/*
 * A beacon falls at beaconSpeed until it reaches height zero. It then snaps to the ground, hides
 * its trail, and asks GhostController to spawn the ghost named through setGhostInfo, which must be
 * called before it lands. After that it polls each frame until a ghost with that name exists and
 * links the first one back to itself. When the mission objective is to return to the beacon and
 * the linked ghost comes within 0.25 units, the ghost is withdrawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostBeacon : MonoBehaviour
{
    public float beaconSpeed = 25.0f;
    public GameObject trail;

    private bool _spawned;
    private bool _wasBeaconAssigned;
    private GameObject _ghost;

    private string _ghostName;
    private int _ghostLevel;
    
    void Awake()
    {
        LevelController.increaseMeshBounds(gameObject, 2.5f);
    }

    // Use this for initialization
    void Start ()
    {
        _spawned = false;
        _wasBeaconAssigned = false;
        _ghost = null;
    }

    // Update is called once per frame
    void Update()
    {
        if (transform.position.y > 0)
        {
            var position = transform.position;
            position.y -= Time.deltaTime * beaconSpeed;
            transform.position = position;
        }

        if (transform.position.y <= 0 && !_spawned)
        {
            _spawned = true;
            trail.SetActive(false);
            // ghost spawn
        	transform.position = new Vector3( transform.position.x, 0, transform.position.z );
            GhostController.Instance.spawnGhost(_ghostName, transform.position, 0.0f, 0.0f, _ghostName, _ghostLevel );
        }

        if (!_wasBeaconAssigned)
        {
            List<GameObject> spawnedGhosts = GhostController.Instance.getSpawnedGhosts(_ghostName);
            if (spawnedGhosts.Count > 0)
            {
                _wasBeaconAssigned = true;
                spawnedGhosts[0].GetComponent<GhostMovementHandler>().setBeacon(gameObject);
                _ghost = spawnedGhosts[0];
            }
        }
        
        if (_ghost && MissionController.Instance.getCurrentObjectiveName() == "OBJECTIVE_RETURN_TO_BEACON")
        {
            // Comparing the squared distance with 0.25 squared avoids a square root.
            if ((_ghost.transform.position - transform.position).sqrMagnitude < 0.25f * 0.25f)
            {
                GhostController.Instance.withdrawGhost(_ghostName);
                // Clearing _ghost stops repeated withdrawals, and _wasBeaconAssigned stays true,
                // so no ghost is linked again.
                _ghost = null;
            }
        }
    }

    public void setGhostInfo(string ghostName, int ghostLevel)
    {
        _ghostName = ghostName;
        _ghostLevel = ghostLevel;
    }
}
