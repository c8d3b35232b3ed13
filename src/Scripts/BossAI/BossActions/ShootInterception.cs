using UnityEngine;

public static class ShootInterception {
	// The point where a shot of the given speed meets a target moving at a constant velocity; the target's position if it can't be met.
	public static Vector3 FirstOrderIntercept(Vector3 shooterPosition, Vector3 shooterVelocity, float shotSpeed, Vector3 targetPosition, Vector3 targetVelocity) {
		Vector3 relativePosition = targetPosition - shooterPosition;
		Vector3 relativeVelocity = targetVelocity - shooterVelocity;
		float time = FirstOrderInterceptTime(shotSpeed, relativePosition, relativeVelocity);
		return targetPosition + time * relativeVelocity;
	}

	// smallest t >= 0 with |p + v t| = s t
	static float FirstOrderInterceptTime(float shotSpeed, Vector3 relativePosition, Vector3 relativeVelocity) {
		float a = relativeVelocity.sqrMagnitude - shotSpeed * shotSpeed;
		float b = 2f * Vector3.Dot(relativeVelocity, relativePosition);
		float c = relativePosition.sqrMagnitude;
		if (Mathf.Abs(a) < 0.001f) {
			return b < 0 ? Mathf.Max(-c / b, 0f) : 0f;
		}
		float discriminant = b * b - 4f * a * c;
		if (discriminant < 0) {
			return 0f;
		}
		float root = Mathf.Sqrt(discriminant);
		float t1 = (-b + root) / (2f * a);
		float t2 = (-b - root) / (2f * a);
		if (t1 > 0 && t2 > 0) {
			return Mathf.Min(t1, t2);
		}
		return Mathf.Max(Mathf.Max(t1, t2), 0f);
	}
}
