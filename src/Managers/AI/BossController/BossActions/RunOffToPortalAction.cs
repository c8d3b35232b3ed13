/*
 * Plays the boss's escape through a portal. It spawns the portal seven units along z from the
 * boss, walks the boss into it, shrinks and removes the boss, and counts a trophy step when the
 * session level is above the highest completed level. StartAction pins the player's minimum health
 * at its current value, attaches a TargetChaseHandler aimed at the portal and starts
 * actionCoroutine. The coroutine hands the camera to the boss, hides the action panel and boss
 * health bar, ramps WalkFrontBack to 1, walks for up to three seconds and tweens the boss into the
 * portal. It then closes the portal, restores the camera and panel, and kills the boss without the
 * generic death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/RunOffToPortalAction")]
public class RunOffToPortalAction : BossAction
{
    private Animator animator;
    private Coroutine movementCoroutine;
    private TargetChaseHandler targetChaseHandler;
    GameObject portal;
    private float LastStepMovementTime;
    private float MinimumTimeToNextMovementStep = 0.35f;

    public RunOffToPortalAction()
    {

    }

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        portal = GameObject.Instantiate(Resources.Load("Prefabs/Particles/PortalPlanet"), LevelController.Instance.transform) as GameObject;
        portal.transform.position = parent.transform.position + new Vector3(0, 0, 7.0f);
        portal.SetActive(true);

        animator = parent.GetComponent<Animator>();

        var health = LevelController.Instance.player.GetComponent<HealthHandler>();
        // Pins the player's minimum health to its present value; nothing in this action resets it
        // afterward.
        health.setMinHealth(health.getHealth());
        //Following:
        targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
        // Chase tuning for the walk into the portal. The handler is destroyed once the walk ends
        // or the action is stopped.
        targetChaseHandler.speed = 2.0f;
        targetChaseHandler.maxDistance = 1.00f;
        targetChaseHandler.minDistance = 0f;
        targetChaseHandler.timeCompensationLimit = 0.50f;
        targetChaseHandler.maxTimeCompensation = 4.00f;
        targetChaseHandler.maxAngleDelta = 45.0f;
        targetChaseHandler.minMovementTime = 0.25f;
        targetChaseHandler.requireLineOfSight = false;

        targetChaseHandler.setTarget(portal);

        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, portal));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        float animDampTime = 0.5f;
        float currentAnimDampTime = 0f;
        float startAnimValue = animator.GetFloat("WalkFrontBack");

        if (CameraMain.main.GetComponent<CameraFollow>())
        {
            CameraMain.main.GetComponent<CameraFollow>().player = parent.transform;
        }

        GameObject ingameActionPanel = Object.FindObjectOfType<IngameActionPanel>().gameObject;
        ingameActionPanel.SetActive(false);

        MissionController.Instance.BossHealthUI.gameObject.SetActive(false);

        float maxPortalMovementTime = 3.0f;

        while (true)
        {
            currentAnimDampTime += Time.deltaTime;
            // Ramps WalkFrontBack linearly from its current value to 1 over 0.5 seconds. For
            // example, starting at 0.2, the value is 0.6 after 0.25 seconds.
            currentAnimDampTime = Mathf.Clamp(currentAnimDampTime, currentAnimDampTime, animDampTime);

            animator.SetFloat("WalkFrontBack", startAnimValue + currentAnimDampTime / animDampTime * (1 - startAnimValue));
            if (Mathf.Abs(animDampTime - currentAnimDampTime) < 0.0001f)
            {
                animator.SetFloat("WalkFrontBack", 1.0f);
                break;
            }
            yield return CoroutineUtils.General.WaitForEndOfFrame;
        }

        while (true)
        {
            // The walk ends once the boss is within 2 units of the portal.
            float distanceToTarget = Vector3.Distance(parent.transform.position, target.transform.position);
            if (distanceToTarget <= 2.0f)
            {
                break;
            }

            //Run for max 3 seconds if not arriving, then teleport
            maxPortalMovementTime -= Time.deltaTime;
            if (maxPortalMovementTime < 0.0f)
            {
                break;
            }

            yield return CoroutineUtils.General.WaitForEndOfFrame;
        }

        GameObject.Destroy(targetChaseHandler);

        // Making the body kinematic keeps physics out of the tweens, which shrink the boss to zero
        // and lift it to 3 units above the portal over 2 seconds.
        parent.GetComponent<Rigidbody>().isKinematic = true;

        iTween.ScaleTo(parent, iTween.Hash("scale", new Vector3(0, 0, 0), "time", 2f, "islocal", true, "easetype", iTween.EaseType.easeInCubic, "delay", 0.02f));
        iTween.MoveTo(parent, iTween.Hash("position", target.transform.position + new Vector3(0.0f, 3.0f, 0.0f), "easetype", iTween.EaseType.easeInCubic, "time", 2f, "islocal", false));

        // The 2-second wait matches the tween time, so the portal closes after the boss has shrunk
        // away. The following second passes before the camera goes back to the player.
        yield return CoroutineUtils.General.WaitFor2000Ms;
        portal.GetComponent<PortalScript>().TurnOffPortal();

        yield return CoroutineUtils.General.WaitFor1000Ms;

        CameraMain.main.GetComponent<CameraFollow>().player = LevelController.Instance.player.transform;

        // These settings are changed before kill, so kill runs with shakeOnDisable off,
        // useGenericDeath off and no pooled death effect assigned.
        parent.GetComponent<ShakeCameraFX>().shakeOnDisable = false;

        HealthHandler currentBossHealthHandler = parent.GetComponent<HealthHandler>();
        currentBossHealthHandler.useGenericDeath = false;
        currentBossHealthHandler.deathEffect = PoolIds.POOLED_UNNASSIGNED;
        currentBossHealthHandler.kill();

        ingameActionPanel.SetActive(true);

        int currentLevel = GameData.Instance.getSessionLevel();
        int highestCompletedLevel = GameData.Instance.getHighestCompletedLevel();

        // Trophy progress is added only when the session level exceeds the highest completed
        // level.
        if(highestCompletedLevel < currentLevel)
        {
            TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().KillXeldarTrophies, 1);
        }

        callActionEnded();

    }

    public override void AnimationEvent(string param)
    {

    }

    /// <summary>
    /// Only the chase handler is removed here; the camera, UI and portal changes made by the
    /// coroutine are undone only when it runs to completion.
    /// </summary>
    public override void StopAction()
    {
        if (movementCoroutine != null)
        {
            GameObject.Destroy(targetChaseHandler);

            LevelController.Instance.StopCoroutine(movementCoroutine);
        }
    }
}
