/*
 * Spawns a player-owned object and aims it. getSpawnPosition picks one spot ahead of the player's
 * bulletSpawn when targeting, or eight spots ringed around the player. Its auto-targeting branch
 * also stores the target and facing that activate uses later, so it must run first. activate hands
 * the player to any SelfExploder or SpawnItems on the object and gives its MovementHandler a
 * destination. deactivate either plays an animation and sound before hiding the object, or kills
 * it through its HealthHandler or SelfExploder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSpawned : Activatable
{
    public bool setTarget;
    public bool autoTargeting;

    private GameObject _player;
    private GameObject _target;
    private Vector3 _playerForward;

    [Header("Animated Deactivation")]
    public bool AnimationControlledDeactivation;
    public string DeactivationAnimatorTriggerName;
    public AudioSource DeactivationSoundAudioSourceToUse;
    public SoundIds DeactivationSound;
    private Animator currentAnimator;

    /// <summary>
    /// _player must already be set, through setOwner or an earlier activate.
    /// </summary>
    public override Vector3[] getSpawnPosition()
    {
        if(autoTargeting)
        {
            ShootingHandler shootingH = _player.GetComponent<ShootingHandler>();

            if(shootingH != null)
            {
                _target = shootingH.getClosestTarget();
                if (_target)
                {
                    _playerForward = _target.transform.position - _player.transform.position;
                    // The height difference is dropped, so the spawn offset and the player's turn
                    // stay horizontal.
                    _playerForward = new Vector3(_playerForward.x, 0f, _playerForward.z);
                }
                else
                {
                    _playerForward = _player.transform.forward;
                }
                _playerForward.Normalize();
                // The spawn spot is one unit ahead of bulletSpawn in the aim direction.
                return new Vector3[] { shootingH.bulletSpawn.position + _playerForward };
            }
        }

        // This branch is also reached when autoTargeting is set but the player has no
        // ShootingHandler.
        if (setTarget)
        {
            ShootingHandler shootingH = _player.GetComponent<ShootingHandler>();

            if (shootingH != null)
            {
                return new Vector3[] { shootingH.bulletSpawn.position + _player.transform.forward};
            }
        }

        Vector3[] positions = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            // The angles are 45 * (i + 1.5): 67.5, 112.5 and so on up to 382.5, which equals 22.5.
            // This gives eight points 45° apart at 1.5 units from the player, none of them
            // straight ahead.
            positions[i] = Quaternion.AngleAxis(45f * (i + 1.5f), Vector3.up) * _player.transform.forward * 1.5f + _player.transform.position;
        }
        return positions;
    }

    public override void activate(float end)
    {
        base.activate(end);

        if(_player == null)
        {
            _player = LevelController.Instance.player;
        }

        if(GetComponent<SelfExploder>())
        {
            GetComponent<SelfExploder>().assignOwner(_player);
        }

        if(GetComponent<SpawnItems>())
        {
            GetComponent<SpawnItems>().activate(_player);
        }

        if (AnimationControlledDeactivation)
        {
            currentAnimator = GetComponentInChildren<Animator>();
        }

        if (setTarget || autoTargeting)
        {
            ShootingHandler shootingH = _player.GetComponent<ShootingHandler>();

            if(shootingH != null)
            {
                MovementHandler movementH = GetComponent<MovementHandler>();

                if(movementH != null)
                {
                    // A target already held by the player's ShootingHandler comes first. Otherwise
                    // the auto-target from getSpawnPosition is used and the player turns toward
                    // it, and failing that the object heads for a point 10 units ahead.
                    if(shootingH.getTarget() == null)
                    {
                        if(_target)
                        {
                            _player.transform.forward = _playerForward;
                            movementH.setTarget(_target);
                        }
                        else
                        {
                            movementH.setTarget(_player.transform.position + _player.transform.forward * 10f);
                        }
                    }
                    else
                    {
                        movementH.setTarget(shootingH.getTarget());
                    }
                    
                }
            }
        }
    }

    public float ObjectDeactivationDelayTime = 1f;
 
    public override void deactivate()
    {
        // currentAnimator is cached only in activate, so this path needs activate to have run on
        // an object with an Animator among its children.
        if (AnimationControlledDeactivation)
        {
            GetComponent<AttackHandler>().preventAttacks = true;
            currentAnimator.enabled = true;
            currentAnimator.SetTrigger(DeactivationAnimatorTriggerName);
            if (DeactivationSound != SoundIds.SOUND_NONE)
            {
                if (DeactivationSoundAudioSourceToUse != null)
                {
                    // The given AudioSource plays the first clip of the sound's specs; without
                    // one, the shared AudioManager plays the sound.
                    DeactivationSoundAudioSourceToUse.PlayOneShot(ListConfig<SoundSpecs, SoundIds>.getSpecs(DeactivationSound).sounds[0]);
                }
                else
                {
                    AudioManager.Instance.playSound(DeactivationSound);
                }
            }

            // Hiding is delayed by ObjectDeactivationDelayTime seconds, which defaults to 1.
            StartCoroutine(delayedDeactivation(ObjectDeactivationDelayTime));
        }
        else
        {
            HealthHandler healthHandler = GetComponent<HealthHandler>();
            SelfExploder selfExploder = GetComponent<SelfExploder>();
            // Setting health to zero takes precedence over self-exploding when both components
            // exist; with neither component, nothing happens.
            if (healthHandler)
            {
                healthHandler.setHealth(0f);
            }
            else if (selfExploder)
            {
                selfExploder.explode();
            }
        }
    }

    private IEnumerator delayedDeactivation(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.gameObject.SetActive(false);
    }

    public override void setOwner(GameObject owner)
    {
        _player = owner;
    }
}
