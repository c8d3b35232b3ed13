/*
 * Shows one chest model at a time: Show hides every entry in chests, activates the one whose
 * GameObject name matches, and pops it in from half size. An unknown name leaves all models hidden
 * and logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class Chests3DHandler : MonoBehaviour {

    public List<GameObject> chests;
     
    public void Show(string name) {
        foreach(GameObject chest in chests) {
            chest.SetActive(false);
        }
        GameObject o = chests.Find(x => x.name.Equals(name));

        if(o != null) {
            o.SetActive(true);
            scaleModel(o);
        } else {
            Debug.LogWarning("Chest " + name + " doesn't exist");
        }
    }

    /// <summary>
    /// Stopping and resetting to full scale first makes ScaleFrom always end at scale 1, even when
    /// Show is called again mid-tween.
    /// </summary>
    private static void scaleModel(GameObject model) {
        iTween.Stop(model);
        model.transform.localScale = Vector3.one;

        iTween.ScaleFrom(model, iTween.Hash(
            "scale", Vector3.one * 0.5f,
            "time", .25f,
            "easeType", iTween.EaseType.easeOutBack,
            "delay", 0.02f
        ));
    }
}
