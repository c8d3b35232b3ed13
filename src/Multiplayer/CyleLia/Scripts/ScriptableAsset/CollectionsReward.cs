/*
 * Serializable reward data: a skill id or reference, an amount and a trophy tier.
 */
using System;
using UnityEngine;

[Serializable]
public class CollectionsReward
{
	public string skillID;
	public Skill skill;
	public int amount;
	public TrophyTier tier;
}
