/*
 * Each frame, while its source plays and the level runs, eases the volume toward a value that
 * falls with distance to the player, or sets it to 0 when sound is off.
 */
using UnityEngine;

public class ChangeAudioSourceVolumeOnPlayerDistance : MonoBehaviour {

	public AudioSource AudioSourceToAlterVolume;
	
	public Transform ParentTransform;
	
	public float VolumeRangeMin = 0f;
	
	public float VolumeRangeMax = 10f;
	

	void Update () {
		
		if (AudioSourceToAlterVolume != null &&
		    AudioSourceToAlterVolume.isPlaying &&
		    LevelController.Instance.gameRunning)
		{
			float Distance = Vector3.Distance( ParentTransform.position, LevelController.Instance.player.transform.position);
			if (!GameData.Instance.isSoundEnabled())
			{
				AudioSourceToAlterVolume.volume = 0;
			}
			else
			{
                // For example, with a max of 10 at distance 4 the target is 6 / 10 = 0.6.
                AudioSourceToAlterVolume.volume = Mathf.Lerp(AudioSourceToAlterVolume.volume, Mathf.Clamp(VolumeRangeMax - Distance, VolumeRangeMin, VolumeRangeMax) / VolumeRangeMax, Time.deltaTime);
			}

		}
    }
}
