/// <summary>
/// Weapon kinds; NOT_SET is -1, real weapons count from 0.
/// </summary>
public enum WeaponIds
{
    NOT_SET = -1,

    ASSAULT_RIFLE,
    SHOTGUN,
    HAND_CANNON,
    FLAMETHROWER,
    MACHINE_GUN
}
