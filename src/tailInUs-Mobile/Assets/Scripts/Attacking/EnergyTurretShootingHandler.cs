/*
 * Drives an energy turret's continuous beam on top of the base ShootingHandler loop. On each frame
 * while firing, it shows the beam and starts the turret sounds once. Every 0.1 s it also
 * sphere-casts forward to work out how far the beam may reach. The clip distance and the turret
 * position go to the beam's particle material on every frame, whether or not it is firing. When
 * firing stops, the effect is hidden and the looped sound is stopped.
 */
using UnityEngine;


public class EnergyTurretShootingHandler : ShootingHandler

{
	public GameObject shootingEffect;
	public ParticleSystem particleSystem;
	private Material _shootingEffectMaterial;
	private float _particleMaxDistance;
	private float _particleClipDistance;
	private float _checkHitTime;
	private int _raycastMask;

    [Space(4)]
    [Header("Energy Turret Specific Sounds")]
    public SoundIds EnergyTurretShot;
    public AudioSource LoopedEnergySoundAudioSourceRef;

    private bool _energyTurretShotSoundIsPlaying = false;

    protected override void Awake()
	{
		base.Awake();

		ParticleSystemRenderer @params = particleSystem.GetComponent<ParticleSystemRenderer>();
		_shootingEffectMaterial = @params.material;
		// Collects the Player, RobotFriend, Ignore Raycast and index-4 layers, then inverts the
		// mask so the sphere-cast hits every layer except those.
		_raycastMask = 1 << LayerMask.NameToLayer("Player");
		_raycastMask |= 1 << LayerMask.NameToLayer("RobotFriend");
		_raycastMask |= 1 << LayerMask.NameToLayer("Ignore Raycast");
		_raycastMask |= 1 << 4;
		_raycastMask = ~_raycastMask;
	}

	protected override void Start()
	{
		base.Start();

		// The range is cached once here. Whenever the cast misses, the clip distance falls back to
		// this value.
		_particleMaxDistance = getRange();
		_particleClipDistance = _particleMaxDistance;
	}

	protected override void Update()
	{
		base.Update();

		if (shootingEffect)
		{
			if (isFiring())
            {
                ActivateEnergyTurretSound();

                shootingEffect.SetActive(true);

				if (Time.time >= _checkHitTime)
				{
					// Limits the hit check to about ten casts per second. Between checks, the beam
					// keeps its last clip distance.
					_checkHitTime = Time.time + 0.1f;
					Vector3 position = transform.position + Vector3.up;
					Vector3 forward = rotatedTransform.transform.forward;
					// Flattening the direction keeps the cast horizontal, starting one unit above
					// the turret, even if the rotated part is tilted.
					forward.y = 0;
					RaycastHit hitInfo;
					if (Physics.SphereCast(position, 0.5f, forward, out hitInfo, _particleMaxDistance, _raycastMask))
					{
						// Measures from the first bullet spawn to the centre of the hit collider's
						// bounds, capped at max range. For example, a hit 6 units away on an
						// object with a HealthHandler gives 7.25, which lets the beam extend past
						// the target's centre.
						_particleClipDistance = Mathf.Min((bulletSpawns[0].transform.position - hitInfo.collider.bounds.center).magnitude, _particleMaxDistance);
						if (hitInfo.collider.gameObject.GetComponent<HealthHandler>())
						{
							_particleClipDistance += 1.25f;
						}
					}
					else
					{
						_particleClipDistance = _particleMaxDistance;
					}
				}
			}
			else
			{
                shootingEffect.SetActive(false);
                DeactivateEnergyTurretSound();
			}
		}
		_shootingEffectMaterial.SetVector("_origin", transform.position);
		_shootingEffectMaterial.SetFloat("_clippingDistance", _particleClipDistance);
	}

    private void ActivateEnergyTurretSound()
    {
        // The flag limits the one-shot sound and the loop start to the first firing frame.
        // DeactivateEnergyTurretSound clears the flag so the next burst starts them again.
        if (!_energyTurretShotSoundIsPlaying)
        {
            AudioManager.Instance.playSoundAttenuated(EnergyTurretShot, transform);
            _energyTurretShotSoundIsPlaying = true;

            if (LoopedEnergySoundAudioSourceRef != null)
            {
                LoopedEnergySoundAudioSourceRef.Play();
            }
        }
        
    }

    private void DeactivateEnergyTurretSound()
    {
        if (_energyTurretShotSoundIsPlaying)
        {
            _energyTurretShotSoundIsPlaying = false;
            if (LoopedEnergySoundAudioSourceRef != null)
            {
                LoopedEnergySoundAudioSourceRef.Stop();
            }
        }
    }
}
