/*
 * Plays a pickup animation over a set of objects when an objective completes, then destroys them.
 * Awake finds each object's child particle system and hides that system's parent, and Start
 * prepares shared iTween settings and subscribes to completion. On completion, one coroutine
 * spins, lifts and shrinks the objects with a 200 ms stagger. A second coroutine turns the hidden
 * particle parents on from 2 s onward. Both end with delayed destroys scheduled through Invoke by
 * method name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupObjectiveEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject[] objectsThatShouldBeAffected;

    [SerializeField]
    private Objective objective;

    private ParticleSystem[] particleSystems;
    /// <summary>
    /// Parents of the particle systems, kept so they can be destroyed after being moved out from
    /// under the objects.
    /// </summary>
    private GameObject[] particleSystemsParents;

    /// <summary>
    /// Built once and reused for every object and every tween.
    /// </summary>
    private Hashtable rotateToVectorZeroHashtable;
    private Hashtable moveUpHashtable;
    private Hashtable rotateHashtable;
    private Hashtable scaleHashtable;

    private void Awake()
    {
        particleSystems = new ParticleSystem[objectsThatShouldBeAffected.Length];
        particleSystemsParents = new GameObject[objectsThatShouldBeAffected.Length];
        for (int i = 0; i < objectsThatShouldBeAffected.Length; i++)
        {
            particleSystems[i] = objectsThatShouldBeAffected[i].GetComponentInChildren<ParticleSystem>();
            particleSystems[i].transform.parent.gameObject.SetActive(false);
            particleSystemsParents[i] = particleSystems[i].transform.parent.gameObject;
        }
    }

    void Start ()
    {
        rotateToVectorZeroHashtable = new Hashtable()
        {
            { "rotation", Vector3.zero },
            { "time", 0.5f },
            { "easetype", iTween.EaseType.easeInSine}
        };
        
        moveUpHashtable = new Hashtable()
        {
            { "y", 1f },
            { "time", 0.5f },
            { "easetype", iTween.EaseType.easeOutCirc}
        };

        // iTween RotateBy counts in full turns, so 6 spins each object six times around y after a
        // 0.75 s delay.
        rotateHashtable = new Hashtable()
        {
            { "y", 6f },
            { "delay", 0.75f },
            { "time", 2.25f },
            { "easetype", iTween.EaseType.easeInOutElastic}
        };

        scaleHashtable = new Hashtable()
        {
            { "scale", Vector3.zero },
            { "time", 1.75f},
            { "delay", 1f },
            { "easetype", iTween.EaseType.easeInOutElastic}
        };

        objective.ObjectiveCompletedEvent += () =>
        {
            StartCoroutine(startPickupEffect());
            StartCoroutine(playParticles());
        };
    }

    private IEnumerator startPickupEffect() 
    {
        for (int i = 0; i < objectsThatShouldBeAffected.Length; i++)
        {
            // Reparenting the particle holder to the mission controller keeps it alive when
            // destroyObjects removes the object.
            particleSystems[i].gameObject.transform.parent.SetParent(MissionController.Instance.transform);
            iTween.RotateTo(objectsThatShouldBeAffected[i], rotateToVectorZeroHashtable);
            iTween.MoveAdd(objectsThatShouldBeAffected[i], moveUpHashtable);
            iTween.RotateBy(objectsThatShouldBeAffected[i], rotateHashtable);
            iTween.ScaleTo(objectsThatShouldBeAffected[i], scaleHashtable);
            yield return CoroutineUtils.General.WaitFor200Ms;
        }

        // For three objects the loop ends 0.6 s after it starts, so the destroy runs at 4.1 s.
        // That is after the last spin ends at 3.4 s and the last shrink at 3.15 s.
        Invoke("destroyObjects", 3.5f);
    }

    /// <summary>
    /// Particles start 2 s after completion, while the objects are still shrinking, and are removed
    /// 2.25 s after the last one shows.
    /// </summary>
    private IEnumerator playParticles() 
    {
        yield return CoroutineUtils.General.WaitFor2000Ms;
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].transform.parent.gameObject.SetActive(true);
            yield return CoroutineUtils.General.WaitFor200Ms;
        }
        Invoke("destroyParticles", 2.25f);
    }

    private void destroyObjects() 
    {
        for (int i = 0; i < objectsThatShouldBeAffected.Length; i++)
            Destroy(objectsThatShouldBeAffected[i]);
    }

    private void destroyParticles() 
    {
        for (int i = 0; i < particleSystems.Length; i++)
            Destroy(particleSystemsParents[i]);
    }
}
