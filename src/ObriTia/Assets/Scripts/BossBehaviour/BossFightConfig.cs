/*
 * An asset naming a boss's enemy type and listing the action containers that BossBehaviour chooses
 * among.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "NewBossFight", menuName = "Config/BossFight")]
public class BossFightConfig : ScriptableObject
{
    public EnemyIds EnemyType;
    public List<BossActionContainer> ActionContainers = new List<BossActionContainer>();
}
