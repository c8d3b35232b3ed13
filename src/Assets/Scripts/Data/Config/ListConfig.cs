/*
 * Generic config of specs entries with object pools per id, reached through a static instance set
 * in Awake. Pools hold inactive prefab instances loaded from each spec's resource path.
 * getFromPool hands out an inactive one or grows the pool by one, and remembers every object it
 * hands out. A reused object is reset on its next hand-out when it is dead or has no
 * HealthHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ListConfig<TSpecs, TId> : MonoBehaviour where TSpecs : IListItem<TId> where TId : struct, Enum
{
    /// <summary>
    /// Static per closed generic type, so each specs/id pair has its own instance; the last one to
    /// wake replaces it.
    /// </summary>
    public static ListConfig<TSpecs, TId> instance;

    public TSpecs[] specs;
    public Dictionary<TId, GameObject[]> pool = new Dictionary<TId, GameObject[]>();
    /// <summary>
    /// Objects ever handed out; an object already in this set when handed out again counts as
    /// reused.
    /// </summary>
    private HashSet<GameObject> handedOut = new HashSet<GameObject>();

    protected virtual void Awake()
    {
        instance = this;
        // Removing before adding keeps exactly one subscription of the static handler, however
        // many configs wake.
        LevelController.LevelGoing -= levelGoing;
        LevelController.LevelGoing += levelGoing;
    }

    // As the level goes, and while it still stands, what the pools handed out in it (coins on the ground, enemies, bullets) goes back to them: none of it runs without its level.
    private static void levelGoing()
    {
        if (instance == null)
        {
            return;
        }
        foreach (GameObject obj in instance.handedOut)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }

    protected void createPools(Transform parent)
    {
        foreach (TSpecs spec in specs)
        {
            addToPool(spec, parent);
        }
    }

    public static TSpecs getSpecs(TId id)
    {
        foreach (TSpecs spec in instance.specs)
        {
            if (EqualityComparer<TId>.Default.Equals(spec.id, id))
            {
                return spec;
            }
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive Enum.Parse; an unknown name throws ArgumentException.
    /// </summary>
    public static TId getIdByStringId(string stringId)
    {
        return (TId)Enum.Parse(typeof(TId), stringId, true);
    }

    public static bool PoolExists(TSpecs spec)
    {
        return instance.pool.ContainsKey(spec.id);
    }

    public static void AddNewElementsToPool(TSpecs spec)
    {
        instance.addToPool(spec, instance.transform);
    }

    public static GameObject getFromPool(TId id)
    {
        GameObject[] objects;
        if (!instance.pool.TryGetValue(id, out objects))
        {
            // a pool that no one made before is made the first time it is asked for, when its specs exist
            if (instance.specs == null || getSpecs(id) == null)
            {
                return null;
            }
            objects = new GameObject[0];
        }
        foreach (GameObject obj in objects)
        {
            if (obj != null && !obj.activeSelf)
            {
                obj.SetActive(true);
                HealthHandler health = obj.GetComponent<HealthHandler>();
                // Add returns false for an object handed out before; it is reset only if it has no
                // HealthHandler or is dead, so a reused object that is still alive keeps its
                // state.
                if (!instance.handedOut.Add(obj) && (health == null || health.isDead()))
                {
                    foreach (IResetable resetable in obj.GetComponentsInChildren<IResetable>())
                    {
                        resetable.reset(); // a pooled object used before (a mine that exploded, an enemy that died) comes back as new
                    }
                }
                return obj;
            }
        }
        // Every pooled object is active: for example, a pool of 3 in use grows to 4, and the array
        // is rebuilt with one more slot.
        GameObject created = instance.createInstance(getSpecs(id), instance.transform);
        instance.pool[id] = append(objects, created);
        instance.handedOut.Add(created);
        created.SetActive(true);
        return created;
    }

    public static void clearPools()
    {
        if (instance == null)
        {
            return;
        }
        foreach (GameObject[] objects in instance.pool.Values)
        {
            foreach (GameObject obj in objects)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
        }
        // After clearing, this class's getFromPool rebuilds an id's pool one object at a time.
        instance.pool.Clear();
    }

    private void addToPool(TSpecs spec, Transform parent)
    {
        GameObject[] objects;
        if (!pool.TryGetValue(spec.id, out objects))
        {
            objects = new GameObject[0];
        }
        // Adds poolSize new objects to any already there, so a second call for the same spec
        // doubles a full pool; poolSize 0 still registers an empty pool, making PoolExists true.
        for (int i = 0; i < spec.poolSize; i++)
        {
            objects = append(objects, createInstance(spec, parent));
        }
        pool[spec.id] = objects;
    }

    private GameObject createInstance(TSpecs spec, Transform parent)
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>(spec.resourcePath), parent);
        // Instances start inactive, which marks them as free for getFromPool.
        obj.SetActive(false);
        return obj;
    }

    private static GameObject[] append(GameObject[] objects, GameObject obj)
    {
        GameObject[] result = new GameObject[objects.Length + 1];
        objects.CopyTo(result, 0);
        result[objects.Length] = obj;
        return result;
    }
}
