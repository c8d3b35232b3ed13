// Stand-in for Unity's ParticleSystem: keeps its modules' settings and its playing state (no particles are simulated).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;
		public MainModule main { get; private set; } = new MainModule();
		public EmissionModule emission { get; private set; } = new EmissionModule();
		public ShapeModule shape { get; private set; } = new ShapeModule();
		public ColorOverLifetimeModule colorOverLifetime { get; private set; } = new ColorOverLifetimeModule();
		public float time { get; set; }
		public uint randomSeed { get; set; }
		public bool useAutoRandomSeed { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Both arguments are ignored here: children are not stopped, unlike Unity with
		/// withChildren set.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { playing = false; }
		public void Emit(int count) { }
		public void Simulate(float t) { time += t; }
		public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; }
		/// <summary>
		/// Unlike Unity, no particles ever exist here: Emit adds none, and GetParticles always
		/// returns 0 and leaves the array untouched.
		/// </summary>
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float remainingLifetime { get; set; }
		}

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color color;
			public Gradient gradient;
			public MinMaxGradient(Color color) { this.color = color; gradient = null; }
			public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
		}

		public class MainModule
		{
			public float duration { get; set; } = 5f;
			public MinMaxCurve startLifetime { get; set; } = 5f;
			public MinMaxCurve startSize { get; set; } = 1f;
			public MinMaxCurve startDelay { get; set; }
			public float startSizeMultiplier { get; set; } = 1f;
			public MinMaxGradient startColor { get; set; } = Color.white;
		}

		public class EmissionModule { public bool enabled { get; set; } = true; }
		public class ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } }

		public class ShapeModule
		{
			public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
			public float radius { get; set; } = 1f;
			public float angle { get; set; } = 25f;
			public float length { get; set; } = 5f;
		}
	}

	public class ParticleSystemRenderer : Renderer { public Vector3 flip { get; set; } }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10 }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
