/*
 * Walks ObjectToMove back and forth along the targetList points at speed units per second, facing
 * its target. It pauses at each end, and IdleFor plays the idle clip, waits IdleTime scaled
 * seconds, then clears Idle and plays the walk clip so Update moves again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UI3DAnimationHelper : MonoBehaviour
{
    public UnityEngine.GameObject ObjectToMove;
    Transform target;
    public float speed;
    private int pos = 1;

    public List<GameObject> targetList;

    private bool moveBack;
    private bool Idle;
    public float IdleTime = 2f;
    public string IdleAnim;
    public string walkAnim;

    // Use this for initialization
    void Start()
    {

    }


    // Update is called once per frame
    void Update()
    {

        if (Idle == false)
        {
            target = targetList[pos].transform;
            float step = speed * Time.deltaTime;
            ObjectToMove.transform.position = Vector3.MoveTowards(ObjectToMove.transform.position, target.position, step);

            ObjectToMove.transform.LookAt(target.position);


            // MoveTowards never overshoots, so arrival is exact. With 3 targets, reaching index 2
            // going forward makes pos 3, which sets moveBack and idles; the decrement below
            // returns pos to 2, and after the pause that arrival repeats and pos drops to 1.
            if (ObjectToMove.transform.position == target.position)
            {
                if (moveBack == false)
                {
                    pos += 1;
                }


                if (pos == targetList.Count)
                {
                    pos = targetList.Count;
                    moveBack = true;
                    Idle = true;

                    StartCoroutine(IdleFor(IdleTime, false));
                }


                if (moveBack == true)
                {
                    pos -= 1;
                }

                // At index 0 the decrement gives -1, so pos is clamped and the forward pass
                // resumes after the pause.
                if (pos < 0)
                {
                    pos = 0;
                    moveBack = false;
                    Idle = true;
                    StartCoroutine(IdleFor(IdleTime, false));
                }

            }
        }
    }

    IEnumerator IdleFor(float waitTime, bool move)
    {
        ObjectToMove.GetComponent<Animation>().Play(IdleAnim);
        yield return new WaitForSeconds(waitTime);
        Idle = move;
        ObjectToMove.GetComponent<Animation>().Play(walkAnim);
    }
}
