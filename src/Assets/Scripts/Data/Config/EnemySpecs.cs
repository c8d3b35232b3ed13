/*
 * Enemy config entry: its planet, enemy type and XP value.
 */
using System;

[Serializable]
public class EnemySpecs : IListItem<EnemyIds>
{
    public PlanetIds planet;
    public EnemyType type;
    public int xp;
}
