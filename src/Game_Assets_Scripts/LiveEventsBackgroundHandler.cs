/*
 * Hides the no-leaderboards camera object at Start. SetObjectActive toggles any object and skips
 * unassigned references.
 */
using UnityEngine;

public class LiveEventsBackgroundHandler : MonoBehaviour
{
    public GameObject NoLeaderboardsCameraObject;

    public GameObject EnvironmentSceneRoot;

    void Start()
    {
        HideAllObjects();
    }

    private void HideAllObjects()
    {
        SetObjectActive(NoLeaderboardsCameraObject, false);
    }

    public void SetObjectActive(GameObject Obj, bool Set)
    {
        if(Obj != null)
        {
            Obj.SetActive(Set);
        }
    }
}
