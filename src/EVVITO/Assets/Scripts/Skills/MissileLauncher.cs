/*
 * Moves a missile along a curved path toward the point given to setTarget. setTarget records the
 * start, the direction and the horizontal distance, capped at maxDistance. FixedUpdate then
 * advances the progress value time by speed per second. It places the missile that fraction of the
 * distance ahead, lowers it linearly to height zero, and swings it sideways along a sine arc whose
 * size depends on SetNumber.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MissileLauncher : MovementHandler, IBulletOfGroup
{
    public float maxDistance;
    public float amplitude;

    private Vector3 startPos;
    private Vector3 forwardToTarget;
    private float dist;
    private float time = 0f;
    private float number = 0f;
    private float sign = 1f;

    public override Vector3 getDirectionVector()
    {
        return Vector3.zero;
    }

    public override bool hasReachedTarget()
    {
        // True once time exceeds 1, which is after about 1/speed seconds; when dist is zero it
        // never becomes true.
        return time * dist > dist;
    }

    public override bool hasTarget()
    {
        return false;
    }

    public override void setTarget(GameObject target)
    {
        if(target != null)
        {
            setTarget(target.transform.position);
        }
    }

    public override float getTimeToTarget()
    {
        return 1f / speed;
    }

    public void FixedUpdate()
    {
        move();
    }

    private void move()
    {
        Vector3 del = new Vector3(time * dist, 0f, 0f); //position on parabola relative to start

        //calculate angle
        float angle = Quaternion.FromToRotation(del, new Vector3(forwardToTarget.x, 0f, forwardToTarget.z)).eulerAngles.y;
        if (angle > 180)
        {
            angle -= 360;
        }

        //value in [0;1] to move on sin in first half of parabola
        float res = Mathf.Log10(1f + time * 9f);

        //calc position and rotate it using Quarternions
        del = new Vector3(del.x, -time * startPos.y, amplitude * Mathf.Floor(number / 2) * Mathf.Sin(Mathf.PI * res) * sign);
        Vector3 global = startPos + Quaternion.AngleAxis(angle, Vector3.up) * del;
        transform.position = new Vector3(global.x, global.y, global.z);

        //calculate new value for next calculus
        time += Time.fixedDeltaTime * speed;
    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;
        
        startPos = transform.position;
        forwardToTarget = (target - startPos).normalized;
        dist = Vector2.Distance(new Vector2(target.x, target.z), new Vector2(startPos.x, startPos.z));
        if (dist > maxDistance)
        {
            dist = maxDistance;
        }

        time = 0f;
        sign = number % 2 == 0 ? -1 : 1;
        // Each call scales speed by a random factor between 0.5 and 1.
        speed *= Random.Range(0.5f, 1f);
    }

    public void SetNumber(int number)
    {
        this.number = number;
    }
}
