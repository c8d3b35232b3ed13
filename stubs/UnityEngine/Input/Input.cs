// Stand-in for Unity's Input, Touch and Screen: no device here; the host may set the pointer and touches it wants the game to see.
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static bool touchSupported { get; set; }
		public static bool multiTouchEnabled { get; set; }
		static readonly bool resets = HostState.OnReset(() => { mousePosition = Vector3.zero; touches = new Touch[0]; touchSupported = false; pressedFrame = -1; });
		public static Touch GetTouch(int index) { return touches[index]; }
		static KeyCode pressed;
		static int pressedFrame = -1;
		/// <summary>The host presses a key (the device's back button is Escape): GetKeyDown sees it during the next frame.</summary>
		public static void PressKey(KeyCode key) { pressed = key; pressedFrame = Time.frameCount + 1; }
		public static bool GetKeyDown(KeyCode key) { return key == pressed && Time.frameCount == pressedFrame; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27, G = 103, O = 111 }

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get { return 320f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
