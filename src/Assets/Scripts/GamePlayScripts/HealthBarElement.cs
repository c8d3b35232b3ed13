/*
 * Keeps a floating UI bar above a world-space owner and hides it once the owner is gone or
 * inactive. HealthBarAssigner.Awake activates the element and calls assignOwner. Until that call
 * LateUpdate sees a null owner and deactivates the element.
 */
using UnityEngine;
using UnityEngine.UI;


public class HealthBarElement : MonoBehaviour {

	public GameObject healthBase;
	public Image healthFill;
	
	public GameObject reloadBase;
	public Image reloadFill;

	public GameObject timerBase;
	public Image timerFill;
	
	public RectTransform textBase;
	public Text text;

	private GameObject _owner;

	private RectTransform _textRect;
	private RectTransform _rect;
	private Canvas _parentCanvas;

	public float offsetY = 75;

	void Start () {
		_textRect = text.GetComponent<RectTransform>();
		_rect = GetComponent<RectTransform>();
		_parentCanvas = Utils.findParentCanvas(gameObject);
		textBase.gameObject.SetActive(false);
	}

	protected virtual void LateUpdate () {
		if (_owner == null || !_owner.activeSelf) {
			gameObject.SetActive(false);
			return;
		}

		if (textBase.gameObject.activeSelf) {
			// Widens the text background to the label's width plus 10 units of padding.
			textBase.sizeDelta = new Vector2(_textRect.rect.width + 10, textBase.rect.height);
		}

		Vector3 screenPoint = CameraMain.main.WorldToViewportPoint(_owner.transform.position);
		// Subtracting 0.5 moves the viewport origin to the screen centre. With a full-screen
		// 1920-wide UI camera, an owner at viewport x 0.75 becomes 480 px, or 240 canvas units at
		// scale factor 2.
		screenPoint.x -= 0.5f;
		screenPoint.y -= 0.5f;
		Vector3 screenPosition = LevelController.Instance.uiCamera.ViewportToScreenPoint(screenPoint);
		screenPosition /= _parentCanvas.scaleFactor;
		screenPosition.y += offsetY;
		_rect.anchoredPosition = screenPosition;
	}

	public void assignOwner (GameObject obj) {
		_owner = obj;
	}
}
