/*
 * Asset listing bullet looks; each LookConfig entry names its planet.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBulletLookConfig", menuName = "Config/BulletLookConfig")]
public class BulletLookConfig : ScriptableObject
{
    public List<LookConfig> lookConfigs;
}
