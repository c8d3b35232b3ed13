/*
 * Plays a planet's calm and combat music side by side and crossfades them by volume. Start creates
 * 2D sources for whichever clips the level spec provides and registers them with AudioManager,
 * with combat audible only on boss levels. Update fades both out when the game stops. Otherwise it
 * raises combat during combat or on boss levels, lowers it slowly afterwards, and brings calm back
 * to full outside boss levels.
 */
using UnityEngine;
using UnityEngine.Audio;

public class LevelMusic : MonoBehaviour
{
    private AudioSource combatAudio;
    private AudioSource _calmAudio;

	public AudioMixerGroup explorationGroup;
	public AudioMixerGroup combatGroup;

	LevelController _controller;
	bool IsBossLevel = false;

	void Start () {
		_controller = GetComponent<LevelController>();

	    IsBossLevel = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());
		
		AudioClip calm =
			ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).calmMusic;

	    if (calm)
	    {
			_calmAudio = Utils.add2DAudioSource(gameObject, explorationGroup, calm, true);
	        _calmAudio.volume = IsBossLevel ? 0 : 1;

            AudioManager.Instance.playMusic(_calmAudio);
	    }

		AudioClip combat =
			ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).combatMusic;

	    if (combat)
	    {
		    combatAudio = Utils.add2DAudioSource(gameObject, combatGroup , combat, true);
	        combatAudio.volume = IsBossLevel ? 1 : 0;

	        AudioManager.Instance.playMusic(combatAudio);
	    }
	}
    
	void Update () {
		if(!_controller.gameRunning) {
			if(combatAudio && combatAudio.volume > 0)
				combatAudio.volume -= Time.unscaledDeltaTime * 2f;
			if(_calmAudio && _calmAudio.volume > 0)
				_calmAudio.volume -= Time.unscaledDeltaTime * 2f;
			return;
		}
		
        if (combatAudio) {

            if (LevelInfo.Instance.isInCombat() || IsBossLevel) {
                if (combatAudio.volume < 1)
                    combatAudio.volume += Time.deltaTime;
            }
            else if (combatAudio.volume > 0)
            {
                // Combat fades out at a fifth of its rise rate, so it lingers after the fighting
                // ends.
                combatAudio.volume -= Time.deltaTime * 0.2f;
            }
        }

		if (_calmAudio && !IsBossLevel && _calmAudio.volume < 1)
		    _calmAudio.volume += Time.deltaTime * 2f;
	}

    
}
