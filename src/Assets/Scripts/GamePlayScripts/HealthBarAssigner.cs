using UnityEngine;


public class HealthBarAssigner : MonoBehaviour {
	private HealthBarElement _element;
	public bool ShowHealth = true;

	/// <summary>
	/// Requests a bar element from LevelController and wires its parts into this object's
	/// HealthHandler and PlayerSpawned, when those components are present.
	/// </summary>
	void Awake () {
		_element = LevelController.Instance.requestHealthElement();
		_element.gameObject.SetActive(true);

		HealthHandler ownerHealth = GetComponent<HealthHandler>();
		// direct assignment to health fill because it is mimicking the HealthHandler logic for non player ships.
		// plus, we are not exposing a getter for the health fill.
		_element.healthBase.SetActive(ownerHealth && ShowHealth);
		if (ownerHealth && ShowHealth) {
			ownerHealth.healthbar     = _element.healthFill;
			ownerHealth.healthBarRoot = _element.healthBase;
		}
		// The reload bar and the text are always hidden here; only the health and timer parts get
		// wired.
		_element.reloadBase.SetActive(false);
		PlayerSpawned playerSpawned = GetComponent<PlayerSpawned>();
		if (playerSpawned) {
			playerSpawned.durationFillBase = _element.timerBase;
			playerSpawned.durationFill = _element.timerFill; 
		}
		_element.textBase.gameObject.SetActive(false);

		_element.assignOwner(gameObject);
	}

	/// <summary>
	/// The element is a separate object, so its visibility has to follow this component's enable
	/// state.
	/// </summary>
	void OnDisable () {
		if (_element) {
			_element.gameObject.SetActive(false);
		}
	}
	
	void OnEnable () {
		if (_element) {
			_element.gameObject.SetActive(true);
		}
	}
}
