using UnityEngine;

public class TimedDestroy : MonoBehaviour {
	public float DestroyDelay;
	// the children (pooled objects) go back under this parent before the object is destroyed
	public GameObject TargetParent;

	float startTime;

	void Start() {
		startTime = Time.time;
	}

	void Update() {
		if (Time.time - startTime < DestroyDelay) {
			return;
		}
		if (TargetParent != null) {
			while (transform.childCount > 0) {
				transform.GetChild(0).SetParent(TargetParent.transform, true);
			}
		}
		Destroy(gameObject);
	}
}
