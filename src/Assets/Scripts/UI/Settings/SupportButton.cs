/*
 * On click, logs a support menu event, points the required component at a support URL from remote
 * resources, and opens the support site.
 */
using UnityEngine;
using DrasaTix.BranoTix;

[RequireComponent(typeof(BranoTix))]
public class SupportButton : MonoBehaviour {

    BranoTix VGCS;

    // Use this for initialization
    void Start () {
        VGCS = GetComponent<BranoTix>();
    }
	
	public void SupportButtonClicked()
	{
        if (VGCS != null)
        {
            SWRVE.SendEvent("menu.support", null);
           
            // An empty URL is passed when the resource attribute is missing.
            VGCS.Initialize(SWRVE.GetResourceAttribute<string>("Support", "SupportURL", string.Empty));

            VGCS.OpenSupportSite();
        }
	}
}
