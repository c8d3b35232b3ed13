/*
 * Turns the boss in place toward its target at a fixed rate while driving the WalkLeftRight blend
 * value, then eases that value back to zero and reports that the action ended. StartAction ends at
 * once when the angle from getParentTargetAngle is already within MinAngleDifference. Otherwise a
 * coroutine on LevelController rotates the boss once per frame in the direction of the angle's
 * sign. StopAction only halts the coroutine and leaves the blend value as it was.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/RotateToPlayerAction")]
public class RotateToPlayerAction : BossAction
{
    public float RotationDegreesPerSecond = 10f;
    public float MinAngleDifference = 1f;
    private Coroutine rotationCoroutine;
    private Animator animator;

    public RotateToPlayerAction()
    {
        
    }

    public override void Initialize()
    {
        
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        float angle = getParentTargetAngle(parent, target);
        if (Mathf.Abs(angle) < MinAngleDifference)
        {
            callActionEnded();
            return;
        }

        this.animator = parent.GetComponent<Animator>();
        rotationCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        while (true)
        {
            float angle = getParentTargetAngle(parent, target);
            if (Mathf.Abs(angle) < MinAngleDifference)
            {
                break;
            }

            // Only the sign of the angle is used, so the boss turns at RotationDegreesPerSecond
            // however far off it is. At 10 degrees per second, closing 90 degrees takes about 9
            // seconds.
            int direction = System.Math.Sign(angle);
            this.animator.SetFloat("WalkLeftRight", direction, 0.2f, Time.deltaTime);
            parent.transform.Rotate(Vector3.up, direction * RotationDegreesPerSecond * Time.deltaTime);
            yield return CoroutineUtils.General.WaitForEndOfFrame;
        }

        float idleAnimDampTime = 0.2f;
        float currentAnimDampTime = idleAnimDampTime;
        float startAnimValue = this.animator.GetFloat("WalkLeftRight");
        while (true)
        {
            currentAnimDampTime -= Time.deltaTime;
            // Clamps the countdown at zero. The fade scales the last blend value linearly down to
            // zero over 0.2 seconds.
            currentAnimDampTime = Mathf.Clamp(currentAnimDampTime, 0, currentAnimDampTime);

            this.animator.SetFloat("WalkLeftRight", startAnimValue * currentAnimDampTime/idleAnimDampTime);
            if (currentAnimDampTime < 0.0001f)
            {
                this.animator.SetFloat("WalkLeftRight", 0);
                break;
            }
            yield return CoroutineUtils.General.WaitForEndOfFrame;
        }

        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {
        
    }

    public override void StopAction()
    {
        if (rotationCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(rotationCoroutine);
        }
    }
}
