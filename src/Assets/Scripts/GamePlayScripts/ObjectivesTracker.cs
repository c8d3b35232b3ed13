/*
 * Builds the in-game objectives list by cloning TemplateDisplay once per row. Awake adds
 * star-condition rows, and Start adds mandatory and optional objective rows, each group placed
 * right under its header through sibling indexes. The list hides itself three seconds after Start
 * unless the player has already toggled it. It refreshes every row whenever MissionController
 * raises ObjectivesStatusChanged. Only the mandatory and optional rows go into
 * _objectivesDisplays, so the hiding, status refresh and arrow logic never touch the
 * star-condition rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

// This script is used to control all the objectives items (defined as a Prefab - UIObjective.prefab) each represents an objective in the level list.






public class ObjectivesTracker : MonoBehaviour {

	public GameObject TemplateDisplay;
	public ObjectiveDisplay MandatoryObjectivesHeader;
    public ObjectiveDisplay OptionalObjectivesHeader;
	public GameObject StarConditionsHeader;

	public RectTransform HideArrow;

	//This is relevant for the postion of the tracker in boss levels
	public float BossFightTrackerYPosition;

	protected Mission _currentMisison;

	protected List<ObjectiveData> _mandatoryObjectives;
	protected List<ObjectiveData> _optionalObjectives;
	protected List<ObjectiveDisplay> _objectivesDisplays;

	protected bool _objectivesHidden = false;

	/// <summary>
	/// Counts the toggles so far; a non-zero count stops the delayed automatic hide.
	/// </summary>
	protected int _toggleCalledCount = 0;

	protected Coroutine _hideListAfterDelayCoroutine;


    private void Awake() {
		
		_currentMisison = GameData.Instance.GetCurrentMission ();
 		StarConditionsHeader.SetActive (false);

		int sessionLevel = GameData.Instance.getSessionLevel ();
		// Each unobtained star condition goes at the next index after its header, which keeps the
		// conditions in list order. The header is shown only if at least one row is created.
		int starConditionsCounter = StarConditionsHeader.transform.GetSiblingIndex () + 1;
		
		for (int i = 0; i < _currentMisison.StarsConditionsList.Count; i++)
		{
			bool obtained = GameData.Instance.isMissionStarObtained( sessionLevel, i );
			if(!obtained)
			{
				GameObject newObjectiveDisplay = Instantiate(TemplateDisplay, transform);
				StarConditionHandler starConditionHandler = newObjectiveDisplay.GetComponent<StarConditionHandler>();

				starConditionHandler.setStarCondition(_currentMisison.StarsConditionsList[i], obtained);

				newObjectiveDisplay.transform.SetSiblingIndex(starConditionsCounter);
				starConditionsCounter++;
				StarConditionsHeader.SetActive(true);
			}
		}
	}

	protected virtual void Start () {
		
		_mandatoryObjectives = new List<ObjectiveData> ();
		_optionalObjectives =  new List<ObjectiveData> ();
		_objectivesDisplays =  new List<ObjectiveDisplay>();

		// Mandatory rows are inserted one after another below the mandatory header, so they keep
		// the mission's order.
		int mandatoryCounter = MandatoryObjectivesHeader.transform.GetSiblingIndex() + 1;

        int sessionLevel = GameData.Instance.getSessionLevel();
        bool isBossLevel = GameData.Instance.isBossLevel(sessionLevel);

		MandatoryObjectivesHeader.gameObject.SetActive(!isBossLevel);

		//BossLevel Should only show StarConditions and not Mandatory/Optional Objectives
		if(!isBossLevel)
		{
			for (int i = 0; i < _currentMisison.ObjectivesData.Count; i++) {
				GameObject newObjectiveDisplay = Instantiate(TemplateDisplay, transform);
				ObjectiveDisplay objectiveDisplay = newObjectiveDisplay.GetComponent<ObjectiveDisplay> ();

				_objectivesDisplays.Add(objectiveDisplay);
				objectiveDisplay.SetObjective (_currentMisison.ObjectivesData [i]);				
				if (!_currentMisison.ObjectivesData [i].ObjectiveDataAsset.IsOptional) {			
					_mandatoryObjectives.Add (_currentMisison.ObjectivesData [i]);
					newObjectiveDisplay.transform.SetSiblingIndex (mandatoryCounter);
					mandatoryCounter++;
				} else {
					_optionalObjectives.Add (_currentMisison.ObjectivesData [i]);
					if (OptionalObjectivesHeader != null) {
						// The optional header's index is read again each time because inserted
						// rows shift it. With the header at 7, the first optional row goes to 8
						// and the second to 9.
						newObjectiveDisplay.transform.SetSiblingIndex (OptionalObjectivesHeader.transform.GetSiblingIndex () + _optionalObjectives.Count);
					}
				}
			}
		}
		else
		{
			RectTransform rectTransform = GetComponent<RectTransform>();
			// Boss levels move the tracker to BossFightTrackerYPosition and show only the
			// star-condition rows.
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, BossFightTrackerYPosition);
		}

		if (_optionalObjectives.Count == 0 && OptionalObjectivesHeader != null) {
			// An empty optional group loses its header. allOptionalObjectivesFinished is false on
			// an empty list, so later code never uses the destroyed header.
			Destroy (OptionalObjectivesHeader.gameObject);
		}

		// The template is deactivated only after cloning, so the clones start out active.
		TemplateDisplay.SetActive (false);
		_hideListAfterDelayCoroutine = StartCoroutine (hideListAfterDelay ());
		
		MissionController.Instance.ObjectivesStatusChanged += updateObjectivesStatus;
		// Calling the handler once right away syncs the rows with objective progress made before
		// the subscription.
		updateObjectivesStatus ();
	}

	protected IEnumerator hideListAfterDelay () {
		yield return CoroutineUtils.General.WaitFor3000Ms;
		// The automatic hide counts as a toggle too, but it runs at most once per Start.
		if (_toggleCalledCount == 0) {
			ToggleHidingObjectives();
		}
	}

	protected virtual void OnDestroy () {
		if (MissionController.Instance) {
			MissionController.Instance.ObjectivesStatusChanged -= updateObjectivesStatus;
		}
	}

    protected void updateObjectivesStatus(){
		for (int i = 0; i < _objectivesDisplays.Count; i++) {
			_objectivesDisplays[i].UpdateObjectiveStatus();
		}

		// While collapsed, ShowIfActive keeps finished or inactive rows hidden and brings back
		// active ones. While expanded, every hidden row is shown without effects.
		if (_objectivesHidden) {
			for (int i = 0; i < _objectivesDisplays.Count; i++) {
				_objectivesDisplays[i].ShowIfActive();
			}

			if (allOptionalObjectivesFinished())
				OptionalObjectivesHeader.ChangeState(true, false);
		} else {
			for (int i = 0; i < _objectivesDisplays.Count; i++) {
				_objectivesDisplays[i].ChangeState(false, false, false);
			}
		}

		// The collapse arrow appears only when there is more than one objective row.
		HideArrow.gameObject.SetActive(_objectivesDisplays.Count > 1);
	}

	public void ToggleHidingObjectives () {
		_objectivesHidden = !_objectivesHidden;

		// The arrow rotates to 0° when the list is collapsed and to 180° when it is expanded, over
		// half a second. The rotation tween is stopped first so quick toggles do not fight.
		float arrowAngle = 180;
		if (_objectivesHidden) {
			arrowAngle = 0;
		}

		if (!_objectivesHidden) {
            // An event is sent only when the list is expanded.
            SWRVE.SendEvent("mission.objectiveList", null);
			SWRVE.SendUserAttributes(false);
		}

		iTween.Stop (HideArrow.gameObject);
		iTween.RotateTo (HideArrow.gameObject, new Hashtable() {
			{"z", arrowAngle},
			{"time", 0.5f}
		});
		
		for (int i = 0; i < _objectivesDisplays.Count; i++) {
			_objectivesDisplays[i].ChangeState(_objectivesHidden, false, false);
		}

		if (allOptionalObjectivesFinished()) {
			OptionalObjectivesHeader.ChangeState(_objectivesHidden, false, false);
		}

		_toggleCalledCount++;
	}

	private bool allOptionalObjectivesFinished () {
        // Returns true only when there is at least one optional objective and none of them reports
        // IsObjectiveCompleted as false.
        return _optionalObjectives.Count > 0 && !_optionalObjectives.ConvertAll(obj => obj.Objective.IsObjectiveCompleted).Contains(false);
	}
}
