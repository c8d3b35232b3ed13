/*
 * Pairs a star count with the token currency chest it rewards.
 */
using System;
using UnityEngine;

[Serializable]
public class StarsRewardChest
{
	public int StarsAmount;

	public TokenCurrencyChest ChestReward;
}
