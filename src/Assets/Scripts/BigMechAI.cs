/*
 * Adds a charged laser to PilotedMechAI. When the mech is not attacking, has a target, is off
 * cooldown and is aimed within 2.5 degrees, it locks the target position and freezes its handlers.
 * Until laserAttackDelay passes it widens a beam and grows a ring at that spot, then places a
 * pooled explosion there and resumes. The base Update is skipped while the laser is active.
 */
using UnityEngine;

public class BigMechAI : PilotedMechAI {
  public float laserAttackCooldown;
  public float laserAttackDelay;
  public PoolIds laserExplosion;
  public LineRenderer primaryLineRenderer;
  public LineRenderer secondaryLineRenderer;
  public int secondaryLinePoints;

  private Vector3? _laserTarget;
  private float _laserStamp;
  private bool _laserAttackActive;
  private bool isPoolCreated;
  private ShootingHandler _shootingHandler;

  protected override void Start() {
    base.Start();

    primaryLineRenderer.gameObject.SetActive(true);
    secondaryLineRenderer.gameObject.SetActive(true);
    primaryLineRenderer.positionCount = 2;
    primaryLineRenderer.enabled = false;
    // The ring gets one more point than secondaryLinePoints, matching the array from
    // Utils.getCirclePoints.
    secondaryLineRenderer.positionCount = secondaryLinePoints + 1;

    _shootingHandler = GetComponent<ShootingHandler>();

    if (!isPoolCreated) {
      PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(laserExplosion);
      specs.poolSize = specs.initialPoolSize;
      ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
      isPoolCreated = true;
    }

    // One explosion is taken from the pool and deactivated at once.
    if (isPoolCreated) {
      var obj = ListConfig<PoolSpecs, PoolIds>.getFromPool(laserExplosion);
      obj.SetActive(false);
    }
  }


  private void startLaserAttack() {
    _laserAttackActive = true;
    _attackHandler.rotatedTransform.LookAt(_attackHandler.getTarget().transform);
    // The target position is locked here, so the explosion lands where the target stood when
    // charging began.
    _laserTarget = _attackHandler.getTarget().transform.position;
    stopAnimation();
    _attackHandler.enabled = false;
    _movementHandler.enabled = false;
    primaryLineRenderer.enabled = true;
    primaryLineRenderer.SetPosition(0, _shootingHandler.bulletSpawn.position);
    primaryLineRenderer.SetPosition(1, _laserTarget.Value);
    secondaryLineRenderer.enabled = true;
  }

  private void endLaserAttack() {
    _laserStamp = Time.time;
    _laserAttackActive = false;
    _attackHandler.enabled = true;
    _movementHandler.enabled = true;
    primaryLineRenderer.enabled = false;
    secondaryLineRenderer.enabled = false;
    _laserTarget = null;
  }

  protected override void Update() {
    if (!_attackHandler.isAttacking() &&
        _attackHandler.getTarget() != null &&
        Time.time - _laserStamp > laserAttackCooldown &&
        _attackHandler.getCurrentAngle() < 2.5f) {
      startLaserAttack();
      // Marks the start of the charge; endLaserAttack stamps it again, so the cooldown counts from
      // the end of the laser.
      _laserStamp = Time.time;
    }

    if (_laserAttackActive) {
      // Example: with laserAttackDelay 2, after 1 s the progress is 0.5, the beam width 0.05 and
      // the ring radius 1.5.
      float time = Time.time - _laserStamp;
      float delay = time / laserAttackDelay;
      float width = delay * 0.1f;
      primaryLineRenderer.startWidth = primaryLineRenderer.endWidth = width;

      secondaryLineRenderer.SetPositions(
        Utils.getCirclePoints(
          _laserTarget.Value + Vector3.up * 0.25f,
          delay * 3,
          secondaryLinePoints
        )
      );

      if (Time.time - _laserStamp > laserAttackDelay && isPoolCreated) {
        ListConfig<PoolSpecs, PoolIds>.getFromPool(laserExplosion).transform.position = _laserTarget.Value;
        endLaserAttack();
      }

      // Dying mid-charge ends the laser and runs kill directly, since base.Update is skipped.
      if (_healthHandler.isDead()) {
        endLaserAttack();
        kill();
      }
    }
    else {
      base.Update();
    }
  }

  public override void reset() {
    base.reset();
    // Restarts the cooldown, so a reused mech cannot fire its laser right away.
    _laserStamp = Time.time;
    _laserAttackActive = false;
    primaryLineRenderer.enabled = false;
    secondaryLineRenderer.enabled = false;
  }
}
