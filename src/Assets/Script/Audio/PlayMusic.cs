/*
 * Creates a 2D source for a clip on a new GameObject and hands it to AudioManager, right away when
 * delay is 0 or less, otherwise after a real-time delay. With fadeIn set, volume starts at 0 and
 * an iTween value tween raises it to 1 through volumeChanged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class PlayMusic : MonoBehaviour {

	public AudioClip music;
	public AudioMixerGroup group;
	
	public float delay;
	public bool fadeIn;

	private AudioSource _source;

	private Hashtable _volumeArgs = new Hashtable {
		{ "easeType", iTween.EaseType.linear },
		{ "from", 0f }, {"to", 1f },
		{ "onupdate", "volumeChanged" }
	};

	void Start () {
		if(music) {
			_source = Utils.add2DAudioSource(new GameObject(), group, music, true);
			
			if (delay <= 0) {
				playMusic();
				
			} else
				StartCoroutine(delayedPlay());
		}
	}

	void volumeChanged(float volume) {
		_source.volume = volume;
	}

	void playMusic() {
		if (fadeIn) {
			_source.volume = 0;
			iTween.ValueTo(gameObject, _volumeArgs);
		}
		AudioManager.Instance.playMusic(_source);
	}
	
	IEnumerator delayedPlay() {
		yield return new WaitForSecondsRealtime(delay);
		
		playMusic();
	}
}
