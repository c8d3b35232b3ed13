/*
 * Mirrors this component's enabled state onto every listed GameObject: enabling activates them,
 * disabling deactivates them, and null entries are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnEnableOnDisableShowHideGameObjects : MonoBehaviour {
    public List<GameObject> AffectedGameobjects;

    private void OnEnable()
    {
        //We get true if its Enabled
        SwitchObjects(true);
    }

    private void OnDisable()
    {
        //and false  if its Disabled
        SwitchObjects(false);
    }

    private void SwitchObjects(bool state)
    {
        for (var i = 0; i< AffectedGameobjects.Count; i++)
        {
            if(AffectedGameobjects[i] != null)
            {
                AffectedGameobjects[i].SetActive(state);
            }
        }
    }
}
