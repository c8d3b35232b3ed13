/*
 * Multiplies the boss's movement speed and run animation speed by Scale, then ends at once.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/ScaleSpeedAction")]
public class ScaleSpeedAction : BossAction
{
    public float Scale = 1.5f;

    public ScaleSpeedAction()
    {
    }

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Each run compounds, so a Scale of 1.5 applied twice gives 2.25 times the base values.
        parent.GetComponent<MovementHandler>().speed *= Scale;
        parent.GetComponent<AIHandler>().runAnimationSpeed *= Scale;
        
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {

    }

    public override void StopAction()
    {
    }
}
