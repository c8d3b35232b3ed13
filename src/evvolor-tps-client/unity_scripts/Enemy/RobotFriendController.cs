/*
 * Drives a friendly robot companion that follows the player, borrows the player's attack target
 * when it has none, and soon retargets to the closest priority-adjusted hostile in range. Start
 * loads the localized comment strings, applies the saved HP and damage boosts, registers a death
 * callback and keeps the rigidbody kinematic for 1.5 s after spawn. Update also drops targets and
 * triples speed when the player is over 20 units away, and shows random comments on a timer.
 */
using UnityEngine;
using System.Collections;

public class RobotFriendController : AIHandler {

	[Tooltip("If < 0 random comments are disabled")]
	public float commentDeltaTime;
	[Tooltip("Max value for random delay when comment is enable")]
	public float maxCommentRandomDelay;
	[Tooltip("Type here last ID's number, e.g.: 29")]
	public int LastIdNumber = 29;

	string IdPrefix = "ROBO_COMMENTS_";


	AttackHandler _playerAttackHandler;
	bool _allowRetargeting;
	float _lastRandomComment;
	string[] _randomComments;
	float _baseSpeed;
	bool _waitForCommentBeforeDelay;
	IngameTextHandler _ingameText;
	GameObject _player;


	protected override void Start() {
		base.Start ();
		_allowRetargeting = false;
		// LastIdNumber is inclusive: 29 loads 30 strings, ROBO_COMMENTS_0 through
		// ROBO_COMMENTS_29.
		_randomComments = new string[LastIdNumber + 1];
		for (int i = 0; i <= LastIdNumber; ++i) {
			_randomComments [i] = Localizer.text (IdPrefix + i);					
		}
		_ingameText = GetComponent<IngameTextHandler> ();
		_baseSpeed = _movementHandler.speed;
		HealthHandler h = GetComponent<HealthHandler> ();
		// Max health is scaled by the boost and truncated, so 100 with a 0.25 boost gives 125.
		h.setMaxHealth ((int)(h.getMaxHealth () * (1.0f + GameData.Instance.robotHPBoost)));
		h.addOnDeathCallback (new SimpleCallback(robotDied));
		AttackHandler a = GetComponent<AttackHandler> ();
		a.dmgModifier += GameData.Instance.robotDamageBoost;
		spawnDelay ();
	}

	void spawnDelay()
	{
		// Snaps the robot to ground height and holds the body kinematic until spawnEnd runs.
		transform.position = new Vector3 (transform.position.x, 0, transform.position.z);
		_rigidBody.isKinematic = true ;
		StartCoroutine (spawnEnd (1.50f));
	}

	protected override void Update() {
		base.Update ();
		if (_player == null) {
			_player = LevelController.Instance.player;
		}
		// This runs after base.Update, so a target out of range is dropped before the borrowing
		// step below.
		if (_attackHandler && !_attackHandler.isInAttackRange ()) {
			_attackHandler.setTarget (null);
		}
		if (!_movementHandler.hasTarget () && _player != null) {
			_movementHandler.setTarget (_player);
			_playerAttackHandler = _player.GetComponent<AttackHandler> ();
		} 

		// This is throttled to one call per 0.5 s, and only after a target was borrowed.
		if (_allowRetargeting && (Time.time - _lastTargetCheckStamp) > 0.5f) {
			findTarget ();
		}

		// With no target, it copies the player's current target, which may be null. Setting the
		// flag makes the next throttled findTarget replace it with the robot's own choice.
		if (_attackHandler && _attackHandler.getTarget () == null) {
			_attackHandler.setTarget (_playerAttackHandler.getTarget ());
			_allowRetargeting = true;
		}

		if (_ingameText && !_waitForCommentBeforeDelay)
		{
			if (commentDeltaTime > 0)
			{
				// The random bound is drawn again each frame, so a comment starts once the elapsed
				// time beats a fresh value in [commentDeltaTime, commentDeltaTime+3]. The flag
				// blocks a second coroutine until showText ends. Any commentDeltaTime of zero or
				// less disables comments.
				if (Time.time-_lastRandomComment>Random.Range(commentDeltaTime, commentDeltaTime+3)) 
				{
					_waitForCommentBeforeDelay = true;
					StartCoroutine(showText());
				}
			}
		}
		if (_player) {
			float currentDist =  Vector3.Distance (transform.position, _player.transform.position);
			// Beyond 20 units the robot stops attacking and moves at three times its base speed to
			// catch up. Inside that distance, base speed is restored.
			if (currentDist > 20) {
				if (_attackHandler) {
					_attackHandler.setTarget (null);
				}
				_movementHandler.speed = _baseSpeed * 3;

			} else {
				_movementHandler.speed = _baseSpeed;
			}
		}

	}

	IEnumerator showText()
	{
		// The interval is timed from when the text is actually shown, not from when the coroutine
		// started.
		yield return new WaitForSeconds(Random.Range(0, maxCommentRandomDelay));
		_lastRandomComment = Time.time;
		_ingameText.showText (Utils.randomFromArray<string>(_randomComments));
		_waitForCommentBeforeDelay = false;
	}

	protected override void findTarget() {
		_lastTargetCheckStamp = Time.time;
		if (!_attackHandler) {
			return;
		}
		// Retargets when there is no target, when the target is out of range, or when a retarget
		// was requested, and then clears the request.
		if (_attackHandler.getTarget () == null || !_attackHandler.isInAttackRange () || _allowRetargeting) {
			_attackHandler.setTarget (LevelInfo.Instance.findClosestPriorityAdjusted (transform.position, false, HealthType.TYPE_HOSTILE, _attackHandler.getRange ()));
			_allowRetargeting = false;
		}
	}

	/// <summary>
	/// Left empty so the base reaction to being attacked does not run for the robot.
	/// </summary>
	protected override void attackedBy(GameObject attacker) {
	}

	public override void reset() {
		base.reset ();
		// Restarting the comment clock delays the first comment after the robot is reused.
		_lastRandomComment = Time.time;
		IngameTextHandler it = GetComponent<IngameTextHandler> ();
		if (it) {
			it.hideText();
		}
	}

	IEnumerator spawnEnd(float delay)
	{
		yield return new WaitForSeconds (delay);
		_rigidBody.isKinematic = false;
		
	}

	void robotDied() {
		GameData.Instance.recordRobotDeath ();
	}
}
