// Stand-in for the SafeAreaHelper asset's ScreenHelper: the screen's safe area and whether the UI must move for it.
using UnityEngine;

namespace SafeAreaHelper
{
	public static class ScreenHelper
	{
		public static Rect SafeArea { get { return Screen.safeArea; } }
		public static bool IsAnyAdjustmentNeeded { get { return SafeArea != new Rect(0, 0, Screen.width, Screen.height); } }
	}
}
