/*
 * Draws trails of pooled foot particles along NavMesh paths from the player to at most three
 * active mission objectives. Start builds a fixed pool with one particle row per objective slot,
 * subscribes to the mission controller's status event and then runs the handler once, so the
 * active rows match the active objectives. Update recomputes paths on a timer. For each objective
 * that asks for an indicator, showPath places that row's particles along the path corners, and a
 * coroutine emits them one at a time. In every pool array the same [row, column] index refers to
 * the same particle, so the four arrays must stay in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PathToObjectiveIndicatorHandler : MonoBehaviour
{
    [HeaderAttribute("Stop the game before changing")]
    [Tooltip("Put here foot particle")]
    [SerializeField]
    private GameObject footParticle;

    [Tooltip("Max count of particles to show")]
    [SerializeField]
    private int maxParticlesCount = 10;

    [Tooltip("Distance between single particles")]
    [SerializeField]
    private float distanceBetweenParticles = 1.75f;

    [Tooltip("Put here modern pioneer player object")]
    [SerializeField]
    private GameObject playerGameObject;

    [Tooltip("How far above the ground should particles be spawned")]
    [SerializeField]
    private float particleYOffset = 0.1f;

    [Tooltip("Start delay between particles")]
    [SerializeField]
    private float delayBetweenParticles = 0.1f;

    [Tooltip("Base size of particle")]
    [SerializeField]
    private float baseSize = 1.25f;

    [Tooltip("Size modifier for particles (formula is: baseSize + modifier * particleIndex)")]
    [SerializeField]
    private float sizeModifier = 0.1f;

    /// <summary>
    /// Seconds since the last path refresh, compared against refreshTime in Update.
    /// </summary>
    private float refreshTimer;
    /// <summary>
    /// Seconds to wait before the next refresh. It starts at 2 and drops to 0 on each refresh.
    /// showPath then raises it to the longest trail's play time, so while no path is shown the
    /// check runs again on the next frame.
    /// </summary>
    private float refreshTime;
    private List<ObjectiveData> currentObjectives;
    /// <summary>
    /// Number of objective rows in the pool; objectives beyond this count get no trail.
    /// </summary>
    private int poolContainersCount = 3;

    NavMeshPath navMeshPath;

    //POOLING
    GameObject[,] particlesPool;
    /// <summary>
    /// Pool arrays are indexed [objective slot, particle index]. The cached components spare a
    /// GetComponent call on every refresh.
    /// </summary>
    ParticleSystem[,] particleSystems;
    ParticleSystem.MainModule[,] mainModules;
    ParticleSystemRenderer[,] particleSystemRenderers;

    void Start()
    {
        navMeshPath = new NavMeshPath();
        currentObjectives = new List<ObjectiveData>();
        refreshTime = 2;

        // The arrays are sized from maxParticlesCount as it stands at Start, so later inspector
        // changes do not resize them.
        particlesPool = new GameObject[poolContainersCount, maxParticlesCount];
        particleSystems = new ParticleSystem[poolContainersCount, maxParticlesCount];
        mainModules = new ParticleSystem.MainModule[poolContainersCount, maxParticlesCount];
        particleSystemRenderers = new ParticleSystemRenderer[poolContainersCount, maxParticlesCount];

        for (int y = 0; y < poolContainersCount; ++y)
        {
            for (int x = 0; x < maxParticlesCount; ++x)
            {
                loadPoolArrays(y, x);
            }
        }

        // Subscribing keeps later status changes flowing in, and the direct call sets the initial
        // active rows.
        MissionController.Instance.ObjectivesStatusChanged += objectivesStatusChanged;

        objectivesStatusChanged();
    }

    private void loadPoolArrays(int poolIndex, int particleIndex)
    {
        particlesPool[poolIndex, particleIndex] = Instantiate(footParticle, transform);
        particleSystems[poolIndex, particleIndex] = particlesPool[poolIndex, particleIndex].GetComponent<ParticleSystem>();
        mainModules[poolIndex, particleIndex] = particleSystems[poolIndex, particleIndex].main;
        particleSystemRenderers[poolIndex, particleIndex] = particlesPool[poolIndex, particleIndex].GetComponent<ParticleSystemRenderer>();

        // Later particles in a row get a longer start delay and a larger size. With the defaults,
        // index 3 gets a delay of 0.3 and a size of 1.25 + 0.1 * 3 = 1.55.
        mainModules[poolIndex, particleIndex].startDelay = delayBetweenParticles * particleIndex;
        mainModules[poolIndex, particleIndex].startSize = baseSize + sizeModifier * particleIndex;
    }

    // Update is called once per frame
    void Update()
    {
        refreshTimer += Time.deltaTime;

        if (refreshTimer >= refreshTime)
        {
            refreshTime = 0;
            refreshTimer = 0;

            if (currentObjectives != null)
            {
                // Only the first poolContainersCount objectives are checked, one per pool row.
                for (int i = 0; i < Mathf.Min(currentObjectives.Count, poolContainersCount); ++i)
                {
                    if (currentObjectives[i].Objective.ShouldShowIndicator)
                    {
                        Vector3 currentPosition = playerGameObject.transform.position;
                        Vector3 destinationPosition = currentObjectives[i].Objective.GetIndicatorDestinationPosition();
                        NavMeshHit hit;
                        // The destination is snapped to the nearest NavMesh point within 5 units
                        // before the path is calculated, so the path query gets a point on the
                        // mesh.
                        NavMesh.SamplePosition(destinationPosition, out hit, 5, NavMesh.AllAreas);
                        NavMesh.CalculatePath(currentPosition, hit.position, NavMesh.AllAreas, navMeshPath);
                        // Partial paths still get a trail, which ends where the mesh path stops.
                        if (navMeshPath.status == NavMeshPathStatus.PathComplete ||
                            navMeshPath.status == NavMeshPathStatus.PathPartial)
                        {
                            showPath(i);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the list of active objectives, enables rows 0 to min(count, 3) - 1 and hides the
    /// rest. With two active objectives, rows 0 and 1 are enabled and row 2 is disabled.
    /// </summary>
    private void objectivesStatusChanged()
    {
        currentObjectives = getCurrentActiveObjectives();
        for (int i = 0; i < Mathf.Min(currentObjectives.Count, poolContainersCount); ++i)
        {
            for (int y = 0; y < maxParticlesCount; ++y)
            {
                particlesPool[i, y].SetActive(true);
            }
        }

        // Because this loop starts at the objective count, nothing is hidden when three or more
        // objectives are active.
        for (int i = currentObjectives.Count; i < poolContainersCount; ++i)
        {
            for (int y = 0; y < maxParticlesCount; ++y)
            {
                particlesPool[i, y].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Places the row's particles every distanceBetweenParticles along each path segment, in order
    /// from the player, and stops at maxParticlesCount.
    /// </summary>
    private void showPath(int objectiveId)
    {
        int particleUsedCount = 0;
        for (int x = 0; x < navMeshPath.corners.Length - 1; ++x)
        {
            if (particleUsedCount >= maxParticlesCount)
                break;

            Vector3 pointA = navMeshPath.corners[x] + Vector3.up * particleYOffset;
            Vector3 pointB = navMeshPath.corners[x + 1] + Vector3.up * particleYOffset;
            Vector3 directionVector = (pointB - pointA).normalized;

            Vector3 currentPoint = pointA;

            // The rotation faces along the segment and is then turned 90 degrees about its local x
            // axis.
            Quaternion lookRotation = Quaternion.LookRotation(directionVector) * Quaternion.AngleAxis(90, Vector3.right);
            float missingDistance = 0f;
            float distance = (pointB - pointA).magnitude;
            // For a 4-unit segment with a spacing of 1.75, particles go at 1.75 and 3.5 from
            // pointA. That leaves 0.5, which is less than 1.75, so the loop ends.
            for (float d = distanceBetweenParticles - missingDistance; distance >= d; ++particleUsedCount)
            {
                if (particleUsedCount >= maxParticlesCount)
                    break;

                particlesPool[objectiveId, particleUsedCount].transform.position = currentPoint + directionVector * (distanceBetweenParticles - missingDistance);
                particlesPool[objectiveId, particleUsedCount].transform.rotation = lookRotation;
                // Odd indices are mirrored on x, so the particles alternate along the trail.
                particleSystemRenderers[objectiveId, particleUsedCount].flip = particleUsedCount % 2 == 0 ? Vector3.zero : Vector3.right;
                // The next particle is measured from this one.
                currentPoint = particlesPool[objectiveId, particleUsedCount].transform.position;

                distance -= distanceBetweenParticles - missingDistance;
            }
            missingDistance = distance;
        }
        // Emission is staged by a coroutine, so the trail appears progressively from the player
        // outward.
        StartCoroutine(EmitPathParticles(particleUsedCount, objectiveId));

        // The wait until the next refresh covers the staggered emission plus one particle lifetime
        // and 0.1 s. With 10 particles, a 0.1 s delay and a 1 s lifetime, it is 0.9 + 1 + 0.1 = 2
        // s. Taking the max keeps the longest trail of this refresh.
        refreshTime = Mathf.Max((delayBetweenParticles * (particleUsedCount - 1) + mainModules[objectiveId, 0].startLifetime.constant + 0.1f), refreshTime);
    }

    /// <summary>
    /// Waits delayBetweenParticles before each emit, so particle i emits (i + 1) * delay after the
    /// call.
    /// </summary>
    IEnumerator EmitPathParticles(int count, int objectiveId)
    {
        for (int i = 0; i < count; ++i)
        {
            yield return new WaitForSeconds(delayBetweenParticles);
            particleSystems[objectiveId, i].Emit(1);
        }
    }

    /// <summary>
    /// Keeps only the current mission's objectives that are flagged active, in mission order. That
    /// order decides which pool row each objective uses.
    /// </summary>
    private List<ObjectiveData> getCurrentActiveObjectives()
    {
        List<ObjectiveData> currentObjective = GameData.Instance.GetCurrentMission().ObjectivesData;
        List<ObjectiveData> activeObjectives = new List<ObjectiveData>();
        for (int i = 0; i < currentObjective.Count; ++i)
        {
            if (currentObjective[i].Objective.IsObjectiveActive)
            {
                activeObjectives.Add(currentObjective[i]);
            }
        }

        return activeObjectives;
    }
}
