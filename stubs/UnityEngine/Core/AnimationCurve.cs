// Stand-in for Unity's AnimationCurve and Keyframe: Hermite interpolation between keys, clamped at the ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public partial struct Keyframe
	{
		/// <summary>
		/// Unity's Keyframe also carries tangent weights; these keys have none, so Evaluate treats
		/// every segment as unweighted.
		/// </summary>
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public partial class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { }

		public Keyframe[] keys { get { return m_Curve.ToArray(); } set { m_Curve = new List<Keyframe>(value ?? new Keyframe[0]); m_Curve.Sort((a, b) => a.time.CompareTo(b.time)); } }
		public int length { get { return m_Curve.Count; } }
		public Keyframe this[int index] { get { return m_Curve[index]; } }
		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			if (m_Curve.Exists(k => k.time == key.time)) return -1;
			m_Curve.Add(key);
			keys = m_Curve.ToArray();
			return m_Curve.IndexOf(key);
		}

		/// <summary>
		/// Unity also has pre- and post-wrap modes such as Loop; here a time outside the keys
		/// always clamps to the end values.
		/// </summary>
		public float Evaluate(float time)
		{
			if (m_Curve.Count == 0) return 0f;
			if (time <= m_Curve[0].time) return m_Curve[0].value;
			Keyframe last = m_Curve[m_Curve.Count - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (m_Curve[i].time < time) i++;
			Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f) return k0.value;
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value)); }
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
	}
}
