/*
 * Moves the object linearly to local position (0, 10, 0) over three seconds with iTween, then
 * destroys it when the tween completes.
 */
using UnityEngine;

public class MortarShot : MonoBehaviour {

    // Use this for initialization
    void Start () {
        iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0, 10f, 0), "easetype", iTween.EaseType.linear, "time",3.0f , "islocal", true,
                     "oncomplete", "destroyShot"));
    }
    void destroyShot()
    {
        Destroy(gameObject);
    }
}
