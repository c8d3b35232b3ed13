using System;

// A free chest slot of the profile: when it can be opened, and whether it was.
[Serializable]
public class FreeChestData
{
	public long openTimestamp;
	public bool isOpened;

	public FreeChestData(long openTimestamp)
	{
		this.openTimestamp = openTimestamp;
		isOpened = false;
	}

	// Seconds until the chest can be opened, zero or less when it can
	public long GetRemainingTime()
	{
		return openTimestamp - Utils.getSystemTimestamp();
	}
}
