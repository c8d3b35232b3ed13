/*
 * Moves in the horizontal plane while easing its height toward TargetYPos at a constant speed. For
 * example, starting at y 1.5 with a target of 0.5 and a speed of 1, it reaches the target after
 * about one second.
 */
using UnityEngine;

public class ConstantYMovementHandler : LinearMovementHandler
{

	public float TargetYPos = 0.5f;
	public float posApproachSpeed = 1f;

	protected override void FixedUpdate()
	{
		_direction.y = 0;

		base.FixedUpdate();

		// The 0.001 tolerance stops the adjustment once the height is close enough.
		if(Mathf.Abs(transform.position.y - TargetYPos) > 0.001f)
		{
			float yPos = transform.position.y;
			if(transform.position.y > TargetYPos)
			{
				yPos -= posApproachSpeed * Time.fixedDeltaTime;
			}
			else
			{
				yPos += posApproachSpeed * Time.fixedDeltaTime;
			}

			transform.position = new Vector3(transform.position.x, yPos, transform.position.z);
		}

	}

	/// <summary>
	/// Flattens the target to y 0, so the direction comes from x and z only.
	/// </summary>
	public override void setTarget(Vector3 target)
	{
		movementVector = new Vector3(target.x, 0, target.z);
		_direction = (movementVector.Value - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
		_direction.y = 0;
	}
}
