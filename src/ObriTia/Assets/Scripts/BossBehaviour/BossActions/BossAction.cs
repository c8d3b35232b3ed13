/*
 * Base for boss actions kept as ScriptableObject assets. BossBehaviour starts an action with
 * StartAction, and the action reports that it has finished by raising ActionEnded. Subclasses also
 * share helpers for pooling and aiming.
 */
using System;
using UnityEngine;

public abstract class BossAction : ScriptableObject
{
    public event Action ActionEnded;

    public virtual void Initialize() { }

    /// <summary>
    /// This overload forwards to the parameterless one, so a subclass may override either.
    /// </summary>
    public virtual void Initialize(GameObject self)
    {
        Initialize();
    }

    public abstract void StartAction(GameObject parent, GameObject target = null);

    public abstract void StopAction();

    public abstract void AnimationEvent(string param);
    
    protected void callActionEnded()
    {
        if (ActionEnded != null)
        {
            ActionEnded();
        }
    }

    protected void createPool(PoolIds ProjectileId)
    {
        PoolSpecs projectilePoolSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(ProjectileId);
        // The pool size is reset to the configured initial size before the specs are handed on to
        // add pool elements.
        projectilePoolSpecs.poolSize = projectilePoolSpecs.initialPoolSize;
        ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(projectilePoolSpecs);
    }

    protected float getParentTargetAngle(GameObject parent, GameObject target)
    {
        Vector3 referenceForward = parent.transform.forward;
        Vector3 vectorToTarget = target.transform.position - parent.transform.position;
        float angle = angleDir(referenceForward, vectorToTarget);
        return angle;
    }

    private float angleDir(Vector3 from, Vector3 to)
    {
        // Takes the yaw of the rotation from one vector to the other and folds it into (-180,
        // 180]; for example, 270 becomes -90.
        float angle = Quaternion.FromToRotation(from, to).eulerAngles.y;

        if (angle > 180)
        {
            return angle - 360;
        }
        return angle;
    }
}
