/*
 * Supplies ready-made yield instructions for coroutines, so a caller can write yield return
 * CoroutineUtils.General.WaitFor500Ms. General holds one shared instance per delay, built once and
 * reused by every caller, and its waits follow scaled game time. Realtime waits ignore
 * Time.timeScale, and each property read builds a new object.
 */
using UnityEngine;

public static class CoroutineUtils {

	/// <summary>
	/// Each field name gives the delay in milliseconds and the constructor argument gives it in
	/// seconds, so WaitFor2600Ms waits 2.6 s. These waits are scaled by Time.timeScale, so a
	/// timeScale of 0 stalls them.
	/// </summary>
	public static class General {
		public static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();
		public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();
		public static readonly WaitForSeconds WaitFor5000Ms = new WaitForSeconds(5.0f);
		public static readonly WaitForSeconds WaitFor4000Ms = new WaitForSeconds(4.0f);
		public static readonly WaitForSeconds WaitFor3500Ms = new WaitForSeconds(3.5f);
		public static readonly WaitForSeconds WaitFor3000Ms = new WaitForSeconds(3.0f);
		public static readonly WaitForSeconds WaitFor2600Ms = new WaitForSeconds(2.6f);
		public static readonly WaitForSeconds WaitFor2500Ms = new WaitForSeconds(2.5f);
		public static readonly WaitForSeconds WaitFor2000Ms = new WaitForSeconds(2.0f);
		public static readonly WaitForSeconds WaitFor1900Ms = new WaitForSeconds(1.9f);
		public static readonly WaitForSeconds WaitFor1500Ms = new WaitForSeconds(1.5f);
		public static readonly WaitForSeconds WaitFor1200Ms = new WaitForSeconds(1.2f);
		public static readonly WaitForSeconds WaitFor1000Ms = new WaitForSeconds(1f);
		public static readonly WaitForSeconds WaitFor900Ms = new WaitForSeconds(0.9f);
		public static readonly WaitForSeconds WaitFor800Ms = new WaitForSeconds(0.8f);
		public static readonly WaitForSeconds WaitFor700Ms = new WaitForSeconds(0.7f);
		public static readonly WaitForSeconds WaitFor500Ms = new WaitForSeconds(0.5f);
		public static readonly WaitForSeconds WaitFor250Ms = new WaitForSeconds(0.25f);
		public static readonly WaitForSeconds WaitFor300Ms = new WaitForSeconds(0.3f);
		public static readonly WaitForSeconds WaitFor200Ms = new WaitForSeconds(0.2f);
		public static readonly WaitForSeconds WaitFor100Ms = new WaitForSeconds(0.1f);
		/// <summary>
		/// A coroutine resumes only on a frame, so at 30 fps this wait still lasts about one frame.
		/// </summary>
		public static readonly WaitForSeconds WaitFor50Ms = new WaitForSeconds(0.05f);
		public static readonly WaitForSeconds WaitFor10Ms = new WaitForSeconds(0.01f);
	}

	/// <summary>
	/// These unscaled waits keep running while the game is paused through Time.timeScale. Because
	/// each getter allocates, a caller that yields the same property in a loop gets a fresh wait
	/// object every time.
	/// </summary>
	public static class Realtime {
		public static WaitForSecondsRealtime WaitFor5000Ms { get { return new WaitForSecondsRealtime(5f); } }
		public static WaitForSecondsRealtime WaitFor4000Ms { get { return new WaitForSecondsRealtime(4f); } }
		public static WaitForSecondsRealtime WaitFor3000Ms { get { return new WaitForSecondsRealtime(3f); } }
		public static WaitForSecondsRealtime WaitFor2000Ms { get { return new WaitForSecondsRealtime(2f); } }
		public static WaitForSecondsRealtime WaitFor1500Ms { get { return new WaitForSecondsRealtime(1.5f); } }
		public static WaitForSecondsRealtime WaitFor1250Ms { get { return new WaitForSecondsRealtime(1.25f); } }
		public static WaitForSecondsRealtime WaitFor1000Ms { get { return new WaitForSecondsRealtime(1f); } }
		public static WaitForSecondsRealtime WaitFor500Ms { get { return new WaitForSecondsRealtime(0.5f); } }
		public static WaitForSecondsRealtime WaitFor300Ms { get { return new WaitForSecondsRealtime(0.3f); } }
		public static WaitForSecondsRealtime WaitFor200Ms { get { return new WaitForSecondsRealtime(0.2f); } }
		public static WaitForSecondsRealtime WaitFor150Ms { get { return new WaitForSecondsRealtime(0.15f); } }
		public static WaitForSecondsRealtime WaitFor100Ms { get { return new WaitForSecondsRealtime(0.1f); } }
		public static WaitForSecondsRealtime WaitFor50Ms { get { return new WaitForSecondsRealtime(0.05f); } }
	}
}
