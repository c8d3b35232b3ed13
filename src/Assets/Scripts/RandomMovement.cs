/*
 * Makes the object wander near its spawn point. Every 300 ms it asks the TargetChaseHandler to
 * chase a random point up to 4 units away on the horizontal plane, with new random chase
 * distances.
 */
using UnityEngine;
using System.Collections;

public class RandomMovement : MonoBehaviour
{
    TargetChaseHandler targetChaseHander;
    Vector3 initialPosition;

    protected virtual void Start()
    {
        targetChaseHander = GetComponent<TargetChaseHandler>();
        initialPosition = transform.position;
        StartCoroutine(updateDefendTarget());
        
    }


    IEnumerator updateDefendTarget()
    {
        while (true)
        {
            var randomOffset = (Random.insideUnitSphere * 4);
            randomOffset.y = 0;

            // The int overload of Random.Range excludes its upper bound, so both distances are 2
            // or 3.
            targetChaseHander.minDistance = Random.Range(2,4);
            targetChaseHander.maxDistance = Random.Range(2, 4);

            targetChaseHander.setTarget(initialPosition + randomOffset);
            transform.position += new Vector3(0, 0, 0.0001f);

            yield return CoroutineUtils.General.WaitFor300Ms;
        }
    }

}
