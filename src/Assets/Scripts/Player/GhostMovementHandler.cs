/*
 * Drives an AI-controlled ghost player that fights hostiles, follows the real player and works on
 * mission objectives, reusing the tap-to-move movement of its base class. Each Update first picks
 * an action from the situation through setGhostAction, then fires any equipment skills whose
 * conditions and cooldowns allow, then runs the handler for the chosen action, and finally steers
 * toward the movement target with simple sphere-cast obstacle avoidance. Actions are stored in
 * _currentAction and return to idle through finishCurrentAction, where the idle handler chooses
 * the next one. Many behaviours are throttled by "next time" fields compared against Time.time,
 * and LateUpdate lets the shooting handler fire only while the action is attack.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostMovementHandler : TapToMove
{
    /// <summary>
    /// States of the ghost's state machine; executeCurrentAction dispatches on the current value
    /// every frame.
    /// </summary>
    public enum AIAction
    {
        AI_ACTION_IDLE,
        AI_ACTION_STAND,
        AI_ACTION_ATTACK,
        AI_ACTION_MOVE_TOWARDS_PLAYER,
        AI_ACTION_RETREAT,
        AI_ACTION_RECON,
        AI_ACTION_DO_OBJECTIVE,
    };

    /// <summary>
    /// How the ghost behaves once inside an objective circle; the last member only bounds the
    /// random pick in Start.
    /// </summary>
    public enum AICaptureObjectiveBehavior
    {
        AI_CAPTURE_BEHAVIOR_STAND,
        AI_CAPTURE_BEHAVIOR_RECON,
        AI_CAPTURE_BEHAVIOR_ALWAYS_MOVE,
        AI_CAPTURE_BEHAVIOR_MAX,
    };

    public string   ghostTag;

    /// <summary>
    /// Passed to GhostController when skills are picked in Start, so setGhostLevel must be called
    /// before Start runs, otherwise level 0 is used.
    /// </summary>
    private int     _ghostLevel;
    /// <summary>
    /// Distance below which moving toward the player stops and the ghost stands; randomised per
    /// ghost in Start.
    /// </summary>
    private float   _minDistance;
    /// <summary>
    /// Distance to the player that triggers moving back toward them; at 1.5 times this value the
    /// check overrides more actions.
    /// </summary>
    private float   _maxDistance;
    private GameObject          _player;
    private HealthHandler       _playerHealthHandler;
    private float               _distanceToPlayer;
    private bool                _active;
    private AIAction            _currentAction;
    private float               _reconNextTime;
    private Vector3             _reconTarget;
    private float               _standTime;
    private Vector3             _moveTarget;
    private float               _attackRetreatNextTime;
    private float               _attackLosCheckNextTime;
    private float               _retreatNextTime;
    private bool                _preventsAttacks;
    private float               _preventsAttackEndTime;
    private float               _nextThinkTime;
    /// <summary>
    /// Position sampled every 2 s; with the next two fields it detects a ghost that has barely
    /// moved in that window.
    /// </summary>
    private Vector3             _ghostStuckPosition;
    private float               _ghostStuckPositionMaxSqrDiff;
    private float               _ghostCheckStuckTime;
    private float               _setTargetObjectiveNextTime;
    private Vector3             _currentObjectivePosition;
    private bool                _objectiveReconAction;
    private float               _objectiveReconNextTime;
    private Vector3             _objectiveReconTarget;
    private ObjectiveCircle[]   _objectiveList;
    private GameObject          _currentObjective;
    /// <summary>
    /// Objective assigned from outside or taken from the mission controller when a beacon is set;
    /// while set, it suppresses the move-toward-player checks.
    /// </summary>
    private GameObject          _goalObjective;
    /// <summary>
    /// When set, overrides all other target choice in setGhostAction until cleared.
    /// </summary>
    private GameObject          _goalAttackTarget;

    //Skill (equipment) handling
    private GameObject          _beacon;
    private SkillSlot           _turretSkillSlot;
    private SkillSlot           _medkitSkillSlot;
    private SkillSlot           _grenadeSkillSlot;
    private SkillSlot           _orbitalStrikeSkillSlot;
    private SkillSlot           _minefieldSkillSlot;
    private float               _turretSkillUsageNextTime;
    private float               _medkitSkillUsageNextTime;
    private float               _grenadeSkillUsageNextTime;
    private float               _orbitalStrikeSkillUsageNextTime;
    private float               _minefieldSkillUsageNextTime;
    private bool                _useTurret;
    private bool                _useMedkit;
    private bool                _useGrenade;
    private bool                _useOrbitalStrike;
    private bool                _useMinefield;
    private HealthHandler       _healthHandler;
    private bool                _disableSkills;
    private bool                _isBossFight;
    
    //LOS/movement
    private float               _losCheckNextTime;
    private Collider            _collider;
    private float               _sphereCastRadius;
    private List<Vector3>       _path;
    /// <summary>
    /// Destination of the last blocked line-of-sight check; a new destination more than 1 unit away
    /// resets the steering direction.
    /// </summary>
    private Vector3             _pathDestination;
    /// <summary>
    /// Signed angle of the last detour that found a free route; zero means no detour is active,
    /// otherwise later searches keep turning to the same side.
    /// </summary>
    private float               _freeRouteAngle;
    /// <summary>
    /// Direction returned to Move; it persists between frames because obstacle checks run only
    /// every 0.2 s.
    /// </summary>
    private Vector3             _movementDirection;

    private AICaptureObjectiveBehavior  _captureBehavior;

    protected override void Start()
    {
        base.Start();

        shootingMovementModifier = 1.0f;
        _collider = GetComponent<Collider>();
        // Sphere-cast radius used by all line-of-sight and route checks, a quarter of the collider
        // width scaled by the local x scale.
        _sphereCastRadius = _collider.bounds.size.x / 4.0f * transform.localScale.x;
        _isBossFight = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());

        _objectiveList = FindObjectsOfType<ObjectiveCircle>();

        _minDistance = Random.Range(4.0f, 6.0f);
        _maxDistance = Random.Range(7.0f, 11.0f);
        // The integer Random.Range excludes its upper bound, so only the three real behaviours can
        // be picked and the MAX value never is.
        _captureBehavior = (AICaptureObjectiveBehavior)Random.Range(0, (int)AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_MAX);

        PlayerController playerController = GetComponent<PlayerController>();
        playerController.setAutoTargeting(true);
        playerController.setShowingEndResults(false);

        _healthHandler = GetComponent<HealthHandler>();

        initializeSkills();

        transform.Find("ObjectiveIndicators").gameObject.SetActive(false);
        GetComponent<PlayerShootingHandler>().setAutoAttack(true);
        GetComponent<PlayerHealthHandler>().disableLowHPEffect();
        // The ghost starts by standing for 1 to 1.5 s before its first decision.
        setStandAction(1.0f, 1.5f);
        activateGhost();
    }

    /// <summary>
    /// Each chosen skill makes sure the equipment pool for its specs exists and gets its own
    /// SkillSlot component; slots for skills that were not chosen stay null, so every use must be
    /// guarded by the matching _use flag.
    /// </summary>
    private void createSkillPools()
    {
        if(_useTurret)
        {
            if(!ListConfig<EquipmentSpecs, EquipmentIds>.PoolExists(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.TURRET)))
            {
                ListConfig<EquipmentSpecs, EquipmentIds>.AddNewElementsToPool(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.TURRET));
            }

            _turretSkillSlot = gameObject.AddComponent<SkillSlot>();
            _turretSkillSlot.init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.TURRET), gameObject);
        }

        if(_useMedkit)
        {
            if(!ListConfig<EquipmentSpecs, EquipmentIds>.PoolExists(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.HEALTH_PACK)))
            {
                ListConfig<EquipmentSpecs, EquipmentIds>.AddNewElementsToPool(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.HEALTH_PACK));
            }

            _medkitSkillSlot = gameObject.AddComponent<SkillSlot>();
            _medkitSkillSlot.init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.HEALTH_PACK), gameObject);
        }

        if(_useGrenade)
        {
            if(!ListConfig<EquipmentSpecs, EquipmentIds>.PoolExists(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.GRENADE)))
            {
                ListConfig<EquipmentSpecs, EquipmentIds>.AddNewElementsToPool(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.GRENADE));
            }

            _grenadeSkillSlot = gameObject.AddComponent<SkillSlot>();
            _grenadeSkillSlot.init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.GRENADE), gameObject);
        }

        if(_useOrbitalStrike)
        {
            if(!ListConfig<EquipmentSpecs, EquipmentIds>.PoolExists(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.ORBITAL_STRIKE)))
            {
                ListConfig<EquipmentSpecs, EquipmentIds>.AddNewElementsToPool(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.ORBITAL_STRIKE));
            }

            _orbitalStrikeSkillSlot = gameObject.AddComponent<SkillSlot>();
            _orbitalStrikeSkillSlot.init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.ORBITAL_STRIKE), gameObject);
        }

        if(_useMinefield)
        {
            if(!ListConfig<EquipmentSpecs, EquipmentIds>.PoolExists(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.MINEFIELD)))
            {
                ListConfig<EquipmentSpecs, EquipmentIds>.AddNewElementsToPool(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.MINEFIELD));
            }

            _minefieldSkillSlot = gameObject.AddComponent<SkillSlot>();
            _minefieldSkillSlot.init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(EquipmentIds.MINEFIELD), gameObject);
        }
    }

    private void initializeSkills()
    {
        // Asks for three random skills for this ghost level; each flag below is true only when its
        // id is in the returned list.
        List<EquipmentIds> action = GhostController.Instance.pickRandomSkills(_ghostLevel, 3);

        _useTurret        = action.Contains(EquipmentIds.TURRET);
        _useMedkit        = action.Contains(EquipmentIds.HEALTH_PACK);
        _useGrenade       = action.Contains(EquipmentIds.GRENADE);
        _useOrbitalStrike = action.Contains(EquipmentIds.ORBITAL_STRIKE);
        _useMinefield     = action.Contains(EquipmentIds.MINEFIELD);

        createSkillPools();
    }

    //Helper functions
    private int getEnemyCountInArea(Vector3 areaOrigin, float areaRadius)
    {
        int counter = 0;
        List<ObjectInfo> objsInArea = LevelInfo.Instance.getObjectsInArea(areaOrigin, areaRadius);

        for(int i = 0; i < objsInArea.Count; ++i)
        {
            if(objsInArea[i].healthHandler.type == HealthType.TYPE_HOSTILE)
            {
                counter++;
            }
        }

        return counter;
    }

    private int getEnemyCountInArea(float areaRadius)
    {
        return getEnemyCountInArea(transform.position, areaRadius);
    }

    /// <summary>
    /// Returns whatever the sphere cast along the facing direction hits first within maxDistance,
    /// or null; used to check that the attack target is the first thing in front.
    /// </summary>
    private GameObject findObjectInLineOfSight(float maxDistance)
    {
        RaycastHit  rayHit = new RaycastHit();

        if(Physics.SphereCast(_collider.bounds.center, _sphereCastRadius, transform.forward, out rayHit, maxDistance))
        {
            return rayHit.transform.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Tries up to maxIterations random points in a cone of the given angle centred on the facing
    /// direction, at a random distance between the bounds, and returns the first one whose sphere
    /// cast is unobstructed. Negative distances point behind the ghost, as the retreat calls use.
    /// If every try is blocked it returns the current position, so a recon to it ends at once in a
    /// stand.
    /// </summary>
    private Vector3 findDestinationPosition(float angle, float minDistance, float maxDistance, int maxIterations = 10)
    {
        RaycastHit  rayHit = new RaycastHit();
        Vector3     origin = _collider.bounds.center; 

        for(int i = 0; i < maxIterations; ++i)
        {
            Vector3 direction = Quaternion.AngleAxis(Random.Range(-angle * 0.5f, angle * 0.5f), Vector3.up) * transform.forward * Random.Range(minDistance, maxDistance);
            // The offset is flattened so destinations stay at collider-centre height.
            direction.y = 0.0f;

            if(!Physics.SphereCast(origin, _sphereCastRadius, direction, out rayHit, direction.magnitude))
            {
                return origin + direction;
            }
        }

        return transform.position;
    }

    // External functions to set up and activate/deactivate the behaviour
    public void activateGhost()
    {
        _active = true;
    }

    public void deactivateGhost()
    {
        // Clearing the movement target and stopping the controller keeps the ghost from sliding on
        // after Update stops running its logic.
        setTarget((GameObject)null);
        _controller.Stop();
        _active = false;
    }

    public void disableSkills()
    {
        _disableSkills = true;
    }

    // Action setters
    private void setMoveTowardsPlayerAction()
    {
        _currentAction = AIAction.AI_ACTION_MOVE_TOWARDS_PLAYER;
    }

    /// <summary>
    /// The attack target is dropped so the ghost does not keep shooting while it backs away.
    /// </summary>
    private void setRetreatAction(float angle, float minDistance, float maxDistance)
    {
        _moveTarget = findDestinationPosition(angle, minDistance, maxDistance);
        _attackHandler.setTarget(null);

        _currentAction = AIAction.AI_ACTION_RETREAT;
    }

    private void setReconAction(float angle, float minDistance, float maxDistance)
    {
        _reconTarget = findDestinationPosition(angle, minDistance, maxDistance);
        _currentAction = AIAction.AI_ACTION_RECON;
    }

    private void setReconAction(Vector3 targetPosition)
    {
        _reconTarget = targetPosition;
        _currentAction = AIAction.AI_ACTION_RECON;
    }

    /// <summary>
    /// Attacks are blocked for 3 s after the line of sight to the target was found obstructed. The
    /// line-of-sight check runs at most every 0.5 s; between checks the action is simply set to
    /// attack. If the first thing in front of the ghost is not its target, an attacking ghost goes
    /// idle and starts the 3 s block, while a ghost that was not attacking just keeps its current
    /// action.
    /// </summary>
    private void setAttackAction()
    {
        if(Time.time > _preventsAttackEndTime)
        {
            _preventsAttacks = false;
        }

        if(_preventsAttacks)
        {
            _attackHandler.setTarget(null);

            return;
        }

        if(Time.time > _attackLosCheckNextTime)
        {
            _attackLosCheckNextTime = Time.time + 0.5f;
            if(findObjectInLineOfSight(_attackHandler.getRange()) != _attackHandler.getTarget())
            {
                if(_currentAction == AIAction.AI_ACTION_ATTACK)
                {
                    finishCurrentAction();
                    _preventsAttackEndTime = Time.time + 3.0f;
                    _preventsAttacks = true;
                    _attackHandler.setTarget(null);
                }

                return;
            }
        }

        _currentAction = AIAction.AI_ACTION_ATTACK;
    }

    private void setStandAction(float minStandTime, float maxStandTime)
    {
        _standTime = Time.time + Random.Range(minStandTime, maxStandTime);
        _currentAction = AIAction.AI_ACTION_STAND;
    }

    private void setObjectiveAction(GameObject objectiveObject)
    {
        _currentAction = AIAction.AI_ACTION_DO_OBJECTIVE;
        _currentObjective = objectiveObject;
    }

    private void finishCurrentAction()
    {
        _currentAction = AIAction.AI_ACTION_IDLE;
    }

    // Ghost intelligence functions
    private void checkIfGhostIsStuck()
    {
        if(Time.time >= _ghostCheckStuckTime)
        {
            _ghostCheckStuckTime = Time.time + 2.0f;

            if(_ghostStuckPositionMaxSqrDiff < 1.0f && 
               _currentAction != AIAction.AI_ACTION_ATTACK &&
               _currentAction != AIAction.AI_ACTION_STAND)
            {
                finishCurrentAction();
            }

            _ghostStuckPosition = transform.position;
            _ghostStuckPositionMaxSqrDiff = 0.0f;
        }

        float currentStuckDistance = (_ghostStuckPosition - transform.position).sqrMagnitude;

        if(currentStuckDistance > _ghostStuckPositionMaxSqrDiff)
        {
            _ghostStuckPositionMaxSqrDiff = currentStuckDistance;
        }
    }

    /// <summary>
    /// Runs before the action handler each frame and may override the current action. A goal attack
    /// target always wins: attack it if in range, otherwise recon toward its position. Otherwise
    /// the ghost heads back to the player when far away, and an attacking ghost below a third of
    /// its health retreats.
    /// </summary>
    private void setGhostAction()
    {
        checkIfGhostIsStuck();

        if(_goalAttackTarget != null)
        {
            if(_attackHandler.getTarget() != _goalAttackTarget)
            {
                _attackHandler.setTarget(_goalAttackTarget);
            }

            if(_attackHandler.isInAttackRange())
            {
                setAttackAction();
            }
            else
            {
                setReconAction(_goalAttackTarget.transform.position);
            }
        }
        else 
        {
            // At 1.5 times the max distance this overrides attack and stand too, but not recon,
            // objective work or a set goal objective.
            if(_distanceToPlayer >= _maxDistance * 1.5f && 
               _currentAction != AIAction.AI_ACTION_RECON && 
               _currentAction != AIAction.AI_ACTION_DO_OBJECTIVE &&
               _goalObjective == null)
            {
                setMoveTowardsPlayerAction();
            }
            else if(_currentAction != AIAction.AI_ACTION_RETREAT)
            {
                if(_attackHandler.getTarget() != null)
                {
                    setAttackAction();
                }

                if(_currentAction == AIAction.AI_ACTION_ATTACK && _healthHandler.getHealthPercentage() < 0.33f && Time.time > _retreatNextTime)
                {
                    _retreatNextTime = Time.time + 3.0f;
                    // Both distances are -10, so the retreat point is 10 units behind within a 60
                    // degree cone; retreats start at most once every 3 s.
                    setRetreatAction(60.0f, -10.0f, -10.0f);
                }
                else if(_distanceToPlayer >= _maxDistance && 
                        _currentAction != AIAction.AI_ACTION_RECON && 
                        _currentAction != AIAction.AI_ACTION_STAND && 
                        _currentAction != AIAction.AI_ACTION_DO_OBJECTIVE && 
                        _goalObjective == null)
                {
                    setMoveTowardsPlayerAction();
                }
            }
        }
    }

    // Skill handling functions
    private void useSkills()
    {
        if(_disableSkills)
        {
            return;
        }

        if(_useTurret && 
           _currentAction == AIAction.AI_ACTION_ATTACK && 
           Time.time > _turretSkillUsageNextTime)
        {
            if(_isBossFight || getEnemyCountInArea(15.0f) >= 4)
            {
                if(_turretSkillUsageNextTime == 0.0f)
                {
                    _turretSkillUsageNextTime = Time.time + Random.Range(0.5f, 3.0f);
                }
                else
                {
                    _turretSkillUsageNextTime = Time.time + Random.Range(30.0f, 35.0f);
                    _turretSkillSlot.activated();
                }
            }
        }

        // The medkit has no attack requirement or arming delay; it fires whenever health is under
        // half and 20 to 25 s have passed since the last use.
        if(_useMedkit && 
           _healthHandler.getHealthPercentage() < 0.5f && 
           Time.time > _medkitSkillUsageNextTime)
        {
            _medkitSkillUsageNextTime = Time.time + Random.Range(20.0f, 25.0f);
            _medkitSkillSlot.activated();
        }

        if(_useGrenade && 
           _currentAction == AIAction.AI_ACTION_ATTACK && 
           Time.time > _grenadeSkillUsageNextTime)
        {
            GameObject target = _attackHandler.getTarget();

            if(target != null)
            {
                if(_isBossFight || getEnemyCountInArea(target.transform.position, 5.0f) >= 3)
                {
                    bool useGrenade = true;

                    // Skips the grenade while the orbital strike fired within roughly the last 15
                    // to 25 s (its next time is 40 to 50 s after firing). During the orbital
                    // strike's short arming delay the subtraction goes negative, so grenades are
                    // not blocked then.
                    if(_useOrbitalStrike && Time.time < _orbitalStrikeSkillUsageNextTime - 25.0f)
                    {
                        useGrenade = false;
                    }

                    if(useGrenade)
                    {
                        _grenadeSkillUsageNextTime = Time.time + Random.Range(25.0f, 35.0f);
                        _grenadeSkillSlot.activated();
                    }
                }   
            }
        }

        if(_useOrbitalStrike && 
           _currentAction == AIAction.AI_ACTION_ATTACK && 
           Time.time > _orbitalStrikeSkillUsageNextTime)
        {
            if(_isBossFight || getEnemyCountInArea(15.0f) >= 5)
            {
                if(_orbitalStrikeSkillUsageNextTime == 0.0f)
                {
                    _orbitalStrikeSkillUsageNextTime = Time.time + Random.Range(0.5f, 3.0f);
                }
                else
                {
                    _orbitalStrikeSkillUsageNextTime = Time.time + Random.Range(40.0f, 50.0f);
                    _orbitalStrikeSkillSlot.activated();
                }
            }
        }

        if(_useMinefield && 
           _currentAction == AIAction.AI_ACTION_ATTACK && 
           Time.time > _minefieldSkillUsageNextTime)
        {
            if(_isBossFight || getEnemyCountInArea(9.0f) >= 5)
            {
                if(_minefieldSkillUsageNextTime == 0.0f)
                {
                    _minefieldSkillUsageNextTime = Time.time + Random.Range(0.5f, 3.0f);
                }
                else
                {
                    _minefieldSkillUsageNextTime = Time.time + Random.Range(40.0f, 55.0f);
                    _minefieldSkillSlot.activated();
                }
            }
        }
    }

    //Search functions
    private bool findNearbyTarget(float maxTargetDistance)
    {
        float       bestDistance = maxTargetDistance * maxTargetDistance;
        GameObject  best = null;

        List<ObjectInfo> objsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, maxTargetDistance);

        for(int i = 0; i < objsInArea.Count; ++i)
        {
            if(objsInArea[i].healthHandler.type == HealthType.TYPE_HOSTILE)
            {
                float distance = (objsInArea[i].obj.transform.position - transform.position).sqrMagnitude;

                if(distance < bestDistance)
                {
                    bestDistance = distance;
                    best = objsInArea[i].obj;
                }
            }
        }

        if(best == null)
        {
            return false;
        }

        _attackHandler.setTarget(best);

        if(_attackHandler.isInAttackRange())
        {
            setTarget(best);
            setAttackAction();
        }
        else
        {
            setReconAction(best.transform.position);
        }

        return true;
    }

    /// <summary>
    /// Returns the parent object of the first active, incomplete objective circle within the radius
    /// in array order, so the result is not necessarily the closest one. Circles whose parent has
    /// no Objective component are skipped.
    /// </summary>
    private GameObject findNearbyObjective(float radius)
    {
        float       bestDistance = radius * radius;

        for(int i = 0; i < _objectiveList.Length; ++i)
        {
            Objective objective = _objectiveList[i].transform.parent.GetComponent<Objective>();
            if(objective != null)
            {
                if(objective.IsObjectiveActive && !objective.IsObjectiveCompleted)
                {
                    if((_objectiveList[i].transform.position - transform.position).sqrMagnitude < bestDistance)
                    {
                        return _objectiveList[i].transform.parent.gameObject;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A goal objective is returned while it is active; once completed it is cleared, and while
    /// inactive the search falls through to nearby objectives. With no goal but a beacon set, the
    /// mission controller's current objective becomes the goal, though this call still returns the
    /// nearby search result and the goal is used from the next call.
    /// </summary>
    private GameObject findObjectiveToDo()
    {
        if(_goalObjective != null)
        {
            Objective goalObjective = _goalObjective.GetComponent<Objective>();
            if(goalObjective != null)
            {
                if(goalObjective.IsObjectiveCompleted)
                {
                    _goalObjective = null;
                }
                else if(goalObjective.IsObjectiveActive)
                {
                    return _goalObjective;
                }
            }
        }
        else if(_beacon != null)
        {
            setGoalObjective(MissionController.Instance.getCurrentObjectiveGameObject());
        }

        return findNearbyObjective(17.5f);
    }

    // AI ACTIONS
    private void ghostIdleAction()
    {
        // Rejoining is considered at most every 3 s and only within 25 units of the player, based
        // on the hostiles around the player.
        if(Time.time >= _nextThinkTime && _distanceToPlayer < 25.0f)
        {
            _nextThinkTime = Time.time + 3.0f;

            int     nearbyEnemyCount = getEnemyCountInArea(_player.transform.position, 7.5f);

            if(nearbyEnemyCount >= 1)
            {
                float   health = _healthHandler.getHealthPercentage();
                float   playerHealth = _playerHealthHandler.getHealthPercentage();
                // More enemies near the player and a weaker player raise the chance, a weaker
                // ghost lowers it. For example, 3 enemies, player at 25% and ghost at full health
                // give min(2/5, 0.6) + (1 - 0.5) - 0 = 0.9, so a 90% chance, which is also the
                // cap.
                float   decision = Mathf.Min((nearbyEnemyCount - 1) / 5.0f, 0.6f) + (1.0f - Mathf.Sqrt(playerHealth)) - (1.0f - Mathf.Sqrt(health)) * 0.5f;

                if(Random.value <= Mathf.Min(decision, 0.9f))
                {
                    setMoveTowardsPlayerAction();

                    return;
                }
            }
        }

        // Objectives are only pursued when no hostile is within 10 units, or while attacks are
        // blocked after losing line of sight.
        if(getEnemyCountInArea(10.0f) == 0 || _preventsAttacks)
        {
            GameObject objectiveToDo = findObjectiveToDo();

            if(objectiveToDo != null)
            {
                setObjectiveAction(objectiveToDo);

                return;
            }
        }

        if(findNearbyTarget(17.5f))
        {
            return;
        }

        if(Time.time > _reconNextTime)
        {
            _reconNextTime = Time.time + Random.Range(2.0f, 4.0f);
            // With no target, wander to a point 6 to 9 units away in the forward half-circle, at
            // most every 2 to 4 s.
            setReconAction(180.0f, 6.0f, 9.0f);
        }
    }

    private void ghostStandAction()
    {
        if(Time.time > _standTime)
        {
            finishCurrentAction();
        }
        else
        {
            // Clearing the movement target each frame keeps the ghost still until the stand time
            // runs out.
            setTarget((GameObject)null);
        }
    }

    private void ghostAttackAction()
    {
        if(_attackHandler.getTarget() == null)
        {
            finishCurrentAction();

            return;
        }

        // With two or more hostiles within 6 units, step back 4 to 5.5 units behind within a 60
        // degree cone, again after 0.5 to 2 s.
        if(Time.time > _attackRetreatNextTime && getEnemyCountInArea(6.0f) >= 2.0f)
        {
            _attackRetreatNextTime = Time.time + Random.Range(0.5f, 2.0f);
            setRetreatAction(60.0f, -5.5f, -4.0f);
        }

        setTarget((GameObject)null);
    }

    /// <summary>
    /// Follows the player until within _minDistance and then stands briefly; this repeats every
    /// frame, so the ghost keeps re-approaching as the player moves. A dead player ends the action.
    /// </summary>
    private void ghostMoveTowardsPlayerAction()
    {
        if(_playerHealthHandler.isDead())
        {
            finishCurrentAction();
        }
        else if(_distanceToPlayer > _minDistance)
        {
            setTarget(_player);
        }
        else
        {
            setStandAction(0.25f, 0.75f);
        }
    }

    private void ghostReconAction()
    {
        float distanceFromTarget = (transform.position - _reconTarget).sqrMagnitude;

        // A squared distance under 2 means within about 1.41 units of the recon point.
        if(distanceFromTarget < 2.0f)
        {
            setStandAction(0.5f, 1.5f);
        }
        else
        {
            setTarget(_reconTarget);
        }
    }

    private void ghostRetreatAction()
    {
        float distanceFromTarget = (transform.position - _moveTarget).sqrMagnitude;

        if(distanceFromTarget < 2.0f)
        {
            finishCurrentAction();
        }
        else
        {
            setTarget(_moveTarget);
            _attackHandler.setTarget(null);
        }
    }

    /// <summary>
    /// Moves to the objective and then holds or wanders inside its circle, depending on the capture
    /// behaviour. While a wander is in progress, nothing else runs until its timer expires;
    /// ALWAYS_MOVE zeroes the timer on arrival so the next wander is chosen at once. The action
    /// ends when more than one hostile is within 9 units or the objective is completed.
    /// </summary>
    private void ghostDoObjective()
    {
        Objective objective = _currentObjective.GetComponent<Objective>();

        if(_objectiveReconAction)
        {
            if((_objectiveReconTarget - transform.position).sqrMagnitude < 1.0f)
            {
                _objectiveReconNextTime = _captureBehavior == AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_ALWAYS_MOVE ? 0.0f : _objectiveReconNextTime;
                setTarget((GameObject)null);
            }

            if(Time.time < _objectiveReconNextTime)
            {
                return;
            }
            else
            {
                _objectiveReconAction = false;
            }
        }

        // A return-to-beacon objective is handled by moving to the beacon object itself rather
        // than to the objective circle.
        if(_beacon != null && _currentObjective.GetComponent<Objective>().ObjectiveName == "OBJECTIVE_RETURN_TO_BEACON")
        {
            setTarget(_beacon);
        }
        else
        {
            if((transform.position - _currentObjectivePosition).sqrMagnitude < 1.0f)
            {
                setTarget((GameObject)null);
            }

            float   distance = (transform.position - _currentObjective.transform.position).sqrMagnitude;
            float   indicatorRange = objective.GetIndicatorRange(); 
            // Radius inside which the ghost counts as in the circle. For an indicator range of 5
            // it is max(4, 2.75) = 4, and wanders pick a point 4 to 5 units from the centre in a
            // random direction; ranges of 3 or less never wander.
            float   distanceAwayFromCircle = Mathf.Max(indicatorRange / 1.25f, 2.75f);

            if(distance < distanceAwayFromCircle * distanceAwayFromCircle)
            {
                if(Time.time > _objectiveReconNextTime && indicatorRange > 3.0f)
                {
                    if(_captureBehavior != AICaptureObjectiveBehavior.AI_CAPTURE_BEHAVIOR_STAND)
                    {
                        _objectiveReconNextTime = Time.time + Random.Range(2.5f, 4.0f);
                        Vector3 offset = Quaternion.AngleAxis(Random.Range(0.0f, 360.0f), Vector3.up) * _currentObjective.transform.forward * Random.Range(distanceAwayFromCircle, indicatorRange);

                        _objectiveReconTarget = _currentObjective.transform.position + offset;
                        setTarget(_objectiveReconTarget);
                        _objectiveReconAction = true;
                    }
                    else
                    {
                        setTarget((GameObject)null);
                    }
                }
            }
            else if(Time.time > _setTargetObjectiveNextTime)
            {
                _setTargetObjectiveNextTime = Time.time + Random.Range(0.25f, 1.25f);
                _currentObjectivePosition = _currentObjective.transform.position;
                setTarget(_currentObjectivePosition);
            }
        }

        if(getEnemyCountInArea(9.0f) > 1 || objective.IsObjectiveCompleted)
        {
            finishCurrentAction();
        }
    }

    public void setGoalObjective(GameObject objectiveObject)
    {
        _goalObjective = objectiveObject;
    }

    public void setBeacon(GameObject beacon)
    {
        _beacon = beacon;
    }
    
    public void setGhostLevel(int ghostLevel)
    {
        _ghostLevel = ghostLevel;
    }

    public void setGoalAttackTarget(GameObject attackTarget)
    {
        _goalAttackTarget = attackTarget;
    }

    private void executeCurrentAction()
    {
        switch(_currentAction)
        {
            case AIAction.AI_ACTION_IDLE:
            {
                ghostIdleAction();
            }
            break;
            case AIAction.AI_ACTION_STAND:
            {
                ghostStandAction();
            }
            break;
            case AIAction.AI_ACTION_ATTACK:
            {
                ghostAttackAction();
            }
            break;
            case AIAction.AI_ACTION_MOVE_TOWARDS_PLAYER:
            {
                ghostMoveTowardsPlayerAction();
            }
            break;
            case AIAction.AI_ACTION_RECON:
            {
                ghostReconAction();
            }
            break;
            case AIAction.AI_ACTION_RETREAT:
            {
                ghostRetreatAction();
            }
            break;
            case AIAction.AI_ACTION_DO_OBJECTIVE:
            {
                ghostDoObjective();
            }
            break;
        }
    }

    public void setPlayer(GameObject player)
    {
        _player = player;

        if(_player)
        {
            _playerHealthHandler = _player.GetComponent<HealthHandler>();
        }
    }

    /// <summary>
    /// Looks the player up by the object name "Player" each frame until found; nothing runs until
    /// then, and a dead or deactivated ghost does nothing further. The order matters: the action is
    /// chosen, skills read that action, the handler sets the movement target, and only then does
    /// movement happen.
    /// </summary>
    protected override void Update()
    {
        if(_player == null)
        {
            GameObject player = GameObject.Find("Player");
            if(player == null)
            {
                return;
            }

            setPlayer(player);
        }

        if(_healthHandler.isDead() || !_active)
        {
            return;
        }
        
        _distanceToPlayer = (_player.transform.position - transform.position).magnitude;

        setGhostAction();
        useSkills();
        executeCurrentAction();
        moveTowardsTarget();
        lookAtTheNearestTarget();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Shooting is allowed only during the attack action, so blocked line of sight or a retreat
        // stops fire.
        GetComponent<PlayerShootingHandler>().setAllowAttack(_currentAction == AIAction.AI_ACTION_ATTACK);
    }

    protected override void moveTowardsTarget()
    {
        // With no movement target the controller is stopped and the base drag and facing state
        // reset, so the ghost halts facing its current forward direction.
        if(movementVector.HasValue)
        {
            Move(findMovementDirection(movementVector.Value));
        }
        else
        {
            _controller.Stop();
            _draggingTime = 0.0f;
            _facingDirection = transform.forward;
            movementVector = null;
        }
    }

    /// <summary>
    /// Returns a flat direction toward the destination, steering around obstacles. Obstacle checks
    /// run at most every 0.2 s; between them the last direction is reused. If the straight line to
    /// the destination, minus its final unit, is clear, it is used directly. Otherwise waypoints in
    /// _path are consumed and up to 18 rotated directions are probed 1 unit ahead until one is
    /// free.
    /// </summary>
    private Vector3 findMovementDirection(Vector3 destination)
    {
        Vector3     origin = _collider.bounds.center;
        Vector3     direction = new Vector3(destination.x - origin.x, 0.0f, destination.z - origin.z);
        float       destinationDifference = (_pathDestination - destination).sqrMagnitude;

        if(destinationDifference > 1.0f)
        {
            _movementDirection = direction;
        }

        if(Time.time >= _losCheckNextTime)
        {
            _losCheckNextTime = Time.time + 0.2f;

            RaycastHit  rayHit = new RaycastHit();
            float       distance = direction.magnitude;

            if(Physics.SphereCast(origin, _sphereCastRadius, direction, out rayHit, distance - 1.0f))
            {
                if(destinationDifference > 1.0f || _path == null || _path.Count == 0)
                {
                    _pathDestination = destination;
                }

                // A waypoint within 1 unit is treated as reached and removed.
                if(_path != null && _path.Count > 0)
                {
                    if((_path[0] - transform.position).sqrMagnitude < 1.0f)
                    {
                        _path.RemoveAt(0);
                    }
                }

                // The first waypoint is dropped when going through it would be shorter than going
                // through the second, so the ghost never backtracks to a point it has already
                // passed.
                if(_path != null && _path.Count >= 2)
                {
                    float   distanceToPoint1 = (transform.position - _path[0]).magnitude +  (_path[0] - destination).magnitude;
                    float   distanceToPoint2 = (transform.position - _path[1]).magnitude +  (_path[1] - destination).magnitude;

                    if(distanceToPoint1 < distanceToPoint2)
                    {
                        _path.RemoveAt(0);
                    }
                }

                if(_path != null && _path.Count > 0)
                {
                    direction = new Vector3(_path[0].x - origin.x, 0.0f, _path[0].z - origin.z);
                }
                
                bool    nextPointLOS = Physics.SphereCast(origin, _sphereCastRadius, direction, out rayHit, 1.0f);

                // If the next step toward the target is clear, any earlier detour is forgotten;
                // while it stays blocked, the search continues from the last free direction.
                _freeRouteAngle = nextPointLOS ? _freeRouteAngle : 0.0f;
                Vector3 routeFindDirection = _freeRouteAngle != 0.0f ? _movementDirection : direction;

                float   routeFindAngle = 0.0f;

                for(int i = 0; i < 18; ++i)
                {
                    if(Physics.SphereCast(origin, _sphereCastRadius, routeFindDirection, out rayHit, 1.0f))
                    {
                        if(_freeRouteAngle == 0.0f)
                        {
                            // With no detour active the probe alternates sides in growing steps.
                            // Because Mathf.Sign(0) is 1 and each rotation adds to the previous
                            // one, the turns are -20, +40, -60 and so on, giving total offsets of
                            // -20, +20, -40, +40 degrees and beyond.
                            routeFindAngle = (Mathf.Abs(routeFindAngle) + 20.0f) * -Mathf.Sign(routeFindAngle);
                        }
                        else
                        {
                            // During a detour the probe keeps turning to the same side as the last
                            // free angle, with growing steps of 20, 40, 60 degrees.
                            routeFindAngle = (Mathf.Abs(routeFindAngle) + 20.0f) * Mathf.Sign(_freeRouteAngle);
                        }

                        routeFindDirection = Quaternion.AngleAxis(routeFindAngle, Vector3.up) * routeFindDirection;
                    }
                    else
                    {
                        _movementDirection = routeFindDirection;
                        // The angle that found a free route is remembered so the next search keeps
                        // turning to that side; a zero angle keeps the previous value.
                        _freeRouteAngle = routeFindAngle != 0.0f ? routeFindAngle : _freeRouteAngle;

                        return _movementDirection;
                    }
                }
            }
            else
            {
                _movementDirection = direction;

                return _movementDirection;
            }
        }
        
        return _movementDirection;
    }
}
