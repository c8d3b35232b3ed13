/*
 * Turns pointer positions forwarded by JoystickPlacer into stickDirection and moves the inner
 * circle image to match. stickDirection is a unit vector while the pointer is past a dead zone and
 * zero otherwise, and it is reset on release and on disable. Both images fade in on press or drag.
 * They fade out on release only once the first gameplay tutorial is completed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class JoystickHandler : MonoBehaviour{

    public Vector2 stickDirection;

    private Image _joystickImage;
    private Image _joystickInnerCircle;
    
	void Start () {
        uiCamera = LevelController.Instance.uiCamera;

        _joystickImage = GetComponent<Image>();
        _joystickInnerCircle = transform.GetChild(0).GetComponent<Image>();

        stickDirection = Vector2.zero;
    }

    private Vector2 currentMove = Vector2.zero;

    void setAlpha(float alpha)
    {
        _joystickImage.color = new Color(1, 1, 1, alpha);
        _joystickInnerCircle.color = new Color(1, 1, 1, alpha);
    }

    float getAlpha()
    {
        return _joystickImage.color.a;
    }

    void setAlphaTween(float alpha ,float time)
    {
        _joystickImage.color = new Color(_joystickImage.color.r, _joystickImage.color.b, _joystickImage.color.g, getAlpha() + 0.001f);
        iTween.Stop(gameObject);
        // Any running tween on this object is stopped first, so fades don't stack. iTween calls
        // setAlpha by name each update with the interpolated value.
        iTween.ValueTo(gameObject, iTween.Hash("from", getAlpha() , "to", alpha, "time", time, "onupdate", "setAlpha"));
    }

    float deltaChange;

    public void OnDrag(Vector2 pointerPosition)
    {
        Vector2 localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_joystickImage.rectTransform,
                                                                pointerPosition, uiCamera, out localPosition);
        // The pointer is converted into the joystick image's local space. It is then doubled and
        // shifted by one, with the sign of the shift set by the pivot.
        stickDirection.x = _joystickImage.rectTransform.pivot.x == 1f ? localPosition.x * 2 + 1 : localPosition.x * 2 - 1;
        stickDirection.y = _joystickImage.rectTransform.pivot.y == 1f ? localPosition.y * 2 + 1 : localPosition.y * 2 - 1;

        // A vector of length 20 or less counts as the dead zone and yields no direction.
        if (stickDirection.sqrMagnitude > 400f)
        {
            // The knob offset is 0.4 times the vector length, capped at 0.4 of the image size. For
            // example, on a 200-wide image a length of 100 moves the knob 40 units, and any length
            // from 200 up moves it 80.
            float factor = .4f * ((stickDirection.magnitude) / _joystickImage.rectTransform.sizeDelta.x);
            stickDirection.Normalize();
            _joystickInnerCircle.rectTransform.anchoredPosition =
                new Vector2(stickDirection.x * _joystickImage.rectTransform.sizeDelta.x, stickDirection.y * _joystickImage.rectTransform.sizeDelta.y) * Mathf.Clamp(
                    factor, 0, .4f);

        }
        else
        {
            stickDirection = Vector2.zero;
        }
        
        // Dragging while fully transparent fades the joystick back in over half a second.
        if (getAlpha() == 0)
        {
            setAlphaTween(1, 0.5f);
        }
    }
    bool keysInUse;


    
    public void OnPointerDown(Vector2 pointerPosition)
    {
        OnDrag(pointerPosition);
        if(getAlpha() < 1)
        {
            setAlphaTween(1, 0.5f);
        }
    }
    
    public void OnPointerUp(Vector2 pointerPosition)
    {
        stickDirection = Vector2.zero;
        _joystickInnerCircle.rectTransform.anchoredPosition = Vector2.zero;

        // Until the tutorial flag is set, the joystick stays visible after release.
        if (getAlpha() > 0 && GameData.Instance.tutorialFirstGameplayCompleted)
        {
            setAlphaTween(0, 1);
        }
        
    }

    public void OnDisable()
    {
        stickDirection = Vector2.zero;
    }
    Camera uiCamera;
}
