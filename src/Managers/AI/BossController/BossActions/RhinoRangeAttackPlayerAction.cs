/*
 * Runs a timed area stomp in three phases, a pause, a stomp animation and a recovery, while a red
 * ring of the attack radius is drawn around the boss and fades out. StartAction resets the
 * animator flags, draws a random length for each phase, and starts actionCoroutine and the ring
 * via DrawRangeCircle. The coroutine fires the Stomp trigger once during the attack phase. Damage
 * and particles come later, when the animation raises an event containing "RhinoStomp" through
 * AnimationEvent. Each friendly object within AttackDistanceMax then takes damage read from
 * AttackDamageAmountCurve by distance and scaled by the difficulty multiplier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoRangeAttackPlayerAction")]
public class RhinoRangeAttackPlayerAction : BossAction
{
    public float PreAttackTimeMin = 1.0f;
    public float PreAttackTimeMax = 2.0f;
    private float PreAttackTime = 1.0f;

    public float AttackTimeMin = 1.0f;
    public float AttackTimeMax = 2.0f;
    /// <summary>
    /// Phase lengths are drawn anew on each StartAction. The phases run back to back, so the action
    /// lasts about PreAttackTime + AttackTime + PostAttackTime.
    /// </summary>
    private float AttackTime;
    private float PostAttackTime;
    public float PostAttackTimeMin = 2.0f;
    public float PostAttackTimeMax = 3.0f;

    public float AttackDistanceMin = 5.0f;
    public float AttackDistanceMax = 15.0f;

    public AnimationCurve AttackDamageAmountCurve;

    private float UpdateTime = 0.1f;
    private WaitForSeconds UpdateWaitTime = CoroutineUtils.General.WaitFor100Ms;

    public GameObject AttackParticlePrefab;
    private GameObject AttackParticles;

    private Animator animator;
    private Coroutine movementCoroutine;
    private TargetChaseHandler targetChaseHandler;
    private GameObject _parent;
    private GameObject _target;

    private float ActionTime;
    /// <summary>
    /// Makes the Stomp trigger fire only once per run; StartAction resets it.
    /// </summary>
    private bool Attacked;
    LineRenderer _lineRenderer;
    int _numberOfSegments;
    Vector3[] _positions;

    public RhinoRangeAttackPlayerAction()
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

        Attacked = false;

        PreAttackTime = Random.Range(PreAttackTimeMin, PreAttackTimeMax);
        AttackTime = Random.Range(AttackTimeMin, AttackTimeMax);
        PostAttackTime = Random.Range(PostAttackTimeMin, PostAttackTimeMax);
        ActionTime = 0.0f;
        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
        DrawRangeCircle();
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        while (true)
        {
            // Time advances by a nominal 0.1 per step. For example, with pre 1.5, attack 1.2 and
            // post 2.4, the trigger fires on the first step at or past 1.5, steps past 2.7 only
            // wait, and the loop breaks on the first step at or past 5.1.
            ActionTime += UpdateTime;
            if (ActionTime < PreAttackTime)
            {
                //Pre attack time(lockup)
            }
            else if (ActionTime < PreAttackTime + AttackTime)
            {
                //Attack
                if (!Attacked)
                {
                    animator.SetTrigger("Stomp");
                    // The one-frame wait sits between setting Stomp and the following trigger
                    // call, and comes before Attacked is marked.
                    yield return CoroutineUtils.General.WaitForEndOfFrame;
                    animator.SetTrigger(string.Empty);
                    Attacked = true;
                }
            }
            else if (ActionTime >= PreAttackTime + AttackTime + PostAttackTime)
            {
                break;
            }

            yield return UpdateWaitTime;
        }

        // Particles spawned by AnimationEvent are removed here on normal completion; StopAction
        // removes them when the action is interrupted.
        if (AttackParticles != null)
        {
            GameObject.Destroy(AttackParticles);
        }

        callActionEnded();
    }

    private void RescaleParticleSystem(GameObject Obj, float ScaleMultiplier)
    {
        Vector3 OriginalScale = Obj.transform.localScale;
        Obj.transform.localScale = OriginalScale * ScaleMultiplier;
    }

    public override void AnimationEvent(string param)
    {
        // AttackParticles stays set until this action destroys it, so a repeated RhinoStomp event
        // in the same run neither respawns particles nor deals damage again. A null
        // AttackParticlePrefab also skips the damage below.
        if (param.Contains("RhinoStomp") && AttackParticles == null && AttackParticlePrefab != null)
        {
            AttackParticles = GameObject.Instantiate(AttackParticlePrefab, _parent.transform);
            //rescale the particle system, templated for 3.5f, becasue that is how large the distance is set to in unity
            float ScaleMultiplier = AttackDistanceMax / 3.5f;

            // For example, AttackDistanceMax 15 gives 15 / 3.5 ≈ 4.29. At exactly 3.5 no child is
            // rescaled.
            if (ScaleMultiplier != 1.0f)
            {
                for (int i = 0, j = AttackParticles.transform.childCount; i < j; i++)
                {
                    //if it is the second child, the sphere growing, then dont scale it
                    //otherwise, scale it by the multiplier
                    if(i == 1)
                    {
                        RescaleParticleSystem(AttackParticles.transform.GetChild(i).gameObject, 1.0f);
                    }
                    else
                    {
                        RescaleParticleSystem(AttackParticles.transform.GetChild(i).gameObject, ScaleMultiplier);
                    }
                }
            }

            // Only objects whose healthHandler is friendly are passed on, and ApplyObjectDamage
            // checks the distance again itself.
            List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(_parent.transform.position, AttackDistanceMax);
            for (int i = 0; i < objectsInArea.Count; i++)
            {
                if (objectsInArea[i].healthHandler && objectsInArea[i].healthHandler.type == HealthType.TYPE_FRIENDLY)
                {
                    ApplyObjectDamage(objectsInArea[i].obj);
                }
            }
        }
    }

    public override void StopAction()
    {
        if (movementCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(movementCoroutine);
            if (AttackParticles != null)
            {
                GameObject.Destroy(AttackParticles);
            }
        }
    }

    /// <summary>
    /// Damage falls off with distance. Within AttackDistanceMin the curve is read at 0; beyond it,
    /// at the fraction of the way from Min to Max. For example, with Min 5 and Max 15, a distance
    /// of 10 reads the curve at 0.5, and the result is multiplied by the difficulty damage
    /// multiplier. Targets beyond Max take nothing.
    /// </summary>
    void ApplyObjectDamage(GameObject target)
    {
        float distanceToTarget = Vector3.Distance(_parent.transform.position, target.transform.position);
        if (distanceToTarget <= AttackDistanceMax)
        {
            HealthHandler targetHealth = target.gameObject.GetComponent<HealthHandler>();
            float damageAmount = 0f;
            if (distanceToTarget <= AttackDistanceMin)
            {
                damageAmount = AttackDamageAmountCurve.Evaluate(0f)*GameData.Instance.GetDifficultyManager().GetDamageCurveMultiplier();
            }
            else
            {
                float normalizedDistance = AttackDamageAmountCurve.Evaluate((distanceToTarget - AttackDistanceMin) / (AttackDistanceMax - AttackDistanceMin));
                damageAmount = normalizedDistance*GameData.Instance.GetDifficultyManager().GetDamageCurveMultiplier();
            }

            targetHealth.getHit(Vector3.zero, damageAmount, DamageType.TYPE_DEFAULT, target);
        }
    }

    /// <summary>
    /// Fills the parent's LineRenderer with a circle of radius AttackDistanceMax, starting from the
    /// parent's forward direction. The points are direction vectors of that length and are not
    /// offset by the parent's position.
    /// </summary>
    void DrawRangeCircle()
    {
        _lineRenderer = _parent.GetComponent<LineRenderer>();
        // The segment count grows with the radius: 15 gives 160 segments and 161 points, and the
        // last point equals the first, which closes the loop.
        _numberOfSegments = 10 * Mathf.FloorToInt(AttackDistanceMax) + 10;
        _positions = new Vector3[_numberOfSegments + 1];

        for (int i = 0; i <= _numberOfSegments; i++)
        {
            var forward = Quaternion.AngleAxis(360f * ((float)i / (float)_numberOfSegments), Vector3.up) * _parent.transform.forward * AttackDistanceMax;
            _positions[i] = forward;
        }

        _lineRenderer.positionCount = _numberOfSegments + 1;
        _lineRenderer.SetPositions(_positions);
        _lineRenderer.startColor = Color.red;
        _lineRenderer.endColor = Color.red;

        // LineFlash runs independently of actionCoroutine and ends on its own when the alpha
        // reaches zero.
        LevelController.Instance.StartCoroutine(LineFlash());
    }

    IEnumerator LineFlash()
    {
        while (true)
        {
            Color C1 = _lineRenderer.startColor;
            Color C2 = _lineRenderer.endColor;

            // Alpha drops by UpdateTime / (PreAttackTime + 0.75) per step, so the ring fades over
            // about PreAttackTime + 0.75 seconds of steps. For example, pre 1.25 gives 0.05 per
            // step, which takes 20 steps from alpha 1.
            float changeAmount = 1.0f / ((PreAttackTime + 0.75f) / UpdateTime);
            C1.a -= changeAmount;
            C2.a -= changeAmount;

            _lineRenderer.startColor = C1;
            _lineRenderer.endColor = C2;

            if (C1.a <= 0)
            {
                break;
            }

            yield return UpdateWaitTime;
        }
    }
}
