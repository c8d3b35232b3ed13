using System.Collections.Generic;
using UnityEngine;

public class EnemyConfig : ListConfig<EnemySpecs, EnemyIds>
{
    // An enemy from its pool; the pool is made the first time the level asks for that enemy. None for an enemy with no specs.
    public static new GameObject getFromPool(EnemyIds id)
    {
        EnemySpecs specs = getSpecs(id);
        if (specs != null && !PoolExists(specs))
        {
            AddNewElementsToPool(specs);
        }
        return ListConfig<EnemySpecs, EnemyIds>.getFromPool(id);
    }

    // The enemies of the planet's type (every level of a planet type has the same kinds of enemies).
    public static List<EnemySpecs> getEnemiesOnPlanet(PlanetIds planet, int level)
    {
        return new List<EnemySpecs>(instance.specs).FindAll(spec => spec.planet == planet);
    }
}
