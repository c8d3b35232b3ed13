// Stand-in for Unity's Time: the clock that FrameLoop advances.
namespace UnityEngine
{
	public static partial class Time
	{
		static float scaledDelta, unscaledDelta;
		internal static bool inFixedStep;
		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }
		/// <summary>
		/// This value is not smoothed here, unlike Unity, which smooths deltaTime over recent
		/// frames.
		/// </summary>
		public static float smoothDeltaTime { get { return scaledDelta; } }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		internal static float levelLoadTime;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float fixedUnscaledTime { get { return fixedTime; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }

		internal static void Advance(float frame)
		{
			frameCount++;
			unscaledDelta = frame;
			unscaledTime += frame;
			realtimeSinceStartup += frame;
			// The frame is not clamped to maximumDeltaTime here, unlike Unity.
			scaledDelta = frame * timeScale;
			time += scaledDelta;
		}

		internal static void ResetClock()
		{
			time = unscaledTime = realtimeSinceStartup = fixedTime = levelLoadTime = scaledDelta = unscaledDelta = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
