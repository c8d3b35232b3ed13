/*
 * Boss builds a hostile boss with a collider, Animator and 100 healthBase, placed along +x from
 * the player, and hands BossBehaviour a BossFightConfig holding the given action containers; Asset
 * makes the configured ScriptableObjects those containers need. The tests run frames and then
 * check which actions the boss chose from their conditions and weights, a fan shot and its hit,
 * and what it drops on death.
 */
using System.Collections.Generic;
using Game.Tests;
using UnityEngine;
using Xunit;

// The boss jobs: a boss picks the weighted actions whose conditions hold, its actions, its death.
public class BossJobsTests : System.IDisposable
{
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>
	/// Creates a T and sets its fields from alternating name and value arguments; with no arguments
	/// the fields keep their defaults.
	/// </summary>
	internal static T Asset<T>(params object[] fieldValues) where T : ScriptableObject
	{
		return Inspector.Set(ScriptableObject.CreateInstance<T>(), fieldValues);
	}

	/// <summary>A boss in the level at the distance from the player, its fight's actions each with its conditions.</summary>
	internal static GameObject Boss(GameObject player, float distance, params BossActionContainer[] actions)
	{
		var boss = new GameObject("Boss");
		// The offset is along +x only, so the boss starts level with the player.
		boss.transform.position = player.transform.position + new Vector3(distance, 0, 0);
		boss.AddComponent<BoxCollider>();
		boss.AddComponent<Animator>();
		Inspector.Set(boss.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		var fight = Asset<BossFightConfig>();
		// Containers keep the order given; passing none leaves the fight with no actions, as the
		// drop test does.
		fight.ActionContainers.AddRange(actions);
		boss.AddComponent<BossBehaviour>().BossFightConfig = fight;
		return boss;
	}

	[Fact]
	public void ABossRunsTheActionsWhoseConditionsHold()
	{
		GameObject player = EnemyJobsTests.Level();
		// The move runs while the player is over 5 units away and stops at 3; the scale needs
		// health below half and can run once.
		GameObject boss = Boss(player, 12,
			new BossActionContainer { BossAction = Asset<MoveToPlayerAction>("TargetDistance", 3f), ActionConditions = new List<ActionCondition> { Asset<DistanceToPlayerCondition>("ComparisonOperator", EComparisonOperator.Greater, "TargetDistance", 5f) } },
			new BossActionContainer { BossAction = Asset<ScaleSizeAction>("Scale", 2f), ActionConditions = new List<ActionCondition> { Asset<SelfHealthPercentageCondition>("ComparisonOperator", EComparisonOperator.Less, "TargetPercentage", 0.5f), Asset<UsageCountCondition>("numberOfUses", 1) } });
		FrameLoop.Run(480);
		Assert.InRange(Vector3.Distance(boss.transform.position, player.transform.position), 0, 3.5f);
		Assert.Equal(Vector3.one, boss.transform.localScale);
		// Setting health to 40 puts it under the 0.5 condition, and 240 frames later the scale has
		// run.
		boss.GetComponent<HealthHandler>().setHealth(40);
		FrameLoop.Run(240);
		Assert.Equal(2f, boss.transform.localScale.x, 2);
	}

	[Fact]
	public void ABossDropsItsCoinsAndGemsWhenItDies()
	{
		GameObject player = EnemyJobsTests.Level();
		// The enemy health multiplier is fixed at 1; the test then expects max health 1000 once
		// BossEnemyHandler has had two frames.
		GameData.Instance.getCampaign().EasyModeMultipliers.EnemyHealthMultiplier = new AnimationCurve(new Keyframe(0, 1));
		foreach (string collectible in new[] { "Prefabs/3dgem", "Prefabs/3dCoinSmall", "Prefabs/3dCoinMedium", "Prefabs/3dCoinLarge" })
		{
			var prefab = (GameObject)Resources.Load(collectible);
			prefab.AddComponent<Rigidbody>();
			prefab.AddComponent<CollectibleHandler>();
		}
		// Coin reward fixed at 4, and two stars earned before the boss exists; on death exactly
		// two gems and at least one coin must appear and the boss must be inactive.
		Inspector.Set(GameData.Instance, "bossCoinRewardAtLevel", new AnimationCurve(new Keyframe(0, 4)));
		GameData.Instance.increaseEarnedStars();
		GameData.Instance.increaseEarnedStars();
		GameObject boss = Boss(player, 12);
		boss.AddComponent<MeshRenderer>();
		boss.AddComponent<BossEnemyHandler>();
		FrameLoop.Run(2);
		Assert.Equal(1000, boss.GetComponent<HealthHandler>().getMaxHealth());
		boss.GetComponent<HealthHandler>().kill();
		var drops = Object.FindObjectsOfType<CollectibleHandler>();
		Assert.Equal(2, System.Array.FindAll(drops, d => d.currencyType == GameCurrency.GEMS).Length);
		Assert.Contains(drops, d => d.currencyType == GameCurrency.COINS);
		Assert.False(boss.activeSelf);
	}

	[Fact]
	public void ABossTurnsToThePlayerThenEndsItsTurn()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject boss = Boss(player, 12,
			new BossActionContainer { BossAction = Asset<RotateToPlayerAction>("RotationDegreesPerSecond", 90f), ActionConditions = new List<ActionCondition> { Asset<UsageCountCondition>("numberOfUses", 1) } },
			new BossActionContainer { BossAction = Asset<ScaleSizeAction>("Scale", 2f), ActionConditions = new List<ActionCondition> { Asset<UsageCountCondition>("numberOfUses", 1) }, Frequency = 0.0001f });
		FrameLoop.Run(30);
		Assert.Equal(Vector3.one, boss.transform.localScale);
		FrameLoop.Run(90);
		// At 90 degrees per second it faces the player within 1.5 degrees by 120 frames, and the
		// scale follows by 240.
		Assert.True(Vector3.Angle(boss.transform.forward, player.transform.position - boss.transform.position) < 1.5f);
		FrameLoop.Run(120);
		Assert.Equal(2f, boss.transform.localScale.x, 2);
	}

