/*
 * Rotates this object to x rotation 1.8 with a one-second bouncing ease when the linked objective
 * completes.
 */
using System.Collections;
using UnityEngine;

public class HatchCloser : MonoBehaviour
{
    [SerializeField]
    private Objective objective;

    private Hashtable rotationHashtable;

    private void Awake()
    {
        Hashtable rotationHashtable = iTween.Hash("x", 1.8f, "time", 1f, "easetype", iTween.EaseType.easeOutBounce);
        objective.ObjectiveCompletedEvent += delegate ()
        {
            iTween.RotateTo(this.gameObject, rotationHashtable);
        };
    }
}
