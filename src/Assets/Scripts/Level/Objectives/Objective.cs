/*
 * Abstract base for a mission objective. Unity's Awake, Start and Update forward to virtual hooks.
 * While the objective is active and not completed, Update polls updateObjectiveProgress each frame
 * and stores the result in ObjectiveProgress. The first value of 1 or more marks the objective
 * completed and invokes the inspector-set callback through finishObjective.
 * StandardEndObjectiveCallback raises ObjectiveCompletedEvent, deactivates the objective and
 * reports it to MissionController. Failure is routed to MissionController.ObjectiveFailed through
 * a handler added in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class Objective : MonoBehaviour
{
	#region serialized variables

	[SerializeField] protected ObjectiveGeneralData objectiveGeneralData;
	[SerializeField, Tooltip("This event will be called when this class and all child classes are ready to complete objective")]
	protected UnityEvent objectiveCompletedCallback;
	[SerializeField, Tooltip("This objects will go active/inactive together with objective gameobject")]
	GameObject[] linkedStateObjects;

	#endregion serialized variables

	#region variables

	protected GameObject playerGameObject;
	protected HealthHandler playerHealthHandler;
	protected PlayerController playerController;
	/// <summary>
	/// GameObjects attached through PassObjectiveGameObjectOnCreation and exposed by
	/// GetObjectiveGameObjects. The list is created in Awake, so those calls must come after it.
	/// </summary>
	protected List<GameObject> objectiveGameObjects;

	#region properties variables

	private bool isObjectiveActive;
	private bool hasObjectiveStarted;
	private float objectiveProgress;
	private bool shouldShowIndicator;
	private bool isObjectiveCompleted;
	private bool isObjectiveFailed;
	private Color objectiveColor;

	#endregion properties variables

	#endregion variables

	#region internal delegates

	public delegate void ObjectiveEvent();

	#endregion internal delegates

	#region events

	/// <summary>
	/// gets called when objective is completed
	/// </summary>
	public event ObjectiveEvent ObjectiveCompletedEvent;

	/// <summary>
	/// gets called when objective is failed
	/// </summary>
	public event ObjectiveEvent ObjectiveFailedEvent;

	/// <summary>
	/// gets called when objective has started, unlike IsObjectiveActive represents when playerr has begun objective; designed for stuff like Kill Count objective, where enemies are spawned not in the beggining
	/// </summary>
	public event ObjectiveEvent ObjectiveStartedEvent;

	/// <summary>
	/// gets called when objective is marked active (available to play)
	/// </summary>
	public event ObjectiveEvent ObjectiveActivatedEvent;

	#endregion events

	#region properties

	/// <summary>
	/// after setting this to true, we call callback 
	/// </summary>
	public bool IsObjectiveActive
	{
		get
		{
			return isObjectiveActive;
		}
		// Every assignment, true or false, toggles the linked objects. Activation also subscribes
		// to the player's enable and disable events and raises ObjectiveActivatedEvent.
		set
		{
			isObjectiveActive = value;

			updateLinkedObjectsState(isObjectiveActive);

			if (!isObjectiveActive || ObjectiveActivatedEvent == null)
				return;

			subscribePlayerEnabledDisabled();

			if (ObjectiveActivatedEvent != null)
				ObjectiveActivatedEvent();
		}
	}

	public bool HasObjectiveStarted
	{
		get
		{
			return hasObjectiveStarted;
		}
		protected set
		{
			hasObjectiveStarted = value;

			if (hasObjectiveStarted && ObjectiveStartedEvent != null)
				ObjectiveStartedEvent();
		}
	}

	/// <summary>
	/// after setting this to 1 objective is completed and callback is called
	/// </summary>
	public float ObjectiveProgress
	{
		get
		{
			return objectiveProgress;
		}
		// Completion latches on the first value of 1 or more: 0.4 and 0.9 do nothing, 1.0
		// completes, and later values are ignored. It sets the backing field rather than
		// IsObjectiveCompleted, so ObjectiveCompletedEvent is not raised here; finishObjective
		// runs instead.
		protected set
		{
			objectiveProgress = value;

			if (isObjectiveCompleted || objectiveProgress < 1)
				return;

			isObjectiveCompleted = true;
			finishObjective(); // here we call callback
		}
	}

	public bool ShouldShowIndicator
	{
		get
		{
			return shouldShowIndicator;
		}
		protected set
		{
			shouldShowIndicator = value;
		}
	}

	public bool IsObjectiveCompleted
	{
		get
		{
			return isObjectiveCompleted;
		}
		protected set
		{
			isObjectiveCompleted = value;

			if (!isObjectiveCompleted)
				return;

			unsubscribePlayerEnabledDisabled();

			if (ObjectiveCompletedEvent != null)
				ObjectiveCompletedEvent();
		}
	}

	public bool IsObjectiveFailed
	{
		get
		{
			return isObjectiveFailed;
		}
		// Failing unsubscribes from player events and resets progress to 0, which cannot trigger
		// completion. It then raises ObjectiveFailedEvent, which Start routes to
		// MissionController.
		protected set
		{
			isObjectiveFailed = value;

			if (!isObjectiveFailed)
				return;

			unsubscribePlayerEnabledDisabled();

			ObjectiveProgress = 0;

			if (ObjectiveFailedEvent != null)
				ObjectiveFailedEvent();
		}
	}

	public string ObjectiveName
	{
		get
		{
			return objectiveGeneralData.ObjectiveName;
		}
	}

	/// <summary>
	/// Looked up through the Localizer, using ObjectiveName as the key.
	/// </summary>
	public virtual string LocalizedObjectiveName
	{
		get
		{
			return Localizer.Instance.getLocalizedText(objectiveGeneralData.ObjectiveName);
		}
	}

	public Color ObjectiveColor
	{
		get
		{
			return objectiveColor;
		}
	}

	public int BaseObjectiveExp
	{
		get
		{
			return objectiveGeneralData.BaseObjectiveExp;
		}
	}

	#region unity messages

	/// <summary>
	/// Player references are cached before objectiveAwake so derived classes can use them. They
	/// stay null when the LevelController has no player yet.
	/// </summary>
	void Awake()
	{
		objectiveGameObjects = new List<GameObject>();
		playerGameObject = LevelController.Instance.player;
		if (playerGameObject)
		{
			playerHealthHandler = playerGameObject.GetComponent<HealthHandler>();
			playerController = playerGameObject.GetComponent<PlayerController>();
		}

		objectiveAwake();
	}

	void Start()
	{
		// Any failure of this objective fails the whole level through
		// MissionController.ObjectiveFailed.
		ObjectiveFailedEvent += () => { MissionController.Instance.ObjectiveFailed(this); };

		objectiveStart();
	}

	/// <summary>
	/// Skips all work while the objective is inactive or failed, or the player is dead, so progress
	/// freezes in those states.
	/// </summary>
	void Update()
	{
		#region constraints check

		//if objective is not active or already failed
		if (!isObjectiveActive || isObjectiveFailed || (playerHealthHandler != null && playerHealthHandler.isDead()))//player is dead
			return;

		//if we somehow lost reference to player
		if (playerGameObject == null || playerHealthHandler == null || playerController != null)
		{
			playerGameObject = LevelController.Instance.player;
			if (playerGameObject)
			{
				playerHealthHandler = playerGameObject.GetComponent<HealthHandler>();
				playerController = playerGameObject.GetComponent<PlayerController>();
			}
		}

		#endregion constraints check

		// Progress is polled before objectiveUpdate, so derived updates see this frame's value.
		if (isObjectiveActive && !isObjectiveCompleted)
			ObjectiveProgress = updateObjectiveProgress();

		objectiveUpdate();
	}

	#endregion unity messages

	#region virtual methods

	/// <summary>
	/// Count of places this objective needs. Composite objectives add their children's counts to
	/// this 1.
	/// </summary>
	public virtual int GetRequiredPlacesCount()
	{
		return 1;
	}

	public virtual Vector3 GetIndicatorDestinationPosition()
	{
		return transform.position;
	}

	public virtual void SetColor(Color color)
	{
		objectiveColor = color;
	}

	public virtual float GetIndicatorRange()
	{
		return 0;
	}

	/// <summary>
	/// Invokes the serialized UnityEvent. It is called from the ObjectiveProgress setter when
	/// completion latches.
	/// </summary>
	protected virtual void finishObjective()
	{
		objectiveCompletedCallback.Invoke();
	}

	protected virtual void onPlayerDisabled()
	{
	}

	protected virtual void onPlayerEnabled()
	{
	}

	protected virtual void objectiveAwake()
	{
	}

	protected virtual void objectiveStart()
	{
	}

	protected virtual void objectiveUpdate()
	{
	}

	#endregion virtual methods
	/// <summary>
	/// checks progress and counts if it's not finished, otherwise calls callback
	/// </summary>
	protected abstract float updateObjectiveProgress();

	protected virtual void updateTopCounter()
	{
	}

	/// <summary>
	/// marks objective as complete and lets mission controller perform end
	/// </summary>
	public void StandardEndObjectiveCallback()
	{
		// Order matters here. Listeners such as a parent composite hear of completion first, then
		// deactivation hides the linked objects, and only then does MissionController record the
		// completion and drop coins.
		callObjectiveCompletedEvent();
		IsObjectiveActive = false;
		MissionController.Instance.ObjectiveCompleted(this, true);
	}

	public void PassObjectiveGameObjectOnCreation(GameObject objectiveGameObject)
	{
		objectiveGameObjects.Add(objectiveGameObject);
	}

	/// <summary>
	/// exposes game objects connected with objective. 
	/// </summary>
	public IEnumerable<GameObject> GetObjectiveGameObjects()
	{
		return objectiveGameObjects;
	}

	#endregion properties

	#region public methods

	/// <summary>
	/// Sets the completed flag directly, so later ObjectiveProgress updates cannot trigger
	/// finishObjective, then takes the standard end path.
	/// </summary>
	public void DebugFinish()
	{
		isObjectiveCompleted = true;
		StandardEndObjectiveCallback();
	}

	/// <summary>
	/// UnityEvent.RemoveAllListeners only removes listeners added from code; callbacks set in the
	/// inspector stay.
	/// </summary>
	public void RemoveCompletedCallbacks()
	{
		objectiveCompletedCallback.RemoveAllListeners();
	}

	#endregion public methods

	#region private methods

	void callObjectiveCompletedEvent()
	{
		if (ObjectiveCompletedEvent != null)
			ObjectiveCompletedEvent();
	}

	void updateLinkedObjectsState(bool state)
	{
		foreach (var gObject in linkedStateObjects)
		{
			gObject.SetActive(state);
		}
	}

	#endregion private methods

	#region protected methods

	/// <summary>
	/// Shows the counter, waits until no iTween animation runs on it and refreshes the text. It
	/// then sizes the background to twice the text's preferred width and springs the scale to one
	/// over a second. ForceUpdateCanvases makes preferredWidth reflect the new text: a width of 80
	/// gives a background 160 wide.
	/// </summary>
	protected IEnumerator scaleTopDescriptionOnObjectiveActive()
	{
		MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject.SetActive(true);

		var hashtable = iTween.Hash(new object[] { "scale", Vector3.one, "time", 1f, "easetype", iTween.EaseType.spring });
		while (iTween.Count(MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject) > 0)
		{
			yield return null;
		}
		MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject.SetActive(true);
		updateTopCounter();
		Canvas.ForceUpdateCanvases();

		MissionController.Instance.TopObjectiveCounterBackground.sizeDelta = new Vector2(MissionController.Instance.TopObjectiveCounter.preferredWidth * 2, MissionController.Instance.TopObjectiveCounterBackground.sizeDelta.y);
		iTween.ScaleTo(MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject, hashtable);
	}

	protected void scaleTopDescriptionOnObjectiveCompletedOrFail()
	{
		// When the one-second shrink ends, iTween calls deactivateTopDescription by name on this
		// GameObject, so renaming that method breaks the hiding.
		var hashtable2 = iTween.Hash(new object[] { "scale", Vector3.zero, "time", 1f, "easetype", iTween.EaseType.easeInQuint, "oncomplete", "deactivateTopDescription", "oncompletetarget", gameObject });
		iTween.ScaleTo(MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject, hashtable2);
	}

	void deactivateTopDescription()
	{
		MissionController.Instance.TopObjectiveCounter.text = string.Empty;
		MissionController.Instance.TopObjectiveCounter.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each += adds another handler, so calls here must stay balanced with
	/// unsubscribePlayerEnabledDisabled, which runs on completion and failure.
	/// </summary>
	void subscribePlayerEnabledDisabled()
	{
		playerController.PlayerEnabled += onPlayerEnabled;
		playerController.PlayerDisabled += onPlayerDisabled;
	}

	void unsubscribePlayerEnabledDisabled()
	{
		playerController.PlayerEnabled -= onPlayerEnabled;
		playerController.PlayerDisabled -= onPlayerDisabled;
	}



	#endregion protected methods
}
