// Stand-in for the SafeAreaHelper asset's ScreenHelper: this host's screen has no notch, so the safe area is the whole screen.
using UnityEngine;

namespace SafeAreaHelper
{
	public static class ScreenHelper
	{
		public static Rect SafeArea { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		public static bool IsAnyAdjustmentNeeded { get { return false; } }
	}
}
