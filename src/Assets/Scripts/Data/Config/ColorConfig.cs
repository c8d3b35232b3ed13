// The game's colours by id (rarities, states, the notifications' icon), set in the inspector.
public class ColorConfig : ListConfig<ColorSpecs, ColorIds>
{
}
