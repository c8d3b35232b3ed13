// Stand-in for Unity's Gradient: colour keys blended linearly by time.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

		/// <summary>
		/// Alpha comes from the colour keys; Unity's takes it from separate alpha keys.
		/// </summary>
		public Color Evaluate(float time)
		{
			GradientColorKey[] k = colorKeys;
			if (time <= k[0].time) return k[0].color;
			for (int i = 1; i < k.Length; i++)
				if (time <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, (time - k[i - 1].time) / (k[i].time - k[i - 1].time));
			return k[k.Length - 1].color;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}
}