	[Fact]
	public void ABossShootsItsBulletFanAtThePlayerAndABulletThatHitsDamagesIt()
	{
		GameObject player = EnemyJobsTests.Level();
		// A pool of three bullets for the fan.
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_BOSS_DESERT_BULLET, initialPoolSize = 3, resourcePath = "Bosses/Bullet" } });
		GameObject prefab = Resources.Load<GameObject>("Bosses/Bullet");
		prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<LinearMovementHandler>();
		prefab.AddComponent<BulletHandler>().type = HealthType.TYPE_HOSTILE;
		GameObject boss = Boss(player, 12, new BossActionContainer { BossAction = Asset<BulletSpreadShootAction>("AngularSpread", 20f, "BulletDamage", 6f), ActionConditions = new List<ActionCondition> { Asset<UsageCountCondition>("numberOfUses", 1) } });
		FrameLoop.Run(3);
		var bullets = System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		Assert.Equal(3, bullets.Length);
		Vector3 toPlayer = player.transform.position - boss.transform.position;
		// Signed angles about up between the boss-to-player line and each bullet's offset
		// flattened onto the ground; sorted and rounded they must be -20, 0 and 20 for an
		// AngularSpread of 20.
		var angles = System.Array.ConvertAll(bullets, b => Vector3.SignedAngle(toPlayer, Vector3.Scale(b.transform.position - boss.transform.position, new Vector3(1, 0, 1)), Vector3.up));
		System.Array.Sort(angles);
		Assert.Equal(new[] { -20f, 0f, 20f }, System.Array.ConvertAll(angles, a => Mathf.Round(a)));
		// The expected 988 is 12 under the player's 1000, from a bullet with BulletDamage 6.
		bullets[0].SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Assert.Equal(988, player.GetComponent<HealthHandler>().getHealth());
	}
}
