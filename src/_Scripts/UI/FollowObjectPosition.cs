/*
 * Copies the target's world position onto this object every frame.
 */
using UnityEngine;

public class FollowObjectPosition : MonoBehaviour {

    public Transform TargetTransform;

    protected virtual void Update(){
        transform.position = TargetTransform.position;
    }
}
