/*
 * Registers a "zombie" console command while enabled that spawns the given number of DebugZombie
 * prefabs on terrain around the player. Candidate points come from rings around the player. Each
 * spawn takes a random remaining point and removes it, so no point is used twice.
 */
using UnityEngine;
using LunarConsolePlugin;
using System;

public class DebugZombieSpawner : MonoBehaviour
{
    void OnEnable()
    {
        ConsoleCommandManager.RegisterConsoleCommand("zombie", new Action<string>(spawnZombies), string.Empty);
    }

    void OnDisable()
    {
        ConsoleCommandManager.UnregisterConsoleCommand("zombie");
    }

    private void spawnZombies(string args)
    {
        int n = Int32.Parse(args);
        var spawns = new System.Collections.Generic.List<Vector3>();
        var player = LevelController.Instance.player.transform.position;
        // Builds one ring per five zombies requested, e.g. n = 12 gives rings at 5 and 7 units. An
        // n below 5 builds no ring and spawns nothing. A non-numeric argument makes Int32.Parse
        // throw.
        for (int i = 0; i < n / 5; i++)
        {
            spawns.AddRange(getSpawns(player, 5 + i * 2, 1));
        }
        int numberOfSpawns = Math.Min(spawns.Count, n);

        GameObject debugZombie = Resources.Load<GameObject>("DebugZombie");

        for (int i = 0; i < numberOfSpawns; i++)
        {
            Vector3 pos = spawns[UnityEngine.Random.Range(0, spawns.Count)];
            spawns.Remove(pos);

            Instantiate(debugZombie, pos, Quaternion.identity);
        }
    }


    private System.Collections.Generic.List<Vector3> getSpawns(Vector3 origin, float distance, float radius)
    {
        var spawns = new System.Collections.Generic.List<Vector3>();

        for (float angle = 0; angle < 360; angle += 10)
        {
            // Starts 20 units above a ring point every 10 degrees, so each ring gives at most 36
            // points. Only downward hits on the TerrainPlane layer count.
            Vector3 startSearch = origin + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * distance + Vector3.up * 20;
            RaycastHit hit;

            if (Physics.SphereCast(startSearch, radius, Vector3.down, out hit) && hit.collider.gameObject.layer == LayerMask.NameToLayer("TerrainPlane"))
            {
                spawns.Add(hit.point);
                Debug.DrawRay(hit.point, Vector3.up * 10, Color.red, 2);
            }
        }
        return spawns;
    }
}
