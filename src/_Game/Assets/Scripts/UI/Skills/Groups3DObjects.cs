using UnityEngine;

/// <summary>
/// Gives other code access to the 3D preview groups through a single object.
/// </summary>
public class Groups3DObjects : MonoBehaviour {
	
	public Skills3DPreviewManager Skills;
	public Currency3DHandler Currencies;
	public Chests3DHandler Chests;
	public LiveEventChestSwitchHandler HordeChests;

	public GameObject Shop;

}
