/*
 * Each method flags the player as cheating in GameData and sends a "cheater.action" event through
 * SWRVE. The event's "type" parameter names what was detected: a speed change, a time change or
 * illegal currency.
 */
using UnityEngine;

public class HackAlert : MonoBehaviour
{
	public void SpeedHackDetected()
	{
		GameData.Instance.SetInfoAboutIsCheatingPlayer(true);
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("type", "speedChanger");
		SWRVE.SendEvent("cheater.action", eventBuilder);
	}

	public void TimeHackDetected()
	{
		GameData.Instance.SetInfoAboutIsCheatingPlayer(true);
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("type", "timeChanger");
		SWRVE.SendEvent("cheater.action", eventBuilder);
	}

	public void ObscuredHackDetected()
	{
		GameData.Instance.SetInfoAboutIsCheatingPlayer(true);
		SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
		eventBuilder.AddParam("type", "illegalCurrency");
		SWRVE.SendEvent("cheater.action", eventBuilder);
	}
}
