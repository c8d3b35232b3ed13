/*
 * Swings the object around world up by sin(time) × frequency degrees.
 */
using UnityEngine;

public class RotateObjectPingPong : MonoBehaviour
{
    public float frequency;

    void Update()
    {
        float rot = Mathf.Sin(Time.time) * frequency;
        transform.rotation = Quaternion.AngleAxis(rot, Vector3.up);
    }
}
