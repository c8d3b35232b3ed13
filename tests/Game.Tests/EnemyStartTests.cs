using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.CampaignJobsTests;
using static Game.Tests.PlayTests;

namespace Game.Tests
{
	/// <summary>Every enemy kind and boss of the game from the start: the campaign's third chapter played from the galaxy map.</summary>
	public class EnemyStartTests
	{
		/// <summary>A player who has won the campaign up to the last planet of its third chapter (the console's `unLvl 13`), on the galaxy map.</summary>
		static GalaxyMapPanel ThirdChapter()
		{
			Menu();
			GalaxyMapPanel map = Map();
			Scenes.Type("unLvl 13");
			return Map(map);
		}

		static EnemyIds Kind(GameObject enemy)
		{
			return ListConfig<EnemySpecs, EnemyIds>.instance.specs.First(s => enemy.name == System.IO.Path.GetFileName(s.resourcePath) + "(Clone)").id;
		}

		[Fact]
		public void EachEnemyKindOfTheThirdChaptersMissionsComesForThePlayerAndDiesToItsGunWithItsKillCounted()
		{
			Fresh(() =>
			{
				GalaxyMapPanel map = ThirdChapter();
				foreach (int planet in new[] { 1, 3, 5 }) // the ice and base enemies, the desert ones and the goblin, the lava ones and the zombies
				{
					GameObject player = CampaignJobsTests.Play(map, planet).player;
					Scenes.Type("god 1");
					Scenes.Type("dmg 500");
					EnemyIds[] kinds = GameData.Instance.GetCurrentMission().EasyModeWeights.Select(w => w.EnemyId).ToArray();
					var came = new HashSet<EnemyIds>();
					var shot = new HashSet<EnemyIds>();
					var spawns = new Dictionary<GameObject, Vector3>();
					SpawnerUtils.EnemySpawned += enemy =>
					{
						spawns[enemy] = enemy.transform.position;
						HealthHandler health = enemy.GetComponent<HealthHandler>();
						health.addOnDeathCallback(() => { if (health.isLastDamageFromPlayer) shot.Add(Kind(enemy)); });
					};
					AttackButton attack = GameObject.Find("AttackButton").GetComponent<AttackButton>();
					Walk(() => kinds.All(kind => shot.Contains(kind) && (came.Contains(kind) || kind == EnemyIds.ENEMY_BASE_INFANTRY)), 3600, () =>
					{
						foreach (GameObject enemy in spawns.Keys.Where(e => e.activeSelf))
						{
							AttackHandler gun = enemy.GetComponent<AttackHandler>();
							AIAttackHandler claws = enemy.GetComponent<AIAttackHandler>();
							if (Vector3.Distance(enemy.transform.position, spawns[enemy]) > 1 || gun && gun.getTarget() == player && gun.isFiring() || claws && claws.IsAttacking()) came.Add(Kind(enemy));
						}
						// the nearest enemy of a kind still to be shot: the gun waits until it has come (a scientist never does), the player going into its sight
						GameObject next = spawns.Keys.Where(e => e.activeSelf && !shot.Contains(Kind(e))).OrderBy(e => Vector3.Distance(e.transform.position, player.transform.position)).FirstOrDefault();
						bool fire = next == null || came.Contains(Kind(next)) || Kind(next) == EnemyIds.ENEMY_BASE_INFANTRY;
						if (fire) attack.OnPointerDown(null);
						else attack.OnPointerUp(null);
						return next == null ? (Vector3?)null : next.transform.position + (fire ? Vector3.zero : next.transform.forward);
					});
					foreach (EnemyIds kind in kinds) Assert.Equal(kind != EnemyIds.ENEMY_GOBLIN, GameData.Instance.getEnemyKillCount(kind) > 0); // GameData.recordKill leaves the goblin out
					Scenes.Type("unLvl 1"); // back to the menu
					map = Map(map);
				}
			});
		}

