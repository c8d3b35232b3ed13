// Stand-in for Unity's audio: AudioSource keeps its clip and settings (the clip and loop of its asset: m_audioClip, m_Loop) and plays for the clip's length (no sound); mixers keep their parameters.
using System.Collections.Generic;

namespace UnityEngine
{
	// Sound plays in real time: a clip lasts its length whatever the time scale.
	public class AudioSource : Behaviour
	{
		float started, oneShotEnd;
		bool playing;
		[SerializeField] AudioClip m_audioClip;
		[SerializeField] bool m_Loop;
		public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public AudioClip lastOneShot { get; private set; }

		public void Play() { playing = clip != null; started = Time.unscaledTime; }
		public void Stop() { playing = false; oneShotEnd = 0f; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			lastOneShot = clip;
			oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
		}
		public bool isPlaying { get { return playing && clip != null && (loop || Time.unscaledTime - started < clip.length) || Time.unscaledTime < oneShotEnd; } }
	}

	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public static class AudioListener
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}

	public class AudioMixerGroup : Object { }
}
