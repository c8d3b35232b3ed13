/*
 * Holds the boss idle for a random duration while slerping it to face its target, then reports
 * that the action ended. StartAction clears the movement animator flags and draws IdleTime between
 * IdeTimeMin and IdleTimeMax. It reads the turn speed from the parent's ChargeIndicatorArrows and
 * runs actionCoroutine on LevelController. The coroutine counts time in fixed UpdateTime steps and
 * turns once per step. StopAction halts it without raising ActionEnded.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoRandomTimeIdleAction")]
public class RhinoRandomTimeIdleAction : BossAction
{
    public float IdeTimeMin = 1.0f;
    public float IdleTimeMax = 3.0f;
    private float IdleTime = 1.0f;
    private Animator animator;
    private Coroutine waitCoroutine;
    /// <summary>
    /// Nominal seconds per coroutine step. It is added to ActionTime, scales the slerp fraction,
    /// and matches the 10 ms wait in UpdateWaitTime.
    /// </summary>
    private float UpdateTime = 0.01f;
    private WaitForSeconds UpdateWaitTime = CoroutineUtils.General.WaitFor10Ms;
    private GameObject _parent;
    private GameObject _target;

    private float ActionTime;
    private float RotateToTargetSpeed;

    public RhinoRandomTimeIdleAction()
    {
    }

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        _target = target;
        animator = parent.GetComponent<Animator>();

        animator.SetBool("IsMoving", false);
        animator.SetBool("IsStunned", false);
        animator.SetBool("IsPreCharging", false);
        animator.SetBool("IsCharging", false);

        IdleTime = Random.Range(IdeTimeMin, IdleTimeMax);
        ActionTime = 0.0f;
        RotateToTargetSpeed = parent.GetComponent<ChargeIndicatorArrows>().RotateToTargetSpeed;
        waitCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }
    private void RotateToTarget()
    {
        var rotation = Quaternion.LookRotation(_target.transform.position - _parent.transform.position);
        // The slerp fraction is UpdateTime * RotateToTargetSpeed per step, so a speed of 5 gives
        // 0.05, closing 5% of the remaining angle each step.
        _parent.transform.rotation = Quaternion.Slerp(_parent.transform.rotation, rotation, UpdateTime * RotateToTargetSpeed);

    }
    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        while (true)
        {
            // ActionTime grows by a fixed 0.01 per resumption rather than by measured time, so an
            // IdleTime of 2 runs about 200 steps.
            ActionTime += UpdateTime;
            if (ActionTime >= IdleTime)
            {
                break;
            }

            RotateToTarget();

            yield return UpdateWaitTime;
        }

        callActionEnded();
    }
    public override void AnimationEvent(string param)
    {
    }
    public override void StopAction()
    {
        if (waitCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(waitCoroutine);
        }
    }

}
