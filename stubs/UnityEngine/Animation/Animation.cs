// Stand-in for Unity's legacy Animation: holds its clips (its default clip as an asset sets it); a clip plays for its length at its speed (nothing is sampled).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationState playing;
		public AnimationClip clip;

		public void AddClip(AnimationClip clip, string newName) { states.Add(new AnimationState { clip = clip, name = newName }); }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

		public bool Play()
		{
			if (clip == null) return false;
			if (this[clip.name] == null) AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			playing = this[animation];
			if (playing == null) return false;
			playing.started = Time.time;
			return true;
		}

		public void Stop() { playing = null; }
		/// <summary>
		/// Playing ends after one length here, whatever the wrap mode; in Unity a looping clip
		/// keeps isPlaying true until it is stopped.
		/// </summary>
		public bool isPlaying { get { return playing != null && (Time.time - playing.started) * playing.speed < playing.length; } }
	}

	public class AnimationState
	{
		internal float started;
		public AnimationClip clip;
		public string name;
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length { get { return clip.length; } }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public void SampleAnimation(GameObject go, float time) { }
	}
}
