using System.Collections.Generic;
using UnityEngine;

public class EnemyConfig : ListConfig<EnemySpecs, EnemyIds>
{
    [System.Serializable]
    public class PlanetEnemies
    {
        public PlanetIds planet;
        public int fromLevel;
        public EnemyIds[] enemies;
    }

    // Which enemies appear on each planet type, from which level on.
    public PlanetEnemies[] planetEnemies;

    public static List<EnemySpecs> getEnemiesOnPlanet(PlanetIds planet, int level)
    {
        var result = new List<EnemySpecs>();
        EnemyConfig config = FindObjectOfType<EnemyConfig>();
        foreach (PlanetEnemies entry in config.planetEnemies)
        {
            if (entry.planet == planet && level >= entry.fromLevel)
            {
                foreach (EnemyIds id in entry.enemies)
                {
                    result.Add(getSpecs(id));
                }
            }
        }
        return result;
    }
}
