/*
 * Turret variant of the shooting handler that fires only through SpawnLeftBullet and
 * SpawnRightBullet. The inherited delayed attack and attack sound are overridden to do nothing.
 * Each call emits a shell from the matching emitter, then runs the same ammo or overheat check as
 * the base delayed attack, without its delay. It plays its own one-shot sound with random volume,
 * pitch and clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurretShootingHandler : ShootingHandler
{
    public AudioSource OneShotAudioSourceRef;
    public ParticleSystem[] ShellEmiters;
    int lastAudioClipIndex = -1;


    protected override void playAttackSound(bool Attenuation = false, float AttenuationPercentage = 1)
    {
    }

    public override IEnumerator delayedAttack()
    {
		yield break;
    }

    void turretAttack()
	{
		if (!isOverheatSystemAvaible)
		{
			if (_ammo <= 0 && _specs.clipSize > 0)
			{
				if (!_isReloading)
				{
					startReload();
				}
			}
			else
			{
				setForwardTargetIfNull();

				PlayTurretShotSound();
				createBullet();
				if (!_isAttackStarted) attackStarted();
			}
		}
		else
		{
			if (!_overheatHandler.IsOverheat)
			{
				setForwardTargetIfNull();

				PlayTurretShotSound();
				createBullet();
				if (!_isAttackStarted) attackStarted();
			}
		}
	}

    private void PlayTurretShotSound()
    {
        if (OneShotAudioSourceRef!=null)
        {
            PlayRandomAudioClip(OneShotAudioSourceRef, attackSound, -1, -1);
        }        
    }

    public void SpawnLeftBullet()
    {
        SpawnShell(0);
        turretAttack();
    }
    public void SpawnRightBullet()
    {
        SpawnShell(1);
        turretAttack();
    }

    private void SpawnShell(int index)
    {
        // Indices past the end of the emitter array, or an empty array, emit nothing.
        if (ShellEmiters.Length > 0 && index < ShellEmiters.Length)
        {
            ShellEmiters[index].Emit(1);
        }
    }

    void PlayRandomAudioClip(AudioSource audioSource, SoundIds id, float volume = -1, float pitch = -1)
    {
        SoundSpecs soundsSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(id);
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.outputAudioMixerGroup = soundsSpecs.audioMixerGroup;
        // -1 asks for a random volume from 0.7 to 1; -1 for pitch uses the spec pitch times a
        // random shift.
        if (volume == -1)
        {
            audioSource.volume = Random.Range(0.7f, 1f);
        }
        if (pitch == -1)
        {
            audioSource.pitch = soundsSpecs.Pitch * Random.Range(soundsSpecs.PitchShiftRangeFrom, soundsSpecs.PitchShiftRangeTo);
        }

        int randomAudioClipIndex = Random.Range(0, soundsSpecs.sounds.Length);
        // With more than one clip the same clip never plays twice in a row, e.g. with 3 clips and
        // last 1 it rerolls until it gets 0 or 2.
        while (randomAudioClipIndex == lastAudioClipIndex && soundsSpecs.sounds.Length > 1)
        {
            randomAudioClipIndex = Random.Range(0, soundsSpecs.sounds.Length);
        }
        lastAudioClipIndex = randomAudioClipIndex;
        audioSource.PlayOneShot(soundsSpecs.sounds[randomAudioClipIndex]);
    }
}
