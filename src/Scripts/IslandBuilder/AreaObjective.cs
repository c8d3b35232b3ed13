/*
 * Drives a circular area objective that activates when the living player, or any living spawned
 * ghost, stands inside its radius. objectiveUpdate checks occupancy each frame and tweens a
 * LineRenderer ring between a faint inactive look and a solid active look. In Circle_Stay mode the
 * ring deactivates again when the circle empties. On completion, finishObjective shrinks the ring
 * to zero and only then calls the base finish through an iTween oncomplete callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class AreaObjective : Objective
{
	[SerializeField]
	[Space(20f)]
    AreaSpecificData areaSpecificData;

	[SerializeField]
	LineRenderer lineRenderer;

	[Header("UI")]
	[SerializeField]
	GameObject objectiveProgressParent;

	[SerializeField]
	UnityEngine.UI.Image objectiveProgressFill;
	[SerializeField]
	IngameTextHandler ingameTextHandler;

	protected bool isCircleActive;
	protected Hashtable objectiveProgressScaleArgs;
	int numberOfCorners;
	Vector3[] lineCorners;

	float currentSqrRadius;
	float currentCircleRadius;
	float currentLineRendererParamsValue;
	Color activeColor;
	Color inactiveColor;

	bool anyPlayerInCircle;

	bool isEvacuateObjective;

	#region Objective
	protected override void objectiveAwake()
	{
        base.objectiveAwake();

		isCircleActive = false;
		initializeLineRenderer();
		initializeUIComponents();
	}

	protected override void objectiveStart()
	{
        base.objectiveStart();
        isEvacuateObjective = false;
		// Marks this as an evacuation objective when any persistent completion listener's method
		// name contains "Evacuate", and finishObjective uses that mark to call
		// disablePlayer(false).
		for (int i = 0; i < objectiveCompletedCallback.GetPersistentEventCount(); ++i) {
			if (objectiveCompletedCallback.GetPersistentMethodName (i).Contains ("Evacuate")) {
				isEvacuateObjective = true;
				break;
			}
		}
	}

	protected override void objectiveUpdate()
	{
        base.objectiveUpdate();

		// The fill is set before the completion check, so it keeps tracking progress after
		// completion.
		objectiveProgressFill.fillAmount = ObjectiveProgress;

        if (IsObjectiveCompleted)
        {
            return;
        }

		anyPlayerInCircle = isAnyPlayerInCircle();

		updateIndicatorStatus();

		if (!isCircleActive && anyPlayerInCircle)
		{
			activateCircle();

			if (!HasObjectiveStarted)
			{
				HasObjectiveStarted = true;
			}
		}
		else if (isCircleActive
                 && !anyPlayerInCircle
                 && areaSpecificData.ActivationMode ==
                 AreaSpecificData.AreaActivationMode.Circle_Stay)
		{
			deactivateCircle();
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(transform.position, areaSpecificData.AreaRadius);
	}
	#endregion

	public override void SetColor(Color color)
	{
		base.SetColor(color);
		activeColor = color;
		inactiveColor = color;
		inactiveColor.a = 0.4f;
		lineRenderer.startColor = lineRenderer.endColor = inactiveColor;
	}

    /// <summary>
    /// Gets the radius of the circle area from the <see cref="AreaSpecificData"/>
    /// </summary>
    public float GetAreaRadius()
    {
		return areaSpecificData.AreaRadius;
    }

    #region Indicator

    public override float GetIndicatorRange()
    {
        return GetAreaRadius();
    }

    /// <summary>
    /// Gives the point on the circle's edge facing the player, so a player at (10,0,0) with the
    /// centre at the origin and radius 3 gives (3,0,0).
    /// </summary>
    public override Vector3 GetIndicatorDestinationPosition()
    {
        Transform _transform = transform;
        return _transform.position + (playerGameObject.transform.position - transform.position).normalized * areaSpecificData.AreaRadius;
    }

    protected virtual void updateIndicatorStatus()
    {
        ShouldShowIndicator = !isCircleActive;
    }

    #endregion

	/// <summary>
	/// Determines whether is any player in the circle area or not.
	/// </summary>
	/// <returns><c>true</c> if it is any player in the circle area; otherwise, <c>false</c>.</returns>
	protected virtual bool isAnyPlayerInCircle()
	{
		if (playerGameObject == null) {			
			return false;
		}

		// A living player inside the circle counts first; otherwise any spawned ghost whose
		// HealthHandler is alive and that is inside the circle counts.
		if (!playerHealthHandler.isDead()
			&& isPositionInCircle(playerGameObject.transform.position))
		{
            return true;
		}

		if (GhostController.Instance)
		{
			List<GameObject> activeGhosts = GhostController.Instance.getSpawnedGhosts();

			for (int i = 0; i < activeGhosts.Count; ++i)
			{
				if (!activeGhosts[i].GetComponent<HealthHandler>().isDead() &&
                    isPositionInCircle(activeGhosts[i].transform.position))
				{
                    return true;
				}
			}
		}
        return false;
	}

    #region Initialization
	private void initializeLineRenderer()
	{
		currentLineRendererParamsValue = 0;
		// Ring detail grows with size: radius 4.7 gives 50 segments and 51 points, and the extra
		// point repeats the first so the loop closes.
		numberOfCorners = 10 * Mathf.FloorToInt(areaSpecificData.AreaRadius) + 10;
		lineCorners = new Vector3[numberOfCorners + 1];
		lineRenderer.positionCount = numberOfCorners + 1;

		updateCircleRadius(areaSpecificData.AreaRadius);
		updateLineRendererParams(0);

		lineRenderer.enabled = false;
	}

	private void initializeUIComponents()
	{
		objectiveProgressParent.SetActive(false);
		objectiveProgressScaleArgs = new Hashtable();
		objectiveProgressScaleArgs.Add("easeType", iTween.EaseType.spring);
		objectiveProgressScaleArgs.Add("y", 2f);
		objectiveProgressScaleArgs.Add("time", 0.5f);
		objectiveProgressScaleArgs.Add("islocal", true);
		objectiveProgressScaleArgs.Add("delay", 3.0f);

		// The progress UI and ring stay hidden until the objective is activated.
		ObjectiveActivatedEvent += () =>
		{
			objectiveProgressParent.SetActive(true);
			lineRenderer.enabled = true;
            ingameTextHandler.showText(LocalizedObjectiveName, 0f);
		};
	}
    #endregion

	#region Helper Functions
	private void activateCircle()
	{
		isCircleActive = true;
		ShouldShowIndicator = false;

		// Stop clears any running tween on this object so activation and deactivation never fight.
		// Starting from currentLineRendererParamsValue lets a reversal continue from the current
		// width and colour. The onupdate string must match the method name.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash
					   (
						   "from", currentLineRendererParamsValue, "to", 1f, "time", 0.5f,
						   "onupdate", "updateLineRendererParams"
					   ));
	}

	private void deactivateCircle()
	{
		isCircleActive = false;
		ShouldShowIndicator = true;

		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash
					   (
						   "from", currentLineRendererParamsValue, "to", 0f, "time", 0.5f,
						   "onupdate", "updateLineRendererParams"
					   ));
	}

	private void updateLineRendererParams(float value)
	{
		currentLineRendererParamsValue = value;
		lineRenderer.startWidth = lineRenderer.endWidth = Mathf.Lerp(0.1f, 0.2f, value);
		lineRenderer.startColor = lineRenderer.endColor = Color.Lerp(inactiveColor, activeColor, value);
	}

	private void updateCircleRadius(float radius)
	{
		currentCircleRadius = radius;
		currentSqrRadius = radius * radius;
		for (int i = 0; i <= numberOfCorners; ++i)
		{
			Vector3 rotatedVector = Quaternion.AngleAxis(360f * ((float)i / (float)(numberOfCorners)), Vector3.up) * transform.forward * currentCircleRadius + Vector3.up * 0.25f;
			lineCorners[i] = rotatedVector;
		}
		lineRenderer.SetPositions(lineCorners);
	}

	private bool isPositionInCircle(Vector3 position)
	{
		// Squared distances are compared, so no square root is needed.
		return (position - transform.position).sqrMagnitude <= currentSqrRadius;
	}
    #endregion

	protected override void finishObjective()
	{
		shrinkCircle();
		if (isEvacuateObjective)
		{
			playerController.disablePlayer(false);
		}
	}

	private void shrinkCircle()
	{
		iTween.Stop(gameObject);
		// The base finish runs only after this 2-second shrink, through the oncomplete string
		// naming callCompletedEventCallback.
		iTween.ValueTo(gameObject, iTween.Hash
					   (
						   "from", currentCircleRadius, "to", 0f, "time", 2f, "easetype", iTween.EaseType.easeOutSine,
						   "onupdate", "updateCircleRadius",
						   "oncomplete", "callCompletedEventCallback", "oncompletetarget", gameObject
					   ));

		objectiveProgressFill.color = ListConfig<ColorSpecs, ColorIds>.getSpecs(ColorIds.COLOR_COMPLETED).color;
		ingameTextHandler.setText("COMPLETED", true);

		iTween.ScaleFrom(objectiveProgressFill.gameObject, objectiveProgressScaleArgs);
		// The same table that grew the fill from a y scale of 2 is reused with y set to 0 to scale
		// the progress parent and text away after its 3-second delay.
		objectiveProgressScaleArgs["y"] = 0f;
		iTween.ScaleTo(objectiveProgressParent, objectiveProgressScaleArgs);
		iTween.ScaleTo(ingameTextHandler.textBase.gameObject, objectiveProgressScaleArgs);
	}

	void callCompletedEventCallback()
	{
		base.finishObjective();
	}
}
