using UnityEngine;

public class BackButtonHandler : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		// Clears any back action left over from a previous screen.
		GameData.Instance.setAndroidBackButtonAction(null);
	}

	// Update is called once per frame
	protected virtual void Update()
	{
		// Escape pauses only when the registered back action reports it did nothing.
		if (Input.GetKeyDown(KeyCode.Escape) &&
		    !GameData.Instance.executeAndroidBackButtonAction())
		{
			LevelController.Instance.pauseScreen.togglePause();
		}
	}
}
