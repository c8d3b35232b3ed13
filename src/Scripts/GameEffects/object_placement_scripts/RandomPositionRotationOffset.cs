/*
 * Applies a random jitter once, on Awake, to local position, rotation and scale. Each axis is
 * drawn uniformly from minus to plus its configured maximum.
 */
using UnityEngine;

public class RandomPositionRotationOffset: MonoBehaviour
{
    public Vector3 PositionMaxOffset;
    public Vector3 RotationMaxOffset;
    public Vector3 ScaleMaxOffset;

    public void Awake()
    {
        // The offset is added to the placed position. For example, a PositionMaxOffset.x of 0.5
        // moves x by anything between -0.5 and 0.5.
        Vector3 position = transform.localPosition + new Vector3(
                               Random.Range(-PositionMaxOffset.x, PositionMaxOffset.x),
                               Random.Range(-PositionMaxOffset.y, PositionMaxOffset.y),
                               Random.Range(-PositionMaxOffset.z, PositionMaxOffset.z));
        transform.localPosition = position;

        Vector3 rotation = new Vector3(
                               Random.Range(-RotationMaxOffset.x, RotationMaxOffset.x),
                               Random.Range(-RotationMaxOffset.y, RotationMaxOffset.y),
                               Random.Range(-RotationMaxOffset.z, RotationMaxOffset.z));
        // Rotate with a Vector3 turns relative to the current rotation in local space, so the
        // authored rotation is kept and only perturbed.
        transform.Rotate(rotation);

        // Scale is offset additively. A scale of 1 with a maximum of 0.2 ends between 0.8 and 1.2.
        Vector3 scale = transform.localScale + new Vector3(
                            Random.Range(-ScaleMaxOffset.x, ScaleMaxOffset.x),
                            Random.Range(-ScaleMaxOffset.y, ScaleMaxOffset.y),
                            Random.Range(-ScaleMaxOffset.z, ScaleMaxOffset.z));
        transform.localScale = scale;
    }
}
