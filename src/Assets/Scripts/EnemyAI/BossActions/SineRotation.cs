using UnityEngine;

// Swings the object's rotation back and forth around its starting rotation along a sine.
public class SineRotation : MonoBehaviour {
	public Vector3 MaxRotationOffset;
	public float SinePeroid = 1;

	Quaternion startRotation;
	float startTime;

	void Start() {
		startRotation = transform.localRotation;
		startTime = Time.time;
	}

	void Update() {
		float phase = Mathf.Sin((Time.time - startTime) * 2f * Mathf.PI / SinePeroid);
		transform.localRotation = startRotation * Quaternion.Euler(MaxRotationOffset * phase);
	}
}
