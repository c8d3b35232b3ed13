/*
 * Area objective that walks an escorted person on a NavMesh agent to the first objective game
 * object, where a helicopter evacuation plays. The agent is enabled on activation and given its
 * destination on start. Each update it speeds up while the circle is active and the target is
 * still outside the destination's indicator range, and slows down otherwise. Arrival at zero speed
 * completes the objective and starts the evacuation; the person's death fails it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class Escort : AreaObjective
{
    [SerializeField]
    private AudioSource helicopterAudioSource;

    private NavMeshAgent navMeshAgent;
    private Animator personAnimator;
    private float startingSpeed;
    private float startDistance;
    private float sqrAreaRadius;
    private float currentDistance;
    private HealthHandler healthHandler;
    private AttackTarget attackTarget;
    private float timer;

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        navMeshAgent = GetComponent<NavMeshAgent>();
        personAnimator = GetComponentInChildren<Animator>();
        healthHandler = GetComponentInChildren<HealthHandler>();
        attackTarget = GetComponentInChildren<AttackTarget>();
        // The inspector speed is kept as the cap for the ramping in objectiveUpdate.
        startingSpeed = navMeshAgent.speed;

        ObjectiveActivatedEvent += delegate ()
        {
            navMeshAgent.enabled = true;
        };

        ObjectiveStartedEvent += delegate ()
        {
            attackTarget.defaultPriority = 8;

            if(navMeshAgent.enabled && navMeshAgent.destination != objectiveGameObjects[0].transform.position)
                navMeshAgent.destination = objectiveGameObjects[0].transform.position;

            Objective objective = objectiveGameObjects[0].GetComponent<Objective>();
            sqrAreaRadius = objective.GetIndicatorRange() * objective.GetIndicatorRange();
            // Distances are squared throughout. Example: squared start distance 400 and indicator
            // range 5 give sqrAreaRadius 25 and startDistance 400 - 25/1.2 ≈ 379.2, so at squared
            // distance 100 progress is about 0.74.
            startDistance = (objectiveGameObjects[0].transform.transform.position - transform.position).sqrMagnitude - sqrAreaRadius / 1.2f;
            // Starting at sqrAreaRadius keeps the strict arrival check false until the first
            // update measures the real distance.
            currentDistance = sqrAreaRadius;
        };

        healthHandler.addOnDeathCallback(new SimpleCallback(onEscortedPersonDeath));
    }

    protected override void objectiveUpdate()
    {
        base.objectiveUpdate();

        personAnimator.gameObject.transform.position = transform.position;
        if(HasObjectiveStarted)
        {
            currentDistance = (objectiveGameObjects[0].transform.position - transform.position).sqrMagnitude;

            // Speed changes by 8 per second in either direction, clamped between 0 and
            // startingSpeed.
            if(isCircleActive && currentDistance > sqrAreaRadius)
                navMeshAgent.speed = Mathf.Clamp(navMeshAgent.speed + Time.deltaTime * 8f, 0, startingSpeed);
            else
                navMeshAgent.speed = Mathf.Clamp(navMeshAgent.speed - Time.deltaTime * 8f, 0, startingSpeed);

            personAnimator.SetFloat("Forward", Mathf.Lerp(0f, 3.7f, navMeshAgent.speed / startingSpeed));
        }
    }

    protected override float updateObjectiveProgress()
    {
        if(HasObjectiveStarted)
        {
            // Completion needs the person inside the area and fully stopped, which the slowdown
            // branch reaches once the person is inside.
            if(currentDistance < sqrAreaRadius && navMeshAgent.speed == 0f)
            {
                attackTarget.defaultPriority = -1;
                // The new delegate targets the same method and instance as the one added in
                // objectiveAwake, and such delegates compare equal.
                healthHandler.removeOnDeathCallback(new SimpleCallback(onEscortedPersonDeath));
                healthHandler.healthBarRoot.SetActive(false);
                StartCoroutine(evacuateCoroutine());
                return 1f;
            }
            return Mathf.Lerp(0f, 1f, (startDistance - currentDistance) / startDistance);
        }
        
        return 0f;
    }

    protected override void onPlayerDisabled()
    {
        healthHandler.setGodMode(true);
        attackTarget.defaultPriority = -1;
    }

    protected override void onPlayerEnabled()
    {
        healthHandler.setGodMode(false);
        attackTarget.defaultPriority = 8;
    }

    /// <summary>
    /// Disables the player and makes it invulnerable, fades the helicopter audio in, and adds the
    /// evacuation animation to the person. It then dips and restores the pitch, fades out, and
    /// hides the person about 14 seconds after the start.
    /// </summary>
    private IEnumerator evacuateCoroutine()
    {
        playerController.disablePlayer(false);
        playerHealthHandler.setGodMode(true);
        if(helicopterAudioSource != null)
        {
            helicopterAudioSource.Play();
            StartCoroutine(CaptureAreaEvacuate.HelicopterAudioFade(true, 2.75f, helicopterAudioSource));
        }
        yield return new WaitForSeconds(0.75f);
        personAnimator.gameObject.AddComponent<HelicopterEvacuationAnimationHandler>();
        yield return new WaitForSeconds(1.25f);
        StartCoroutine(CaptureAreaEvacuate.HelicopterPitchFade(1f, 0.85f, 2f, helicopterAudioSource));
        yield return new WaitForSeconds(3.75f);
        StartCoroutine(CaptureAreaEvacuate.HelicopterPitchFade(0.85f, 1f, 2f, helicopterAudioSource));
        yield return new WaitForSeconds(1.5f);
        if(helicopterAudioSource != null)
            StartCoroutine(CaptureAreaEvacuate.HelicopterAudioFade(false, 4.5f, helicopterAudioSource));
        yield return new WaitForSeconds(7f);
        personAnimator.gameObject.SetActive(false);
    }

    private void onEscortedPersonDeath()
    {
        IsObjectiveFailed = true;
        navMeshAgent.speed = 0f;
    }
}
