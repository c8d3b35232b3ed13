// The planets' level specs (their calm and combat music) that LevelMusic reads through ListConfig<LevelSpecs, PlanetIds>.
public class LevelConfig : ListConfig<LevelSpecs, PlanetIds>
{
}
