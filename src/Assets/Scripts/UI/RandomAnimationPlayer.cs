/*
 * Every 2 to 5 seconds, drawn at random, plays a random clip from AnimationClips by name on the
 * legacy Animation component. Unity stops the coroutine when the object is deactivated, so each
 * enable starts one new loop.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimationPlayer : MonoBehaviour
{
    public AnimationClip[] AnimationClips;
    Animation animationComponent;
    
    protected virtual void Start () {
        animationComponent = GetComponent<Animation>();
    }

    protected virtual void OnEnable () {
        StartCoroutine(changeAnimationCyclically());
    }

    IEnumerator changeAnimationCyclically()
    {
        while (true) {
            float waitTime = Random.Range(2f, 5f);
            yield return new WaitForSeconds(waitTime);
            changeAnimationToRandom();
        }
    }

    void changeAnimationToRandom()
    {
        int randomId = Random.Range(0, AnimationClips.Length);
        var clip = AnimationClips[randomId];
        animationComponent.Play(clip.name);
    }

}
