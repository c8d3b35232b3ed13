/*
 * Keeps one persistent registry of the level's objects, each stored as an ObjectInfo value whose
 * components and collider radius are looked up once at registration. Objects are added by register
 * and dropped by remove, and the whole list is cleared whenever a scene loads. Gameplay code
 * queries it for combat state, enemy counts, objects in a circle or cone, the best target by
 * priority and distance, and enemies to kill in a blast. Instance is null until the first
 * LevelInfo's Start runs, and the queries assume Start has created the list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LevelInfo : MonoBehaviour
{
	//--------------------------------------------------------------------------------------------------------------
	static LevelInfo instance = null;
	public static LevelInfo Instance
	{
		get
		{
			return instance;
		}
	}
	//--------------------------------------------------------------------------------------------------------------
	List<ObjectInfo> _objs;
	//--------------------------------------------------------------------------------------------------------------
	int _defaultMask;
	//--------------------------------------------------------------------------------------------------------------
	void Start()
    {
    	if (!instance)
        {
            instance = this;

			_objs = new List<ObjectInfo>();
			
			// _defaultMask, used for line-of-sight raycasts, ends up with every layer bit set
			// except the four named here. Each name becomes its layer index, the shifted bits are
			// ORed together, and the result is inverted.
			_defaultMask = 1 << LayerMask.NameToLayer("Ignore Raycast");
			_defaultMask |= 1 << LayerMask.NameToLayer("InvisibleCollider");
			_defaultMask |= 1 << LayerMask.NameToLayer("ColliderPlayerOnly");
			_defaultMask |= 1 << LayerMask.NameToLayer("ColliderTerrainOnly");
			_defaultMask = ~_defaultMask;

            // Keeps the registry across scene changes; OnLevelFinishedLoading empties it on each
            // load.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	void OnEnable()
	{
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	void OnDisable()
	{
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}
	//--------------------------------------------------------------------------------------------------------------
	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
	{
		if(_objs != null)
		{
			// The list clears on every load whatever the mode, so objects must register again
			// after any scene loads.
			_objs.Clear();
		}
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public void cleanup()
	{
		for(int i = 0; i < _objs.Count; i++)
		{
			// Destroyed objects test false and are skipped. Hidden objects stay in the list.
			if (_objs[i].obj)
			{
				_objs[i].obj.SetActive(false);
			}
		}
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public bool isInCombat()
	{
		for(int i = 0; i < _objs.Count; i++)
		{
			// A hostile with a current attack target counts as in combat when it is within 12
			// units of the player.
			if(_objs[i].attackHandler)
			{	if(_objs[i].healthHandler)
				{	if(_objs[i].healthHandler.type == HealthType.TYPE_HOSTILE)
					{	if(_objs[i].attackHandler.getTarget() != null)
						{	if(Vector3.Distance(_objs[i].obj.transform.position, LevelController.Instance.player.transform.position) < 12.0f)
							{
								return true;
							}
						}
					}
				}
			}

			// Goblins count within 10 units even without a target, as long as they are alive and
			// hostile.
			if (isGoblinAndIsInCombat(i))
			{
				return true;
			}

			// This check sits inside the loop, so a live event session reports combat only when at
			// least one object is registered. An empty list always returns false.
			if (GameData.Instance.isLiveEventSession())
			{
				return true;
			}
		}
		
		return false;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	private bool isGoblinAndIsInCombat(int i)
	{
		// The && chain short-circuits, so distance is measured only for a live hostile goblin that
		// has both handlers.
		bool isCombat = _objs[i].healthHandler && _objs[i].aiHandler
						 && !_objs[i].healthHandler.isDead()
						 && _objs[i].healthHandler.type == HealthType.TYPE_HOSTILE 
						 && _objs[i].aiHandler.enemyId == EnemyIds.ENEMY_GOBLIN
						 ? Vector3.Distance(_objs[i].obj.transform.position, LevelController.Instance.player.transform.position) < 10.0f
						 : false;

		return isCombat;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public int getEnemyCount(bool largeEnemies)
	{
		int count = 0;
		// Counts active enemies with a real enemy id by their configured type. largeEnemies
		// selects tanks and elites, otherwise infantry; other types are never counted.
		for(int i = 0; i < _objs.Count; i++)
		{	if(_objs[i].obj.activeSelf)
			{	if(_objs[i].aiHandler)
				{	if(_objs[i].aiHandler.enemyId != EnemyIds.ENEMY_NONE)
					{	EnemyType type = ListConfig<EnemySpecs, EnemyIds>.getSpecs(_objs[i].aiHandler.enemyId).type;
						if(largeEnemies)
						{	if(type == EnemyType.ENEMY_TYPE_TANK || type == EnemyType.ENEMY_TYPE_ELITE)
							{
								count ++;
								continue;
							}
						}
						else
						{	if(type == EnemyType.ENEMY_TYPE_INFANTRY)
							{
								count ++;
								continue;
							}
						}
					}
				}
			}
		}
		
		return count;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public void register(GameObject obj)
	{
		// Registering twice adds no duplicate. A repeat call only refreshes the collider radius
		// and keeps the components cached the first time.
		int index = indexOfObject(obj);
		if(index == -1)
		{
			// ObjectInfo is a value type, so its fields can be set one by one on this local before
			// the copy goes into the list.
			ObjectInfo info;
			info.obj = obj;
			info.healthHandler = obj.GetComponent<HealthHandler>();
			info.statusEffectHandler = obj.GetComponent<StatusEffectHandler>();

			info.objectiveHandler = obj.GetComponent<Objective>();
			info.attackTarget = obj.GetComponent<AttackTarget>();
			info.attackHandler = obj.GetComponent<AttackHandler>();
			info.aiHandler = obj.GetComponent<AIHandler>();
			info.aiController = obj.GetComponent<AIController>();			

			info.colliderRadius = 0;
			Collider collider = obj.GetComponent<Collider>();
			if(collider)
			{
				// The x extent of the world bounds, half the box's width along X, pads the
				// distance checks in the area, cone and targeting queries.
				info.colliderRadius = collider.bounds.extents.x;
			}
			
			_objs.Add(info);
		}
		else
		{
			Collider collider = _objs[index].obj.GetComponent<Collider>();
			ObjectInfo objInfo = _objs[index];
			objInfo.colliderRadius = collider ? collider.bounds.extents.x : 0;
			// The list indexer returns a copy, so the edited value must be stored back.
			_objs[index] = objInfo;
		}
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public void remove(GameObject obj)
	{
		int index = indexOfObject(obj);
		if(index != -1)
		{
			// Removes at most one entry, which is enough because register never adds duplicates.
			_objs.RemoveAt(index);
		}
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public int indexOfObject(GameObject obj)
	{
		// Linear scan using Unity object equality; returns -1 when the object is absent.
		for(int i = 0; i < _objs.Count; i++)
		{
			if(_objs[i].obj == obj)
			{
				return i;
			}
		}
		
		return -1;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public List<ObjectInfo> getObjectsInArea(Vector3 position, float radius)
	{
		// Works on the XZ plane, so height differences are ignored.
		Vector2 posFlat = new Vector2(position.x, position.z);
		Vector2 objPosFlat = new Vector2(0.0f, 0.0f);
		List<ObjectInfo> inArea = new List<ObjectInfo>();
		foreach (ObjectInfo obj in _objs)
		{
			if(!obj.obj.activeSelf) continue;
			
			objPosFlat = new Vector2(obj.obj.transform.position.x, obj.obj.transform.position.z);

			// Squared distances avoid a square root. Example: radius 3 plus collider radius 0.5
			// gives a limit of 3.5, so an object 3.4 away on the flat (11.56 < 12.25) is included.
			if ((objPosFlat-posFlat).sqrMagnitude < (radius + obj.colliderRadius) * (radius + obj.colliderRadius))
			{
				inArea.Add(obj);
			}
		}
		
		return inArea;
	}

	public List<ObjectInfo> GetObjectsInConeWithHealthHandler(Transform startTransform, float maxAngle, float maxDistance)
    {
		List<ObjectInfo> inArea = new List<ObjectInfo>();
		for(int i = 0; i < _objs.Count; i++)
		{
			if (!_objs[i].obj.activeSelf || _objs[i].healthHandler == null)
			{
				continue;
			}
						
			// The offset and the forward are flattened to XZ before the angle is taken.
			// Vector2.Angle returns 0 to 180, so maxAngle is a half-angle: 45 means a 90-degree
			// cone.
			Vector2 objPosFlat = new Vector2(_objs[i].obj.transform.position.x - startTransform.position.x, _objs[i].obj.transform.position.z - startTransform.position.z);
			float angle = Vector2.Angle(objPosFlat, new Vector2(startTransform.forward.x, startTransform.forward.z));
			
			if (Mathf.Abs(angle) <= maxAngle)
            {
				// Unlike the angle, this distance is measured in 3D, height included, and is
				// padded by the collider radius.
				float distanceSqr = (_objs[i].obj.transform.position - startTransform.position).sqrMagnitude;
				if ((distanceSqr <= (maxDistance + _objs[i].colliderRadius) * (maxDistance + _objs[i].colliderRadius)))
				{
					inArea.Add(_objs[i]);
				}
			}
        }

		return inArea;
    }
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	
    public GameObject findClosestPriorityAdjusted(Vector3 position, HealthType type)
	{
		// No line of sight, no range limit and no angle limit.
		return findClosestPriorityAdjusted(position, false, type, float.MaxValue);
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public GameObject findClosestPriorityAdjusted(Vector3 position, bool requireLoS, HealthType type, float maxRange, Vector3? forward = null, float maxAngle = 180f)
    {
        GameObject selectedObj = null;
        float closest = float.MaxValue;
        float selectedPriority = float.MinValue;

        foreach (ObjectInfo obj in _objs)
		{
			// Objects with an Objective component are never chosen as targets here.
			if(!obj.obj.activeSelf || obj.objectiveHandler != null)
			{
				continue;
			}

			if(obj.healthHandler != null && obj.healthHandler.type == type && !obj.healthHandler.isDead())
			{
				// A negative defaultPriority excludes an object. Without an AttackTarget, the
				// priority is 0.
				float priority = obj.attackTarget == null ? 0 : obj.attackTarget.defaultPriority;
				if(priority < 0)
				{
					continue;
				}

				float range = Vector3.Distance(obj.obj.transform.position, position) - obj.colliderRadius;
				// The score is priority minus the distance to the collider's edge. Example:
				// priority 10 at 4 units scores 6 and beats priority 0 at 2 units, which scores
				// -2.
				priority -= range;

				if(priority < selectedPriority)
				{
					continue;
				}

				// The cone test runs only when a forward is given and maxAngle is below 180, and
				// it uses the XZ plane.
				if (forward != null && maxAngle < 180f)
				{
					Vector2 objPosFlat = new Vector2(obj.obj.transform.position.x - position.x, obj.obj.transform.position.z - position.z);
					float angle = Vector2.Angle(objPosFlat, new Vector2(forward.Value.x, forward.Value.z));

					if (angle > maxAngle)
					{
						continue;
					}
				}

				if(range < maxRange)
				{
					// On a tied score, only a nearer object replaces the current choice.
					if(range < closest || priority > selectedPriority)
					{
						if (requireLoS)
						{
							// Line of sight aims at the collider's bounds center when there is
							// one. The first thing the masked ray hits within maxRange must be the
							// candidate itself; a miss or any other hit skips it.
							RaycastHit hit;
							Vector3 objPos = obj.obj.transform.position;
							Collider objCollider = obj.obj.GetComponent<Collider>();
							if (objCollider)
							{
								objPos = objCollider.bounds.center;
							}
							Ray ray = new Ray(position, objPos - position);
							if (Physics.Raycast(ray, out hit, maxRange, _defaultMask))
							{
								if (hit.collider.gameObject != obj.obj)
								{
									continue;
								}
							}
							else
							{
								continue;
							}
						}

						closest = range;
						selectedPriority = priority;
						selectedObj = obj.obj;
					}
				}
			}
		}
     	
     	return selectedObj;

	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public int GetEnemiesCountInRange(Vector3 origin, float range)
    {
		int count = 0;
		// Counts alive hostiles within range in 3D, boundary included, by comparing squared
		// distances against range squared.
		float rangeSqr = range * range;

		for (int i = 0; i < _objs.Count; i++)
		{
			if (_objs[i].healthHandler == null || _objs[i].healthHandler.type != HealthType.TYPE_HOSTILE || _objs[i].healthHandler.isDead())
			{
				continue;
			}

			float dist = (_objs[i].obj.transform.position - origin).sqrMagnitude;
			if (dist <= rangeSqr)
            {
				count++;
            }
		}

		return count;
    }

	public void KillAllEnemiesInRangeByObjectiveExplosion(Vector3 origin, float range)
    {
		float rangeSqr = range * range;

		for (int i = 0; i < _objs.Count; i++)
		{
			if (_objs[i].healthHandler == null || _objs[i].healthHandler.type != HealthType.TYPE_HOSTILE || _objs[i].healthHandler.isDead())
			{
				continue;
			}

			if ((_objs[i].obj.transform.position - origin).sqrMagnitude > rangeSqr)
			{
				continue;
			}

			// Pushes each victim away from the origin at a random 3 to 6 units, plus 2 upward.
			Vector3 explosiveForce = (_objs[i].obj.transform.position - origin).normalized * Random.Range(3.0f, 6.0f) + Vector3.up * 2f;
		
			// Damage equals the victim's current health, and the hit is credited to the player
			// with the "GRENADE" label.
			_objs[i].healthHandler.getHit(explosiveForce, _objs[i].healthHandler.getHealth(), DamageType.TYPE_DEFAULT, LevelController.Instance.player, false, "GRENADE", WeaponIds.NOT_SET);
		}
    }
	//--------------------------------------------------------------------------------------------------------------
}
