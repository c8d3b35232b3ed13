/*
 * A neutral scout that wanders slowly until it sees the player inside its view cone and line of
 * sight, or is attacked. Detection starts a timer shown on a fill indicator. When scoutTimeSeconds
 * pass, it sounds an alarm, turns hostile, raises its max health, enables attacking and switches
 * to base targeting. reset() puts it back into the neutral state.
 */
using UnityEngine;
using UnityEngine.UI;


public class ScoutAI : AIHandler {
	
	public float scoutingAngle;
	public float scoutingDistance;
	public float scoutTimeSeconds;
	public GameObject scoutIndicator;
	public Image scoutIndicatorFill;
	public float healthIncreaseModifier;
	public int maxSpawnedSmallEnemyGroups;
	public float chanceToSpawnLargeEnemy;
	public SoundIds detectSound;
	public SoundIds alarmSound;

	float _normalSpeed;
	int _normalHealth; 
	/// <summary>
	/// The value is -1 until the player is detected, and the detection time after that.
	/// </summary>
	float _scoutedTimestamp;
	bool _scoutingComplete;
	GameObject _player;
                        
	protected override void Start() {
		base.Start();
		_player = LevelController.Instance.player;
		_normalSpeed = _movementHandler.speed;
		_normalHealth = _healthHandler.getMaxHealth ();
		// Called after capturing normal speed and health, because reset divides that speed and
		// restores that health.
		reset ();
	}

	protected override void Update() {
		base.Update ();
		// Only while undetected is the view check repeated every 0.2 s.
		if (_scoutedTimestamp < 0 && Time.time - _lastTargetCheckStamp>0.2f) {
			findTarget();
		}
		if (_scoutedTimestamp > 0 && !_scoutingComplete) {
			_movementHandler.speed = _normalSpeed;
            // Speed returns to normal on detection. With scoutTimeSeconds 4 and 2 s elapsed, fill
            // is 0.5. At 4 s fill reaches 1, scouting finishes, and _scoutingComplete keeps this
            // block from running again.
            float timeElapsed = Time.time - _scoutedTimestamp;
            float fillAmount = timeElapsed / scoutTimeSeconds;
            scoutIndicatorFill.fillAmount = fillAmount;
            if (fillAmount >= 1) {
                AudioManager.Instance.playSoundAttenuated(alarmSound, transform, 0);
				scoutingFinished ();
			}
		}
	}

	protected void scoutingFinished(){
		// This is set before findTarget, so that call goes to the base targeting.
		_scoutingComplete = true;
		findTarget ();
		if(_attackHandler){
			_attackHandler.enabled = true;
		}
		_healthHandler.increaseMaxHealth (healthIncreaseModifier);
		_healthHandler.type = HealthType.TYPE_HOSTILE;
		TargetChaseHandler tch = GetComponent<TargetChaseHandler> ();
		if (tch) {
			// Melee scouts chase to within 1 unit and ranged ones to 7. The minDistance of -1
			// replaces the 11 set in reset.
			if (_attackHandler && _attackHandler.getSpecs ().isMeleeAttack) {
				tch.maxDistance = 1.0f;
			} else {
				tch.maxDistance = 7.0f;
			}
			tch.minDistance = -1.0f;
		}
		scoutIndicator.SetActive (false);
	}

	protected override void findTarget() {
		_lastTargetCheckStamp = Time.time;
		if (!_scoutingComplete && _scoutedTimestamp < 0) {
			if (_player) {
				Vector2 playerAngle = new Vector2 (_player.transform.position.x - transform.position.x, _player.transform.position.z - transform.position.z);
				// The angle is measured on the horizontal plane. With scoutingAngle 90, the player
				// must be within 45 degrees of forward.
				float angle = Vector2.Angle( playerAngle, new Vector2(transform.forward.x, transform.forward.z));

				if(angle < scoutingAngle/2){

					Vector3 direction = _player.transform.position - transform.position;
					RaycastHit hit;
					// The ray from the collider centre must hit the player first within
					// scoutingDistance, so anything in between blocks detection.
					if (Physics.Raycast (_collider.bounds.center, direction, out hit, scoutingDistance)) {
						if(hit.collider.gameObject == _player){
							//detect player
							_scoutedTimestamp = Time.time;
							scoutIndicator.SetActive(true);
							_movementHandler.movementVector = null;
							_movementHandler.setTarget( _player );
                            AudioManager.Instance.playSoundAttenuated(detectSound, transform, 0);
						}
					}
				}
			}
			if(!_movementHandler.hasTarget()){
				// With no target, it picks a wander point offset by an integer 15 to 29 units on
				// each of x and z, each with a random sign.
				_movementHandler.movementVector = new Vector3(transform.position.x + Random.Range(15, 30) * Mathf.Sign(Random.value - 0.5f), transform.position.y, transform.position.z + Random.Range(15, 30) * Mathf.Sign(Random.value - 0.5f));
			} 

		} else {
			base.findTarget ();
		}

	}

	protected override void attackedBy(GameObject attacker) {
		base.attackedBy (attacker);

		// Being hit before detection starts the timer, but does not set the movement target or
		// play the detect sound.
		if (attacker != null && _scoutedTimestamp < 0) {

			_scoutedTimestamp = Time.time;
			scoutIndicator.SetActive(true);
		}
	}
	
	public override void reset () {
		// Back to neutral: captured max health, a third of normal speed, keeping 11 to 13 units
		// from its target, and attacking disabled.
		_scoutedTimestamp = -1;
		if (_healthHandler) {
			_healthHandler.setMaxHealth(_normalHealth);
			_healthHandler.type = HealthType.TYPE_NEUTRAL;
		}
		scoutIndicatorFill.fillAmount = 0;
		scoutIndicator.SetActive (false);
		_scoutingComplete = false;
		if (_movementHandler) {
			_movementHandler.speed = _normalSpeed/3.0f;
			_movementHandler.setTarget (null);
		}
		TargetChaseHandler tch = GetComponent<TargetChaseHandler> ();
		if (tch) {
			tch.minDistance = 11.0f;
			tch.maxDistance = 13.0f;
		}

		if(_attackHandler){
			_attackHandler.enabled = false;
		}
	}

}
