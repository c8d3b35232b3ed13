/*
 * Serializable set of curves scaling enemy experience, damage, health, counts and wave timing;
 * GalaxyCampaign holds one set for easy mode and one for hard mode.
 */
using System;
using UnityEngine;

[Serializable]
public class MultipliersData
{
	public AnimationCurve EnemyExpMultiplier;

	public AnimationCurve ObjectiveExpMultiplier;

	public AnimationCurve EnemyDamageMultiplier;

	public AnimationCurve EnemyHealthMultiplier;

	public AnimationCurve EliteEnemyHealthMultiplier;

	public AnimationCurve EliteEnemyDamageMultiplier;

	public AnimationCurve MaximumEnemyCountMultiplier;

	public AnimationCurve EnemiesPerWaveCountMultiplier;

	public AnimationCurve EnemiesWaveIntervalMultiplier;
}
