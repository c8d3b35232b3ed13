using UnityEngine;

/// <summary>
/// Handle player bullet
/// </summary>
public class PlayerBulletHandler : BulletHandler, IResetable 
{
    /// <summary>
    /// The maximum ricochet count.
    /// </summary>
    public int maxRicochetCount;

    /// <summary>
    /// Sets the state on the reset pool, is called after the pool is reseted
    /// </summary>
    public void reset()
    {

    }

}
