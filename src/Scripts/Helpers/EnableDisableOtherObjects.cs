using UnityEngine;

/// <summary>
/// Handles enabling and disabling objects when the current script's object is enabled or disabled.
/// </summary>
public class EnableDisableOtherObjects : MonoBehaviour
{
	/// <summary>
	/// Reference to the objects that should be enabled when this script's object is enabled.
	/// </summary>
	public GameObject[] ObjectsToEnable;

    /// <summary>
    /// Reference to the objects that should be disabled when this script's object is disabled.
    /// </summary>
    public GameObject[] ObjectsToDisable;

    void OnEnable()
    {
		// Only enabling happens here; objects in ObjectsToEnable are not disabled again in
		// OnDisable. The array must not be null.
		for(int i = 0; i < ObjectsToEnable.Length; i++)
        {
			// Enable the current object if it exists
			if (ObjectsToEnable[i] != null)
            {
				ObjectsToEnable[i].SetActive(true);
            }
        }
    }

    void OnDisable()
    {
        // The two lists are independent, and one object may appear in both.
        for (int i = 0; i < ObjectsToDisable.Length; i++)
        {
			// Disable the current object if it exists
			if (ObjectsToDisable[i] != null)
            {
				ObjectsToDisable[i].SetActive(false);
            }
        }
    }
}
