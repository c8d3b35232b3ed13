/*
 * Capture progress is time spent with the circle active divided by CaptureTime and clamped to
 * 0..1. With a CaptureTime of 10, 4 seconds gives 0.4 and 12 seconds gives 1. When configured,
 * time drains while the circle is inactive but never below 0.
 */
using UnityEngine;

public class CaptureArea : AreaObjective
{
	[SerializeField]
	[Space(20f)]
	CaptureAreaSpecificData captureAreaSpecificData;

	float captureTimer;

	#region Objective
	protected override void objectiveStart()
	{
        base.objectiveStart();
		captureTimer = 0;
	}

	protected override void objectiveUpdate()
	{
		base.objectiveUpdate();

		if (IsObjectiveCompleted)
		{
			return;
		}

		if (isCircleActive)
		{
			captureTimer += Time.deltaTime;
		}
		else if (captureAreaSpecificData.DecreaseCaptureTimeWhenCircleIsInactive)
		{
			captureTimer = Mathf.Max(0, captureTimer - Time.deltaTime);
		}
	}
    #endregion

    protected override float updateObjectiveProgress()
    {
        return Mathf.Lerp(0, 1, captureTimer / captureAreaSpecificData.CaptureTime);
    }
}
