/// <summary>
/// Planet kinds; PLANET_RANDOM is -1, the rest count from 0.
/// </summary>
public enum PlanetIds
{
    PLANET_RANDOM = -1,

    PLANET_JUNGLE,
    PLANET_ICE,
    PLANET_DESERT,
    PLANET_LAVA,
    PLANET_BASE
}
