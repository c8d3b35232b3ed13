/*
 * Runs the current mission's objectives. Start loads the mission, turns its dependency pairs into
 * per-objective lists of pending parent indices, and schedules a first status pass at the end of
 * the frame. updateMissionsStatus activates every objective that is neither active nor completed
 * and has no pending parents, colors it, and ends the level once no mandatory objective is still
 * open. Objectives report back through ObjectiveCompleted or ObjectiveFailed. Completion strips
 * the finished index from the pending lists, reruns the status pass, records experience, sends
 * analytics events and pays out coins. UI and other listeners follow changes through
 * ObjectivesStatusChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionController : MonoBehaviour
{
	/// <summary>
	/// Mission fetched from GameData in Start. The order of its ObjectivesData defines the indices
	/// used by dependencies, lookups and the optional index.
	/// </summary>
	protected Mission currentMission;

	private static MissionController _instance;

	/// <summary>
	/// Pool of colors for mandatory objectives. getObjectiveColor removes each color it hands out,
	/// so this list shrinks at runtime.
	/// </summary>
	public List<Color> MandatoryObjectivesColors;
	public Color OptionalObjectivesColor;
	public Color BossObjectiveColor;

	public Text TopObjectiveCounter;
	public RectTransform TopObjectiveCounterBackground;

	public GameObject ObjectivesTracker;
	public GameObject BossHealthUI;
	public Image BossHealthBar;

	/// <summary>
	/// Scales every objective's base experience. It is sampled once in Start.
	/// </summary>
	private float objectiveExpMultiplier;

	/// <summary>
	/// Lazily finds the scene's controller on first access and caches it. If none exists it returns
	/// null and searches again on the next access.
	/// </summary>
	public static MissionController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<MissionController>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Raised after each status pass, after an objective failure and by NoticeStatusChanges.
	/// </summary>
	public event Action ObjectivesStatusChanged;

	public event Action EvacuationStartedAction;

	protected virtual void Start()
	{
		currentMission = GameData.Instance.GetCurrentMission();
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		// The multiplier comes from the campaign's easy-mode curve, evaluated at the session
		// level.
		objectiveExpMultiplier = campaign.EasyModeMultipliers.ObjectiveExpMultiplier.Evaluate(GameData.Instance.getSessionLevel());

		// Inverts each dependency into the child's list of pending parents. For a dependency with
		// ParentIndex 0 and ChildIndex 2, ObjectivesData[2].ParentObjectives becomes [0].
		// Objective 2 then stays inactive until objective 0 completes and
		// removeCompletedDependencies removes the 0.
		for (var i = 0; i < currentMission.ObjectivesDependencies.Count; i++)
		{
			var parentIndex = currentMission.ObjectivesDependencies[i].ParentIndex;
			var childIndex = currentMission.ObjectivesDependencies[i].ChildIndex;

			var childList = currentMission.ObjectivesData[childIndex].ParentObjectives;
			childList.Add(parentIndex);
		}

		// Deferred so the first activation pass runs at the end of the first frame instead of
		// inside Start.
		StartCoroutine(firstMissionUpdate());

		if (BossHealthUI != null)
		{
			BossHealthUI.SetActive(false);
		}
	}

	System.Collections.IEnumerator firstMissionUpdate()
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;

		updateMissionsStatus();
	}

	/// <summary>
	/// Finds an objective's position in ObjectivesData by reference, or returns -1 when it is not
	/// part of the mission.
	/// </summary>
	protected int getObjectiveSettingsIndex(Objective objectiveHandler)
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].Objective == objectiveHandler)
			{
				return i;
			}
		}

		return -1;
	}

	public static string GetBossName(int levelIndex, bool localize = true)
	{
		var campaign = GameData.Instance.getCampaign();

		return campaign.GetBossName(levelIndex, localize);
	}

	public void NoticeStatusChanges()
	{
		if (ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged();
		}
	}

	public void NoticeEvacuationStarted()
	{
		if (EvacuationStartedAction != null)
		{
			EvacuationStartedAction();
		}
	}

	/// <summary>
	/// Returns the first objective in list order that is active and not yet completed, optional
	/// ones included, or null when none is.
	/// </summary>
	public GameObject getCurrentObjectiveGameObject()
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].Objective.IsObjectiveActive && !currentMission.ObjectivesData[i].Objective.IsObjectiveCompleted)
			{
				return currentMission.ObjectivesData[i].ObjectiveGameObject;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the same selection as getCurrentObjectiveGameObject, taken over a copy of
	/// ObjectivesData.
	/// </summary>
	public GameObject getCurrentObjectiveGameObjectIncludeOptionals()
	{
		var objectivesDataList = new List<ObjectiveData>(currentMission.ObjectivesData);

		for (int i = 0; i < objectivesDataList.Count; i++)
		{
			if (objectivesDataList[i].Objective.IsObjectiveActive && !objectivesDataList[i].Objective.IsObjectiveCompleted)
			{
				return objectivesDataList[i].ObjectiveGameObject;
			}
		}

		return null;
	}

	/// <summary>
	/// Averages progress over all active, uncompleted objectives: two open objectives at 0.2 and
	/// 0.6 give 0.4. Returns 0 when none are open, avoiding a division by zero.
	/// </summary>
	public float getCurrentObjectiveProgress()
	{
		var totalProgress = 0f;
		var objectivesCount = 0;
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].Objective.IsObjectiveActive && !currentMission.ObjectivesData[i].Objective.IsObjectiveCompleted)
			{
				totalProgress += currentMission.ObjectivesData[i].Objective.ObjectiveProgress;
				++objectivesCount;
			}
		}

		if (objectivesCount > 0)
		{
			return totalProgress / objectivesCount;
		}

		return 0;
	}

	/// <summary>
	/// Returns the name key of the first open objective, or an empty string. ObjectiveCompleted
	/// compares this result against a fixed key.
	/// </summary>
	public string getCurrentObjectiveName()
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].Objective.IsObjectiveActive && !currentMission.ObjectivesData[i].Objective.IsObjectiveCompleted)
			{
				return currentMission.ObjectivesData[i].Objective.ObjectiveName;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Unblocks the children of a completed objective by removing its index from every
	/// pending-parent list. List.Remove drops one occurrence per list.
	/// </summary>
	protected void removeCompletedDependencies(int completedObjectiveIndex)
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			var parentObjectives = currentMission.ObjectivesData[i].ParentObjectives;
			if (parentObjectives.Contains(completedObjectiveIndex))
			{
				parentObjectives.Remove(completedObjectiveIndex);
			}
		}
	}

	/// <summary>
	/// Entry point for a finished objective. Objectives not found in ObjectivesData are ignored.
	/// </summary>
	public virtual void ObjectiveCompleted(Objective objective, bool spawnCoins = false)
	{
		var objectiveDataIndex = getObjectiveSettingsIndex(objective);

		if (objectiveDataIndex < 0)
		{
			return;
		}

		// Dependencies must be cleared before the status pass, or this objective's children would
		// not be activated until a later pass. The pass may also end the level when this was the
		// last mandatory objective.
		removeCompletedDependencies(objectiveDataIndex);
		updateMissionsStatus();
		var isOptional = currentMission.ObjectivesData[objectiveDataIndex].ObjectiveDataAsset.IsOptional;

		var swrveEvent = new SWRVE.EventBuilder();
		swrveEvent.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
		swrveEvent.AddParam("objective name", currentMission.ObjectivesData[objectiveDataIndex].Objective.ObjectiveName);
		swrveEvent.AddParam("missionId", GameData.Instance.getTotalMissionNo());
		// Experience is truncated to an int: a base of 75 with a multiplier of 0.5 gives 37.
		var exp = (int)(objective.BaseObjectiveExp * objectiveExpMultiplier);

		// Optional objectives send their event immediately and record their position among
		// optional objectives. Mandatory ones send the end event after a 500 ms realtime delay and
		// record -1.
		if (isOptional)
		{
			SWRVE.SendEvent("mission.objSecondary", swrveEvent);
			SWRVE.SendUserAttributes(false);
			
			var optionalObjectiveGameObject = currentMission.ObjectivesData[objectiveDataIndex].ObjectiveGameObject;

			var optionalObjectiveId = getOptionalObjectiveIndex(optionalObjectiveGameObject);

			GameData.Instance.recordObjectiveComplete(exp, optionalObjectiveId);
		}
		else
		{
			StartCoroutine(SendDataToSWRVE(swrveEvent));
			GameData.Instance.recordObjectiveComplete(exp, -1);
		}

		// While mandatory objectives remain, a popup is shown and coins drop into the world. When
		// this completion finished the mission, no popup appears and the coins are credited
		// directly.
		if (!AreAllMandatoryObjectivesCompleted())
		{
			SpawnObjectivePopupComplete(objective);

			if (spawnCoins)
			{
				MissionController.spawnCoins(objective.gameObject, isOptional ? CoinsSources.SOURCE_BONUS_OBJECTIVE : CoinsSources.SOURCE_MANDATORY_OBJECTIVE);
			}
		}
		else if(spawnCoins)
		{
			  MissionController.giveCoins(objective.gameObject, isOptional ? CoinsSources.SOURCE_BONUS_OBJECTIVE : CoinsSources.SOURCE_MANDATORY_OBJECTIVE);
		}

		// This runs after the status pass, so getCurrentObjectiveName sees the newly activated
		// objective. When no level has been completed yet and that objective is the
		// return-to-beacon one, enemy spawning stops.
		var enemySpawner = LevelController.Instance.player.GetComponent<EnemySpawner>();
		if (enemySpawner)
		{
			if (GameData.Instance.getHighestCompletedLevel() == 0 && Instance.getCurrentObjectiveName() == "OBJECTIVE_RETURN_TO_BEACON")
			{
				enemySpawner.enabled = false;
			}
			var level = GameData.Instance.getSessionLevel();
		}
	}

	/// <summary>
	/// Counts position among optional objectives only: for [mandatory, optional, mandatory,
	/// optional], the objective at list index 3 yields 1. Returns -1 if the object is not an
	/// optional objective of this mission.
	/// </summary>
	public int getOptionalObjectiveIndex(GameObject objectiveGameObject)
	{
		var currentOptionalObjecitveIndex = 0;

		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].ObjectiveDataAsset.IsOptional)
			{
				if (currentMission.ObjectivesData[i].ObjectiveGameObject == objectiveGameObject)
				{
					return currentOptionalObjecitveIndex;
				}

				currentOptionalObjecitveIndex++;
			}
		}

		return -1;
	}

	/// <summary>
	/// Reuses a popup tagged ObjectivePopup or loads one from Resources, then writes the localized
	/// objective name into it. Any exception is logged and swallowed, so a UI problem does not
	/// interrupt ObjectiveCompleted.
	/// </summary>
	private void SpawnObjectivePopupComplete(Objective objectiveHandler)
	{
		try
		{

			var thePopObject = GameObject.FindGameObjectWithTag("ObjectivePopup");

			var objectiveIndex = getObjectiveSettingsIndex(objectiveHandler);
			if (thePopObject == null)
			{
				thePopObject = Instantiate(Resources.Load("Prefabs/UI/PopupObjectiveComplete", typeof(GameObject))) as GameObject;
			}
			thePopObject.transform.localRotation = Quaternion.identity;

			var campaign = GameData.Instance.getCampaign();
			var currentLevel = GameData.Instance.getSessionLevel() + 1;

			var localizedObjectiveString = currentMission.ObjectivesData[objectiveIndex].Objective.LocalizedObjectiveName;
			thePopObject.GetComponent<ObjectivePopup>().objectiveName.text = localizedObjectiveString;

		}
		catch (Exception e)
		{
			Debug.LogError("Spawn ObjectivePopup ERROR: " + e);
		}
	}

	/// <summary>
	/// Coroutine that waits 500 ms of unscaled time before sending the mandatory-objective end
	/// event.
	/// </summary>
	protected System.Collections.IEnumerator SendDataToSWRVE(SWRVE.EventBuilder eventParams)
	{
		yield return CoroutineUtils.Realtime.WaitFor500Ms;

		SWRVE.SendEvent("mission.objMainEnd", eventParams);
		SWRVE.SendUserAttributes(false);
	}

	/// <summary>
	/// A single failed objective fails the level: the message shows for 3 seconds, the player is
	/// disabled and the game ends after 2 seconds.
	/// </summary>
	public void ObjectiveFailed(Objective objectiveHandler)
	{
		LevelController.Instance.player.GetComponent<IngameTextHandler>().showText(Localizer.text("PLAYER_OBJ_FAILED"), 3.0f);
		LevelController.Instance.player.GetComponent<PlayerController>().disablePlayer(false);
		LevelController.Instance.endGame(2.0f);

		if (ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged();
		}
	}

	/// <summary>
	/// True when no mandatory objective is still open. This includes a mission with no mandatory
	/// objectives and an empty list.
	/// </summary>
	public bool AreAllMandatoryObjectivesCompleted()
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (!currentMission.ObjectivesData[i].ObjectiveDataAsset.IsOptional && !currentMission.ObjectivesData[i].Objective.IsObjectiveCompleted)
			{
				return false;
			}
		}

		return true;
	}

	public Objective[] getOptionalObjectives()
	{
		var optionalObjectives = new List<Objective>();

		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (currentMission.ObjectivesData[i].ObjectiveDataAsset.IsOptional)
			{
				optionalObjectives.Add(currentMission.ObjectivesData[i].Objective);
			}
		}

		return optionalObjectives.ToArray();
	}

	/// <summary>
	/// Activates every objective that is not completed, not active and has no pending parents.
	/// Optional objectives get OptionalObjectivesColor, while mandatory ones draw a color from the
	/// pool and send a start event. If no mandatory objective remains open, the level is completed
	/// and ended after 0.5 seconds. Listeners are notified last.
	/// </summary>
	protected virtual void updateMissionsStatus()
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			if (!currentMission.ObjectivesData[i].Objective.IsObjectiveCompleted &&
			    !currentMission.ObjectivesData[i].Objective.IsObjectiveActive &&
			    currentMission.ObjectivesData[i].ParentObjectives.Count == 0)
			{
				var level = GameData.Instance.getSessionLevel();

				var isBossLevel = GameData.Instance.isBossLevel(level);

				if (currentMission.ObjectivesData[i].ObjectiveDataAsset.IsOptional)
				{
					currentMission.ObjectivesData[i].Objective.SetColor(OptionalObjectivesColor);
				}
				else
				{
					currentMission.ObjectivesData[i].Objective.SetColor(getObjectiveColor());
				}

				currentMission.ObjectivesData[i].Objective.IsObjectiveActive = true;

				if (!currentMission.ObjectivesData[i].ObjectiveDataAsset.IsOptional)
				{
					var swrveEvent = new SWRVE.EventBuilder();
					swrveEvent.AddParam("objName", currentMission.ObjectivesData[i].Objective.ObjectiveName);
					swrveEvent.AddParam("missionId", GameData.Instance.getTotalMissionNo());
					SWRVE.SendEvent("mission.objMainStart", swrveEvent);
				}
			}
		}

		if (AreAllMandatoryObjectivesCompleted())
		{
			LevelController.Instance.AllObjectivesCompleted();
			
			LevelController.Instance.endGame(0.5f);
		}

		if (ObjectivesStatusChanged != null)
		{
			ObjectivesStatusChanged();
		}
	}

	/// <summary>
	/// Draws a random color without replacement, so mandatory objectives get distinct colors. With
	/// three pooled colors, the fourth mandatory objective gets yellow.
	/// </summary>
	protected Color getObjectiveColor()
	{
		if (MandatoryObjectivesColors.Count < 1)
		{
			return Color.yellow;
		}

		var index = UnityEngine.Random.Range(0, MandatoryObjectivesColors.Count);
		var color = MandatoryObjectivesColors[index];
		MandatoryObjectivesColors.RemoveAt(index);

		return color;
	}

	/// <summary>
	/// Drops all ObjectivesStatusChanged subscribers when the controller is destroyed.
	/// </summary>
	protected virtual void OnDestroy()
	{
		ObjectivesStatusChanged = null;
	}

	/// <summary>
	/// Forces every objective through DebugFinish, which reports each one to ObjectiveCompleted in
	/// list order.
	/// </summary>
	public void CompleteObjectives()
	{
		for (int i = 0; i < currentMission.ObjectivesData.Count; i++)
		{
			currentMission.ObjectivesData[i].Objective.DebugFinish();
		}
	}

	/// <summary>
	/// Adds a temporary CollectibleSource set to always drop 9 to 12 coins, spawns them, then
	/// destroys the component; Unity's Destroy takes effect at the end of the frame. In single
	/// player the coins appear one unit above the player, under the player's parent. In multiplayer
	/// they appear at a fixed offset from the objective.
	/// </summary>
	public static void spawnCoins(GameObject objectiveObject, CoinsSources coinSource)
	{
		var collectibleSource = objectiveObject.AddComponent<CollectibleSource>();
		collectibleSource.minSpawnCount = 9;
		collectibleSource.maxSpawnCount = 12;
		collectibleSource.dropChance = 1;
		collectibleSource.currencyType = GameCurrency.COINS;
		collectibleSource.coinSource = coinSource;

		if (!GameData.Instance.isMultiplayerSession())
		{
			collectibleSource.spawnCollectibles(LevelController.Instance.player.transform.parent, LevelController.Instance.player.transform.position + Vector3.up);
		}
		else
		{
			collectibleSource.spawnCollectibles(objectiveObject.transform, objectiveObject.transform.position + new Vector3(-5.0f, 0.0f, -3.0f) + Vector3.up);
		}

		GameObject.Destroy(collectibleSource);
	}

	/// <summary>
	/// Uses the same configuration as spawnCoins, but the coins are collected at once instead of
	/// being dropped into the scene.
	/// </summary>
	public static void giveCoins(GameObject objectiveObject, CoinsSources coinSource)
	{
		var collectibleSource = objectiveObject.AddComponent<CollectibleSource>();
		collectibleSource.minSpawnCount = 9;
		collectibleSource.maxSpawnCount = 12;
		collectibleSource.dropChance = 1;
		collectibleSource.currencyType = GameCurrency.COINS;
		collectibleSource.coinSource = coinSource;

		collectibleSource.collectCollectiblesImmidietaly();

		GameObject.Destroy(collectibleSource);
	}
}
