/*
 * Launches its Rigidbody on a ballistic arc toward a point. The arc height scales with horizontal
 * distance, capped at maxDistance. It sets an upward speed that reaches that height and a
 * horizontal speed that covers the distance in the computed flight time. Spin is random.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PhysicsLauncher : MovementHandler {

    public float maxDistance;
    public float maxArcHeight;
    public float minArcHeight;
    private float _arcHeight;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


    public override Vector3 getDirectionVector()
    {
        return Vector3.zero;
    }



    public override bool hasReachedTarget()
    {
        return false;
    }

    public override bool hasTarget()
    {
        return false;
    }

    public override void setTarget(GameObject target)
    {
        if(target != null)
            setTarget(target.transform.position);
    }

    public override float getTimeToTarget()
    {
        // Flight time is the rise time sqrt(2h/g) plus the fall time from |y|+h. For example, with
        // h 2, y 0 and g 9.81 this gives about 0.64 + 0.64 = 1.28 s.
        float sqrt1 = Mathf.Sqrt(2.0f * _arcHeight / Mathf.Abs(Physics.gravity.y));
        float sqrt2 = Mathf.Sqrt((Mathf.Abs(transform.position.y) + _arcHeight) / (0.5f * Mathf.Abs(Physics.gravity.y)));
        return sqrt2 + sqrt1;
    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;

        float distance = Vector2.Distance(new Vector2(target.x, target.z), new Vector2(transform.position.x, transform.position.z));
        if (distance > maxDistance)
        { // clamp to max distance
            distance = maxDistance;
        }
        // Interpolates between the heights. For example, min 1, max 5, maxDistance 10 and distance
        // 5 give an arc height of 3.
        _arcHeight = minArcHeight + (distance / maxDistance) * (maxArcHeight - minArcHeight);

        float sqrt1 = Mathf.Sqrt(2.0f * _arcHeight / Mathf.Abs(Physics.gravity.y));
        Vector3 dir = (target - transform.position).normalized;
        // getTimeToTarget reads _arcHeight, so it must run after the line above sets it.
        float t = getTimeToTarget();

        float velXZ = distance / t;

        // Initial vertical speed g times sqrt(2h/g) equals sqrt(2gh), which peaks exactly at the
        // arc height.
        GetComponent<Rigidbody>().velocity = new Vector3(dir.x * velXZ, -Physics.gravity.y * sqrt1, dir.z * velXZ);
        GetComponent<Rigidbody>().angularVelocity = new Vector3(Random.value*10, Random.value*10, Random.value*10);
    }

}
