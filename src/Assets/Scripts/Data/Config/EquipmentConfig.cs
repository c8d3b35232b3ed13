// The specs of the equipment items (grenade, turret, health pack...) that the game reads through ListConfig<EquipmentSpecs, EquipmentIds>: a scene component as the other configs.
public class EquipmentConfig : ListConfig<EquipmentSpecs, EquipmentIds>
{
    // The items' pools, that the skill slots take their items from
    protected override void Awake()
    {
        base.Awake();
        createPools(transform);
    }
}
