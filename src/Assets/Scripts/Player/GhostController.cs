/*
 * Spawns ghost characters from a prefab and tracks them in lists keyed by ghost id, so one id can
 * own several ghosts that are withdrawn together. After every spawn or withdrawal,
 * GameData.numberOfGhosts is set to the total across all ids. Debug helpers spawn, withdraw and
 * kill ghosts on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostController : MonoBehaviour
{
    private static GhostController _instance;

    public GameObject ghostPrefab;
    public WeaponIds ghostWeapon = WeaponIds.ASSAULT_RIFLE;
    public List<EquipmentIds> ghostSkills = new List<EquipmentIds> { EquipmentIds.TURRET, EquipmentIds.HEALTH_PACK, EquipmentIds.GRENADE, EquipmentIds.ORBITAL_STRIKE, EquipmentIds.MINEFIELD };

    /// <summary>
    /// Ghost id to the ghosts spawned under it, in spawn order.
    /// </summary>
    private readonly Dictionary<string, List<GameObject>> _ghosts = new Dictionary<string, List<GameObject>>();
    private int _debugGhostsCount;

    public static GhostController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GhostController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public GameObject spawnGhost(string ghostId, Vector3 position, float rotation, float delay, string ghostName, int ghostLevel)
    {
        // Rotation turns the ghost about the vertical axis only; ghostName only names the object,
        // while grouping uses ghostId.
        GameObject ghost = Instantiate(ghostPrefab, position, Quaternion.Euler(0.0f, rotation, 0.0f));
        ghost.name = ghostName;

        GhostMovementHandler movement = ghost.GetComponent<GhostMovementHandler>();
        movement.setGhostLevel(ghostLevel);
        movement.setPlayer(LevelController.Instance.player);

        if (!_ghosts.ContainsKey(ghostId))
        {
            _ghosts[ghostId] = new List<GameObject>();
        }
        _ghosts[ghostId].Add(ghost);
        GameData.Instance.numberOfGhosts = getSpawnedGhosts().Count;
        return ghost;
    }

    public List<GameObject> getSpawnedGhosts()
    {
        // A fresh flattened list on each call that callers may change without touching the tracked
        // lists; its order across ids follows dictionary enumeration.
        var ghosts = new List<GameObject>();
        foreach (var pair in _ghosts)
        {
            ghosts.AddRange(pair.Value);
        }
        return ghosts;
    }

    public List<GameObject> getSpawnedGhosts(string ghostId)
    {
        List<GameObject> ghosts;
        // Unknown ids give an empty list; known ids give a copy.
        return _ghosts.TryGetValue(ghostId, out ghosts) ? new List<GameObject>(ghosts) : new List<GameObject>();
    }

    public void withdrawGhost(string ghostId)
    {
        List<GameObject> ghosts;
        if (!_ghosts.TryGetValue(ghostId, out ghosts))
        {
            return;
        }

        for (int i = 0; i < ghosts.Count; i++)
        {
            ghosts[i].GetComponent<GhostMovementHandler>().deactivateGhost();
            // Destroy takes effect at the end of the frame; the id is dropped from the dictionary
            // right away.
            Destroy(ghosts[i]);
        }
        _ghosts.Remove(ghostId);
        GameData.Instance.numberOfGhosts = getSpawnedGhosts().Count;
    }

    // The ghost's skills: more of them the higher its level, at most count, picked at random.
    public List<EquipmentIds> pickRandomSkills(int ghostLevel, int count)
    {
        var available = new List<EquipmentIds>(ghostSkills);
        var picked = new List<EquipmentIds>();
        // For example, level 3, count 2 and five skills give Clamp(3, 1, 2) = 2; level 0 still
        // gets one. Each pick is removed, so no skill repeats.
        int skillsCount = Mathf.Clamp(ghostLevel, 1, Mathf.Min(count, available.Count));
        for (int i = 0; i < skillsCount; i++)
        {
            int index = Random.Range(0, available.Count);
            picked.Add(available[index]);
            available.RemoveAt(index);
        }
        return picked;
    }

    public WeaponSpecs getGhostActiveWeapon()
    {
        return ListConfig<WeaponSpecs, WeaponIds>.getSpecs(ghostWeapon);
    }

    public void spawnDebugGhost()
    {
        _debugGhostsCount++;
        // The counter keeps each debug ghost's id and name unique.
        string ghostName = "DebugGhost" + _debugGhostsCount;
        // Within 3 units of the player on x and z.
        Vector3 position = LevelController.Instance.player.transform.position + new Vector3(Random.Range(-3.0f, 3.0f), 0.0f, Random.Range(-3.0f, 3.0f));
        spawnGhost(ghostName, position, 0.0f, 0.0f, ghostName, GameData.Instance.getPlayerLevel());
    }

    public void withdrawDebugGhost(bool all)
    {
        // Keys are copied first because withdrawGhost removes entries while the loop runs; with
        // all false, only the last key's ghosts go.
        var ids = new List<string>(_ghosts.Keys);
        for (int i = ids.Count - 1; i >= 0; i--)
        {
            withdrawGhost(ids[i]);
            if (!all)
            {
                return;
            }
        }
    }

    public void killDebugGhost()
    {
        foreach (GameObject ghost in getSpawnedGhosts())
        {
            HealthHandler health = ghost.GetComponent<HealthHandler>();
            // Kills only the first ghost still alive, in getSpawnedGhosts order.
            if (!health.isDead())
            {
                health.setHealth(0);
                health.kill();
                return;
            }
        }
    }
}