		[Fact]
		public void TheZombiesOfTheUltraBossWanderUntilTheySeeThePlayerAndTheAnarchistsThatComeRunBackCallingOut()
		{
			Fresh(() =>
			{
				Transform player = CampaignJobsTests.Play(ThirdChapter(), 6).player.transform;
				Scenes.Type("god 1");
				ChaseAIAction housewife = Object.FindObjectsOfType<ChaseAIAction>().First(z => z.name.StartsWith("ZombieHousewife")); // of the boss's pack, far away
				Vector3 from = housewife.transform.position;
				Until(() => Vector3.Distance(housewife.transform.position, from) > 2 && housewife.GetTarget() == null, 600);
				ChaseAIAction anarchist = null; // of the mission's waves, that chase the player standing still
				Until(() => (anarchist = Object.FindObjectsOfType<ChaseAIAction>().FirstOrDefault(z => z.name.StartsWith("ZombieAnarchist") && Vector3.Distance(z.transform.position, player.position) < 4)) != null, 900);
				Until(() => Vector3.Distance(anarchist.transform.position, player.position) > 8, 300);
				Assert.Contains(Object.FindObjectsOfType<ZombieAudioHandler>(), zombie => zombie.IdleAudioSource.lastOneShot != null);
			});
		}

		[Fact]
		public void EachBossOfTheThirdChapterIsReachedUsesEachOfItsActionsAndDiesAndItsMissionsStarsAreWon()
		{
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				GalaxyMapPanel map = ThirdChapter();
				string[][] stars = {
					new[] { "Finish the mission within 05:00", "Keep at least 50% health", "Defeat the boss within 240 seconds" },
					new[] { "Finish the mission within 05:00", "Deal 5% of the boss's health with gear", "Don't get hit" },
					new[] { "Finish the mission within 05:00", "Defeat the boss with at least 50% health left", "Don't get hit" } };
				foreach (var (planet, boss) in new[] { (2, EnemyIds.ENEMY_ICE_BOSS), (4, EnemyIds.ENEMY_DESERT_BOSS), (6, EnemyIds.ENEMY_ULTRA_BOSS) })
				{
					Details(map, planet, stars[planet / 2 - 1]);
					LevelController level = CampaignJobsTests.Play(map, planet);
					Scenes.Type("god 1");
					Scenes.Type("dmg 100");
					BossBehaviour fight = Object.FindObjectOfType<BossBehaviour>(); // the mission's objective
					List<BossActionContainer> actions = fight.BossFightConfig.ActionContainers;
					var used = new HashSet<BossActionContainer>();
					foreach (BossActionContainer action in actions) action.BossAction.ActionEnded += () => used.Add(action);
					HealthHandler health = fight.GetComponent<HealthHandler>();
					StarConditionScript gear = GameData.Instance.GetCurrentMission().StarsConditionsList[1].StarConditionScript;
					AttackButton attack = GameObject.Find("AttackButton").GetComponent<AttackButton>();
					bool mortar = false, explosion = false;
					Walk(() => !fight.gameObject.activeSelf, 9000, () =>
					{
						mortar |= Object.FindObjectOfType<MortarShot>() != null;
						explosion |= Object.FindObjectsOfType<ScaleableEffect>().Any(e => e.name == "ScaleableExplosion(Clone)" && e.transform.localScale.x > 1);
						// the gun fires while the boss has more health left than it has actions still to show, so that it shows them all before it dies
						// at the desert boss grenades first, the gun held, until they have dealt the share of its health that its mission's star asks (its progress bar full)
						bool grenades = boss == EnemyIds.ENEMY_DESERT_BOSS && gear.getProgress() < 1;
						if (!grenades && (used.Count == actions.Count || health.getHealth() > Mathf.Max(0.1f, 1 - (float)used.Count / actions.Count) * health.getMaxHealth())) attack.OnPointerDown(null);
						else attack.OnPointerUp(null);
						bool near = Vector3.Distance(fight.transform.position, level.player.transform.position) <= 8;
						if (near && grenades) level.skillSlots[0].GetComponent<Button>().onClick.Invoke();
						return near ? (Vector3?)null : fight.transform.position;
					});
					Assert.Equal(actions.Count, used.Count);
					Assert.Equal(boss == EnemyIds.ENEMY_DESERT_BOSS, mortar && explosion); // the desert boss's mortar shots and their indicators' explosions
					Assert.Equal(1, GameData.Instance.getEnemyKillCount(boss));
					StarsWon(level, stars[planet / 2 - 1]);
					Scenes.Type("unLvl 1"); // back to the menu
					map = Map(map);
				}
			})));
		}
	}
}
