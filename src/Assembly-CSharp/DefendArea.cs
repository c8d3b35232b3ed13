/*
 * Area objective whose progress is time spent defending over the configured DefendTime. The timer
 * runs only while the objective has started and not failed, and on finish the listed health bars
 * are scaled with the progress-scale arguments.
 */
using UnityEngine;

public class DefendArea : AreaObjective
{
    [SerializeField]
    private DefendAreaSpeicifcData defendAreaSpecificData;
    [SerializeField, Tooltip("Put here all health handlers that should fail objective")]
    private HealthHandler[] healthHandlers;

    private float defendTimer;

    protected override void objectiveUpdate()
    {
        base.objectiveUpdate();

        if(HasObjectiveStarted && !IsObjectiveFailed)
            defendTimer += Time.deltaTime;
    }

    protected override float updateObjectiveProgress()
    {
        // Mathf.Lerp clamps t, so progress stops at 1 once defendTimer reaches DefendTime.
        return Mathf.Lerp(0f, 1f, defendTimer / defendAreaSpecificData.DefendTime);
    }

    protected override void finishObjective()
    {
        base.finishObjective();

        for(int i = 0; i < healthHandlers.Length; i++)
            iTween.ScaleTo(healthHandlers[i].healthBarRoot, objectiveProgressScaleArgs);
    }
}
