/*
 * Drives the daily login button's intro, in which a glow sweeps in, shrinks away and reveals the
 * ship mesh, which then slides and grows into place while its rotator turns. ButtonPressed opens
 * the daily reward panel. The static flag lets the intro play once per run across all instances,
 * and OnEnable snaps to the end state if the object was disabled mid-intro.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class DailyLoginButton : MonoBehaviour
{
	public Transform mesh;
	public Transform glow;
	public SineMovement movementScript;
	public CFX2_AutoRotate ratator;
	public GameObject ratatorObject;
	public GameObject notificationOBJ;
	public GameObject textObj;

	public SoundIds warpSound;

	/// <summary>
	/// Static, so it is shared by every instance of this button.
	/// </summary>
	static bool didShowShipAnim = false;

	/// <summary>
	/// Stays true if the object is deactivated mid-intro, because that stops the coroutine before
	/// its last line.
	/// </summary>
	bool isShowingShipAnim = false;

	public GameObject dailyRewardPanel;


	private void OnEnable()
	{
		if (didShowShipAnim == false)
		{
			StartCoroutine(ShipShowAnim());
		}
		else if (isShowingShipAnim == true)
		{
			mesh.gameObject.SetActive(true);
			glow.gameObject.SetActive(false);
			textObj.SetActive(true);
			// The rotator runs only while the notification object is active.
			ratator.enabled = notificationOBJ.activeSelf;

			mesh.localScale = new Vector3(1f, 1f, 1f);
			ratatorObject.transform.rotation = new Quaternion(0.2f, -0.3f, 0.1f, -0.9f);

			mesh.localScale = new Vector3(0.6f, 0.6f, 0.6f);

			iTween.Stop(glow.gameObject);
			iTween.Stop(mesh.gameObject);
			iTween.Stop(ratatorObject);

			isShowingShipAnim = false;
		}
	}

	public void ButtonPressed()
	{
		if (dailyRewardPanel != null)
		{
			dailyRewardPanel.SetActive(true);
		}
	}


	IEnumerator ShipShowAnim()
	{
		isShowingShipAnim = true;
		didShowShipAnim = true;
		mesh.gameObject.SetActive(false);
		glow.gameObject.SetActive(true);

		textObj.SetActive(false);

		// Parks the glow far to the right so that the sweep to x 60 starts from a distance.
		glow.localPosition = new Vector3(2000f, 0f, 0f);
		yield return CoroutineUtils.General.WaitFor200Ms;
		if (warpSound != SoundIds.SOUND_NONE && AudioManager.Instance)
		{
			AudioManager.Instance.playSound(warpSound);
		}
		yield return CoroutineUtils.General.WaitFor200Ms;

		ratator.enabled = false;

		// Timeline: 0.2 s wait, warp sound, 0.2 s wait, then a 0.3 s glow sweep before the mesh
		// appears.
		iTween.MoveTo(glow.gameObject, iTween.Hash("position", new Vector3(60f, 0f, 0f), "islocal", true,
			"easetype", iTween.EaseType.easeInOutSine, "time", 0.3f));
		glow.localScale = new Vector3(5f, 2f, 2f);

		yield return CoroutineUtils.General.WaitFor300Ms;

		iTween.ScaleTo(glow.gameObject, new Hashtable() {
		  { "scale", new Vector3(0f, 0f, 0f) },
		  { "time", 0.2f } ,
		  { "islocal", true } });
		mesh.gameObject.SetActive(true);
		mesh.localPosition = new Vector3(60f, 0f, 0f);
		iTween.MoveTo(mesh.gameObject, iTween.Hash("position", new Vector3(0f, 0f, 0f), "islocal", true,
			"easetype", iTween.EaseType.easeInOutSine, "time", 0.4f));


		// The mesh starts flattened at (0.5, 0.1, 0.1) and grows to 0.6 on every axis over 0.8 s.
		mesh.localScale = new Vector3(0.5f, 0.1f, 0.1f);
		iTween.ScaleTo(mesh.gameObject, new Hashtable() {
		  { "scale", new Vector3(0.6f, 0.6f, 0.6f) },
		  { "time", 0.8f } ,
		  { "islocal", true } });

		ratatorObject.transform.rotation = new Quaternion(0.2f, -0.3f, 0.1f, -0.9f);
		iTween.RotateTo(ratatorObject, new Hashtable() {
		  { "rotation", new Vector3(-18.16f, 58.7f, -360f) },
		  { "time", 2f },
		  { "islocal", true  },
		  { "easetype", iTween.EaseType.easeOutBack } });

		// About 1 s after the start the glow is hidden and the text is shown, while the longer
		// tweens keep running.
		yield return CoroutineUtils.General.WaitFor300Ms;
		glow.gameObject.SetActive(false);
		textObj.SetActive(true);
		ratator.enabled = notificationOBJ.activeSelf;

		isShowingShipAnim = false;
	}
}
