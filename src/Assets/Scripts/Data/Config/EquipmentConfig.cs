// The specs of the equipment items (grenade, turret, health pack...) that the game reads through ListConfig<EquipmentSpecs, EquipmentIds>: a scene component as the other configs.
// Its items' pools are made in the level, at a skill slot's first request (an item such as the turret takes its parts from the level as it wakes).
public class EquipmentConfig : ListConfig<EquipmentSpecs, EquipmentIds>
{
}
